using System;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// A box holding a number code (the debit number of the till): Value is the number typed,
    /// 0 when the box is empty or holds no number. OnValidating checks the format before the
    /// screen uses Value.
    /// </summary>
    public partial class ControlCode : VTextBox
    {
        public long Value
        {
            get { return long.TryParse((Text ?? "").Trim(), out long n) ? n : 0L; }
            set { Text = value.ToString(); }
        }

        /// <summary>
        /// True when the box holds a positive whole number; otherwise the text is selected so
        /// the user types it again, and false.
        /// </summary>
        public bool OnValidating()
        {
            if (long.TryParse((Text ?? "").Trim(), out long n) && n > 0)
                return true;
            SelectAll();
            return false;
        }
    }
}
