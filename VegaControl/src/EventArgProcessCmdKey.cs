using System;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// A key the window receives before its controls (ProcessCmdKey of the window): Keys is the key with
    /// its modifiers; a subscriber that handles it sets Traiter, and the key goes no further.
    /// </summary>
    public class EventArgProcessCmdKey : EventArgs
    {
        public EventArgProcessCmdKey(Keys Keys)
        {
            this.Keys = Keys;
        }

        public Keys Keys { get; private set; }

        /// <summary>True once a subscriber has handled the key.</summary>
        public bool Traiter { get; set; }
    }
}
