using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Tool bar of the program's screens.</summary>
    public partial class VToolStrip : ToolStrip
    {
    }
}
