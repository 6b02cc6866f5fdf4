using System;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The loyalty card of a sale (carte) and its member (membre): identity printed on the receipt,
    /// validity and the card's counters (points, visits, total bought).
    /// </summary>
    public partial class MetierCarteClient
    {
        public long No_Carte { get; private set; }
        public long? No_Membre { get; private set; }
        public DateTime? DateValidite { get; private set; }
        public decimal Points { get; private set; }
        public int Passages { get; private set; }
        public decimal TotalVente { get; private set; }
        public decimal MontantCadeaux { get; private set; }
        string _Ident = "", _Nom = "", _Prenom = "";

        /// <summary>Reads the card and its member; null when the card does not exist.</summary>
        public static MetierCarteClient LoadFromCarte(ContexteMetier ContexteMetier, long No_Carte)
        {
            MetierCarteClient c = null;
            ContexteMetier.SQLReader("SELECT c.no_membre, c.date_validite, COALESCE(c.n_point, 0), COALESCE(c.total_passage, 0), COALESCE(c.total_vente, 0), COALESCE(c.montant_cadeaux, 0), m.ident, m.nom, m.prenom "
                + "FROM carte AS c LEFT JOIN membre AS m ON(m.no_membre = c.no_membre) WHERE c.no_carte = {0}", data =>
                {
                    if (!data.DataReader.Read()) return;
                    var r = data.DataReader;
                    c = new MetierCarteClient { No_Carte = No_Carte };
                    c.No_Membre = r.IsDBNull(0) ? (long?)null : Convert.ToInt64(r.GetValue(0));
                    c.DateValidite = r.IsDBNull(1) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(1));
                    c.Points = r.GetDecimal(2);
                    c.Passages = r.GetInt32(3);
                    c.TotalVente = r.GetDecimal(4);
                    c.MontantCadeaux = r.GetDecimal(5);
                    c._Ident = r.GetString(6) ?? "";
                    c._Nom = r.GetString(7) ?? "";
                    c._Prenom = r.GetString(8) ?? "";
                }, No_Carte);
            return c;
        }

        public bool IsMembre() => No_Membre != null;
        /// <summary>Title of the member (M., Mme...).</summary>
        public string GetMembreIdent() => _Ident;
        public string GetMembreNom() => _Nom;
        public string GetMembrePrenom() => _Prenom;

        /// <summary>A card without an end date, or whose end date is not before the day, is valid.</summary>
        public bool IsValide(DateTime Jour) => DateValidite == null || DateValidite.Value.Date >= Jour.Date;
    }
}
