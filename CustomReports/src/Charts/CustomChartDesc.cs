using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VReport;

namespace CustomReports.Charts
{
    /// <summary>
    /// Description of a chart (definitions of category Graphique, root tag
    /// <c>&lt;CustomChartDesc </c>). The chart engine is not rebuilt: only the identity, title and
    /// path are read; the rest of the XML is kept as it is.
    /// </summary>
    [Serializable]
    public class CustomChartDesc : TemplateObjet.SerializableXml<CustomChartDesc>, TemplateObjet.Interfaces.IRemoteFileDesc
    {
        [XmlAttribute]
        public string Id = Guid.NewGuid().ToString();
        public LangString Title = new LangString();
        public LangString Path = new LangString();

        [XmlAnyElement]
        public System.Xml.XmlElement[] Autres;

        /// <summary>Reads a chart description; an unreadable text raises an error naming the cause.</summary>
        public static CustomChartDesc LoadFromXMLWithError(string xml)
        {
            try { return LoadFromXML(xml); }
            catch (Exception ex)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Définition de graphique illisible : ") + (ex.InnerException ?? ex).Message, ex);
            }
        }

        public List<string> CollectDependencyUID() => new List<string> { Id };
    }
}
