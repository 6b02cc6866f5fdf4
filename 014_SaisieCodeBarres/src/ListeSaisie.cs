using System.ComponentModel;

namespace SaisieCodeBarres
{
    /// <summary>
    /// The barcode entries (documents entinvbar, enttrabar, entrecbar, entmvtbar, entprixbar
    /// filled by a terminal) and their kinds.
    /// </summary>
    public partial class ListeSaisie
    {
        /// <summary>Kind of a barcode entry (the document a terminal's file becomes).</summary>
        public enum ListeSaisieType
        {
            [Description("Inventaire")] Inventaire = 0,
            [Description("Transfert")] Transfert = 1,
            [Description("Réception")] Reception = 2,
            [Description("Retour fournisseur")] RetourFournisseur = 3,
            [Description("Changement de prix")] ChangementDePrix = 4,
        }
    }
}
