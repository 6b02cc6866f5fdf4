using System;
using System.Windows.Forms;

namespace AvForm.FormFlottante
{
    /// <summary>
    /// The tabs under a record panel (its linked lists). The panel publishes its context (the
    /// record shown) when it changes, and hands its controls back before it is saved.
    /// </summary>
    public partial class ConteneurTabForm : TabControl
    {
        /// <summary>Raised when the record shown by the panel changes.</summary>
        public event EventHandler ContextChanged;

        /// <summary>Raised when the panel takes back the values of the tabs before saving.</summary>
        public event EventHandler ControlsReturned;

        /// <summary>The panel whose record the tabs show.</summary>
        public Control Contexte { get; private set; }

        public void PublishContextChanged(Control Source)
        {
            Contexte = Source;
            ContextChanged?.Invoke(Source, EventArgs.Empty);
        }

        public void ReturnControls(Control Source)
        {
            ControlsReturned?.Invoke(Source, EventArgs.Empty);
        }
    }
}
