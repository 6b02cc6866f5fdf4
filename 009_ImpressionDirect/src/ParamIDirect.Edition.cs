using TemplateObjet.ParamsControl;

namespace ImpressionDirect
{
    public partial class ParamIDirect
    {
        // Receipt (TicketEpson)
        /// <summary>Grouping of the receipt's lines (none, by brand, by RFS).</summary>
        public piu_Ventes.TypeRegroupementTicket TypeRegroupement = piu_Ventes.TypeRegroupementTicket.Aucun;
        /// <summary>Print the percentage of the sale's global discount.</summary>
        public bool EditeRemiseTotal = true;
        /// <summary>Message printed at the foot of every receipt (lines separated by \n).</summary>
        public string MessageDeFinDeTicket = "";
        /// <summary>Print the store's phone and fax in the header.</summary>
        public bool EditeTTelFaxMag = true;
        /// <summary>Print the store's e-mail in the header.</summary>
        public bool EditeTMailMag;
        /// <summary>Print the logo at the top of the receipt.</summary>
        public bool EditeLogo;
        /// <summary>Image of the logo ({0}: number of the store).</summary>
        public string FichierLogo = "";

        // Price labels (EltronBon)
        /// <summary>Labels take only EAN codes (type 1), starting with EltronBonGencod when set.</summary>
        public bool EltronBonActif;
        public string EltronBonGencod = "";
        /// <summary>Wait after a label (ms), per layout (0: EltronDelay).</summary>
        public int EltronDelay = 100, EltronDelay1, EltronDelay5, EltronDelay7, EltronDelayo1, EltronDelayo2, EltronDelayo3;
        /// <summary>Offsets of the fields (dots), shared and per layout (0: the shared one).</summary>
        public int EltronX, EltronY, EltronX1, EltronY1, EltronX5, EltronY5, EltronX7, EltronY7;

        /// <summary>Reads the receipt and label settings from the station's parameter values.</summary>
        public void AppliquerEdition(IParamsValues Valeurs)
        {
            int t;
            if (int.TryParse(Valeurs.GetString("TypeRegroupement") ?? "", out t)) TypeRegroupement = (piu_Ventes.TypeRegroupementTicket)t;
            EditeRemiseTotal = Valeurs.GetBool("EditeRemiseTotal");
            MessageDeFinDeTicket = Valeurs.GetString("MessageDeFinDeTicket") ?? "";
            EditeTTelFaxMag = Valeurs.GetBool("EditeTTelFaxMag");
            EditeTMailMag = Valeurs.GetBool("EditeTMailMag");
            EditeLogo = Valeurs.GetBool("EditeLogo");
            FichierLogo = Valeurs.GetString("FichierLogo") ?? "";
            EltronBonActif = Valeurs.GetBool("EltronBonActif");
            EltronBonGencod = Valeurs.GetString("EltronBonGencod") ?? "";
        }
    }
}
