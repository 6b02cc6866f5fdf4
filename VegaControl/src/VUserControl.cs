using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Base of the program's user controls (panels, settings controls).</summary>
    public partial class VUserControl : UserControl
    {
    }
}
