namespace piu_Ventes
{
    public partial class MetierDebit
    {
        public partial class DetVte
        {
            /// <summary>
            /// The defect notice of the line (MessageDefectueux) asked for the defect to be
            /// written on the receipt.
            /// </summary>
            public bool IsMessageDefectueux;
        }
    }
}

namespace piu_Ventes
{
    public partial class MetierDebit
    {
        /// <summary>
        /// The summary of the debit (Synthese) as it stands in memory, once loaded; the treatment
        /// of the loading action is the one given.
        /// </summary>
        public Synthese LoadSynthese(TemplateObjet.ProgressTraitment Traitment)
        {
            return Synthese.De(this);
        }
    }
}

namespace piu_Ventes
{
    public partial class MetierDebit
    {
        /// <summary>
        /// The rights the end of the debit asks (VBVerrouNext.Autorisation of a list): encashing
        /// at the till (forbidden to unlock for a read-only till user), changing a day of sales
        /// when the debit cancels or corrects a saved one, and handling defective articles when
        /// a line is sold defective.
        /// </summary>
        public System.Collections.Generic.List<IOLicence.QDroit> GetDroit()
        {
            var droits = new System.Collections.Generic.List<IOLicence.QDroit>
            {
                new IOLicence.QDroit(IOLicence.CSTRights.Menu_MagasinEncaissement, IOLicence.CSTRights.VRF_MagasinEncaissement),
            };
            if (IsAnnulation || NoLigVteModif != null)
                droits.Add(new IOLicence.QDroit(IOLicence.CSTRights.Gestion_Des_Journees_De_Vente_Edition));
            if (_DetVtes.Exists(d => d.Defectueux))
                droits.Add(new IOLicence.QDroit(IOLicence.CSTRights.GESTION_DEFECTUEUX));
            return droits;
        }
    }
}
