using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Base of the program's windows: a tool tip every control can use (vToolTip), ShowOwned to
    /// open the window over its parent with ApresParentReactive raised once the window has closed
    /// and the parent is active again, and Kill to close it whatever it holds.
    /// </summary>
    public partial class VForm : Form
    {
        protected VegaControl.VTooltip vToolTip;
        private IContainer _VFormComponents = new Container();
        private bool _Killed;

        public VForm()
        {
            vToolTip = new VegaControl.VTooltip(_VFormComponents);
            AuthorizePlugin = true;
            WindowsManager.Manager.Register(this);
        }

        /// <summary>Whether plug-ins may add their actions to this window.</summary>
        [DefaultValue(true)]
        public bool AuthorizePlugin { get; set; }

        /// <summary>Raised once the window has closed and its parent is active again.</summary>
        public event EventHandler ApresParentReactive;

        /// <summary>True once Kill was called.</summary>
        public bool Killed
        {
            get { return _Killed; }
        }

        /// <summary>Shows the window (non-modal) owned by the parent given.</summary>
        public void ShowOwned(Form parent)
        {
            if (parent != null && !parent.IsDisposed)
            {
                FormClosed += delegate
                {
                    if (parent.IsDisposed)
                    {
                        OnApresParentReactive(EventArgs.Empty);
                        return;
                    }
                    parent.Activate();
                    parent.BeginInvoke(new Action(delegate { OnApresParentReactive(EventArgs.Empty); }));
                };
                Show(parent);
            }
            else
            {
                FormClosed += delegate { OnApresParentReactive(EventArgs.Empty); };
                Show();
            }
        }

        protected virtual void OnApresParentReactive(EventArgs e)
        {
            EventHandler h = ApresParentReactive;
            if (h != null)
                h(this, e);
        }

        /// <summary>Closes and frees the window at once, without asking anything.</summary>
        public void Kill()
        {
            if (_Killed || IsDisposed)
                return;
            _Killed = true;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Kill));
                return;
            }
            Close();
            Dispose();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (_Killed)
                e.Cancel = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _VFormComponents != null)
            {
                _VFormComponents.Dispose();
                _VFormComponents = null;
            }
            base.Dispose(disposing);
        }
    }
}
