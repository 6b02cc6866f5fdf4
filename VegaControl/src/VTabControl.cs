using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Tab control of the program's screens.</summary>
    public partial class VTabControl : TabControl
    {
    }
}
