using System;

namespace logger
{
    /// <summary>
    /// The NF525 audit trail seen from a log (ULog.NF525): each AuditNNN_ method records the event
    /// of that number with its description. The entry is written in the log, then handed to the
    /// keeper of the trail (Enregistreur) that the program plugs in (database table audit_nf525,
    /// or the replication server in the maker's setup). Without a keeper only the log keeps it.
    /// </summary>
    public partial class AuditNF525
    {
        /// <summary>
        /// Keeper of the trail: receives the event number, its name, the description and the name
        /// of the log (the task or treatment) that recorded it.
        /// </summary>
        public static Action<int, string, string, string> Enregistreur;

        readonly ULog _Log;

        public AuditNF525(ULog Log)
        {
            _Log = Log;
        }

        /// <summary>Records event Code (name Evenement) with its description.</summary>
        public void Enregistrer(int Code, string Evenement, string Descriptif)
        {
            _Log?.Info("NF525 {0} {1} : {2}", Code, Evenement, Descriptif);
            Enregistreur?.Invoke(Code, Evenement, Descriptif ?? "", _Log?.Name ?? "");
        }

        /// <summary>Event 180: data transferred to the accounting (one journal exported).</summary>
        public void Audit180_TransfertEnComptabilite(string Descriptif)
        {
            Enregistrer(180, "Transfert en comptabilité", Descriptif);
        }
    }
}
