/*
 * Both constructors defer to ContextMenuStrip. The container overload lets the menu be disposed
 * along with its container.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Context menu of the program's screens.</summary>
    public partial class VContextMenuStrip : ContextMenuStrip
    {
        public VContextMenuStrip()
        {
        }

        public VContextMenuStrip(IContainer container) : base(container)
        {
        }
    }
}
