/*
 * Builds the notice for one sale line entirely in code. The line's Defectueux flag picks the
 * title, the message and whether the ticket checkbox shows. The OK button writes the checkbox
 * choice back into that same line, then closes. Closing any other way leaves IsMessageDefectueux
 * as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using piu_Ventes;
using RepCommon;

namespace Ventes.GestionVente
{
    /// <summary>
    /// The notice shown when a line is sold defective (or sold off with an item discount): it
    /// names the article and asks whether the defect is written on the receipt
    /// (DetVte.IsMessageDefectueux, on by default). OK or Enter closes it.
    /// </summary>
    public class MessageDefectueux : VForm
    {
        private readonly MetierDebit.DetVte _Detvte;
        private readonly VegaControl.VLabel vMessage = new VegaControl.VLabel();
        private readonly VegaControl.VCheckBox vTicket = new VegaControl.VCheckBox();
        private readonly VegaControl.VButton vOk = new VegaControl.VButton();

        public MessageDefectueux(MetierDebit.DetVte Detvte)
        {
            _Detvte = Detvte;
            // Defectueux chooses between the two titles, and both go through LoadPack.Translate.
            Text = Detvte.Defectueux ? LoadPack.Translate("Article défectueux") : LoadPack.Translate("Article soldé");
            ClientSize = new Size(420, 170);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            vMessage.SetBounds(12, 12, 396, 80);
            // Three lines joined with "\n": a header chosen like the title, then code and label
            // separated by a space, then the warning to the customer.
            vMessage.Text = (Detvte.Defectueux
                    ? LoadPack.Translate("Cet article est vendu en l'état (défectueux) :")
                    : LoadPack.Translate("Cet article soldé porte une remise :"))
                + "\n" + Detvte.Code + " " + Detvte.Libelle + "\n" + LoadPack.Translate("Prévenez le client avant de conclure la vente.");
            vTicket.Text = LoadPack.Translate("Mentionner le défaut sur le ticket");
            vTicket.SetBounds(12, 100, 396, 24);
            // The box starts checked, so a defective line is written on the ticket unless the
            // cashier unticks it.
            vTicket.Checked = true;
            // For a sold-off line the box is hidden but stays checked.
            vTicket.Visible = Detvte.Defectueux;
            vOk.Text = LoadPack.Translate("OK");
            vOk.SetBounds(333, 132, 75, 28);
            vOk.Click += delegate
            {
                // The && clears the flag for a sold-off line even though its hidden box is still
                // checked.
                _Detvte.IsMessageDefectueux = _Detvte.Defectueux && vTicket.Checked;
                DialogResult = DialogResult.OK;
                Close();
            };
            // Enter fires the same click handler as OK.
            AcceptButton = vOk;
            Controls.Add(vMessage);
            Controls.Add(vTicket);
            Controls.Add(vOk);
        }
    }
}
