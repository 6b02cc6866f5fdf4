using System;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace velleMex
{
    /// <summary>
    /// Arguments of the "Brilatix" task (TacheBrilatix), kept as XML and edited by the settings
    /// panel Jaldadex.ArgsBrilatix: where the DT42/DT43 files are fetched (URL: an FTP server when
    /// it names a host, else a local folder in Path), the folder of the CSV written
    /// (CheminFichier), and the fetch rules (no second download, deletion at the source, archive).
    /// The e-mail fields and Compression are what the panel's delivery control saves with them.
    /// </summary>
    [Serializable]
    public class CronArgsBrilatix : SerializableXml<CronArgsBrilatix>
    {
        public VNWURL URL = new VNWURL();

        public string EmailAddress = "";

        public string EmailSubject = "";

        public bool Compression;

        /// <summary>Folder where Brilatix-Vente-yyyy-MM-dd.csv is written.</summary>
        public string CheminFichier = "";

        /// <summary>Files dated more than three days before the last clean run are not fetched again.</summary>
        public bool NonReTelechargement;

        /// <summary>The fetched files are deleted at the source once the CSV and archive are written.</summary>
        public bool DeleteServeur;

        public bool Archive = true;
    }
}
