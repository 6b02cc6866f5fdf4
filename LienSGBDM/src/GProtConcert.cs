using System.Windows.Forms;

namespace LienSGBDM
{
    /// <summary>
    /// What the program shares with the payment terminal link (Concert protocol): the window the
    /// user works in when the program is not the till (the actions of the terminal and the mails
    /// that follow a payment run for it).
    /// </summary>
    public static class GProtConcert
    {
        static Form _ContexteUtilisateur;

        /// <summary>The window given by the program, else the active one, else the first open.</summary>
        public static Form ContexteUtilisateur
        {
            get
            {
                if (_ContexteUtilisateur != null && !_ContexteUtilisateur.IsDisposed)
                    return _ContexteUtilisateur;
                if (Form.ActiveForm != null)
                    return Form.ActiveForm;
                return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            }
            set { _ContexteUtilisateur = value; }
        }
    }
}
