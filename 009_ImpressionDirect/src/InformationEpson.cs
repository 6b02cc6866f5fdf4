namespace ImpressionDirect
{
    /// <summary>Caractéristiques de l'imprimante de tickets Epson (ESC/POS).</summary>
    public partial class InformationEpson
    {
        public LargeurTicket LargeurTicket = new LargeurTicket();
        /// <summary>Lignes blanches avant la coupe, pour que le pied dépasse du couteau.</summary>
        public int SautFin = 5;
        /// <summary>Hauteur (en points) d'une ligne de logo : 8 points par octet de colonne.</summary>
        public int HauteurLigneLogo = 8;
        /// <summary>Hauteur (en points) d'une ligne de texte (espacement par défaut ESC 2).</summary>
        public int HauteurLigneNormal = 30;
    }
}
