namespace RepCommon
{
    /// <summary>
    /// Account of the chart of accounts (table cpt_compte). An account is tied to a payment mode,
    /// a member, a customer family, a tax group or a sub-family; the generic accounts tie to none
    /// and carry instead the kind of link in cpt_compte.lien, looked up by the accounting export
    /// after the specific ones (store level first, then company level).
    /// </summary>
    public partial class CptCompte
    {
        /// <summary>
        /// Values of cpt_compte.lien: which generic account a row stands for. Integer constants so
        /// that they go straight into the SQL text.
        /// </summary>
        public static class Liens
        {
            /// <summary>Store's own account, written at the end of each exported line.</summary>
            public const int COMPTEMAGASIN = 0;
            /// <summary>Generic customer account.</summary>
            public const int COMPTECLIENT = 1;
            /// <summary>Generic payment account (also the fee journal's default).</summary>
            public const int COMPTEREGLEMENT = 2;
            /// <summary>Generic VAT account.</summary>
            public const int COMPTETVA = 3;
            /// <summary>Generic product account.</summary>
            public const int COMPTEPRODUIT = 4;
            /// <summary>Generic cash account (cash takings, daily totals, till fees, expenses).</summary>
            public const int COMPTEPLUVIEUR = 5;
            /// <summary>Generic bank-deposit account.</summary>
            public const int COMPTE_REM = 6;
        }
    }
}
