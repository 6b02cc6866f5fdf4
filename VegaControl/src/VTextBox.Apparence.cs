using System;
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VTextBox
    {
        /// <summary>Keeps the colours given by the form even when the box is disabled or read-only.</summary>
        public bool ForceColor { get; set; }

        /// <summary>Lets the back colour be transparent (drawn by the parent).</summary>
        public bool SupportTransparency { get; set; }

        string _TextInterieur = "";

        /// <summary>Hint shown in grey inside the box while it is empty and not focused.</summary>
        public string TextInterieur
        {
            get { return _TextInterieur; }
            set { _TextInterieur = value ?? ""; Invalidate(); }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            const int WM_PAINT = 0x000F;
            if (m.Msg == WM_PAINT && _TextInterieur != "" && Text == "" && !Focused && IsHandleCreated)
                using (Graphics g = CreateGraphics())
                    TextRenderer.DrawText(g, _TextInterieur, Font, ClientRectangle, SystemColors.GrayText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }
    }
}
