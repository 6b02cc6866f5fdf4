using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Check box of the program's screens.</summary>
    public partial class VCheckBox : CheckBox
    {
    }
}
