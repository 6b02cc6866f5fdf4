using System;
using System.Collections.Generic;

namespace VReport.Etiquette
{
    /// <summary>Label templates distributed in an archive (MetierEtiquettes.Importation).</summary>
    [Serializable]
    public class EtiquettesExportFormat : TemplateObjet.SerializableXml<EtiquettesExportFormat>
    {
        public List<EtiquetteExportFormat> Etiquettes = new List<EtiquetteExportFormat>();
    }
}
