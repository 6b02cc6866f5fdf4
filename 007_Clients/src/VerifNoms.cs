using System;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;

namespace Clients
{
    /// <summary>
    /// The name check: shows the surname and the first name as typed so that the user can
    /// correct them or swap them when typed the wrong way round. NomToSend and PrenomToSend
    /// hold the names to take back when the dialog closes (unchanged on cancel).
    /// </summary>
    public partial class VerifNoms : AvForm.VForm
    {
        readonly TextBox _Nom = new TextBox { Left = 100, Top = 12, Width = 220 };
        readonly TextBox _Prenom = new TextBox { Left = 100, Top = 42, Width = 220 };
        readonly string _NomInitial, _PrenomInitial;

        public string NomToSend { get; private set; }
        public string PrenomToSend { get; private set; }

        public VerifNoms(string Nom, string Prenom)
        {
            _NomInitial = NomToSend = Nom ?? "";
            _PrenomInitial = PrenomToSend = Prenom ?? "";
            _Nom.Text = _NomInitial;
            _Prenom.Text = _PrenomInitial;
            Text = LoadPack.Translate("Vérification des noms");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 115);
            var inverser = new Button { Text = LoadPack.Translate("Inverser"), Left = 10, Top = 78, Width = 90 };
            inverser.Click += (s, e) => Inverser();
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 160, Top = 78, Width = 75 };
            var annuler = new Button { Text = LoadPack.Translate("Annuler"), DialogResult = DialogResult.Cancel, Left = 245, Top = 78, Width = 75 };
            Controls.AddRange(new Control[] {
                new Label { Text = LoadPack.Translate("Nom"), Left = 10, Top = 15, Width = 85 }, _Nom,
                new Label { Text = LoadPack.Translate("Prénom"), Left = 10, Top = 45, Width = 85 }, _Prenom,
                inverser, ok, annuler });
            AcceptButton = ok;
            CancelButton = annuler;
        }

        /// <summary>Swaps the surname and the first name.</summary>
        public void Inverser()
        {
            string n = _Nom.Text;
            _Nom.Text = _Prenom.Text;
            _Prenom.Text = n;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            bool garde = DialogResult == DialogResult.OK;
            NomToSend = garde ? _Nom.Text.Trim() : _NomInitial;
            PrenomToSend = garde ? _Prenom.Text.Trim() : _PrenomInitial;
            base.OnFormClosing(e);
        }
    }
}
