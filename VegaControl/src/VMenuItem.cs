using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Item of the program's context menus (classic menus), with an optional icon from the icon
    /// pack (ImageFromIconPack).
    /// </summary>
    public partial class VMenuItem : MenuItem
    {
        private string _ImageFromIconPack;

        public VMenuItem() { }

        public VMenuItem(string text) : base(text) { }

        /// <summary>Icon of the item (classic menus draw none; kept for the item's owner).</summary>
        public Image Image { get; set; }

        public string ImageFromIconPack
        {
            get { return _ImageFromIconPack; }
            set
            {
                _ImageFromIconPack = value;
                if (string.IsNullOrEmpty(value))
                    return;
                try { Image = LoadResources.LoadPack.GetImage(value); } catch { Image = null; }
            }
        }
    }
}
