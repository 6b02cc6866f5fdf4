using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;

namespace torbeZo
{
    public partial class MetierClient
    {
        /// <summary>
        /// Merges the customer NoFusionne into the customer NoConserve: every row of the base that
        /// points at NoFusionne (the tables keyed no_&lt;table&gt; that have a no_membre column: sales,
        /// vouchers, cards, addresses, mailings...) is pointed at NoConserve, the contact details
        /// NoConserve lacks (e-mail, phones) are taken from NoFusionne, and NoFusionne goes to
        /// quarantine. Everything is sent to the replicator as one operation.
        /// </summary>
        public static void FusionUnClient(ContexteMetier Contexte, long NoConserve, long NoFusionne)
        {
            if (NoConserve == NoFusionne) throw new ArgumentException("Un client ne peut pas être fusionné avec lui-même");

            List<string> tables = Contexte.SqlList<string>(
                "SELECT c.table_name FROM information_schema.columns AS c " +
                "JOIN information_schema.tables AS t ON (t.table_schema = c.table_schema AND t.table_name = c.table_name AND t.table_type = 'BASE TABLE') " +
                "JOIN information_schema.columns AS k ON (k.table_schema = c.table_schema AND k.table_name = c.table_name AND k.column_name = 'no_' || c.table_name) " +
                "WHERE c.table_schema = current_schema() AND c.column_name = 'no_membre' AND c.table_name <> 'membre' ORDER BY 1");

            Instructions instructions = new Instructions();
            foreach (string table in tables)
            {
                foreach (long no in Contexte.SqlList<long>("SELECT no_" + table + " FROM " + table + " WHERE no_membre = {0}", NoFusionne))
                {
                    InsUpdateMagic i = new InsUpdateMagic(table, new Field("no_membre", NoConserve), no);
                    instructions.Add(i);
                }
            }

            // Contact details: what the kept customer lacks comes from the merged one.
            List<Field> complements = new List<Field>();
            Contexte.SQLReader("SELECT COALESCE(c.mail, ''), COALESCE(f.mail, ''), COALESCE(c.tel1, ''), COALESCE(f.tel1, ''), COALESCE(c.tel2, ''), COALESCE(f.tel2, '') " +
                "FROM membre AS c, membre AS f WHERE c.no_membre = {0} AND f.no_membre = {1}", data =>
            {
                while (data.DataReader.Read())
                {
                    string[] noms = { "mail", "tel1", "tel2" };
                    for (int n = 0; n < noms.Length; n++)
                        if (data.DataReader.GetString(2 * n) == "" && data.DataReader.GetString(2 * n + 1) != "")
                            complements.Add(new Field(noms[n], data.DataReader.GetString(2 * n + 1)));
                }
            }, NoConserve, NoFusionne);
            if (complements.Count > 0) instructions.Add(new InsUpdateMagic("membre", complements, NoConserve));

            instructions.Add(new InsUpdateMagic("membre", new Field("quarantaine", 1), NoFusionne));
            Contexte.SendToReplicateur(instructions);
            Contexte.Logs.Info("Client {0} fusionné dans le client {1} ({2} tables)", NoFusionne, NoConserve, tables.Count);
        }
    }
}
