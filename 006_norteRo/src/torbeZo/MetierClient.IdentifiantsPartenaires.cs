using System.ComponentModel;
using RepGestionBase;
using RepGestionSQL.AutoSql;

namespace torbeZo
{
    public partial class MetierClient
    {
        /// <summary>
        /// The customer of a Freepry request: its number, or the Freepry member id (idm), kept in
        /// cachemembre under the partner's prefix (as MetierFreepry finds its customers).
        /// </summary>
        [Description("Client identifié par son numéro ou par son identifiant Freepry")]
        public class FreepryClientId
        {
            [Description("Numéro du client")]
            public long? NoMembre;

            [Description("Identifiant Freepry du client")]
            public string RefExt;

            /// <summary>Number of the live member named (null: none); the number, when given, comes first.</summary>
            public long? GetNoMembre(ContexteMetier ctx, string prefixKey)
            {
                long? no = null;
                if (NoMembre != null) return NoMembreVivant(ctx, NoMembre.Value);
                if (string.IsNullOrWhiteSpace(RefExt)) return null;
                ctx.SQLReader("SELECT c.no_membre FROM cachemembre AS c JOIN membre AS m ON (m.no_membre = c.no_membre) WHERE c.prefix = {0} AND c.cle = {1} AND c.quarantaine = 0 AND m.quarantaine = 0 ORDER BY c.no_cachemembre LIMIT 1", r =>
                {
                    if (r.DataReader.Read()) no = r.DataReader.GetInt64(0);
                }, prefixKey ?? "", RefExt.Trim());
                return no;
            }

            public override string ToString() => NoMembre?.ToString() ?? RefExt ?? "";
        }

        /// <summary>
        /// The customer of a voucher as Freepry reads it: its number and its Freepry id (read in
        /// cachemembre under the prefix of the request, macro @@prefixKey).
        /// </summary>
        public class FreepryClientMinimal : IAutoSql
        {
            [AutoSqlAttribute(@"{membre}.no_membre", "Numéro du client")] public long? NoMembre;
            [AutoSqlAttribute(@"(SELECT cm.cle FROM cachemembre AS cm WHERE cm.no_membre = {membre}.no_membre AND cm.prefix = '@@prefixKey' AND cm.quarantaine = 0 ORDER BY cm.no_cachemembre LIMIT 1)", "Identifiant Freepry du client")] public string RefExt;
        }

        /// <summary>
        /// The customer of a partner request given by its number or the partner's reference (the
        /// same look-up as WebConnectClientMinimal).
        /// </summary>
        [Description("Client identifié par son numéro ou par votre référence")]
        public class WebConnectClientId : WebConnectClientMinimal
        {
        }
    }
}
