/*
 * Describes one dynamic filter definition as string fields that all default to empty, with entries
 * grouped by GroupeId.
 */
using System;
using TemplateObjet.SerializableRessouces;
using TemplateObjet.ParamsControl;

namespace Filters.Dynamique
{
    [Serializable]
    public class ParamDynamique : IRessourceXML
    {
        public String Id = String.Empty;
        public String GroupeId = String.Empty;
        public String ManuelHaving = String.Empty;
        public String ManuelGroup = String.Empty;
        public String SQLQuerie = String.Empty;
        public String Nom = String.Empty;
        public String PreciseTableToUse = String.Empty;
        public String ExcludeId = String.Empty;
        public String IncludeId = String.Empty;
        public String ChampsRecherche = String.Empty;
        public String SQLRecherche = String.Empty;

        /// <summary>
        /// Returns Id, so the identifier doubles as the resource name used by the XML reader.
        /// </summary>
        public string Name
        {
            get { return this.Id; }
        }
    }
}
