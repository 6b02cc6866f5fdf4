using System;

namespace VReport.Etiquette
{
    /// <summary>One label template of an archive: its name, print settings and layout.</summary>
    [Serializable]
    public class EtiquetteExportFormat
    {
        public string Libelle = "";
        public double Reduction;
        public double DebutEdition;
        public double Decalage;
        public Etiquettes Format = new Etiquettes();
    }
}
