/*
 * Cron task that runs the automatic SMS mailing once for each day not yet processed. It starts on
 * the day after the last error-free run, or on today when TypeFiltre is 0, and never starts after
 * today. For each day it resets the options, labels the mailing, sets that day as the expedition
 * date and saves it, then records the day as done. It stops at the first day that reports Erreur.
 * One coded exception is turned into the output message; any other exception is rethrown.
 */
using logger;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System;
using System.Data.Common;
using TemplateObjet.API;

namespace norteRo.Utilitaire
{
    public class TacheCronSMSAuto : CronTacheWithArgs<SMSAutoOptions>
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            Flags |= CronTabOptions.NoHmosClear; // demande à là fonction qui l ' appelle de ne pas effacer les journaux
            OutArgs.IsError = false;
            DateTime lastDateOk = LastExecutionWithoutError;
            // A last-success value before the fixed cutoff is replaced by now, so the start is
            // clamped to today further down.
            if (lastDateOk < new DateTime(2020, 1, 1))
            {
                lastDateOk = DateTime.Now;
            }

            // Example: last success three days ago makes the loop cover the two missed days and
            // today.
            DateTime toDtRepport = lastDateOk.AddDays(1).Date;
            
            if (_Configuration.TypeFiltre == 0)
            {
                toDtRepport = DateTime.Now.Date;
            }
            if (toDtRepport.Date > DateTime.Now.Date)
            {
                toDtRepport = DateTime.Now.Date; // Valeur Standard si bug
            }

            using (var log = ctx.UseLog("SMS", true))
            {
                try
                {
                    DateTime iDate;
                    // The do-while always runs at least once, and a clamped start means today is
                    // processed. Each day gets a new mailing through ForceNew.
                    do
                    {
                        _Configuration.ForceNew();
                        _Configuration.SetMailingLibelle(Libelle + " Généré le " + DateTime.Now.ToString("g"));
                        _Configuration.SetMailingDateExp(toDtRepport);
                        _Configuration.Sauvegarde(ctx);

                        // The |= keeps an error once set, and the loop stops before that day is
                        // recorded as done.
                        OutArgs.IsError |= _Configuration.Erreur;
                        if (OutArgs.IsError)
                        {
                            break;
                        }

                        // Only days that finished without Erreur move the restart point forward.
                        LastExecutionWithoutError = toDtRepport;

                        toDtRepport = toDtRepport.AddDays(1).Date;
                        iDate = toDtRepport;
                    }
                    while (iDate <= DateTime.Now.Date);  // S'execute le jours meme Nb jours =0

                    if (OutArgs.IsError)
                    {
                       OutArgs.Message = LoadResources.LoadPack.Translate("Une information importante figure dans le journal\n") + SUlogInfo.GetLien(ctx.Logs);
                    }
                }
                catch (Exception e)
                {
                    // Only this coded error is turned into a message built from its title, cause
                    // and solution; any other exception is rethrown.
                    UEG_Exception x = UEG_Exception.SearchFirstMatchingException(e, 33554600);
                    if (x != null)
                    {
                        OutArgs.Message = x.UError.Titre + "\n\n" + x.UError.Cause + "\n\n" + x.UError.Solution;
                        OutArgs.IsError = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
