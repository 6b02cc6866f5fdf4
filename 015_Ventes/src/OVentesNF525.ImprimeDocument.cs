using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ImpressionDirect;
using LoadResources;
using piu_Ventes;
using RepGestionBase;

namespace Ventes
{
    public partial class OVentesNF525
    {
        /// <summary>
        /// Held while something is sent to the station's printers (receipt, drawer,
        /// journal, invoice), so that two prints never mix on the same printer.
        /// </summary>
        private readonly object _MutexEdition = new object();

        /// <summary>
        /// Tells the user that the document cannot be printed: the edition it needs is not
        /// available on this station.
        /// </summary>
        void AffichageMessageEditionSpecifique(Form Fenetre)
        {
            Action montre = () => MessageBox.Show(Fenetre,
                LoadPack.Translate("Cette édition spécifique n'est pas disponible sur ce poste."),
                LoadPack.Translate("Impression"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (Fenetre != null && Fenetre.InvokeRequired)
                Fenetre.Invoke(montre);
            else
                montre();
        }

        /// <summary>
        /// The receipt of a saved sale as a document to send or print (UTF-8 text), marked
        /// as a specimen in training mode.
        /// </summary>
        Stream GetStreamTicket(ContexteMetier c, MetierDebit metierdebit, bool modeecole)
        {
            string texte = PortImprimante.TexteTicket(c, metierdebit, false);
            if (modeecole)
                texte = "*** SPECIMEN ***" + Environment.NewLine + texte;
            return new MemoryStream(Encoding.UTF8.GetBytes(texte));
        }

        /// <summary>
        /// Prints a document of the sale (voucher, prepaid card ticket) Copies times on
        /// the receipt printer, or on the printer named; without a receipt printer the document is
        /// kept as a preview in the report folder. A valid Email also gets it. Returns the file of
        /// the preview (null when printed).
        /// </summary>
        static string ImprimeDocument(ContexteMetier c, Impression Document, int Copies, string Titre, string Imprimante, string Email)
        {
            string fichier = null;
            string port = !string.IsNullOrEmpty(Imprimante) ? Imprimante : (string)ParamIDirect.OptionIDirect.PortTicket;
            if (!string.IsNullOrWhiteSpace(port))
                Document.Imprimer(port, Copies);
            else
                fichier = VReport.ReportOutput.Write(string.IsNullOrEmpty(Titre) ? "impression" : Titre, Document.GetTexte());
            if (TemplateObjet.API.FormatString.IsMail(Email))
            {
                var m = new ralrifen_Systeme.IMail.UMessage { Subject = Titre ?? "", BigBodyIsHTML = false, BigBody = Document.GetTexte() };
                m.AddRecipient(Email.Trim());
                m.Send(c);
            }
            return fichier;
        }
    }
}
