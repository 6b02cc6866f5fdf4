/*
 * Draws a one-pixel dark border around the client area when ExStyle is Border, repainting on every
 * style change and on resize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VPanel
    {
        PanelExStyle _ExStyle;

        /// <summary>Edge drawn around the panel (inside its Padding).</summary>
        public PanelExStyle ExStyle
        {
            get { return _ExStyle; }
            set { _ExStyle = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The border is drawn after the base paint so the background does not cover it.
            if (_ExStyle == PanelExStyle.Border)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }

        protected override void OnResize(System.EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // Repainting the whole panel on resize moves the border to the new edge instead of
            // leaving it at the old size.
            if (_ExStyle != PanelExStyle.None)
                Invalidate();
        }
    }
}
