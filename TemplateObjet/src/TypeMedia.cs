using System.ComponentModel;

namespace TemplateObjet
{
    /// <summary>Kind of a media of a photo sequence (photo.typemedia).</summary>
    public enum TypeMedia
    {
        [Description("Photo")] Photo = 0,
        [Description("Photo haute définition")] PhotoHD = 1,
        [Description("Vidéo")] Video = 2,
        [Description("Document")] Document = 3,
    }
}
