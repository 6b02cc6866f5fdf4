using System.ComponentModel;

namespace mellaNia.Common
{
    /// <summary>
    /// Separator of the columns of an import file (option Separateur) or of a list held in one
    /// column (option SeparateurPhoto); Fixe: fixed-width columns (InfoChamp.Debut/Longueur).
    /// </summary>
    public enum TSeparateur
    {
        [Description(";")] PointVirgule = 0,
        [Description(",")] Virgule = 1,
        [Description("Tabulation")] Tabulation = 2,
        [Description("|")] Pipe = 3,
        [Description("Espace")] Espace = 4,
        [Description("Largeur fixe")] Fixe = 5,
    }
}
