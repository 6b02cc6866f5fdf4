using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Text box of the program's screens.</summary>
    public partial class VTextBox : TextBox
    {
    }
}
