using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Button of a tool bar of the program's screens.</summary>
    public partial class VToolStripButton : ToolStripButton
    {
    }
}
