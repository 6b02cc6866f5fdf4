using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Button of the program's screens, with an optional icon taken from the icon pack by name
    /// (ImageFromIconPack, drawn at IconSize pixels) and a label that may wrap (MultiLineLabel).
    /// </summary>
    public partial class VButton : Button
    {
        private string _ImageFromIconPack;
        private int _IconSize = 16;
        private bool _MultiLineLabel;

        public int IconSize
        {
            get { return _IconSize; }
            set { _IconSize = value; LoadIcon(); }
        }

        /// <summary>Name of the icon in the program's image pack (null: no icon).</summary>
        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set { _ImageFromIconPack = value; LoadIcon(); }
        }

        public bool MultiLineLabel
        {
            get { return _MultiLineLabel; }
            set { _MultiLineLabel = value; AutoEllipsis = !value; }
        }

        private void LoadIcon()
        {
            if (string.IsNullOrEmpty(_ImageFromIconPack))
            {
                Image = null;
                return;
            }
            try
            {
                Image img = LoadResources.LoadPack.GetImage(_ImageFromIconPack);
                Image = new Bitmap(img, new Size(_IconSize, _IconSize));
                ImageAlign = ContentAlignment.MiddleLeft;
                TextImageRelation = TextImageRelation.ImageBeforeText;
            }
            catch
            {
                Image = null;
            }
        }
    }
}
