/*
 * Takes a folder path, typed in a text box or picked in a folder dialog opened by the "..."
 * button; both ways share the one text that Repertoire reads and writes.
 */
using System;
using System.Windows.Forms;

namespace AvTextBox
{
    /// <summary>
    /// A folder input: the path typed or chosen with a folder dialog ("..." button).
    /// </summary>
    public partial class AvRepertoire : UserControl
    {
        readonly TextBox _Texte = new TextBox();
        readonly Button _Choix = new Button();

        public AvRepertoire()
        {
            _Choix.Text = "...";
            _Choix.Width = 24;
            _Choix.Dock = DockStyle.Right;
            _Texte.Dock = DockStyle.Fill;
            _Choix.Click += Choix_Click;
            Controls.Add(_Texte);
            // The button is added last so its right dock is laid out first and the filling text
            // box takes the remaining width.
            Controls.Add(_Choix);
            Height = 20;
        }

        /// <summary>The folder ("" when none).</summary>
        public string Repertoire
        {
            get { return _Texte.Text; }
            set { _Texte.Text = value ?? ""; }
        }

        void Choix_Click(object sender, EventArgs e)
        {
            using (var d = new FolderBrowserDialog { SelectedPath = Repertoire })
            {
                // On cancel the typed path stays as it was.
                if (d.ShowDialog(this) == DialogResult.OK)
                    Repertoire = d.SelectedPath;
            }
        }
    }
}
