using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LoadResources;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// The plain layout of the task panels: one field a line under its label, and the lists of
    /// numbers typed separated by ';'.
    /// </summary>
    internal class TableArgs : TableLayoutPanel
    {
        public TableArgs()
        {
            Dock = DockStyle.Fill;
            AutoScroll = true;
            ColumnCount = 2;
        }

        /// <summary>A field with its label (none: the field takes the whole line).</summary>
        public T Ligne<T>(string Texte, T Champ) where T : Control
        {
            if (Texte == null)
            {
                Controls.Add(Champ);
                SetColumnSpan(Champ, 2);
            }
            else
            {
                Controls.Add(new Label { Text = LoadPack.Translate(Texte), AutoSize = true, Padding = new Padding(0, 4, 0, 0) });
                Controls.Add(Champ);
            }
            return Champ;
        }

        public static List<string> Liste(string Texte)
        {
            return Texte.Split(';', ',').Select(s => s.Trim()).Where(s => s != "").ToList();
        }
    }
}
