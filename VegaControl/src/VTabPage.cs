using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Tab page of the program's screens.</summary>
    public partial class VTabPage : TabPage
    {
    }
}
