using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Combo box of the program's screens.</summary>
    public partial class VComboBox : ComboBox
    {
    }
}
