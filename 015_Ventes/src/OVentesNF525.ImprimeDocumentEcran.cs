using System.Windows.Forms;
using piu_Ventes;
using RepGestionBase;
using TemplateObjet.API;

namespace Ventes
{
    // Members of the sale screen that use types of the other screen groups: compiled with
    // the screen files (see Ventes.csproj).
    public partial class OVentesNF525
    {
        /// <summary>
        /// Prints a document of the sale on the receipt printer (Imprimante: another
        /// printer; null the receipt one), Copies times, or keeps it as a preview when there is
        /// no receipt printer; Email ("" none) gets it too. Rep: the user printing it; Titre: the
        /// name of the document; AdresseTicket: the web address of the sale; Carte: the prepaid
        /// card it is about (null none).
        /// </summary>
        void FinImpressionAndPreview(ContexteMetier c, Form Fenetre, Impression Document, int Copies, string Rep, string Titre,
            string AdresseTicket, CpCarte Carte, string Imprimante, string Email)
        {
            string fichier = ImprimeDocument(c, Document, Copies, Titre, Imprimante, Email);
            logger.ULog.AppLog.Info("{0} : {1} ({2}){3}", Rep ?? "", Titre ?? "", AdresseTicket ?? "", fichier != null ? " -> " + fichier : "");
        }

        /// <summary>Same, for a prepaid card ticket (CA_Ticket: the kind of card ticket, 0 the web one).</summary>
        void FinImpressionAndPreview(ContexteMetier c, Form Fenetre, Impression Document, int CA_Ticket, int Copies, string Rep, string Titre,
            string AdresseTicket, CpCarte Carte, string Imprimante, string Email)
        {
            FinImpressionAndPreview(c, Fenetre, Document, Copies, Rep, Titre + (CA_Ticket == 0 ? " (web)" : ""), AdresseTicket, Carte, Imprimante, Email);
        }
    
        /// <summary>
        /// Prints the image of the sale's web address (a QR code the customer scans to
        /// get the sale: Adresse) on the receipt printer; nothing without an address (a sale
        /// with no tax-free or service link) or without a receipt printer.
        /// </summary>
        void ImageGen(ContexteMetier c, Form Fenetre, AdresseWebClient Adresse)
        {
            if (string.IsNullOrEmpty(Adresse?.ToURL()) || !ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket.IsParametrage)
                return;
            var imp = new Impression();
            var ligne = new ImpressionDirect.LigneImpression(LoadResources.LoadPack.Translate("Votre ticket en ligne"), "", 4, ImpressionDirect.TypeAlignement.Centre);
            ligne.Url = Adresse.ToURL();
            imp.AjoutLigne(ligne);
            ImprimeDocument(c, imp, 1, "ticket-web", null, "");
        }
    }
}
