using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Numeric up-down of the program's screens.</summary>
    public partial class VNumericUpDown : NumericUpDown
    {
        /// <summary>A number typed in the box is taken when the box is left (Mono keeps the former value on Tab).</summary>
        protected override void OnLeave(System.EventArgs e) { ValidateEditText(); base.OnLeave(e); }
    }
}
