using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Link label of the program's screens.</summary>
    public partial class VLinkLabel : LinkLabel
    {
    }
}
