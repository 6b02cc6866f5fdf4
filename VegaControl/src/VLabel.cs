using System.Drawing;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Label of the program's screens. ColorFix keeps the colour the designer gave; otherwise the
    /// label takes the text colour of its parent.
    /// </summary>
    public partial class VLabel : Label
    {
        private bool _ColorFix;

        public bool ColorFix
        {
            get { return _ColorFix; }
            set { _ColorFix = value; }
        }

        protected override void OnParentForeColorChanged(System.EventArgs e)
        {
            if (!_ColorFix)
                base.OnParentForeColorChanged(e);
        }
    }
}
