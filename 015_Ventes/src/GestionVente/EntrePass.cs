/*
 * Modal check of a prepaid card's password. The expected text is kept from the constructor, and
 * only Valider, run by the OK button or by Enter, sets DialogResult.OK, and only after an exact
 * match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;

namespace Ventes.GestionVente
{
    /// <summary>
    /// Asks the password of a prepaid card before it pays: OK closes with OK only when the
    /// password typed is the card's; a wrong one is refused and the box cleared. Cancel closes
    /// with Cancel.
    /// </summary>
    public class EntrePass : VForm
    {
        private readonly string _PW;
        private readonly VegaControl.VTextBox vPass = new VegaControl.VTextBox();
        private readonly VegaControl.VButton vOk = new VegaControl.VButton();
        private readonly VegaControl.VButton vAnnuler = new VegaControl.VButton();

        public EntrePass(string PW)
        {
            // A null password is kept as empty text, so Valider always compares two strings.
            _PW = PW ?? "";
            Text = LoadPack.Translate("Mot de passe de la carte");
            ClientSize = new Size(300, 100);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            var l = new VegaControl.VLabel { Text = LoadPack.Translate("Mot de passe"), Left = 12, Top = 15, Width = 100 };
            vPass.SetBounds(120, 12, 168, 22);
            // The typed characters are masked.
            vPass.UseSystemPasswordChar = true;
            vOk.Text = LoadPack.Translate("OK");
            vOk.SetBounds(132, 62, 75, 28);
            // OK carries no DialogResult of its own, so neither a click nor Enter closes the form
            // until Valider accepts the text.
            vOk.Click += delegate { Valider(); };
            vAnnuler.Text = LoadPack.Translate("Annuler");
            vAnnuler.SetBounds(213, 62, 75, 28);
            vAnnuler.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            AcceptButton = vOk;
            // Escape acts like a click on Annuler.
            CancelButton = vAnnuler;
            Controls.AddRange(new Control[] { l, vPass, vOk, vAnnuler });
        }

        void Valider()
        {
            // The string comparison is exact and case-sensitive, so "abc" typed for "ABC" is
            // refused.
            if (vPass.Text != _PW)
            {
                MessageBox.Show(this, LoadPack.Translate("Mot de passe incorrect"), Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // The box is cleared and focused again, so the cashier can retry while the dialog
                // stays open.
                vPass.Text = "";
                vPass.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
