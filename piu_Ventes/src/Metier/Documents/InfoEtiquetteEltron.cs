namespace piu_Ventes.Metier.Documents
{
    /// <summary>What one price label shows (read by EltronBon.LoadData), and how many to print.</summary>
    public partial class InfoEtiquetteEltron
    {
        public string Code_Modele = "";
        public string LibelleModele = "";
        public string LibelleCritere = "";
        public string Niveau2 = "";
        public string Niveau3 = "";
        public string Taille = "";
        public decimal Pv;
        /// <summary>Barcode on 13 digits (EAN).</summary>
        public string Code_Barre = "";
        public string Marque = "";
        public string Couleur = "";
        public string CodeRef = "";
        public string Secteur = "";
        public string TypeSaison = "";
        public string Classification = "";
        /// <summary>GTIN of the article (code of type 14), base of its RFID serial.</summary>
        public string GTIN = "";
        public long no_dispotaille;
        /// <summary>Store, brand, season, coded purchase price and quantity on one line.</summary>
        public string Ligne_Info = "";
        /// <summary>Layout of the label ("type 1", "octo+ 1"...).</summary>
        public string etiquette = "";
        /// <summary>Number of labels.</summary>
        public int Qte;
        /// <summary>EPC written in the RFID tag of the label being printed (hexadecimal).</summary>
        public string RFID = "";
    }
}
