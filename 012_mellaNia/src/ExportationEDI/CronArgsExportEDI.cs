using System;
using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// Arguments of the task "Exportation EDI" (TacheCronExportEDI): the export (TypeExportEdit),
    /// the stores and the suppliers/brands it covers, the EDI identifiers of the sender (the
    /// shop chain) and of the receiver (the supplier), and where the files go (URL: folder, FTP or
    /// e-mail; MessageEdi with an "email..." URL: each file as the plain body of its own mail).
    /// </summary>
    [Serializable]
    public class CronArgsExportEDI : SerializableXml<CronArgsExportEDI>
    {
        public TypeExportEdit TypeExportEdit = TypeExportEdit.Invrpt_35;

        public VNWURL URL = new VNWURL();

        public string EmailAddress = "";

        public string EmailSubject = "";

        /// <summary>Each file is mailed as the plain text body of its own message.</summary>
        public bool MessageEdi;

        /// <summary>One segment a line (else the interchange is one line).</summary>
        public bool RetourAlaLigne = true;

        /// <summary>The task's messages are not kept back until its end.</summary>
        public bool SansBuffer;

        /// <summary>Stores exported (no_magasin); empty: every store.</summary>
        public List<string> ListMagasin = new List<string>();

        /// <summary>Suppliers whose articles are exported (no_fournisseur); empty: all.</summary>
        public List<string> ListFournisseur = new List<string>();

        /// <summary>Brands whose articles are exported (no_marque); empty: all.</summary>
        public List<string> ListMarque = new List<string>();

        /// <summary>EDI identifier (GLN) of the sender.</summary>
        public string ID_Emetteur = "";

        /// <summary>EDI identifier (GLN) of the receiver.</summary>
        public string ID_Destinataire = "";
    }
}
