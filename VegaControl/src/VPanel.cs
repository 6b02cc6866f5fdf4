using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Panel of the program's screens.</summary>
    public partial class VPanel : Panel
    {
    }
}
