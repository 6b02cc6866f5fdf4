using System.Drawing;
using System.Windows.Forms;

namespace VegaControl.Templates
{
    /// <summary>A paragraph of explanation on a screen (a wrapped label in the hint colour).</summary>
    public partial class VExplainations : VLabel
    {
        public VExplainations()
        {
            ForeColor = SystemColors.GrayText;
            AutoSize = false;
        }
    }
}
