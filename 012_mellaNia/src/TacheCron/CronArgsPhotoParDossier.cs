using System;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace mellaNia.TacheCron
{
    /// <summary>
    /// Arguments of "Importation de photos" (TacheCronPhotoParDossier): the folder of the images
    /// (URL: an FTP server when it names a host, else the local folder URL.Path), what their
    /// names carry (a model code or a barcode, then optionally "_n" for the order), the kind of
    /// media, whether the photos found replace those of the model or are added after them, and
    /// whether the files imported are deleted at the source.
    /// </summary>
    [Serializable]
    public class CronArgsPhotoParDossier : SerializableXml<CronArgsPhotoParDossier>
    {
        public VNWURL URL = new VNWURL();

        /// <summary>The name of a file is a barcode (code) rather than a model code (modele.code_modele).</summary>
        public bool ParGencod;

        /// <summary>The photos found are added after the model's photos instead of replacing them.</summary>
        public bool Ajout;

        public TypeMedia TypeMedia = TypeMedia.Photo;

        public bool DeleteServeur;
    }
}
