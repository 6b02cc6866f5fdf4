using System;

namespace VegaControl
{
    public partial class VNumericUpDown
    {
        /// <summary>The value as a whole number; a value set out of bounds is brought within them.</summary>
        public int ValueInt
        {
            get { return (int)Math.Round(Value); }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }
    }
}
