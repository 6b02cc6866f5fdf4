using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Numeric up-down of the program's screens.</summary>
    public partial class VNumericUpDown : NumericUpDown
    {
    }
}
