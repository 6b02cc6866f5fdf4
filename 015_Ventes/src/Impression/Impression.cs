using System.Collections.Generic;
using System.Text;
using ImpressionDirect;

namespace Ventes
{
    /// <summary>
    /// (Namespace Ventes: the sale screen also imports ExtractionWindow, whose Impression is the
    /// print-error handling.) A free document printed on the receipt printer (voucher, prepaid card ticket...), built
    /// line by line. A text line may carry tags: "&lt;CENTRE&gt;" centres it, "&lt;ENGRAS&gt;"
    /// makes it bold, "&lt;BOLD&gt;" ... "&lt;/BOLD&gt;" make the lines between them bold.
    /// </summary>
    public class Impression
    {
        public readonly List<LigneImpression> Lignes = new List<LigneImpression>();

        bool _Gras;

        /// <summary>Adds a line in the normal font, read with its tags.</summary>
        public void AjoutLigne(string Texte)
        {
            Texte = Texte ?? "";
            var l = new LigneImpression("", "", 4, TypeAlignement.Gauche);
            if (Texte.StartsWith("<CENTRE>"))
            {
                l.Alignement = TypeAlignement.Centre;
                Texte = Texte.Substring("<CENTRE>".Length);
            }
            if (Texte.Contains("<ENGRAS>"))
            {
                l.Gras = true;
                Texte = Texte.Replace("<ENGRAS>", "");
            }
            if (Texte.Contains("<BOLD>"))
            {
                _Gras = true;
                Texte = Texte.Replace("<BOLD>", "");
            }
            l.Gras |= _Gras;
            if (Texte.Contains("</BOLD>"))
            {
                _Gras = false;
                Texte = Texte.Replace("</BOLD>", "");
            }
            l.Texte = Texte;
            Lignes.Add(l);
        }

        public void AjoutLigne(LigneImpression Ligne)
        {
            if (Ligne != null)
                Lignes.Add(Ligne);
        }

        public void AjoutLigne(string Texte, string Police, int Taille, TypeAlignement Alignement = TypeAlignement.Gauche)
        {
            Lignes.Add(new LigneImpression(Texte, Police, Taille, Alignement));
        }

        /// <summary>The document as plain text (lines centred or right-aligned on Largeur characters).</summary>
        public string GetTexte(int Largeur = 42)
        {
            var sb = new StringBuilder();
            foreach (LigneImpression l in Lignes)
            {
                string t = l.Texte ?? "";
                if (l.Alignement == TypeAlignement.Centre && t.Length < Largeur)
                    t = new string(' ', (Largeur - t.Length) / 2) + t;
                else if (l.Alignement == TypeAlignement.Droite && t.Length < Largeur)
                    t = t.PadLeft(Largeur);
                sb.AppendLine(t.TrimEnd());
                if (!string.IsNullOrEmpty(l.Url))
                    sb.AppendLine(l.Url);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Prints the document Copies times on the receipt printer of that port (ESC/POS), each
        /// copy cut.
        /// </summary>
        public void Imprimer(string Port, int Copies = 1)
        {
            var p = new TEpson { NomPort = Port };
            p.Open();
            try
            {
                for (int i = 0; i < System.Math.Max(1, Copies); i++)
                {
                    p.Command(CodePos.InitPrint);
                    p.CommandCodePage();
                    foreach (LigneImpression l in Lignes)
                    {
                        p.Command(l.Alignement == TypeAlignement.Centre ? CodePos.Centrer
                            : l.Alignement == TypeAlignement.Droite ? new byte[] { 0x1B, 0x61, 0x02 } : CodePos.Gauche);
                        p.Command(Police(l));
                        p.WriteLn(l.Texte);
                        if (!string.IsNullOrEmpty(l.Url))
                            p.PrintQRCode(l.Url);
                    }
                    p.Command(CodePos.Gauche);
                    p.Command(CodePos.FontANormal);
                    p.CutTicket();
                }
            }
            finally
            {
                p.Close();
            }
        }

        static byte[] Police(LigneImpression l)
        {
            if (l.Taille >= 6) return CodePos.FontAGrasX;
            if (l.Taille <= 3) return l.Gras ? CodePos.FontBGras : CodePos.FontBNormal;
            return l.Gras || l.Taille == 5 ? CodePos.FontAGras : CodePos.FontANormal;
        }
    }
}
