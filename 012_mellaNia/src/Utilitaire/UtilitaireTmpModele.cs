/*
 * Imports models that wait as JSON in the tmpmodele table, then marks them as done and mails an
 * alert when creation fails. Traitement reads the dated rows oldest first and leaves rows younger
 * than one minute for a later run. For each other row it builds the model and queues two
 * replicator updates: one clears the pending date, the other stores the error text. A summary
 * message is built at the end, and only creation errors trigger a mail to the profiles subscribed
 * to synchronisation-error alerts. The return value says whether any pending row was read, not
 * whether all rows succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LoadResources;
using ralrifen_Systeme.IMail;
using static ralrifen_Systeme.Utilitaire.CronTache;
using static RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.SystemCaches;

namespace mellaNia.Utilitaire
{
    public class UtilitaireTmpModele
    {
        public UtilitaireTmpModele()
        {
        }

        /// <summary>
        /// Traitement de l'importation des modèles temporaires.
        /// </summary>
        public static bool Traitement(ContexteReplicateur ctx)
        {
            // This object only carries IsError, Message and Attachments inside this method and is
            // never returned.
            CronTacheRunOutArgs modeles = new CronTacheRunOutArgs();
            modeles.IsError = false;
            // cpt counts every row old enough to be handled, including rows with empty JSON, while
            // cpterreur counts only failed creations.
            int cpt = 0;
            int cpterreur = 0;

            // test turns true on the first row read, even one skipped for age, and becomes the
            // return value.
            bool test = false;

            // The log scope and the connection are disposed before the mail is built. The mail
            // code below therefore only uses ctx.
            using (ctx.UseLog("Importation TmpModele", true))
            using (ContexteMetier cn = ctx.GetNewConnexion())
            {
                cn.SQLReader("SELECT no_tmpmodele, datemodele, modele  FROM tmpmodele WHERE datemodele is not null ORDER BY datemodele", data =>
                {
                    test = true;
                    int no_tmpmodele = data.DataReader.GetInt32(0);
                    DateTime dt = data.DataReader.GetDateTime(1);
                    // A row stamped 45 seconds ago is passed over untouched and picked up by a
                    // later run; at 61 seconds it is handled.
                    if ((DateTime.Now - dt).TotalSeconds > 60)
                    {
                        string Modele = data.DataReader.GetString(2);
                        string erreur = string.Empty;
                        cpt++;
                        // An empty model only logs a warning. erreur stays empty, IsError is not
                        // set, and the row is still cleared below.
                        if (string.IsNullOrEmpty(Modele))
                        {
                            ctx.Logs.Warning($"Impossible de lire les informations modèles : {no_tmpmodele}");
                        }
                        else
                        {
                            var im = Importateur.IModeleNew.StructureModele.LoadFromJSON(Modele);
                            erreur = Importateur.IModeleNew.CreationModele(ctx, im, true);
                            // A null or empty result counts as success, and anything else is
                            // logged and counted as an error.
                            if (erreur != "" && erreur != null)
                            {
                                ctx.Logs.Warning($"{im.Code_Modele}-{im?.Niveau1?.LibellePolaris}-{im?.Niveau2?.LibellePolaris}-{im?.Niveau3?.LibellePolaris}-{im?.Niveau4?.LibellePolaris}-{no_tmpmodele}");
                                ctx.Logs.Warning(erreur);
                                modeles.IsError = true;
                                cpterreur++;
                            }
                        }
                        // The clear applies only while datemodele is at most the read date plus
                        // one second. A row read at 10:00:00 and restamped at 10:00:05 stays
                        // pending for the next run.
                        ctx.SendToReplicateur(new InsUpdateConditionMagic("tmpmodele",
                            new Field[] { new Field("datemodele", "%nil%"),
                            new Field("auto_importation", false) },
                            $"no_tmpmodele = {no_tmpmodele} and datemodele <= '{RepCommon.StringSQL.FormatSQLDateTime(dt.AddSeconds(1))}'"), RepPriorities.Normal, JobTypes.Sequentiel);
                        // This update runs for every handled row, so success writes an empty error
                        // text over any earlier one.
                        ctx.SendToReplicateur(new InsUpdateMagic("tmpmodele", new Field[] { new Field("erreur", erreur) }, no_tmpmodele), RepPriorities.Normal, JobTypes.Standard);

                    }
                });
            }

            modeles.Message = $"Traitement de l'importation des modèles temporaires terminé. {cpt} modèles traités dont {cpterreur} en erreur";


            // Only failed creations reach this mail; empty-JSON warnings do not.
            if (modeles.IsError)
            {
                StringBuilder html = new StringBuilder();
                html.AppendLine("<p class=\"salutations\">");
                html.AppendLine(LoadPack.Translate("Bonjour,"));
                html.AppendLine("</p>");

                html.AppendLine("<p>");
                html.AppendLine(LoadPack.Translate(
                    "Vous recevez ce message pour vous prévenir que conformément à votre demande, l'importation des modèles du showrrom"));
                html.AppendLine("</p>");

                html.AppendLine(LoadPack.Translate(
                    "La tâche a renvoyé les erreurs visible dans le journal suivant :"));
                html.AppendLine("</p>");
                html.AppendLine("<code>");
                html.AppendLine(modeles.Message.Replace("\n", "<br/>"));
                html.AppendLine("</code>");
                html.AppendLine("<p>");
                // Adds a link to the log opened for this run.
                html.AppendLine(SUlogInfo.GetLien(ctx.Logs));
                html.AppendLine("</p>");
                html.AppendLine();

                UMessage envoieMail = new UMessage(); List<string> profils = new List<string>();
                // Each returned value is looked up with GetByNo in the system cache, and the
                // recipients are the profile names.
                foreach (string nomprofil in MetierMsg.GetProfilsForSystemAlert(ctx, TypeInfoSyst.SyhronisationsErreurs, new List<string>()))
                    profils.Add(ctx.UserParams.SystemCache.Profils.GetByNo(nomprofil).Nom);

                envoieMail.AddRecipients(profils.ToArray());
                envoieMail.BigBody = html.ToString();

                envoieMail.Subject = LoadPack.StringFormat("Tâche «Importation TmpModele» finie !");
                envoieMail.SmallBody = string.Format("Bjr, la tâche automatisée 'Importation TmpModele'" +
                    $" ne s'est pas exécutée correctement et a renvoyé des erreurs !");

                if (modeles.Attachments != null)
                    foreach (UMessageAttachment attachment in modeles.Attachments)
                        envoieMail.AddAttachment(attachment);

                envoieMail.SendNow(ctx, "Tâches automatisées");
            }
            // true whenever the query returned at least one row, whatever the outcome of the
            // import.
            return test;
        }
    }
}
