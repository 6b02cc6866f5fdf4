namespace ralrifen_Systeme.Utilitaire
{
    public abstract partial class CronTache
    {
        /// <summary>The task's messages are written as they come rather than kept back until its end.</summary>
        protected bool SansBuffer;

        /// <summary>The program's mail server (smtp.host / smtp.port / smtp.from), for the other senders.</summary>
        internal static void ServeurMail(out string Host, out int Port, out string From)
        {
            var s = MailSettings.Load();
            Host = s.Host;
            Port = s.Port;
            From = s.From;
        }
    }
}
