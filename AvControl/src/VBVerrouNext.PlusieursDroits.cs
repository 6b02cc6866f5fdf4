using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IOLicence;
using RepGestionBase;

namespace AvControl
{
    public partial class VBVerrouNext
    {
        /// <summary>
        /// The lock of an action that needs several rights: each right of the list is asked in
        /// turn (held, or unlocked by a supervisor, as Autorisation of one right); Accorde runs
        /// once every one is granted, Refuse at the first one refused. An empty list grants.
        /// </summary>
        public static void Autorisation(ContexteMetier Contexte, List<QDroit> Droits, Form Fenetre, RepMetier.MsgLog.UMsgLogCSTRights Log, Action Accorde, Action Refuse)
        {
            Demande(Contexte, Droits ?? new List<QDroit>(), 0, Fenetre, Log, Accorde, Refuse);
        }

        static void Demande(ContexteMetier Contexte, List<QDroit> Droits, int Rang, Form Fenetre, RepMetier.MsgLog.UMsgLogCSTRights Log, Action Accorde, Action Refuse)
        {
            if (Rang >= Droits.Count)
            {
                Accorde?.Invoke();
                return;
            }
            QDroit d = Droits[Rang];
            Autorisation(Contexte, d.Droit, d.DroitSansDeverrouillage, Fenetre, Log,
                () => Demande(Contexte, Droits, Rang + 1, Fenetre, Log, Accorde, Refuse), Refuse);
        }
    }
}
