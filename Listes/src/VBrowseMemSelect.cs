using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Choice of one row of a list in memory (Liste: text shown and value): OK with a row
    /// selected gives it in Selected (the Tuple of the list).
    /// </summary>
    public partial class VBrowseMemSelect : AvForm.VForm
    {
        readonly ListBox _Liste = new ListBox { Dock = DockStyle.Fill };
        List<Tuple<string, object>> _Donnees = new List<Tuple<string, object>>();

        public VBrowseMemSelect(string Message)
        {
            Text = LoadResources.LoadPack.Translate("Sélection");
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 260);
            var label = new Label { Text = Message ?? "", Dock = DockStyle.Top, Height = 40 };
            var bas = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler"), DialogResult = DialogResult.Cancel };
            bas.Controls.Add(annuler);
            bas.Controls.Add(ok);
            Controls.Add(_Liste);
            Controls.Add(label);
            Controls.Add(bas);
            AcceptButton = ok;
            CancelButton = annuler;
            _Liste.DoubleClick += (s, e) => { if (_Liste.SelectedIndex >= 0) { DialogResult = DialogResult.OK; Close(); } };
        }

        /// <summary>The rows (text, value).</summary>
        public List<Tuple<string, object>> Liste
        {
            get { return _Donnees; }
            set
            {
                _Donnees = value ?? new List<Tuple<string, object>>();
                _Liste.Items.Clear();
                foreach (var t in _Donnees) _Liste.Items.Add(t.Item1);
            }
        }

        /// <summary>The row chosen, or null.</summary>
        public object Selected => _Liste.SelectedIndex >= 0 && _Liste.SelectedIndex < _Donnees.Count ? _Donnees[_Liste.SelectedIndex] : null;
    }
}
