using System;
using System.Globalization;

namespace Listes
{
    public partial struct BListViewModule
    {
        /// <summary>The cell as text ("" when empty).</summary>
        public string Text => donnee == null ? "" : Convert.ToString(donnee, CultureInfo.CurrentCulture);
    }
}
