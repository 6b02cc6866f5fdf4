/*
 * Scheduled task that produces an HTML report. It writes a greeting, a notice paragraph and a
 * heading, then lets MetierEntrer.AjustementDefectueux append the generated stock-correction bons
 * to the same StringBuilder. It then adds a signature and returns the whole text in
 * OutArgs.Message.
 */
using RepGestionBase;
using System;
using System.Text;
using TemplateObjet;
using LoadResources;
using ralrifen_Systeme.Utilitaire;
using norteRo.Metier.Mouvement;

namespace norteRo.Utilitaire
{
    /// <summary>
    /// Has no fields, so the task reads no settings.
    /// </summary>
    public class ParametreDefectueux : SerializableXml<ParametreDefectueux>
    {
    }

    public class TacheCronGDefectueux : CronTacheWithArgs<ParametreDefectueux>
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            // IsError starts false and is set to true only when an exception escapes. The
            // exception is then rethrown and Message is left unset.
            OutArgs.IsError = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<p class=\"hello\">");
                sb.AppendLine(LoadPack.Translate("Bonjour,"));
                sb.AppendLine("</p>");
                sb.AppendLine("<p>");
                sb.AppendLine(LoadPack.StringFormat("Vous recevez ce message car vous êtes marqué comme étant le destinataire d'une tâche automatisée {0} consistant à produire un export de données.", LoadPack.ProductName));
                sb.AppendLine("</p>");

                sb.AppendLine(LoadPack.Translate("Voici la liste des bons de corrections de stock générés"));
                // Must run between the heading and the closing paragraphs, since it writes into
                // the shared builder.
                MetierEntrer.AjustementDefectueux(ctx, sb);
                sb.AppendLine("<p>");
                sb.AppendLine("</p>");
                sb.AppendLine("<p class=\"sign\">");
                sb.AppendLine(LoadPack.Translate("Le robot de tâches automatisées."));
                sb.AppendLine("</p>");
                OutArgs.Message = sb.ToString();
            }
            catch (Exception E)
            {
                OutArgs.IsError = true;
                throw E;
            }
        }
    }
}
