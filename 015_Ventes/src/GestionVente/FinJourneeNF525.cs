/*
 * Two till actions on one sales day share the totals window built by Fenetre. Run reads the number
 * of parked debits and the payment totals in one database action, refuses while any debit is
 * parked, asks for confirmation, then ends the day and closes the owner window. RemiseEnBanque
 * reads the totals and the shop's bank accounts, then shows the dialog again and again until a
 * slip is written or the cashier cancels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using piu_Ventes;

namespace Ventes.GestionVente
{
    /// <summary>
    /// End of the sales day at the till (F12) and bank deposit of its payments (Ctrl+F12).
    /// Run shows the totals of the day by kind of payment and ends the day on confirmation
    /// (MetierJourneeVente.Terminer), then closes the sale window; it refuses while debits are
    /// still parked.
    /// RemiseEnBanque lets the cashier tick the kinds of payment to bank, choose the bank account
    /// and give the slip's code and label, then writes the slip
    /// (MetierJourneeVente.RemiseEnBanque).
    /// </summary>
    public class FinJourneeNF525
    {
        public void Run(Form Owner, MetierJourneeVente MetierJourneeVente)
        {
            List<MetierJourneeVente.TotalReglement> totaux = null;
            int enAttente = 0;
            SGBDM.Action(Owner, c =>
            {
                enAttente = MetierJourneeVente.GetNombreDebitsEnAttente(c);
                totaux = MetierJourneeVente.GetTotauxReglements(c);
            });
            // If totaux is still null after the action (not reached, or null returned), Run stops
            // without showing its own message.
            if (totaux == null)
                return;
            // The parked count is checked before any window opens: with 2 parked debits the
            // message reads "2 débit(s) en attente…" and the day stays open.
            if (enAttente > 0)
            {
                MessageBox.Show(Owner, LoadPack.StringFormat("{0} débit(s) en attente : reprenez-les ou annulez-les avant la fin de journée.", enAttente),
                    LoadPack.Translate("Fin de journée"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // Fenetre gives the OK button no text, so each caller names it.
            using (var f = Fenetre(LoadPack.Translate("Fin de journée") + " - " + MetierJourneeVente.GetTitre(), totaux, false, out ListView liste))
            {
                var ok = (Button)f.AcceptButton;
                ok.Text = LoadPack.Translate("Terminer la journée");
                // Anything other than OK leaves the day open; the using block disposes the window
                // in both cases.
                if (f.ShowDialog(Owner) != DialogResult.OK)
                    return;
            }
            bool fait = false;
            // fait becomes true only once Terminer returns inside the action, so a failed end
            // shows no success message and keeps the sale window open.
            SGBDM.Action(Owner, c => { MetierJourneeVente.Terminer(c); fait = true; });
            if (!fait)
                return;
            MessageBox.Show(Owner, LoadPack.Translate("La journée est terminée."), LoadPack.Translate("Fin de journée"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            // No sale may be entered on the day ended: its sale window closes.
            Owner.Close();
        }

        public void RemiseEnBanque(Form Owner, MetierJourneeVente MetierJourneeVente)
        {
            List<MetierJourneeVente.TotalReglement> totaux = null;
            var comptes = new List<KeyValuePair<long, string>>();
            SGBDM.Action(Owner, c =>
            {
                totaux = MetierJourneeVente.GetTotauxReglements(c);
                // Lists accounts not in quarantine that have no shop or belong to this day's shop,
                // ordered by label; {0} is GetEntVteNoMagasin.
                c.SQLReader("SELECT no_comptebanque, libelle FROM comptebanque WHERE quarantaine = 0 AND (no_magasin IS NULL OR no_magasin = {0}) ORDER BY libelle", data =>
                {
                    while (data.DataReader.Read())
                        comptes.Add(new KeyValuePair<long, string>(Convert.ToInt64(data.DataReader.GetValue(0)), data.DataReader.GetString(1)));
                }, MetierJourneeVente.GetEntVteNoMagasin());
            });
            if (totaux == null)
                return;
            // Without an account, SelectedValue would have nothing to cast to long later, so the
            // slip is not offered at all.
            if (comptes.Count == 0)
            {
                MessageBox.Show(Owner, LoadPack.Translate("Aucun compte de banque pour ce magasin."), LoadPack.Translate("Remise en banque"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            using (var f = Fenetre(LoadPack.Translate("Remise en banque") + " - " + MetierJourneeVente.GetTitre(), totaux, true, out ListView liste))
            {
                // Bound to the KeyValuePair list: the label (Value) is shown, SelectedValue gives
                // the account number (Key), and DropDownList allows only a listed account.
                var compte = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 120, Top = 300, Width = 250, DisplayMember = "Value", ValueMember = "Key" };
                compte.DataSource = comptes;
                var code = new VegaControl.VTextBox { Left = 120, Top = 328, Width = 120 };
                // Prefilled with "Remise du" and the short date of the sales day; the cashier may
                // change it.
                var libelle = new VegaControl.VTextBox { Left = 250, Top = 328, Width = 240, Text = LoadPack.Translate("Remise du") + " " + MetierJourneeVente.GetEntVteDateVte().ToShortDateString() };
                f.Controls.Add(new VegaControl.VLabel { Text = LoadPack.Translate("Compte"), Left = 12, Top = 303, Width = 100 });
                f.Controls.Add(new VegaControl.VLabel { Text = LoadPack.Translate("Code / libellé"), Left = 12, Top = 331, Width = 100 });
                f.Controls.AddRange(new Control[] { compte, code, libelle });
                ((Button)f.AcceptButton).Text = LoadPack.Translate("Remettre en banque");
                // After a failed write the same form is shown again with its ticks and texts kept,
                // because it is disposed only when the using block ends.
                while (f.ShowDialog(Owner) == DialogResult.OK)
                {
                    // The No_Reglement of each ticked row, read from the Tag that Fenetre stored.
                    var choisis = liste.CheckedItems.Cast<ListViewItem>().Select(i => ((MetierJourneeVente.TotalReglement)i.Tag).No_Reglement).ToList();
                    long? no = null;
                    // The action is owned by f, so its messages appear over the dialog; no stays
                    // null unless RemiseEnBanque returns a number, and then the loop shows the
                    // dialog again.
                    SGBDM.Action(f, c => no = MetierJourneeVente.RemiseEnBanque(c, (long)compte.SelectedValue, code.Text, libelle.Text, choisis));
                    if (no != null)
                    {
                        MessageBox.Show(Owner, LoadPack.StringFormat("Bordereau de remise n° {0} enregistré.", no), LoadPack.Translate("Remise en banque"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
            }
        }

        /// <summary>The window of the totals of the day (ticked to bank when Cocher), OK and Cancel.</summary>
        static Form Fenetre(string Titre, List<MetierJourneeVente.TotalReglement> Totaux, bool Cocher, out ListView Liste)
        {
            // The window is 70 pixels taller when Cocher, to make room for the rows RemiseEnBanque
            // adds at Top 300 and 328; OK and Cancel sit 38 pixels above the bottom, at 362 or
            // 292.
            var f = new VForm { Text = Titre, ClientSize = new Size(500, Cocher ? 400 : 330), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, FormBorderStyle = FormBorderStyle.FixedDialog };
            var l = new ListView { View = View.Details, FullRowSelect = true, CheckBoxes = Cocher, Left = 12, Top = 12, Width = 476, Height = 250 };
            l.Columns.Add(LoadPack.Translate("Règlement"), 160);
            l.Columns.Add(LoadPack.Translate("Nombre"), 70, HorizontalAlignment.Right);
            l.Columns.Add(LoadPack.Translate("Montant"), 110, HorizontalAlignment.Right);
            l.Columns.Add(LoadPack.Translate("Déjà remis"), 110, HorizontalAlignment.Right);
            // A row starts ticked only when Cocher and its amount is not fully banked: Montant
            // 150.00 with Remis 100.00 is ticked, 150.00 with 150.00 is not.
            foreach (var t in Totaux)
                l.Items.Add(new ListViewItem(new[] { (t.Type_Reg + " " + t.Libelle).Trim(), t.Nombre.ToString(), t.Montant.ToString("N2"), t.Remis.ToString("N2") }) { Tag = t, Checked = Cocher && t.Montant != t.Remis });
            // The total sums Montant over all rows, once; ticking rows does not change it.
            var total = new VegaControl.VLabel { Left = 12, Top = 270, Width = 476, Text = LoadPack.Translate("Total") + " : " + Totaux.Sum(t => t.Montant).ToString("N2") };
            // The buttons carry their DialogResult, so a click ends ShowDialog with that result
            // without a handler.
            var ok = new VegaControl.VButton { Left = 262, Top = f.ClientSize.Height - 38, Width = 140, Height = 28, DialogResult = DialogResult.OK };
            var ko = new VegaControl.VButton { Left = 408, Top = f.ClientSize.Height - 38, Width = 80, Height = 28, DialogResult = DialogResult.Cancel, Text = LoadPack.Translate("Annuler") };
            f.Controls.AddRange(new Control[] { l, total, ok, ko });
            f.AcceptButton = ok;
            f.CancelButton = ko;
            // The list is handed back so RemiseEnBanque can read the ticks after ShowDialog.
            Liste = l;
            return f;
        }
    }
}
