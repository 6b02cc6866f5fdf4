using System;
using System.Windows.Forms;
using TemplateObjet;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>
        /// The action of a window in a front-end context (its own connection), then Fin with the
        /// treatment. Erreur (when given) receives an error of the action instead of the window's
        /// user, and Fin is then not run; Attente shows the wait cursor while the action runs.
        /// </summary>
        public static void Action(Form Fenetre, Action<ContexteFrontEnd> Traitement, Action<DesignProgress.Traitment> Fin, Action<Exception> Erreur, bool Attente = false)
        {
            Cursor avant = Cursor.Current;
            if (Attente) Cursor.Current = Cursors.WaitCursor;
            var t = new DesignProgress.Traitment();
            try
            {
                using (var ctx = new ContexteFrontEnd(t))
                    Traitement?.Invoke(ctx);
            }
            catch (Exception e) when (Erreur != null)
            {
                logger.ULog.AppLog?.Error(e, "SGBDM.Action");
                Erreur(e);
                return;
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
            finally
            {
                if (Attente) Cursor.Current = avant;
            }
            Fin?.Invoke(t);
        }
    }
}
