using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DesignProgress;
using ralrifen_Systeme.IMail;
using TemplateObjet;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>
        /// A treatment of a window run in the background with its progress window shown after
        /// QuietTime ms (null: the default): Titre is its title, Etape/Explication its first step
        /// (the window shows the steps as the action changes them). The action works in a
        /// front-end context of the treatment; Fin runs on the window's thread when it succeeded.
        /// An error goes to Erreur first: when Erreur returns true (e.g. a cancellation by the
        /// user) it is handled, otherwise it is shown to the user.
        /// </summary>
        public static void ActionTraitement(Form Fenetre, Action<ContexteFrontEnd, Traitment> Traitement, Action<Traitment> Fin, Func<Traitment, Exception, bool> Erreur,
            string Titre, string Etape, string Explication, int? QuietTime)
        {
            var t = new Traitment(Titre ?? "");
            if (QuietTime != null) t.QuietTime = QuietTime.Value;
            if (!string.IsNullOrEmpty(Etape) || !string.IsNullOrEmpty(Explication))
                t.Stats.AddStep(new ProgressStep(Etape ?? "", Explication ?? ""));
            t.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
            {
                using (var c = new ContexteFrontEnd(Source))
                    Traitement?.Invoke(c, Source);
            };
            t.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                if (Error != null)
                {
                    logger.ULog.AppLog?.Error(Error, "SGBDM.ActionTraitement");
                    ExceptionHandled = Erreur != null && Erreur(Source, Error);
                    return;
                }
                Fin?.Invoke(Source);
            };
            t.BeginExecute(Fenetre);
        }

        static readonly List<UMessage> _Mails = new List<UMessage>();

        /// <summary>Puts a message in the program's outbox (sent by Mail).</summary>
        public static void AjouteMail(UMessage Message)
        {
            if (Message == null) return;
            lock (_Mails) _Mails.Add(Message);
        }

        /// <summary>The messages waiting in the outbox.</summary>
        public static int NbMailsEnAttente
        {
            get { lock (_Mails) return _Mails.Count; }
        }

        /// <summary>
        /// Sends the messages of the outbox (receipts by e-mail...): each one sent leaves it; one
        /// the mail server refuses is logged and stays for the next send.
        /// </summary>
        public static void Mail(ContexteFrontEnd c)
        {
            List<UMessage> l;
            lock (_Mails) l = new List<UMessage>(_Mails);
            foreach (var m in l)
            {
                try
                {
                    m.Send(c);
                    lock (_Mails) _Mails.Remove(m);
                }
                catch (Exception e)
                {
                    logger.ULog.AppLog?.Error(e, "SGBDM.Mail");
                }
            }
        }
    }
}
