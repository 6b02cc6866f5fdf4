using System;

namespace AvForm
{
    public partial class AvDate
    {
        /// <summary>The value entered changed (the date, same moment as DateChanged).</summary>
        public event EventHandler DataChanged
        {
            add { DateChanged += value; }
            remove { DateChanged -= value; }
        }
    }
}
