using System;
using System.Text;
using IOLicence;
using logger;

namespace RepMetier.MsgLog
{
    /// <summary>
    /// User-log message about an action guarded by a right: who did it (user, profile), under
    /// which right, then the text that each kind of message adds in GenerationString. InsertLog
    /// writes it to the log given at construction.
    /// </summary>
    public partial class UMsgLogCSTRights
    {
        protected readonly ULog _Ulog;
        /// <summary>Text of the message, built by GenerationString.</summary>
        protected StringBuilder _Log = new StringBuilder();

        public string Username;
        public CSTRights? Right;
        public string No_Profil;
        public DateTime Date = DateTime.Now;

        public UMsgLogCSTRights(ULog Ulog)
        {
            _Ulog = Ulog ?? ULog.AppLog;
        }

        public UMsgLogCSTRights(ULog Ulog, string Username, CSTRights Right, string No_Profil) : this(Ulog)
        {
            this.Username = Username;
            this.Right = Right;
            this.No_Profil = No_Profil;
        }

        /// <summary>Builds the text of the message in _Log (the base part: user and right).</summary>
        protected virtual void GenerationString()
        {
            if (!string.IsNullOrEmpty(Username))
                _Log.Append("[" + Username + (string.IsNullOrEmpty(No_Profil) ? "" : "/" + No_Profil) + "] ");
            if (Right.HasValue)
                _Log.Append("(" + Right.Value + ") ");
        }

        /// <summary>Text of the message.</summary>
        public override string ToString()
        {
            _Log.Clear();
            GenerationString();
            return _Log.ToString();
        }

        /// <summary>Writes the message to the log.</summary>
        public virtual void InsertLog()
        {
            _Ulog.Info("{0}", ToString());
        }
    }
}
