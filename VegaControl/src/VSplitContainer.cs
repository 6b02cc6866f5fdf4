using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Split container of the program's screens.</summary>
    public partial class VSplitContainer : SplitContainer
    {
    }
}
