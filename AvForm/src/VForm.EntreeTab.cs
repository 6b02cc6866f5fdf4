using System.Windows.Forms;

namespace AvForm
{
    public partial class VForm
    {
        /// <summary>
        /// Enter acts as Tab in the window (a scanner ends each code with Enter): a text box of
        /// the program is asked first (VTextBox.PressTabKey may keep the focus), then the focus
        /// moves to the next control. Buttons and multi-line boxes keep their Enter.
        /// </summary>
        public bool EnterTab { get; set; }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (EnterTab && keyData == Keys.Enter)
            {
                Control actif = ControleActif();
                if (actif != null && !(actif is IButtonControl) && !(actif is TextBox t && t.Multiline && t.AcceptsReturn))
                {
                    if (actif is VegaControl.VTextBox v && v.OnPressTabKey(new VegaControl.VTextBox.EventArgTab())) return true;
                    SelectNextControl(actif, true, true, true, true);
                    return true;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>The control holding the focus, inside the containers of the window.</summary>
        Control ControleActif()
        {
            Control c = ActiveControl;
            while (c is ContainerControl cc && cc.ActiveControl != null) c = cc.ActiveControl;
            return c;
        }
    }
}
