using System.Globalization;
using TemplateObjet.API;

namespace ImpressionDirect
{
    /// <summary>
    /// Base des pilotes de tickets Epson (ESC/POS) : lignes de séparation, montants alignés à
    /// droite dans la largeur de la police, code barres, coupe du papier.
    /// </summary>
    public partial class TEpson : CodePos
    {
        /// <summary>
        /// Format des montants écrits par les Write*Somme* ; vide, les montants ne sont pas
        /// imprimés (ticket sans prix).
        /// </summary>
        protected string _SSomme = "{0:c}";
        /// <summary>Symbole de la monnaie du ticket (sa largeur compte dans la colonne des montants).</summary>
        protected string _Symbole = "€";
        protected NumberFormatInfo _NumberFormatInfo = (NumberFormatInfo)LoadResources.LoadPack.CurrentCulture.NumberFormat.Clone();

        static LargeurTicket Largeur => ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket;

        /// <summary>Le montant tel qu'il est imprimé ("" sans prix).</summary>
        protected string Somme(decimal Montant)
        {
            if (string.IsNullOrEmpty(_SSomme)) return "";
            return string.Format(_NumberFormatInfo, _SSomme, Montant);
        }

        /// <summary>Libellé à gauche, montant à droite dans une colonne de 10 caractères plus le symbole.</summary>
        void WriteSomme(string Libelle, decimal Montant, int Largeur)
        {
            int col = 10 + (_Symbole ?? "").Length;
            WriteLn(FormatString.PadRight(Libelle ?? "", Largeur - col - 1) + " " + FormatString.PadLeft(Somme(Montant), col));
        }

        /// <summary>Ligne de montant en police A.</summary>
        public void WriteSommeTiketA(string Libelle, decimal Montant) => WriteSomme(Libelle, Montant, Largeur.PoliceA);

        /// <summary>Ligne de montant en police B.</summary>
        public void WriteSommeTiketB(string Libelle, decimal Montant) => WriteSomme(Libelle, Montant, Largeur.PoliceB);

        /// <summary>Ligne de montant en police B double largeur (deux fois moins de caractères).</summary>
        public void WriteSommeTiketBX2(string Libelle, decimal Montant) => WriteSomme(Libelle, Montant, Largeur.PoliceB / 2);

        /// <summary>Texte décalé de deux caractères, en police B.</summary>
        public void WriteDecaleTiketB(string Texte)
        {
            WriteLn(FormatString.PadRight("  " + (Texte ?? ""), Largeur.PoliceB).TrimEnd());
        }

        /// <summary>Ligne de tirets sur toute la largeur de la police B.</summary>
        public void SeparateurTiketB()
        {
            WriteLn(new string('-', Largeur.PoliceB));
        }

        /// <summary>Trait au-dessus ou au-dessous de la colonne des montants (police B).</summary>
        public void BarTotalisationTiketB()
        {
            int col = 10 + (_Symbole ?? "").Length;
            WriteLn(new string(' ', Largeur.PoliceB - col) + new string('=', col));
        }

        /// <summary>Ligne d'étoiles sur toute la largeur de la police B.</summary>
        public void EtoileTiketB()
        {
            WriteLn(new string('*', Largeur.PoliceB));
        }

        /// <summary>
        /// Code barres CODE128 (jeu B) centré, texte lisible dessous : GS h hauteur, GS w
        /// largeur de module, GS H 2, GS k 73 longueur "{B" données.
        /// </summary>
        public void PrintCodeBarreX(string Code)
        {
            Code = Code ?? "";
            Command(Centrer);
            Command(new byte[] { 0x1D, 0x68, 80 });
            Command(new byte[] { 0x1D, 0x77, 2 });
            Command(new byte[] { 0x1D, 0x48, 2 });
            Command(new byte[] { 0x1D, 0x6B, 73, (byte)(Code.Length + 2), (byte)'{', (byte)'B' });
            Write(Code);
            Command(SautLigne);
            Command(Gauche);
        }

        /// <summary>
        /// Avance puis coupe le papier : le ticket coupé part au port tout de suite, de sorte
        /// qu'une imprimante en panne échoue dans l'impression du ticket (qui l'inscrit au journal
        /// NF525) et non dans Close.
        /// </summary>
        public void CutTicket()
        {
            Command(Coupe);
            EnvoyerSortie();
        }
    }
}
