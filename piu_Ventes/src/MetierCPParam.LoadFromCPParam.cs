using RepGestionBase;

namespace piu_Ventes
{
    public partial class MetierCPParam
    {
        /// <summary>Selling a card of this kind asks for its holder's details (cp_param.donnerutilisateur).</summary>
        public bool IsDonnerUtilisateur { get; internal set; }

        /// <summary>Reads a kind of prepaid card (an empty kind when it does not exist).</summary>
        public static MetierCPParam LoadFromCPParam(ContexteMetier ContexteMetier, long No_CP_Param)
        {
            var p = new MetierCPParam();
            ContexteMetier.SQLReader("SELECT COALESCE(libelle, ''), rechargeable, valeurmax, maxvalue, donnerutilisateur FROM cp_param WHERE no_cp_param = {0}", d =>
            {
                var r = d.DataReader;
                if (!r.Read()) return;
                p.No_CP_Param = No_CP_Param;
                p.Libelle = r.GetString(0);
                p.OptionCP.Rechargeable = r.GetBoolean(1);
                p.OptionCP.ValeurMax = r.GetBoolean(2);
                p.OptionCP.MaxValue = r.GetDecimal(3);
                p.IsDonnerUtilisateur = r.GetBoolean(4);
            }, No_CP_Param);
            return p;
        }
    }
}
