using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Update of a store given by its number or its magic number (as InsUpdateMagic); the copies
    /// of its company's name and currency's symbol (t_nomsociete, t_symbole) follow.
    /// </summary>
    public partial class InstUpdateMagasin : InsUpdateMagic
    {
        public InstUpdateMagasin(IEnumerable<Field> Fields, MagicNumber No_Magasin) : base("magasin", Fields, No_Magasin) { }

        public InstUpdateMagasin(IEnumerable<Field> Fields, string No_Magasin) : base("magasin", Fields, No_Magasin) { }

        public override void Appliquer(ExecutionReplication X)
        {
            base.Appliquer(X);
            Copies(X, Where);
        }

        /// <summary>Fills t_nomsociete and t_symbole of the store of key No from its company and currency.</summary>
        internal static void Copies(ExecutionReplication X, object No)
        {
            if (No == null || !X.Schema.ExisteColonne("magasin", "t_nomsociete")) return;
            using (var cmd = X.Commande(""))
            {
                cmd.CommandText = "UPDATE magasin SET t_nomsociete = (SELECT s.nom FROM societe AS s WHERE s.no_societe = magasin.no_societe), "
                    + "t_symbole = (SELECT m.symbole FROM monnaies AS m WHERE m.no_monnaies = magasin.no_monnaies) WHERE " + X.ConditionCle(cmd, "magasin", No);
                X.Execute(cmd);
            }
        }
    }
}
