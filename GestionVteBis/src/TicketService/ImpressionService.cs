using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using norteRo.Metier.Vente;

namespace GestionVteBis.TicketService
{
    /// <summary>
    /// Print of the ticket of a service sold (not followed): the message printed on it, the date
    /// planned (asked only when the service says DemanderUneDate) and the number of copies (the
    /// service's by default). OK closes with OK; the caller then reads Message, DatePrevisionnel
    /// and NombreDeCopy.
    /// </summary>
    public class ImpressionService : VForm
    {
        private readonly VegaControl.VLabel vTitre = new VegaControl.VLabel();
        private readonly VegaControl.VTextBox vMessage = new VegaControl.VTextBox();
        private readonly VegaControl.VLabel vLabelDate = new VegaControl.VLabel();
        private readonly DateTimePicker vDate = new DateTimePicker();
        private readonly NumericUpDown vCopies = new NumericUpDown();
        private readonly VegaControl.VButton vOk = new VegaControl.VButton();
        private readonly VegaControl.VButton vAnnuler = new VegaControl.VButton();

        public string Message => vMessage.Text.Trim();

        public DateTime DatePrevisionnel => vDate.Value.Date;

        public byte NombreDeCopy => (byte)vCopies.Value;

        public ImpressionService()
        {
            Text = LoadPack.Translate("Ticket de service");
            ClientSize = new Size(400, 230);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            vTitre.SetBounds(12, 12, 376, 22);
            var lMessage = new VegaControl.VLabel { Text = LoadPack.Translate("Message"), Left = 12, Top = 40, Width = 376 };
            vMessage.Multiline = true;
            vMessage.SetBounds(12, 60, 376, 60);
            vLabelDate.Text = LoadPack.Translate("Date prévue");
            vLabelDate.SetBounds(12, 133, 150, 22);
            vDate.SetBounds(170, 130, 218, 22);
            vDate.Format = DateTimePickerFormat.Short;
            var lCopies = new VegaControl.VLabel { Text = LoadPack.Translate("Nombre de copies"), Left = 12, Top = 163, Width = 150 };
            vCopies.SetBounds(170, 160, 60, 22);
            vCopies.Minimum = 1;
            vCopies.Maximum = 99;
            vOk.Text = LoadPack.Translate("Imprimer");
            vOk.SetBounds(232, 192, 75, 28);
            vOk.DialogResult = DialogResult.OK;
            vAnnuler.Text = LoadPack.Translate("Annuler");
            vAnnuler.SetBounds(313, 192, 75, 28);
            vAnnuler.DialogResult = DialogResult.Cancel;
            AcceptButton = vOk;
            CancelButton = vAnnuler;
            Controls.AddRange(new Control[] { vTitre, lMessage, vMessage, vLabelDate, vDate, lCopies, vCopies, vOk, vAnnuler });
        }

        /// <summary>The service whose ticket is printed: its title, whether a date is asked, its copies.</summary>
        public void Init(MetierTicketService MetierTicketService)
        {
            var info = MetierTicketService.InfoService;
            vTitre.Text = info.Titre != "" ? info.Titre : MetierTicketService.GetTicketServiceLibelle() ?? "";
            vLabelDate.Visible = vDate.Visible = info.DemanderUneDate;
            vDate.Value = DateTime.Today;
            vCopies.Value = Math.Max(1, Math.Min(99, info.NombreDeCopy));
        }
    }
}
