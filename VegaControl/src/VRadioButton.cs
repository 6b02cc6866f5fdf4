using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Radio button of the program's screens.</summary>
    public partial class VRadioButton : RadioButton
    {
    }
}
