using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// What the receipts of prepaid cards read of one card: its code, the label of its kind and
    /// the name of its holder (the member it is sold to).
    /// </summary>
    public class MetierCPCarQueryDispatcher
    {
        public long No_CP_Carte { get; private set; }
        public string Code { get; private set; } = "";
        public string LibelleParam { get; private set; } = "";
        public string NomPorteur { get; private set; } = "";

        public MetierCPCarQueryDispatcher(ContexteMetier ContexteMetier, long No_CP_Carte)
        {
            this.No_CP_Carte = No_CP_Carte;
            ContexteMetier.SQLReader("SELECT COALESCE(NULLIF(cp.code, ''), co.code, ''), COALESCE(p.libelle, ''), "
                + "TRIM(COALESCE(m.prenom, '') || ' ' || COALESCE(m.nom, '')) "
                + "FROM cp_carte AS cp LEFT JOIN code AS co ON(co.no_code = cp.no_code) LEFT JOIN cp_param AS p ON(p.no_cp_param = cp.no_cp_param) "
                + "LEFT JOIN membre AS m ON(m.no_membre = cp.no_membre) WHERE cp.no_cp_carte = {0}", d =>
                {
                    var r = d.DataReader;
                    if (!r.Read()) return;
                    Code = r.GetString(0);
                    LibelleParam = r.GetString(1);
                    NomPorteur = r.GetString(2);
                }, No_CP_Carte);
        }

        /// <summary>
        /// The name printed at the top of the card's receipt: its holder's, else the label of its
        /// kind, else the designation of the card as printed.
        /// </summary>
        public string GetNom(MetierDebit.CartePrepayeZ CartePrepaye)
        {
            if (NomPorteur != "")
                return NomPorteur;
            if (LibelleParam != "")
                return LibelleParam;
            return CartePrepaye == null ? "" : CartePrepaye.Designation ?? "";
        }
    }
}
