using System;
using RepGestionBase;
using RepGestionBase.Replication;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// Une tâche planifiée : Run fait le travail dans un contexte du réplicateur et rend son
    /// message (OutArgs). L'hôte (écran des tâches, --tache, démon) l'exécute par Execute.
    /// </summary>
    public abstract partial class CronTache
    {
        /// <summary>
        /// Résultat d'une exécution : erreur ou non, message montré à l'utilisateur.
        /// </summary>
        public partial class CronTacheRunOutArgs
        {
            public bool IsError;

            public string Message = "";
        }

        /// <summary>
        /// Libellé de la tâche (celui de son entrée PluginCronTache).
        /// </summary>
        public string Libelle = "";

        /// <summary>
        /// Profil pour lequel la tâche tourne.
        /// </summary>
        public long NoProfil = 16384;

        /// <summary>
        /// Numéro de la tâche (ligne de crontache).
        /// </summary>
        public long NoTache;

        /// <summary>
        /// Fin de la dernière exécution sans erreur (la tâche peut l'avancer elle-même) ;
        /// JamaisExecutee pour une tâche jamais exécutée (les appelants en retranchent des jours).
        /// </summary>
        public DateTime LastExecutionWithoutError = JamaisExecutee;

        /// <summary>Dernière exécution d'une tâche jamais exécutée (1er janvier 1900).</summary>
        public static readonly DateTime JamaisExecutee = new DateTime(1900, 1, 1);

        /// <summary>
        /// Options de l'exécution en cours.
        /// </summary>
        public CronTabOptions Flags;

        /// <summary>
        /// Le travail de la tâche.
        /// </summary>
        protected abstract void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs);

        /// <summary>
        /// Reçoit les arguments gardés de la tâche (texte, XML pour CronTacheWithArgs).
        /// </summary>
        public virtual void SetArgs(string Args) { }

        /// <summary>
        /// Exécute la tâche ; une exception devient un résultat en erreur avec son message.
        /// </summary>
        public CronTacheRunOutArgs Execute(ContexteReplicateur ctx)
        {
            var o = new CronTacheRunOutArgs();
            Flags = CronTabOptions.None;
            try
            {
                Run(ctx, o);
            }
            catch (Exception e)
            {
                o.IsError = true;
                if (string.IsNullOrEmpty(o.Message)) o.Message = e.Message;
                else o.Message += Environment.NewLine + e.Message;
                try { ctx.Logs.Error(e, "{0}", e.Message); } catch { }
            }
            return o;
        }

        /// <summary>
        /// Date de référence gardée sous ce nom (DateTime.MinValue si aucune ; Maintenant : la
        /// date actuelle quand aucune n'est gardée).
        /// </summary>
        public static DateTime GetDateRef(ContexteMetier Contexte, string Nom, bool Maintenant)
        {
            var l = Contexte.SqlList<DateTime>("SELECT date_ref FROM crondateref WHERE nom = {0}", Nom);
            if (l.Count > 0) return l[0];
            return Maintenant ? DateTime.UtcNow : DateTime.MinValue;
        }

        /// <summary>
        /// Garde la date de référence sous ce nom.
        /// </summary>
        public static void InserDateRef(ContexteMetier Contexte, string Nom, DateTime Date)
        {
            Contexte.SendToReplicateur(new InstInsertToUpdateMagic("crondateref", new[] { "nom" }, new[] { new Field("nom", Nom), new Field("date_ref", Date) }));
        }
    }
}
