using LienSGBDM;

namespace ImpressionDirect.Entier
{
    /// <summary>
    /// Prints whole tickets on the receipt printer: the documents of the sale that come with a
    /// picture (the QR code of their web address) printed just before them.
    /// </summary>
    public class GestionImpressionEntier
    {
        /// <summary>The manager of the station's whole tickets; null when it has no receipt printer.</summary>
        public static GestionImpressionEntier InitGestionImpressionEntier()
        {
            return ParamIDirect.OptionIDirect.PortTicket.IsParametrage ? new GestionImpressionEntier() : null;
        }

        /// <summary>
        /// Prints the picture of an address for the edition given: its name, then the QR code of
        /// Url; NumImage counts the pictures printed. Coupe: the paper is cut after it; else the
        /// document printed next follows on the same ticket.
        /// </summary>
        public void AddPictureEcon(FRTSActived Edition, ref double NumImage, string Url, bool Coupe)
        {
            NumImage++;
            var p = new TEpson { NomPort = ParamIDirect.OptionIDirect.PortTicket };
            p.Open();
            try
            {
                p.Command(CodePos.InitPrint);
                p.CommandCodePage();
                p.Command(CodePos.Centrer);
                p.WriteLn(Edition?.Nom ?? "");
                p.PrintQRCode(Url);
                p.Command(CodePos.Gauche);
                if (Coupe)
                    p.CutTicket();
            }
            finally
            {
                p.Close();
            }
        }
    }
}
