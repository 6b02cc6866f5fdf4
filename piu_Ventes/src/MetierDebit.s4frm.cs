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
