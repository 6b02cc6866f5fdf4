/*
 * Numeric codes for a person's sex; NonDefini is zero, the enum's default value.
 */
namespace TemplateObjet
{
    /// <summary>Sexe d'une personne</summary>
    public enum Sexe
    {
        NonDefini = 0,
        Homme = 1,
        Femme = 2,
        Indetermine = 3
    }
}
