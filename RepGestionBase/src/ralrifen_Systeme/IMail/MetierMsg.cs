using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using System.Text;
using RepGestionBase;

namespace ralrifen_Systeme.IMail
{
    /// <summary>
    /// A message the program sends by itself (stock alerts...): built line by line, then sent by
    /// e-mail (SystemSend) to the profiles subscribed to its list of system information
    /// (profil_infosyst), at their address profil.mail, through the mail server of the settings
    /// smtp.host / smtp.port / smtp.from (appSettings of Polaris.exe.config, or POLARIS_SMTP_HOST /
    /// _PORT / _FROM).
    /// </summary>
    public partial class MetierMsg
    {
        public readonly string Expediteur;

        public readonly string Sujet;

        readonly StringBuilder _Corps = new StringBuilder();

        public MetierMsg(string Expediteur, string Sujet)
        {
            this.Expediteur = Expediteur ?? "";
            this.Sujet = Sujet ?? "";
        }

        public string Corps => _Corps.ToString();

        public void AppendLine(string Ligne)
        {
            _Corps.AppendLine(Ligne);
        }

        /// <summary>
        /// Numbers of the profiles subscribed to that list, except those already given in Exclus.
        /// </summary>
        public static List<string> GetProfilsForSystemAlert(ContexteMetier Contexte, TypeInfoSyst Type, List<string> Exclus)
        {
            return Contexte.SqlList<long>("SELECT DISTINCT no_profil FROM profil_infosyst WHERE type_info = {0} ORDER BY no_profil", (int)Type)
                .Select(n => n.ToString())
                .Where(n => Exclus == null || !Exclus.Contains(n))
                .ToList();
        }

        /// <summary>
        /// Sends the message to the subscribed profiles that have an address; returns the number of
        /// recipients (0: nothing sent).
        /// </summary>
        public int SystemSend(ContexteMetier Contexte, TypeInfoSyst Type)
        {
            List<string> adresses = Contexte.SqlList<string>(
                "SELECT DISTINCT p.mail FROM profil_infosyst AS i JOIN profil AS p USING (no_profil) WHERE i.type_info = {0} AND COALESCE(p.mail, '') <> '' ORDER BY p.mail",
                (int)Type);
            if (adresses.Count == 0)
            {
                Contexte.Logs.Info("Aucun destinataire pour la liste {0}", Type);
                return 0;
            }

            string host = Reglage("smtp.host", "POLARIS_SMTP_HOST", "127.0.0.1");
            int port = int.Parse(Reglage("smtp.port", "POLARIS_SMTP_PORT", "25"));
            string from = Reglage("smtp.from", "POLARIS_SMTP_FROM", "polaris@localhost");
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(from, Expediteur);
                foreach (string a in adresses) mail.To.Add(a);
                mail.Subject = Sujet;
                mail.SubjectEncoding = Encoding.UTF8;
                mail.Body = _Corps.ToString();
                mail.BodyEncoding = Encoding.UTF8;
                using (SmtpClient smtp = new SmtpClient(host, port))
                {
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.Send(mail);
                }
            }
            Contexte.Logs.Info("Message «{0}» envoyé à {1}", Sujet, string.Join(", ", adresses));
            return adresses.Count;
        }

        static string Reglage(string Cle, string Variable, string Defaut)
        {
            string v = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrWhiteSpace(v))
            {
                try { v = ConfigurationManager.AppSettings[Cle]; } catch (ConfigurationErrorsException) { }
            }
            return string.IsNullOrWhiteSpace(v) ? Defaut : v.Trim();
        }
    }
}
