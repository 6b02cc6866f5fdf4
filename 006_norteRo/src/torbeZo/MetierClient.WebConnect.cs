using System.ComponentModel;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace torbeZo
{
    /// <summary>
    /// A customer as the partner APIs reach it: a member (table membre).
    /// </summary>
    public partial class MetierClient : MetierMembre
    {
        /// <summary>The member of this number when it is live (not quarantined), else null.</summary>
        static long? NoMembreVivant(ContexteMetier ctx, long NoMembre)
        {
            long? no = null;
            ctx.SQLReader("SELECT no_membre FROM membre WHERE no_membre = {0} AND quarantaine = 0", r =>
            {
                if (r.DataReader.Read()) no = r.DataReader.GetInt64(0);
            }, NoMembre);
            return no;
        }

        /// <summary>
        /// The customer of a partner request, given by its number or by the partner's own reference
        /// (stored in membre.ident as "prefix-reference", the prefix of the partner's settings).
        /// </summary>
        [Description("Client identifié par son numéro ou par votre référence")]
        public class WebConnectClientMinimal : RepGestionSQL.AutoSql.IAutoSql
        {
            // Read as the customer of a voucher (MetierBon.WebConnectBonClient): the
            // reference is membre.ident without the partner's prefix (macro @@prefixKey).
            [Description("Numéro du client")]
            [RepGestionSQL.AutoSql.AutoSql("{membre}.no_membre", "Numéro du client")]
            public long? NoMembre;

            [Description("Votre référence du client")]
            [RepGestionSQL.AutoSql.AutoSql("(CASE WHEN '@@prefixKey' = '' THEN {membre}.ident WHEN SUBSTRING({membre}.ident, 1, LENGTH('@@prefixKey' || '-')) = '@@prefixKey' || '-' THEN SUBSTRING({membre}.ident, LENGTH('@@prefixKey' || '-') + 1) END)", "Votre référence du client")]
            public string RefExt;

            /// <summary>
            /// Number of the live member this reference names (null: none). The number, when given,
            /// comes first; else the reference under the partner's prefix.
            /// </summary>
            public long? GetNoMembre(ContexteMetier ctx, string prefixKey)
            {
                long? no = null;
                if (NoMembre != null) return NoMembreVivant(ctx, NoMembre.Value);
                if (string.IsNullOrWhiteSpace(RefExt)) return null;
                string ident = string.IsNullOrEmpty(prefixKey) ? RefExt.Trim() : prefixKey + "-" + RefExt.Trim();
                ctx.SQLReader("SELECT no_membre FROM membre WHERE ident = {0} AND quarantaine = 0 ORDER BY no_membre LIMIT 1", r =>
                {
                    if (r.DataReader.Read()) no = r.DataReader.GetInt64(0);
                }, ident);
                return no;
            }

            /// <summary>
            /// Same under the partner's settings; a customer outside the stores the partner may
            /// reach (cfg.NoMagasinsClients, when not empty) is not found.
            /// </summary>
            public long? GetNoMembre(ContexteMetier ctx, WebConnectConfig cfg)
            {
                long? no = GetNoMembre(ctx, cfg?.Prefix);
                if (no == null || cfg?.NoMagasinsClients == null || cfg.NoMagasinsClients.Count == 0) return no;
                long? noMagasin = null;
                ctx.SQLReader("SELECT f.no_magasin FROM membre AS m JOIN familleclient AS f USING(no_familleclient) WHERE m.no_membre = {0}", r =>
                {
                    if (r.DataReader.Read() && !r.DataReader.IsDBNull(0)) noMagasin = r.DataReader.GetInt64(0);
                }, no.Value);
                return noMagasin != null && cfg.NoMagasinsClients.Contains(noMagasin.Value) ? no : null;
            }

            /// <summary>
            /// The customer loaded (null: not found). prefixKey, when given, replaces the prefix of
            /// the settings.
            /// </summary>
            public MetierClient GetClient(ContexteMetier ctx, WebConnectConfig cfg, string prefixKey = null)
            {
                long? no = prefixKey == null ? GetNoMembre(ctx, cfg) : GetNoMembre(ctx, prefixKey);
                if (no == null) return null;
                var client = new MetierClient();
                client.Load(ctx, new ChampWhere("membre", "membre.no_membre = " + no.Value));
                return client;
            }

            public override string ToString() => NoMembre?.ToString() ?? RefExt ?? "";
        }
    }
}
