/*
 * Collects a prepaid card's validity period and optional holder in a modal dialog, then writes
 * them through the card's business object. The constructor fills each control from the card's
 * current values, using the sales day and no end date when the card has none. Valider passes the
 * entry to SetInfoCarte, which may reject it, then saves it inside a database action. The dialog
 * ends with OK only when both steps succeed; Cancel closes it with Cancel and writes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using piu_Ventes;

namespace Ventes.GestionVente
{
    /// <summary>
    /// What the cashier tells of a prepaid card sold whose kind asks for it: its first day (the
    /// sales day by default), its last day (none unless ticked) and whether it is given to the
    /// customer of the debit. OK writes them on the card (MetierCPCarte.SauvegardeInfoCarte) and
    /// closes with OK; a refused entry keeps the dialog open.
    /// </summary>
    public class AddInfoCarteNF525 : VForm
    {
        private readonly MetierCPCarte _MetierCPCarte;
        private readonly MetierDebit _MetierDebit;
        private readonly VegaControl.VLabel vCarte = new VegaControl.VLabel();
        private readonly DateTimePicker vDepart = new DateTimePicker();
        private readonly VegaControl.VCheckBox vAvecFin = new VegaControl.VCheckBox();
        private readonly DateTimePicker vFin = new DateTimePicker();
        private readonly VegaControl.VCheckBox vClient = new VegaControl.VCheckBox();
        private readonly VegaControl.VButton vOk = new VegaControl.VButton();
        private readonly VegaControl.VButton vAnnuler = new VegaControl.VButton();

        public AddInfoCarteNF525(MetierCPCarte MetierCPCarte, MetierDebit MetierDebit, DateTime DateVte)
        {
            _MetierCPCarte = MetierCPCarte;
            // Valider reads the member number from this when the customer box is ticked. It may be
            // null, in which case that box stays disabled.
            _MetierDebit = MetierDebit;
            Text = LoadPack.Translate("Informations de la carte pré-payée");
            ClientSize = new Size(400, 200);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            vCarte.SetBounds(12, 12, 376, 22);
            vCarte.Text = LoadPack.Translate("Carte") + " " + MetierCPCarte.GetCodeCode() + " - " + MetierCPCarte.MetierCPParam.Libelle;
            var lDepart = new VegaControl.VLabel { Text = LoadPack.Translate("Premier jour"), Left = 12, Top = 45, Width = 150 };
            vDepart.SetBounds(170, 42, 218, 22);
            vDepart.Format = DateTimePickerFormat.Short;
            // A start date at or below the picker's minimum counts as unset, so the picker shows
            // the day part of DateVte instead; for example, a sale at 15:40 starts the card at
            // midnight on that day.
            vDepart.Value = MetierCPCarte.GetCPCarteDateDepart() > DateTimePicker.MinimumDateTime ? MetierCPCarte.GetCPCarteDateDepart() : DateVte.Date;
            vAvecFin.Text = LoadPack.Translate("Dernier jour");
            vAvecFin.SetBounds(12, 75, 150, 22);
            vFin.SetBounds(170, 75, 218, 22);
            vFin.Format = DateTimePickerFormat.Short;
            vAvecFin.Checked = MetierCPCarte.GetCPCarteDateValidite().HasValue;
            // Without an end date, the disabled end picker starts on the first day, so ticking the
            // box offers that day rather than an arbitrary date.
            vFin.Value = MetierCPCarte.GetCPCarteDateValidite() ?? vDepart.Value;
            vFin.Enabled = vAvecFin.Checked;
            vAvecFin.CheckedChanged += delegate { vFin.Enabled = vAvecFin.Checked; };
            vClient.SetBounds(12, 108, 376, 22);
            // The box is usable only when the debit exists and its customer is a member, and it is
            // then ticked by default. The label reads the member's name only in that case, so a
            // null debit is never dereferenced.
            vClient.Enabled = MetierDebit != null && MetierDebit.IsMembre();
            vClient.Checked = vClient.Enabled;
            vClient.Text = vClient.Enabled
                ? LoadPack.Translate("Carte attribuée au client") + " " + (MetierDebit.MetierCarteClient.GetMembreNom() + " " + MetierDebit.MetierCarteClient.GetMembrePrenom()).Trim()
                : LoadPack.Translate("Aucun client sur le débit");
            vOk.Text = LoadPack.Translate("OK");
            vOk.SetBounds(232, 162, 75, 28);
            vOk.Click += delegate { Valider(); };
            vAnnuler.Text = LoadPack.Translate("Annuler");
            vAnnuler.SetBounds(313, 162, 75, 28);
            vAnnuler.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            AcceptButton = vOk;
            CancelButton = vAnnuler;
            Controls.AddRange(new Control[] { vCarte, lDepart, vDepart, vAvecFin, vFin, vClient, vOk, vAnnuler });
        }

        void Valider()
        {
            try
            {
                // An ArgumentException from SetInfoCarte is shown and the dialog stays open for
                // correction, with nothing saved.
                _MetierCPCarte.SetInfoCarte(vDepart.Value, vAvecFin.Checked ? vFin.Value : (DateTime?)null,
                    vClient.Checked ? _MetierDebit.MetierCarteClient.GetCarteClientNoMembre() : null);
            }
            catch (ArgumentException e)
            {
                MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            bool ecrit = false;
            // The flag is set only after SauvegardeInfoCarte returns inside the action, so when
            // the write does not complete the dialog stays open with no result.
            SGBDM.Action(this, c => { _MetierCPCarte.SauvegardeInfoCarte(c); ecrit = true; });
            if (!ecrit)
                return;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
