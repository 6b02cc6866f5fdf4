using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LienSGBDM;
using RepGestionBase;

namespace VReport.Impression
{
    /// <summary>
    /// Sends a document to the report printer. STAND-IN of the report engine (see ReportOutput):
    /// "printing" writes the document's text to a file of the report folder.
    /// </summary>
    public static class VReporter
    {
        /// <summary>
        /// In the background of the window: gets the document (Document), then prints it on the
        /// printer named (null: the default one). An error is passed to Erreur, which tells
        /// whether it is dealt with (true) or raised again (false, or no Erreur).
        /// </summary>
        public static void LoadPrintEnvAndLaunch(Form Fenetre, Func<ContexteMetier, Stream> Document, string Imprimante, Func<Exception, bool> Erreur)
        {
            SGBDM.Action(Fenetre, c =>
            {
                try
                {
                    Imprime(Document(c), Imprimante);
                }
                catch (Exception ex)
                {
                    if (Erreur == null || !Erreur(ex))
                        throw;
                }
            });
        }

        /// <summary>Prints a document (text); returns the file written, null when there is no document.</summary>
        public static string Imprime(Stream Document, string Imprimante)
        {
            if (Document == null)
                return null;
            string texte;
            using (Document)
            using (var r = new StreamReader(Document, Encoding.UTF8))
                texte = r.ReadToEnd();
            return ReportOutput.Write("impression-" + (string.IsNullOrEmpty(Imprimante) ? "defaut" : Imprimante), texte);
        }
    }
}
