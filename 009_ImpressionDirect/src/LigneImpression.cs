namespace ImpressionDirect
{
    /// <summary>
    /// A line of a document printed on the receipt printer (Impression): its text, font
    /// (Police: font family of the preview; the printer uses its own fonts), size (Taille: 3 and
    /// less small, 4 normal, 5 bold, 6 and more large), alignment and boldness. Url: an address
    /// printed as a QR code under the line; ValeurNum: the number of that image.
    /// </summary>
    public class LigneImpression
    {
        public string Texte = "";
        public string Police = "";
        public int Taille = 4;
        public TypeAlignement Alignement = TypeAlignement.Gauche;
        public bool Gras;
        public double ValeurNum;
        public string Url = "";

        public LigneImpression(string Texte, string Police, int Taille, TypeAlignement Alignement)
        {
            this.Texte = Texte ?? "";
            this.Police = Police ?? "";
            this.Taille = Taille;
            this.Alignement = Alignement;
        }
    }
}
