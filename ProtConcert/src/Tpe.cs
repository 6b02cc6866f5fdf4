using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using logger;
using RepMetier.MsgLog;

namespace ProtConcert
{
    /// <summary>
    /// A card payment asked of the terminal (Concert v2). The till sends, in 28 characters: its
    /// number (2), the amount in cents (8), "1" (answer with the report field), "1" (card), "0"
    /// (purchase), the currency (3), 10 private characters, "A" (answer at the end of the
    /// transaction), "B" (authorisation as the terminal decides). The terminal answers: the till
    /// number (2), the status (1: "0" accepted, "7" refused), the amount (8), the mode (1), the
    /// report (55), the currency (3), the private data (10). Run waits for the answer away from
    /// the window and calls the end handler on the window's thread (at once without a window);
    /// the exchange is written to the log with the message log given (right tracetpe).
    /// </summary>
    public class Tpe : CommunicationTpe
    {
        readonly decimal _Montant;
        readonly int _Caisse;
        readonly string _CodeMonnaie;
        readonly Form _Owner;
        readonly EventHandler<EventArgsTPE> _Fin;
        readonly UMsgLogCSTRights _MsgLog;

        public Tpe(decimal Montant, int Caisse, string CodeMonnaie, Stream Port, Form Owner, EventHandler<EventArgsTPE> Fin, UMsgLogCSTRights MsgLog)
            : base(Port)
        {
            _Montant = Montant;
            _Caisse = Caisse;
            _CodeMonnaie = string.IsNullOrWhiteSpace(CodeMonnaie) ? "978" : CodeMonnaie.Trim();
            _Owner = Owner;
            _Fin = Fin;
            _MsgLog = MsgLog;
        }

        /// <summary>The request message of the payment.</summary>
        public string Demande()
        {
            long centimes = (long)Math.Round(_Montant * 100m, MidpointRounding.AwayFromZero);
            if (centimes < 0 || centimes > 99999999)
                throw new ArgumentOutOfRangeException(nameof(_Montant));
            return (_Caisse % 100).ToString("00") + centimes.ToString("00000000") + "110"
                + _CodeMonnaie.PadLeft(3, '0').Substring(0, 3) + new string(' ', 10) + "AB";
        }

        /// <summary>Reads the terminal's answer against the request.</summary>
        public EventArgsTPE Analyse(string Reponse)
        {
            var e = new EventArgsTPE { Reponse = Reponse ?? "" };
            if (Reponse == null || Reponse.Length < 11 || Reponse.Substring(0, 2) != (_Caisse % 100).ToString("00"))
            {
                e.CodeTpe = StatTpe.ErreurCommunication;
                return e;
            }
            if (long.TryParse(Reponse.Substring(3, 8), NumberStyles.None, CultureInfo.InvariantCulture, out long c))
                e.Montant = c / 100m;
            string devise = Reponse.Length >= 70 ? Reponse.Substring(67, 3) : _CodeMonnaie;
            if (Reponse[2] != '0')
                e.CodeTpe = StatTpe.Refuse;
            else if (e.Montant != Math.Round(_Montant, 2) || devise != _CodeMonnaie.PadLeft(3, '0'))
                e.CodeTpe = StatTpe.OtherCode;
            else
                e.CodeTpe = StatTpe.OK;
            return e;
        }

        /// <summary>Asks the payment and waits for the answer (the window stays free while it waits).</summary>
        public void Run()
        {
            if (_Owner == null)
            {
                Fin(Echange());
                return;
            }
            var t = new Thread(() =>
            {
                var e = Echange();
                if (_Owner.IsDisposed) return;
                _Owner.BeginInvoke(new Action(() => Fin(e)));
            }) { IsBackground = true, Name = "TPE" };
            t.Start();
        }

        EventArgsTPE Echange()
        {
            string demande = Demande(), reponse = null;
            try
            {
                if (Envoyer(demande))
                    reponse = Recevoir(OptionTPE.OptionTpe.DelaiReponse * 1000);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            var e = Analyse(reponse);
            ULog.AppLog.Info("{0}TPE {1} -> {2} ({3})", _MsgLog?.ToString() ?? "", demande, reponse ?? "", e.CodeTpe);
            return e;
        }

        void Fin(EventArgsTPE e)
        {
            _Fin?.Invoke(this, e);
        }
    }
}
