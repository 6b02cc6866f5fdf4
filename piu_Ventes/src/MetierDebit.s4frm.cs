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
