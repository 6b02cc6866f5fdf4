using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvControl
{
    /// <summary>
    /// A question with one button per answer (AddButton: text, image, value): the window closes
    /// with OK on a button, and Selected gives that button's value; Cancel closes with Cancel.
    /// </summary>
    public partial class VMultiButton : AvForm.VForm
    {
        readonly FlowLayoutPanel _Boutons = new FlowLayoutPanel();

        /// <summary>The value of the button chosen (null before a choice).</summary>
        public object Selected { get; private set; }

        public VMultiButton(string Titre, string Message)
        {
            Text = Titre ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(320, 80);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var label = new Label { Text = Message ?? "", AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(8) };
            _Boutons.Dock = DockStyle.Fill;
            _Boutons.FlowDirection = FlowDirection.TopDown;
            _Boutons.AutoSize = true;
            _Boutons.Padding = new Padding(8);
            var annuler = new Button { Text = LoadResources.LoadPack.Translate("Annuler"), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(_Boutons);
            Controls.Add(label);
            Controls.Add(annuler);
            CancelButton = annuler;
        }

        /// <summary>Adds an answer.</summary>
        public Button AddButton(string Texte, Image Image, object Valeur)
        {
            var b = new Button { Text = Texte ?? "", Image = Image, TextImageRelation = TextImageRelation.ImageBeforeText, Width = 280, Tag = Valeur };
            b.Click += (s, e) =>
            {
                Selected = ((Button)s).Tag;
                DialogResult = DialogResult.OK;
                Close();
            };
            _Boutons.Controls.Add(b);
            return b;
        }

        /// <summary>The buttons, in the order they were added.</summary>
        public Control.ControlCollection Boutons => _Boutons.Controls;
    }
}
