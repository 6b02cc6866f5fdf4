using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Group box of the program's screens.</summary>
    public partial class VGroupBox : GroupBox
    {
    }
}
