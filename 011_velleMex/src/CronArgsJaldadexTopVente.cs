using System;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace velleMex
{
    /// <summary>
    /// Arguments of "Importation Top des ventes" (TacheJaldadexTopVente), edited by
    /// Jaldadex.ArgsJaldadexTopVente: where the ranking file is fetched (URL: an FTP server when it
    /// names a host, else the local folder URL.Path), the name of the file (wildcards allowed; the
    /// most recent one is read), and whether it is deleted at the source once imported.
    /// </summary>
    [Serializable]
    public class CronArgsJaldadexTopVente : SerializableXml<CronArgsJaldadexTopVente>
    {
        public VNWURL URL = new VNWURL();

        public string NomFichier = "top*.csv";

        public string Libelle = "Top des ventes";

        public bool DeleteServeur;
    }
}
