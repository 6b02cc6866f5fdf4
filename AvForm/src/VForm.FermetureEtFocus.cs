using System;
using System.Windows.Forms;

namespace AvForm
{
    public partial class VForm
    {
        Control _FocusControl;
        string _NomOperationEnCours = "";

        /// <summary>
        /// The window's closing check: raised when the window is about to close; a handler
        /// refuses the close by setting e.Cancel (a window being killed closes anyway).
        /// </summary>
        public event FormClosingEventHandler ControlFermeture
        {
            add { FormClosing += value; }
            remove { FormClosing -= value; }
        }

        /// <summary>
        /// The control that takes the focus the next time the window becomes active (after a
        /// window it opened has closed, for example); null: the window's own choice.
        /// </summary>
        public Control FocusControl
        {
            get { return _FocusControl; }
            set { _FocusControl = value; }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Control c = _FocusControl;
            _FocusControl = null;
            if (c != null && !c.IsDisposed && c.CanFocus)
                c.Focus();
        }

        /// <summary>
        /// Shows the name of the operation in progress (a salesperson, the program) after the
        /// window's title; an empty name shows the title alone.
        /// </summary>
        public void ModifierNomOperationEnCours(string Nom)
        {
            string titre = Text ?? "";
            string ancien = _NomOperationEnCours == "" ? "" : " - " + _NomOperationEnCours;
            if (ancien != "" && titre.EndsWith(ancien))
                titre = titre.Substring(0, titre.Length - ancien.Length);
            _NomOperationEnCours = Nom ?? "";
            Text = _NomOperationEnCours == "" ? titre : titre + " - " + _NomOperationEnCours;
        }

        /// <summary>
        /// Frames a change of everything the window shows: step 0 starts it (layout suspended,
        /// wait cursor), step 2 ends it (layout and cursor back); other steps change nothing.
        /// </summary>
        public void Initialisation(int Etape)
        {
            if (Etape == 0)
            {
                SuspendLayout();
                UseWaitCursor = true;
            }
            else if (Etape == 2)
            {
                UseWaitCursor = false;
                ResumeLayout(true);
            }
        }
    }
}
