using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The information reference of a prepaid card (cp_carinforef): the outside terminal its
    /// holder follows it on (its address is printed on the card's receipt).
    /// </summary>
    public class MetierCPCarInfoRefQueryDispatcher
    {
        public long No_CP_CarInfoRef { get; private set; }
        public string Libelle { get; private set; } = "";
        public string TerminalUrl { get; private set; } = "";

        public MetierCPCarInfoRefQueryDispatcher(ContexteMetier ContexteMetier, long No_CP_CarInfoRef)
        {
            this.No_CP_CarInfoRef = No_CP_CarInfoRef;
            ContexteMetier.SQLReader("SELECT COALESCE(libelle, ''), COALESCE(terminal_url, '') FROM cp_carinforef WHERE no_cp_carinforef = {0} AND quarantaine = 0", d =>
            {
                if (!d.DataReader.Read()) return;
                Libelle = d.DataReader.GetString(0);
                TerminalUrl = d.DataReader.GetString(1);
            }, No_CP_CarInfoRef);
        }
    }
}
