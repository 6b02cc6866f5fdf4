using System.Drawing;

namespace Listes
{
    // Alignment, tag, editing, hiding of a column.
    public partial class BColumnHeader
    {
        /// <summary>Alignment of the cells of the column.</summary>
        public ContentAlignment ColAlign { get; set; } = ContentAlignment.MiddleLeft;

        /// <summary>Data the caller attaches to the column (e.g. the size it shows).</summary>
        public object Tag { get; set; }

        /// <summary>True when the cells of the column are edited in the grid (ListeAvecBouton).</summary>
        public bool ColonneEdit { get; set; }

        /// <summary>Kind of entry of the column's cells (index in ListeAvecBouton.ControlSaisies).</summary>
        public int TypeSaisie { get; set; }

        /// <summary>Width to give back when the column is shown again.</summary>
        public int SauvWidth { get; set; } = 60;

        /// <summary>Index of the header's image.</summary>
        public int ImageIndex { get; set; } = -1;

        /// <summary>True: a cell equal to the one above it is shown empty.</summary>
        public bool VideSiDouble { get; set; }

        /// <summary>Text of a cell of the column from its value (null: the value as text).</summary>
        public System.Func<object, string> Formateur { get; set; }

        /// <summary>True while the column is hidden (Cacher).</summary>
        public bool Cachee { get; private set; }

        /// <summary>Hides the column (width 0), keeping its width to show it again.</summary>
        public void Cacher()
        {
            if (Cachee) return;
            if (Width > 0) SauvWidth = Width;
            Width = 0;
            Cachee = true;
            ListView?.ColonnesModifiees();
        }

        /// <summary>Shows again a hidden column with its kept width.</summary>
        public void Montrer()
        {
            if (!Cachee) return;
            Width = SauvWidth > 0 ? SauvWidth : 60;
            Cachee = false;
            ListView?.ColonnesModifiees();
        }
    }
}
