using System;
using System.Windows.Forms;
using logger;

namespace ExtractionWindow
{
    /// <summary>How the front end deals with the errors of a print it launched.</summary>
    public static partial class Impression
    {
        /// <summary>
        /// A print failed: the error is written to the log and the work goes on with what comes
        /// next (a failing printer does not stop the work of the window). Always true: dealt with.
        /// </summary>
        public static bool IgnoreAndTryNext(Exception Erreur, Form Fenetre)
        {
            ULog.AppLog.Warning(Erreur, "Impression ignorée" + (Fenetre != null ? " (" + Fenetre.Text + ")" : ""));
            return true;
        }
    }
}
