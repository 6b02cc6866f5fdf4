using System;
using System.Windows.Forms;
using TemplateObjet;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>
        /// The action of a window in a front-end context (its own connection), then Fin with the
        /// treatment. An error of the action is offered to Erreur first (when given): true, it is
        /// handled; otherwise it is shown to the window's user. Fin is not run after an error.
        /// Attente shows the wait cursor while the action runs.
        /// </summary>
        public static void Action(Form Fenetre, Action<ContexteFrontEnd> Traitement, Action<DesignProgress.Traitment> Fin, Func<DesignProgress.Traitment, Exception, bool> Erreur, bool Attente = false)
        {
            Cursor avant = Cursor.Current;
            if (Attente) Cursor.Current = Cursors.WaitCursor;
            var t = new DesignProgress.Traitment();
            try
            {
                using (var ctx = new ContexteFrontEnd(t))
                    Traitement?.Invoke(ctx);
            }
            catch (Exception e)
            {
                logger.ULog.AppLog?.Error(e, "SGBDM.Action");
                if (Erreur != null && Erreur(t, e))
                    return;
                if (Fenetre != null && Fenetre.Visible)
                {
                    MessageBox.Show(Fenetre, e.Message, Fenetre.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                throw;
            }
            finally
            {
                if (Attente) Cursor.Current = avant;
            }
            Fin?.Invoke(t);
        }
    }
}
