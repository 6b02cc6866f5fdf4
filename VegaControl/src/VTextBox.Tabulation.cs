using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

namespace VegaControl
{
    public partial class VTextBox
    {
        /// <summary>Tab pressed in the box: Cancel keeps the focus in the box.</summary>
        public class EventArgTab : CancelEventArgs
        {
        }

        /// <summary>Raised when Tab is pressed in the box (Enter too in a window where Enter
        /// acts as Tab), before the focus moves on.</summary>
        public event EventHandler<EventArgTab> PressTabKey;

        /// <summary>Raises PressTabKey; true when a handler kept the focus in the box.</summary>
        public bool OnPressTabKey(EventArgTab e)
        {
            PressTabKey?.Invoke(this, e);
            return e.Cancel;
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Tab && OnPressTabKey(new EventArgTab())) return true;
            return base.ProcessDialogKey(keyData);
        }

        bool _FocusDemande;

        /// <summary>Focus of the box, noted for OnValidated: Mono does nothing when the box has it.</summary>
        public new bool Focus()
        {
            _FocusDemande = true;
            return base.Focus();
        }

        /// <summary>
        /// A Validated handler that put the focus on another control (the Tab that starts a debit
        /// focuses the search box), or on the box itself (an unknown cashier), keeps it there:
        /// Mono's Tab goes on to the next control after it.
        /// </summary>
        protected override void OnValidated(EventArgs e)
        {
            _FocusDemande = false;
            base.OnValidated(e);
            Control c = FindForm();
            while (c != null && !c.Focused) c = c.Controls.Cast<Control>().FirstOrDefault(x => x.ContainsFocus);
            if (c != null && (c != this || _FocusDemande)) BeginInvoke(new Action(() => c.Focus()));
        }

        /// <summary>
        /// Mono runs the key handling of the box (its ProcessCmdKey and ProcessDialogKey, the
        /// window's keys, PressTabKey) outside the error handler of the message loop: an error
        /// raised there goes to Application.ThreadException as the other errors of a screen.
        /// </summary>
        public override bool PreProcessMessage(ref Message msg)
        {
            try { return base.PreProcessMessage(ref msg); }
            catch (Exception e) { Application.OnThreadException(e); return true; }
        }
    }
}
