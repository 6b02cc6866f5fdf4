/*
 * A folding group. Clicking the bold title toggles Retracted, which either hides the content panel
 * and shrinks the control to the title's height, or shows the panel again and restores the height
 * saved when it folded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// A group that folds: a title bar (click to fold or unfold) over vPanelContainer, the panel
    /// holding the group's controls. UseLeftMargin indents the content.
    /// </summary>
    public partial class VRetractGroup2 : VUserControl
    {
        private readonly VLabel _Title = new VLabel();
        private bool _Retracted;
        private int _ExpandedHeight;
        private bool _UseLeftMargin;

        public VPanel vPanelContainer = new VPanel();

        public VRetractGroup2()
        {
            _Title.Dock = DockStyle.Top;
            _Title.Height = 20;
            _Title.Font = new Font(Font, FontStyle.Bold);
            _Title.Cursor = Cursors.Hand;
            _Title.Click += delegate { Retracted = !Retracted; };
            vPanelContainer.Dock = DockStyle.Fill;
            Controls.Add(vPanelContainer);
            // The title is added after the fill panel, so docking places it first at the top and
            // the panel fills the rest.
            Controls.Add(_Title);
        }

        public string Title
        {
            get { return _Title.Text; }
            set { _Title.Text = value; }
        }

        public bool UseLeftMargin
        {
            get { return _UseLeftMargin; }
            // True gives the content a 16-pixel left padding, and false removes it.
            set { _UseLeftMargin = value; vPanelContainer.Padding = new Padding(value ? 16 : 0, 0, 0, 0); }
        }

        /// <summary>True while folded (only the title shows).</summary>
        public bool Retracted
        {
            get { return _Retracted; }
            set
            {
                // Setting the current state again returns early, so the saved height is never
                // overwritten with the folded height.
                if (value == _Retracted) return;
                _Retracted = value;
                if (value)
                {
                    _ExpandedHeight = Height;
                    vPanelContainer.Visible = false;
                    Height = _Title.Height;
                }
                else
                {
                    vPanelContainer.Visible = true;
                    // Restores the height saved at folding, raised to MinimumSize if needed: a
                    // saved 120 with a minimum height of 150 gives 150.
                    Height = Math.Max(_ExpandedHeight, MinimumSize.Height);
                }
            }
        }
    }
}
