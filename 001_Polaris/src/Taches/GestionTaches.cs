using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using PlugIns;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire;
using TemplateObjet;
using TemplateObjet.API;

namespace Polaris.Taches
{
    /// <summary>
    /// Les tâches planifiées des plug-ins (PluginCronTache) : arguments gardés dans crontache,
    /// exécution par le libellé (écran des tâches, --tache, démon) avec le message de résultat
    /// gardé ; traitements MAJ par leur nom (--maj).
    /// </summary>
    public static class GestionTaches
    {
        static ContexteReplicateur Contexte(RepEnvironment Environnement) => new ContexteReplicateur(new ProgressTraitment(), Environnement ?? RepEnvironment.Current);

        public static PluginCronTache Trouver(string Libelle)
        {
            var t = PluginTaches.FindCronTache(Libelle);
            if (t == null) throw new ArgumentException(LoadResources.LoadPack.StringFormat("Tâche inconnue : {0}", Libelle));
            return t;
        }

        /// <summary>
        /// Arguments gardés de la tâche ("" si aucun).
        /// </summary>
        public static string LireArgs(RepEnvironment Environnement, string Libelle)
        {
            using (var ctx = Contexte(Environnement))
                return ctx.SqlList<string>("SELECT args FROM crontache WHERE libelle = {0}", Libelle).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Profil de la tâche (16384 par défaut).
        /// </summary>
        public static long LireProfil(RepEnvironment Environnement, string Libelle)
        {
            using (var ctx = Contexte(Environnement))
            {
                var l = ctx.SqlList<long>("SELECT no_profil FROM crontache WHERE libelle = {0}", Libelle);
                return l.Count > 0 ? l[0] : 16384;
            }
        }

        /// <summary>
        /// Garde les arguments de la tâche.
        /// </summary>
        public static void EnregistrerArgs(RepEnvironment Environnement, string Libelle, string Args, long NoProfil = 16384)
        {
            using (var ctx = Contexte(Environnement))
                ctx.SendToReplicateur(new InstInsertToUpdateMagic("crontache", new[] { "libelle" },
                    new[] { new Field("libelle", Libelle), new Field("args", Args ?? ""), new Field("no_profil", NoProfil) }));
        }

        /// <summary>
        /// Planification de la tâche : active, toutes les combien d'heures (0 : à chaque tour du
        /// démon), prochaine exécution (null : au prochain tour). Une tâche sans ligne : active, 24 h.
        /// </summary>
        public static Tuple<bool, int, DateTime?> LirePlanification(RepEnvironment Environnement, string Libelle)
        {
            var res = Tuple.Create(true, 24, (DateTime?)null);
            using (var ctx = Contexte(Environnement))
                ctx.SQLReader("SELECT actif, periodicite, prochaine_execution FROM crontache WHERE libelle = {0}", data =>
                {
                    if (data.DataReader.Read())
                        res = Tuple.Create(data.DataReader.GetBoolean(0), data.DataReader.GetInt32(1), data.DataReader.IsDBNull(2) ? (DateTime?)null : data.DataReader.GetDateTime(2));
                }, Libelle);
            return res;
        }

        /// <summary>
        /// Garde la planification de la tâche.
        /// </summary>
        public static void EnregistrerPlanification(RepEnvironment Environnement, string Libelle, bool Actif, int Periodicite, DateTime? Prochaine)
        {
            using (var ctx = Contexte(Environnement))
                ctx.SendToReplicateur(new InstInsertToUpdateMagic("crontache", new[] { "libelle" }, new[] { new Field("libelle", Libelle),
                    new Field("actif", Actif), new Field("periodicite", Periodicite), new Field("prochaine_execution", Prochaine ?? (object)Field.Nil) }));
        }

        /// <summary>
        /// Exécute la tâche de ce libellé avec ses arguments gardés ; le résultat (erreur,
        /// message, date) est gardé dans crontache.
        /// </summary>
        public static CronTache.CronTacheRunOutArgs Executer(RepEnvironment Environnement, string Libelle)
        {
            PluginCronTache entree = Trouver(Libelle);
            CronTache tache = entree.CreateTache();
            CronTache.CronTacheRunOutArgs res;
            using (var ctx = Contexte(Environnement))
            {
                var ligne = new List<object[]>();
                ctx.SQLReader("SELECT no_crontache, args, no_profil, derniere_execution_ok FROM crontache WHERE libelle = {0}", data =>
                {
                    while (data.DataReader.Read())
                        ligne.Add(new object[] { data.DataReader.GetValue(0), data.DataReader.GetValue(1), data.DataReader.GetValue(2), data.DataReader.GetValue(3) });
                }, Libelle);
                if (ligne.Count > 0)
                {
                    tache.NoTache = Convert.ToInt64(ligne[0][0]);
                    tache.NoProfil = Convert.ToInt64(ligne[0][2]);
                    if (ligne[0][3] is DateTime d) tache.LastExecutionWithoutError = d;
                }
                try
                {
                    tache.SetArgs(ligne.Count > 0 ? Convert.ToString(ligne[0][1]) : "");
                    using (ctx.UseLog(Libelle))
                        res = tache.Execute(ctx);
                }
                catch (Exception e)
                {
                    res = new CronTache.CronTacheRunOutArgs { IsError = true, Message = e.Message };
                }
                var champs = new List<Field>
                {
                    new Field("libelle", Libelle),
                    new Field("derniere_execution", DateTime.Now),
                    new Field("erreur", res.IsError),
                    new Field("message", res.Message ?? ""),
                };
                if (!res.IsError)
                    champs.Add(new Field("derniere_execution_ok", tache.LastExecutionWithoutError > CronTache.JamaisExecutee && tache.LastExecutionWithoutError > (ligne.Count > 0 && ligne[0][3] is DateTime d0 ? d0 : DateTime.MinValue) ? tache.LastExecutionWithoutError : DateTime.Now));
                ctx.SendToReplicateur(new InstInsertToUpdateMagic("crontache", new[] { "libelle" }, champs));
            }
            return res;
        }

        /// <summary>
        /// Lance le traitement MAJ de ce nom avec sa chaîne de paramètres.
        /// </summary>
        public static ULogInfo ExecuterMAJ(RepEnvironment Environnement, string Nom, string Args)
        {
            var entree = PluginTaches.FindMAJTraitment(Nom);
            if (entree == null) throw new ArgumentException(LoadResources.LoadPack.StringFormat("Traitement inconnu : {0}", Nom));
            using (var ctx = Contexte(Environnement))
            using (ctx.UseLog(Nom))
                return entree.CreateTraitment().Execute(ctx, Args);
        }

        /// <summary>
        /// Un tour du démon : chaque tâche active gardée dans crontache dont la prochaine exécution
        /// est atteinte (elle avance ensuite de sa périodicité au-delà de maintenant), puis chaque
        /// traitement périodique inscrit. Rend (nom, erreur, message) de chacun.
        /// </summary>
        public static List<Tuple<string, bool, string>> PassageDemon(RepEnvironment Environnement)
        {
            var res = new List<Tuple<string, bool, string>>();
            List<string> actives;
            DateTime maintenant = DateTime.Now;
            using (var ctx = Contexte(Environnement))
                actives = ctx.SqlList<string>("SELECT libelle FROM crontache WHERE actif AND (prochaine_execution IS NULL OR prochaine_execution <= {0}) ORDER BY no_crontache", maintenant);
            foreach (string l in actives)
            {
                if (PluginTaches.FindCronTache(l) == null) continue;
                var p = LirePlanification(Environnement, l);
                DateTime? suivante = p.Item2 > 0 ? p.Item3 ?? maintenant : (DateTime?)null;
                while (suivante <= maintenant) suivante = suivante.Value.AddHours(p.Item2);
                EnregistrerPlanification(Environnement, l, p.Item1, p.Item2, suivante);
                var r = Executer(Environnement, l);
                res.Add(Tuple.Create(l, r.IsError, r.Message ?? ""));
            }
            foreach (var t in TraitementsPeriodiques.Liste)
            {
                try
                {
                    using (var ctx = Contexte(Environnement))
                    using (ctx.UseLog(t.Key))
                        t.Value(ctx);
                    res.Add(Tuple.Create(t.Key, false, ""));
                }
                catch (Exception e)
                {
                    ULog.AppLog.Error(e, "{0}", t.Key);
                    res.Add(Tuple.Create(t.Key, true, e.Message));
                }
            }
            return res;
        }
    }
}
