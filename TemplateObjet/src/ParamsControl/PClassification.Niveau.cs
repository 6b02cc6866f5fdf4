using System;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// One level of the article classification (rayon, famille, sous-famille...).
    /// </summary>
    [Serializable]
    public partial class PClassification
    {
        /// <summary>Name of the level as shown to users.</summary>
        public string Nom = "";

        public PClassification()
        {
        }

        public PClassification(string Nom)
        {
            this.Nom = Nom ?? "";
        }
    }
}
