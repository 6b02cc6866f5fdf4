using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;
using RepGestionBase;

namespace AvControl
{
    /// <summary>
    /// The lock of an action that needs a right. Autorisation runs Accorde when the connected
    /// user holds Droit; when he does not, a supervisor whose profile holds Droit may unlock it
    /// by giving his login (the unlock is written to the log); otherwise Refuse runs.
    /// DroitSansDeverrouillage, when the connected user holds it, forbids the unlock (the action
    /// stays read-only for him): Refuse runs at once.
    /// </summary>
    public partial class VBVerrouNext
    {
        /// <summary>
        /// Asks the login of the supervisor who unlocks (null: nobody). The default shows a
        /// dialog on the window.
        /// </summary>
        public static Func<Form, CSTRights, string> DemandeSuperviseur = DialogueSuperviseur;

        public static void Autorisation(ContexteMetier Contexte, CSTRights Droit, CSTRights DroitSansDeverrouillage,
            Form Fenetre, RepMetier.MsgLog.UMsgLogCSTRights Log, Action Accorde, Action Refuse = null)
        {
            var droits = SGBDM.Replicateur.CurrentRights;
            if (droits != null && droits.ContainsAll(Droit))
            {
                Accorde?.Invoke();
                return;
            }
            if (droits != null && DroitSansDeverrouillage != CSTRights.r_Default && droits.ContainsAll(DroitSansDeverrouillage))
            {
                Refuse?.Invoke();
                return;
            }
            string login = DemandeSuperviseur?.Invoke(Fenetre, Droit);
            long? profil = string.IsNullOrWhiteSpace(login) ? null : ProfilAyantDroit(Contexte, login.Trim(), Droit);
            if (profil == null)
            {
                Refuse?.Invoke();
                return;
            }
            if (Log != null)
            {
                Log.Username = login.Trim();
                Log.Right = Droit;
                Log.No_Profil = profil.Value.ToString();
                Log.InsertLog();
            }
            Accorde?.Invoke();
        }

        /// <summary>The profile of the active user of this login when it holds the right.</summary>
        static long? ProfilAyantDroit(ContexteMetier Contexte, string Login, CSTRights Droit)
        {
            long? profil = null;
            var noms = new List<string>();
            Contexte.SQLReader("SELECT u.no_profil, d.droit FROM utilisateur u LEFT JOIN profil_droit d ON d.no_profil = u.no_profil WHERE u.login = {0} AND u.actif", r =>
            {
                while (r.DataReader.Read())
                {
                    profil = Convert.ToInt64(r.DataReader.GetValue(0));
                    object d = r.DataReader.GetValue(1);
                    if (!(d is DBNull)) noms.Add(Convert.ToString(d));
                }
            }, Login);
            if (profil == null) return null;
            return IORights.FromNames(noms).ContainsAll(Droit) ? profil : null;
        }

        static string DialogueSuperviseur(Form Fenetre, CSTRights Droit)
        {
            using (var f = new Form { Text = Droit.ToString(), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, Width = 320, Height = 130, MinimizeBox = false, MaximizeBox = false })
            {
                var l = new Label { Text = "Login", Left = 10, Top = 12, Width = 60 };
                var t = new TextBox { Left = 80, Top = 10, Width = 210 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 130, Top = 45, Width = 75 };
                var ko = new Button { Text = "Annuler", DialogResult = DialogResult.Cancel, Left = 215, Top = 45, Width = 75 };
                f.Controls.AddRange(new Control[] { l, t, ok, ko });
                f.AcceptButton = ok;
                f.CancelButton = ko;
                return f.ShowDialog(Fenetre) == DialogResult.OK ? t.Text : null;
            }
        }
    }
}
