using System;
using System.Collections.Generic;

namespace VReport.Etiquette
{
    /// <summary>Label templates distributed in an archive (MetierEtiquettes.Importation).</summary>
    [Serializable]
    public class EtiquettesExportFormat : TemplateObjet.SerializableXml<EtiquettesExportFormat>
    {
        public List<EtiquetteExportFormat> Etiquettes = new List<EtiquetteExportFormat>();

        /// <summary>The data of the archive read (its label templates): the object itself.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public EtiquettesExportFormat Data => this;
    }
}
