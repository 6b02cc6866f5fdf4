using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Container of a screen's tool bars (top, bottom, left, right) around its content.</summary>
    public partial class VToolStripContainer : ToolStripContainer
    {
    }
}
