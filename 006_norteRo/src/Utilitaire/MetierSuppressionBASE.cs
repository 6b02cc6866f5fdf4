/*
 * Purges old data on a TLR context by sending delete and update instructions to the replicator.
 * Delete stops at once if any row of operations has flag 2. Otherwise it runs a fixed list of
 * purge passes, each wrapped in its own try/catch, so a failing table is logged as a warning and
 * the next one still runs. A row is only deleted once it has quarantaine = 1 and a reference date
 * at least one month old. QuarantaineTable sets that mark on barreent rows older than three
 * months, and SupBon removes expired bons of type 1 with no return date.
 */
using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepGestionBase.Replication;
using norteRo.Metier.Mouvement;
using norteRo.Utilitaire.Inventaires;
using norteRo.Metier.Client;

namespace norteRo.Utilitaire
{
    public class MetierSuppressionBASE
    {
        /// <summary>
        /// Precondition: IsTLR must be true, or the method returns without logging anything.
        /// </summary>
        public static void Delete(ContexteMetier ContexteMetier)
        {
            if (ContexteMetier.IsTLR == false)
                return;
            // Every message from the passes below is written inside the "SUP-BASE" log scope.
            using (ContexteMetier.UseLog("SUP-BASE"))
            {
                // A single nonzero count of operations rows with flag 2 postpones the whole purge,
                // and the logged text says so.
                if ((bool)ContexteMetier.SQLReader("SELECT Count(*) <> 0 FROM operations WHERE flag = 2"))
                {
                    ContexteMetier.Logs.Info("Toutes les opérations en différées ne sont pas traitées. La suppression des données inutiles en automatique est reporté de 24 h ou au prochain redémarrage");
                    return;
                }

                MetierSuppressionBASE mSupBase = new MetierSuppressionBASE();

                // Passes with no callback delete each selected row one by one through the
                // replicator.
                try { mSupBase.SupTableUnParUn(ContexteMetier, "entech", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                // Here each selected number goes to MetierEntrer.MasseDelete with the kind "cde",
                // in place of a single-row delete.
                try { mSupBase.SupTableUnParUn(ContexteMetier, "entcde", "t_lastmodif", (no) => { MetierEntrer.MasseDelete(ContexteMetier, "cde", no); }); } catch (Exception E) { ContexteMetier.Logs.Warning(E); }
                try { mSupBase.SupTableUnParUn(ContexteMetier, "entmvt", "t_lastmodif", (no) => { MetierEntrer.MasseDelete(ContexteMetier, "mvt", no); }); } catch (Exception E) { ContexteMetier.Logs.Warning(E); }
                try { mSupBase.SupTableUnParUn(ContexteMetier, "facture", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                // joins is passed as "", and the extra condition keeps only mvtent rows where no
                // mvtmagasin row is linked to a mvtmagasinfacture row.
                try { mSupBase.SupTableUnParUn(ContexteMetier, "mvtent", "t_lastmodif", (no) => { MetierMvt.MasseDelete(ContexteMetier, no); }, "", "and (SELECT count(*) FROM mvtmagasin INNER JOIN mvtmagasinfacture USING(no_mvtmagasin) WHERE mvtmagasin.no_mvtent = mvtent.no_mvtent) = 0"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "entmvtbar", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "entprixbar", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "entrecbar", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "enttrabar", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "soldeentete", "t_lastmodif", (no) => { MetierSolde.MasseDelete(ContexteMetier, no); }); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "invent", "t_lastmodif", (no) => { MetierInventaire.MasseDelete(ContexteMetier, no); }); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                // barreent is the only table marked for quarantine here, and the marking runs just
                // before its deletion pass.
                try { mSupBase.QuarantaineTable(ContexteMetier, "barreent", "t_lastmodif"); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "barreent", "t_lastmodif", (no) => { RepMetier.CMetier.DeleteMasseSQL(ContexteMetier, "barreent", no); }); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
                try { mSupBase.SupTableUnParUn(ContexteMetier, "mailing", "t_lastmodif", (no) => { MetierMailing.MasseDelete(ContexteMetier, no); }); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };

                // SupBon does not depend on the quarantaine column and runs last.
                try { mSupBase.SupBon(ContexteMetier); } catch (Exception E) { ContexteMetier.Logs.Warning(E); };
            }
        }

        /// <summary>
        /// Receives the no_ value of one selected row and deletes everything tied to it.
        /// </summary>
        private delegate void SupMultiligne(long no);

        /// <summary>
        /// Builds the query from the table name: for "facture" with "t_lastmodif" it reads SELECT
        /// no_facture FROM facture WHERE t_lastmodif &lt;= '&lt;now minus one month&gt;' and
        /// quarantaine = 1. joins and addcondition are inserted as given.
        /// </summary>
        private void SupTableUnParUn(ContexteMetier ContexteMetier, string table, string refdatetable, SupMultiligne supmultiligne = null, string joins = "", string addcondition = "")
        {
            foreach (long no in ContexteMetier.SqlList<long>(string.Format("SELECT no_{0} FROM {0} {3} WHERE {1} <= '{2}' and quarantaine = 1 {4}", table, refdatetable, StringSQL.FormatSQLDate(DateTime.Now.AddMonths(-1)), joins, addcondition)))
            {
                // Each row gets its own Instructions batch with Erreur set to false, sent at low
                // priority.
                if (supmultiligne == null)
                {
                    InstructionDelete i = new InstructionDelete(table, no.ToString());
                    i.Erreur = false;
                    Instructions instructions = new Instructions();
                    instructions.Add(i);
                    ContexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.Personnalized, null, false);
                }
                else
                {
                    // A callback that fails on one row is logged as a warning, and the loop goes
                    // on to the next number.
                    try
                    {
                        supmultiligne(no);
                    }
                    catch (Exception E)
                    {
                        ContexteMetier.Logs.Warning(E);
                    }
                }
            }
        }

        /// <summary>
        /// Selects rows whose reference date is at least three months old, whatever their current
        /// quarantaine value. It queues one InsUpdateMagic setting quarantaine = 1 for each, and
        /// sends them all in a single call.
        /// </summary>
        private void QuarantaineTable(ContexteMetier ContexteMetier, string table, string refdatetable, string joins = "", string addcondition = "")
        {
            Instructions instructions = new Instructions();
            foreach (long no in ContexteMetier.SqlList<long>(string.Format("SELECT no_{0} FROM {0} {3} WHERE {1} <= '{2}' {4}", table, refdatetable, StringSQL.FormatSQLDate(DateTime.Now.AddMonths(-3)), joins, addcondition)))
            {
                InsUpdateMagic i = new InsUpdateMagic(table, new Field("quarantaine", 1), no);
                i.Erreur = false;
                instructions.Add(i);
            }
            ContexteMetier.SendToReplicateur(200, instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.Personnalized, null, false);
        }

        /// <summary>
        /// Collects bons whose date_validite is at least twelve months old, with date_retour null
        /// and type_bon 1. The whole list is read before any instruction is built, and all deletes
        /// then go out in one replicator call.
        /// </summary>
        private void SupBon(ContexteMetier ContexteMetier)
        {
            string table = "bon";
            List<long> nobons = new List<long>();
            ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE date_validite <= '{1}' and date_retour is null and type_bon = {2}", table, StringSQL.FormatSQLDate(DateTime.Now.AddMonths(-12)), 1), (data) =>
            {
                nobons.Add(data.DataReader.GetInt64(0));
            });

            // The count is logged even when it is zero.
            ContexteMetier.Logs.Info("Suppression de {0} bons de remise périmés depuis le {1:d}", nobons.Count, StringSQL.FormatSQLDate(DateTime.Now.AddMonths(-12)));
            Instructions instructions = new Instructions();
            foreach (long no in nobons)
            {
                InstructionDelete i = new InstructionDelete(table, no.ToString());
                i.Erreur = false;
                instructions.Add(i);
            }
            ContexteMetier.SendToReplicateur(1000, instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.Personnalized, null, false);
        }
    }
}
