using RepGestionBase;
using System;
using TemplateObjet;
using LoadResources;
using ralrifen_Systeme.Utilitaire;
using norteRo.Metier.Mouvement;
using TemplateObjet.API;

namespace norteRo.Utilitaire
{
    // Mise à jour des PA temporel du stock
    public class ParametrePATemporel : SerializableXml<ParametrePATemporel>
    {
        /// <summary>
        /// Options read by MetierPATemporel.Calcul through _Configuration; recalculRF is on by
        /// default, the others off.
        /// </summary>
        public bool recalculRF = true;
        public bool reclaculTransfertFull = false;
        public bool modifFinExercice = false;
        public bool calDoublemonnaies = false;
    }

    // Appel de la tâche de mise à jour des PA temporel
    public class TacheCronPATemporel : CronTacheWithArgs<ParametrePATemporel>
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {

            OutArgs.IsError = false;

            // Casting with as gives null for any other context type, and the calls below need a
            // ContexteMetier.
            ContexteMetier context = ctx as ContexteMetier;

            try
            {
                using (context.UseLog("PA-Temp"))
                {
                    // Date de référence pour les prix de revient temporel
                    DateTime dateRef = CronTache.GetDateRef(context, "PATemporel", false);
                    // Date actuel moins 1h pour ne rien rater
                    DateTime newDate = DateTime.UtcNow.AddHours(-1);
                    // Calcul suivant nouveau PA (Dans MetierPATemporel.cs = Calculs)
                    MetierPATemporel.Calcul(ctx, _Configuration, dateRef);
                    // Enregistrement de la tache terminée
                    CronTache.InserDateRef(context, "PATemporel", newDate);
                    // The message links to this run's log so the details of the calculation can be
                    // checked.
                    OutArgs.Message = LoadPack.StringFormat("Traitement des calculs du PA ! : " + SUlogInfo.GetUlogInfo(context.Logs).GetLien());
                }
            }
            catch (Exception E)
            {
                // The failure message and flag are set first because the rethrow leaves Run; since
                // the reference date is saved only after Calcul succeeds, a failed run is
                // recalculated from the same dateRef next time.
                OutArgs.IsError = true;
                OutArgs.Message = LoadPack.StringFormat("Traitement des calculs du PA avec des erreurs ! : " + SUlogInfo.GetUlogInfo(context.Logs).GetLien());
                throw E;
            }
        }
    }
}
