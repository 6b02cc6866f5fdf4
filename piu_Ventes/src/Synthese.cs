using System.Linq;

namespace piu_Ventes
{
    /// <summary>
    /// The summary of a debit shown by the sale screen when a debit is recalled: its seller
    /// (that of its last line, else its cashier), number of lines and articles, total, paid and
    /// what is left to pay.
    /// </summary>
    public class Synthese
    {
        /// <summary>The seller as the screen names him.</summary>
        public class Vendeur
        {
            public long No_Vendeur;
            public int Code_Vendeur;
            public string NomPrenom = "";
        }

        public Vendeur MetierVendeur = new Vendeur();
        public int NombreLignes;
        public int NombreArticles;
        public decimal Total;
        public decimal Regle;
        public decimal Reste;

        internal static Synthese De(MetierDebit Debit)
        {
            var v = Debit.GetVendeur() ?? new MetierDebit.Vendeur();
            var lignes = Debit.GetDetVtes();
            return new Synthese
            {
                MetierVendeur = new Vendeur { No_Vendeur = v.No_Vendeur, Code_Vendeur = v.Code_Vendeur, NomPrenom = ((v.Nom ?? "") + " " + (v.Prenom ?? "")).Trim() },
                NombreLignes = lignes.Count,
                NombreArticles = lignes.Sum(d => d.QT_Vte),
                Total = Debit.GetTotalDetail(),
                Regle = Debit.GetTotalReg(),
                Reste = Debit.GetRenduMonnaies(),
            };
        }
    }
}
