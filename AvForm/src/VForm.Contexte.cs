using System;
using System.Windows.Forms;

namespace AvForm
{
    public partial class VForm
    {
        /// <summary>The context the opener gave (SetContext).</summary>
        public object Context { get; private set; }

        /// <summary>
        /// Context given by the host that opens the window (a plug-in entry with its arguments,
        /// for example); windows override it to read what concerns them.
        /// </summary>
        public virtual void SetContext(object Context)
        {
            this.Context = Context;
        }

        /// <summary>Raised when the window is first shown, for it to read its saved preferences.</summary>
        public event EventHandler ApresLectureXml;

        /// <summary>Raised when the window has closed, for it to save its preferences.</summary>
        public event EventHandler AvantSauvegardXml;

        protected override void OnShown(EventArgs e)
        {
            ApresLectureXml?.Invoke(this, EventArgs.Empty);
            base.OnShown(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            AvantSauvegardXml?.Invoke(this, EventArgs.Empty);
            base.OnFormClosed(e);
        }
    }
}
