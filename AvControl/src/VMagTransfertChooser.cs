/*
 * Builds a dialog with two drop-down lists of the same stores and a button that checks the choice.
 * When the window loads, Charger reads the stores into Magasin items and puts them in both lists.
 * OK closes the window with DialogResult.OK only when both lists have a selection and the two
 * stores differ; otherwise a message is shown and the dialog stays open. The caller then reads
 * SelectedEmetteur and SelectedRecepteur.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LienSGBDM;

namespace AvControl
{
    /// <summary>
    /// Choice of the two stores of a transfer: the sending store (SelectedEmetteur) and the
    /// receiving one (SelectedRecepteur), among the stores not in quarantine; OK needs two
    /// different stores.
    /// </summary>
    public partial class VMagTransfertChooser : AvForm.VForm
    {
        readonly ComboBox _Emetteur = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        readonly ComboBox _Recepteur = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        readonly Button _Ok = new Button { Text = "OK" };

        /// <summary>
        /// The ComboBox shows each item by its ToString, which gives Libelle; No is the number the
        /// Selected properties read back.
        /// </summary>
        class Magasin
        {
            public long No;
            public string Libelle;
            public override string ToString() => Libelle;
        }

        /// <summary>
        /// Null while nothing is picked: SelectedItem is null, so the cast and No give null.
        /// </summary>
        public long? SelectedEmetteur => (_Emetteur.SelectedItem as Magasin)?.No;
        public long? SelectedRecepteur => (_Recepteur.SelectedItem as Magasin)?.No;

        public VMagTransfertChooser()
        {
            Text = LoadResources.LoadPack.Translate("Magasins du transfert");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(300, 150);
            var l1 = new Label { Text = LoadResources.LoadPack.Translate("Magasin émetteur"), Location = new Point(10, 8), AutoSize = true };
            var l2 = new Label { Text = LoadResources.LoadPack.Translate("Magasin récepteur"), Location = new Point(10, 56), AutoSize = true };
            _Emetteur.Location = new Point(10, 26);
            _Recepteur.Location = new Point(10, 74);
            _Ok.Location = new Point(130, 112);
            var annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler"), Location = new Point(210, 112), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { l1, _Emetteur, l2, _Recepteur, _Ok, annuler });
            CancelButton = annuler;
            _Ok.Click += (s, e) =>
            {
                // Both values are long?, and the nulls are checked first. Example: sender 3 and
                // receiver 3 are equal, so the message is shown and the dialog stays open.
                if (SelectedEmetteur == null || SelectedRecepteur == null || SelectedEmetteur == SelectedRecepteur)
                {
                    MessageBox.Show(this, LoadResources.LoadPack.Translate("Choisissez deux magasins différents"), Text);
                    return;
                }
                DialogResult = DialogResult.OK;
                Close();
            };
            // The list is read on Load, not in the constructor, so the database is queried only
            // when the window is about to be shown.
            Load += (s, e) => Charger();
        }

        void Charger()
        {
            var liste = new List<Magasin>();
            // The COALESCE calls put 0 and an empty name in place of null columns, so GetInt32 and
            // GetString do not meet DBNull.
            SGBDM.Action(this, c => c.SQLReader("SELECT no_magasin, COALESCE(code_magasin, 0), COALESCE(nom, '') FROM magasin WHERE COALESCE(quarantaine, 0) = 0 ORDER BY code_magasin", data =>
            {
                liste.Add(new Magasin { No = Convert.ToInt64(data.DataReader.GetValue(0)), Libelle = RepCommon.ProcedureFormatage.PMagasin(c.UserParams, null, data.DataReader.GetInt32(1), data.DataReader.GetString(2), "", "") });
            }));
            // Both lists get the same Magasin objects, but each ComboBox keeps its own selection.
            _Emetteur.Items.AddRange(liste.ToArray());
            _Recepteur.Items.AddRange(liste.ToArray());
        }
    }
}
