using System;

namespace VegaControl
{
    public partial class VTextBox
    {
        /// <summary>
        /// Raised when the user changes the text (typing, pasting, a key of a touch keypad); not
        /// when the program sets it while the box does not have the focus.
        /// </summary>
        public event EventHandler DataChanged;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (Focused)
                DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
