/*
 * Builds a list-choice dialog that subclasses fill and judge. The constructor lays out the
 * optional search box, the list and the buttons, and routes Enter, double-click and OK to Valider.
 * Subclasses call Remplir with rows built by Ligne. They override Rechercher to refill the list
 * from the typed text, and Choisir to take the selected row's Tag. Valider closes with OK only
 * when Choisir accepts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;

namespace Ventes.GestionVente
{
    /// <summary>
    /// The frame the choice dialogs of the sale screen share: an optional search box (Enter
    /// searches), a list of lines with their columns, OK and Cancel. Enter or a double-click on a
    /// line, or OK, passes the selected line to Choisir: when it accepts it the dialog closes with
    /// OK; Escape closes it with Cancel.
    /// </summary>
    public class ChoixListeNF525 : VForm
    {
        protected readonly VegaControl.VTextBox vRecherche = new VegaControl.VTextBox();
        protected readonly ListView vListe = new ListView();
        protected readonly VegaControl.VLabel vInfo = new VegaControl.VLabel();
        protected readonly VegaControl.VButton vOk = new VegaControl.VButton();
        protected readonly VegaControl.VButton vAnnuler = new VegaControl.VButton();

        protected ChoixListeNF525(string Titre, bool AvecRecherche, params string[] Colonnes)
        {
            Text = LoadPack.Translate(Titre);
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            MinimizeBox = false;
            // Top of the list: 42 leaves room for the search box, otherwise 12. The list's height
            // is 340 minus this, so its bottom edge stays at 340 either way.
            int haut = 12;
            if (AvecRecherche)
            {
                vRecherche.SetBounds(12, 12, 616, 22);
                vRecherche.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                vRecherche.KeyDown += delegate (object sender, KeyEventArgs e)
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        // SuppressKeyPress keeps the Enter from also being handled as a typed key
                        // by the box.
                        e.Handled = e.SuppressKeyPress = true;
                        Rechercher(vRecherche.Text.Trim());
                        // After a search with results, the first row is selected and focus moves
                        // to the list, so a second Enter validates it; with no results focus stays
                        // in the box.
                        if (vListe.Items.Count > 0)
                        {
                            vListe.Items[0].Selected = true;
                            vListe.Focus();
                        }
                    }
                    else if (e.KeyCode == Keys.Down && vListe.Items.Count > 0)
                    {
                        e.Handled = true;
                        vListe.Focus();
                    }
                };
                Controls.Add(vRecherche);
                haut = 42;
            }
            vListe.SetBounds(12, haut, 616, 340 - haut);
            vListe.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vListe.View = View.Details;
            vListe.FullRowSelect = true;
            vListe.MultiSelect = false;
            vListe.HideSelection = false;
            foreach (string c in Colonnes)
                vListe.Columns.Add(LoadPack.Translate(c), Math.Max(60, 600 / Math.Max(1, Colonnes.Length)));
            vListe.DoubleClick += delegate { Valider(); };
            vListe.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.Handled = e.SuppressKeyPress = true;
                    Valider();
                }
            };
            vInfo.SetBounds(12, 356, 400, 36);
            vInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vOk.Text = LoadPack.Translate("OK");
            vOk.SetBounds(472, 362, 75, 28);
            vOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            vOk.Click += delegate { Valider(); };
            vAnnuler.Text = LoadPack.Translate("Annuler");
            vAnnuler.SetBounds(553, 362, 75, 28);
            vAnnuler.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Escape reaches this button through CancelButton; the dialog then closes with Cancel,
            // and Choisir is not called.
            vAnnuler.DialogResult = DialogResult.Cancel;
            vAnnuler.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            CancelButton = vAnnuler;
            Controls.Add(vListe);
            Controls.Add(vInfo);
            Controls.Add(vOk);
            Controls.Add(vAnnuler);
            // Focus goes to where the user starts: the search box if there is one, else the list.
            Shown += delegate { if (AvecRecherche) vRecherche.Focus(); else vListe.Focus(); };
        }

        /// <summary>Shows these lines (Tag: what the line stands for, then the text of each column).</summary>
        protected void Remplir(IEnumerable<KeyValuePair<object, string[]>> Lignes)
        {
            // Any earlier rows are replaced, and the first new row is selected. An empty list
            // leaves no selection, so Selection is null and the base Choisir refuses it.
            vListe.BeginUpdate();
            vListe.Items.Clear();
            foreach (var l in Lignes)
                vListe.Items.Add(new ListViewItem(l.Value) { Tag = l.Key });
            if (vListe.Items.Count > 0)
                vListe.Items[0].Selected = true;
            vListe.EndUpdate();
        }

        /// <summary>What the selected line stands for (null: none).</summary>
        protected object Selection => vListe.SelectedItems.Count > 0 ? vListe.SelectedItems[0].Tag : null;

        /// <summary>Fills the list for the text typed in the search box.</summary>
        protected virtual void Rechercher(string Texte)
        {
        }

        /// <summary>Takes the line chosen; false keeps the dialog open.</summary>
        protected virtual bool Choisir(object Tag) => Tag != null;

        void Valider()
        {
            // With MultiSelect off, Selection is the single selected row's Tag or null; Choisir
            // returning false leaves the dialog open with no result set.
            if (!Choisir(Selection))
                return;
            DialogResult = DialogResult.OK;
            Close();
        }

        protected static KeyValuePair<object, string[]> Ligne(object Tag, params object[] Valeurs)
        {
            var t = new string[Valeurs.Length];
            for (int i = 0; i < Valeurs.Length; i++)
                t[i] = Convert.ToString(Valeurs[i]) ?? "";
            return new KeyValuePair<object, string[]>(Tag, t);
        }
    }
}
