using System;
using System.Drawing;
using System.IO;
using RepGestionBase;

namespace ImpressionDirect.PrintImage
{
    /// <summary>
    /// Le logo des tickets Epson, en lignes d'image de 8 points (ESC * 0) : LogoTicket[ligne,
    /// colonne] est l'octet de la colonne (bit 7 = point du haut). L'image vient du fichier
    /// ParamIDirect.OptionIDirect.FichierLogo ({0} y est remplacé par le numéro du magasin) ;
    /// sans fichier il n'y a pas de logo (LogoTicket null).
    /// </summary>
    public partial class LogoEpson
    {
        /// <summary>Largeur maximale d'une ligne d'image, en points (rouleau de 80 mm).</summary>
        public const int LargeurMax = 288;

        /// <summary>Le logo calculé en dernier.</summary>
        public static byte[,] LogoTicket { get; private set; }

        /// <summary>Calcule le logo du magasin.</summary>
        public void CalculBuffeur(ContexteMetier ContexteMetier, string No_Magasin, CodePos CodePos)
        {
            LogoTicket = null;
            string modele = ParamIDirect.OptionIDirect.FichierLogo ?? "";
            if (modele.Trim() == "") return;
            string fichier = modele.Replace("{0}", No_Magasin ?? "");
            if (!File.Exists(fichier)) fichier = modele.Replace("{0}", "");
            if (!File.Exists(fichier)) return;
            try
            {
                using (var image = new Bitmap(fichier))
                    LogoTicket = Calcul(image);
            }
            catch (Exception e)
            {
                ContexteMetier?.Logs.Warning(e);
            }
        }

        /// <summary>Les lignes de 8 points d'une image (un point est noir sous la moitié de la luminosité).</summary>
        public static byte[,] Calcul(Bitmap Image)
        {
            int largeur = Math.Min(Image.Width, LargeurMax);
            int lignes = (Image.Height + 7) / 8;
            var res = new byte[lignes, largeur];
            for (int l = 0; l < lignes; l++)
                for (int x = 0; x < largeur; x++)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int y = l * 8 + bit;
                        if (y >= Image.Height) break;
                        Color c = Image.GetPixel(x, y);
                        if (c.A > 127 && c.GetBrightness() < 0.5f)
                            b |= (byte)(0x80 >> bit);
                    }
                    res[l, x] = b;
                }
            return res;
        }
    }
}
