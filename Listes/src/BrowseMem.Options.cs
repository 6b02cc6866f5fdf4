using System.Windows.Forms;

namespace Listes
{
    public partial class BrowseMem<T>
    {
        /// <summary>The entry form opens as a floating window.</summary>
        public bool FenetrePop { get; set; }

        /// <summary>The list shows personal data (its exports are logged).</summary>
        public bool isRGPD { get; set; }
    }
}
