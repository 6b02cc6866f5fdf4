/*
 * Paints each item of the drop-down itself, alternating two pairs of back and text colours by item
 * index. The system highlight colours replace them for the selected item.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VComboBox
    {
        /// <summary>Colours of the even and odd items of the drop-down list (owner drawn).</summary>
        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index -1, the edit area drawn with no item, is left to the base drawing.
            if (e.Index < 0) { base.OnDrawItem(e); return; }
            bool selection = (e.State & DrawItemState.Selected) != 0;
            // Even indices take the ligne1 colours and odd ones the ligne2 colours, so items 0 and
            // 2 use ligne1 and item 1 uses ligne2.
            Color fond = selection ? SystemColors.Highlight : (e.Index % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2);
            Color texte = selection ? SystemColors.HighlightText : (e.Index % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2);
            using (var b = new SolidBrush(fond)) e.Graphics.FillRectangle(b, e.Bounds);
            TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font ?? Font, e.Bounds, texte, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            // The base call comes after painting, so DrawItem subscribers still run and can draw
            // over the item.
            base.OnDrawItem(e);
        }
    }
}
