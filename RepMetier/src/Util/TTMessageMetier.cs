using System;
using RepGestionBase;

namespace RepMetier.Util
{
    /// <summary>
    /// A message of the program's messaging (ttmessage): its kind, subject and text, priority,
    /// the date it is planned for, its state, and the record it was generated for (origin table and
    /// number). Made through the generator "TTMessage" of a context; written by UpdateAll.
    /// </summary>
    public class TTMessageMetier
    {
        readonly ReferenceMetier _Reference;
        int _TypeMessage;
        string _Message = "";
        string _Sujet = "";
        bool _MessagePrioritaire;
        DateTime? _DatePrevisionnel;
        int _Etat;
        string _Origine;
        long? _No_Origine;

        public TTMessageMetier(ReferenceMetier Reference)
        {
            _Reference = Reference;
        }

        /// <summary>Starts a new message: it gets its number.</summary>
        public void NewValue()
        {
            _Reference.No = Convert.ToInt64(_Reference.GetContexte().SQLReader("SELECT nextval('polaris_no')"));
            _TypeMessage = 0;
            _Message = "";
            _Sujet = "";
            _MessagePrioritaire = false;
            _DatePrevisionnel = null;
            _Etat = 0;
            _Origine = null;
            _No_Origine = null;
        }

        public ReferenceMetier GetReference() => _Reference;
        public ReferenceMetier GetReferenceMetier() => _Reference;

        public long? GetNoTTMessage() => _Reference.No;
        public int GetTypeMessage() => _TypeMessage;
        public string GetMessage() => _Message;
        public string GetSujet() => _Sujet;
        public bool GetMessagePrioritaire() => _MessagePrioritaire;
        public DateTime? GetDatePrevisionnel() => _DatePrevisionnel;
        public int GetEtat() => _Etat;

        public void SetTypeMessage(int TypeMessage) { _TypeMessage = TypeMessage; }
        public void SetMessage(string Message) { _Message = Message ?? ""; }
        public void SetSujet(string Sujet) { _Sujet = Sujet ?? ""; }
        public void SetMessagePrioritaire(bool Prioritaire) { _MessagePrioritaire = Prioritaire; }
        public void SetDatePrevisionnel(DateTime DatePrevisionnel) { _DatePrevisionnel = DatePrevisionnel; }
        public void SetEtat(int Etat) { _Etat = Etat; }

        /// <summary>The record the message was generated for (e.g. "ts_params" and its number).</summary>
        public void SetOrigine(string Table, long? No)
        {
            _Origine = Table;
            _No_Origine = No;
        }

        /// <summary>Writes the message (created the first time, updated after).</summary>
        public void UpdateAll()
        {
            if (_Reference.No == null)
                NewValue();
            _Reference.GetContexte().SqlList<long>(
                "INSERT INTO ttmessage (no_ttmessage, typemessage, message, sujet, prioritaire, dateprevisionnel, etat, origine, no_origine) "
                + "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}) "
                + "ON CONFLICT (no_ttmessage) DO UPDATE SET typemessage = EXCLUDED.typemessage, message = EXCLUDED.message, sujet = EXCLUDED.sujet, "
                + "prioritaire = EXCLUDED.prioritaire, dateprevisionnel = EXCLUDED.dateprevisionnel, etat = EXCLUDED.etat, origine = EXCLUDED.origine, "
                + "no_origine = EXCLUDED.no_origine, t_lastmodif = now() RETURNING no_ttmessage",
                _Reference.No.Value, _TypeMessage, _Message, _Sujet, _MessagePrioritaire, _DatePrevisionnel, _Etat, _Origine, _No_Origine);
        }
    }
}
