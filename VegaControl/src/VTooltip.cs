using System.ComponentModel;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Tool tip of the program's screens; an empty text shows no tip.</summary>
    public partial class VTooltip : ToolTip
    {
        public VTooltip() { }

        public VTooltip(IContainer cont) : base(cont) { }
    }
}
