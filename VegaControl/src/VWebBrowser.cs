using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Browser of the program's screens: shows the HTML pages the screens compose (DocumentText);
    /// its links are commands the screen reads in Navigating.
    /// </summary>
    public partial class VWebBrowser : WebBrowser
    {
    }
}
