using System;
using System.Windows.Forms;
using RepGestionBase;
using TemplateObjet;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>
        /// Runs a database action for a window: the first delegate works in a front-end context
        /// (its own connection), the second runs afterwards (the window side: refresh, close)
        /// with the treatment of the action. An error of the action is shown to the window's user
        /// and the second delegate is not run.
        /// </summary>
        public static void Action(Form Fenetre, Action<ContexteFrontEnd> Traitement, Action<DesignProgress.Traitment> Fin = null)
        {
            var t = new DesignProgress.Traitment();
            try
            {
                using (var ctx = new ContexteFrontEnd(t))
                    Traitement?.Invoke(ctx);
            }
            catch (Exception e)
            {
                logger.ULog.AppLog?.Error(e, "SGBDM.Action");
                if (Fenetre != null && Fenetre.Visible)
                {
                    MessageBox.Show(Fenetre, e.Message, Fenetre.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                throw;
            }
            Fin?.Invoke(t);
        }
    }
}
