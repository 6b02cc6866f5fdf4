using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VReport;

namespace CustomReports.Description
{
    /// <summary>
    /// Description of a document report (definitions of category Rapport, root tag
    /// <c>&lt;CustomReportDesc </c>): identity, title, menu path, the selector it is offered for,
    /// and its queries. The layout engine is not rebuilt (see VReport.ReportOutput): a report is
    /// the rows its queries give for the keys (document numbers) it is built with.
    /// </summary>
    [Serializable]
    public class CustomReportDesc : TemplateObjet.SerializableXml<CustomReportDesc>, TemplateObjet.Interfaces.IRemoteFileDesc
    {
        [XmlAttribute]
        public string Id = Guid.NewGuid().ToString();
        public LangString Title = new LangString();
        public LangString Path = new LangString();
        public string SelectorName = "";
        /// <summary>
        /// Queries of the report, run in order; <c>{0}</c> in a query is the text array of the keys
        /// (e.g. <c>WHERE no_facture::text = ANY({0})</c>).
        /// </summary>
        public List<CustomReportQuery> Requetes = new List<CustomReportQuery>();

        /// <summary>Reads a description; an unreadable text raises an error naming the cause.</summary>
        public static CustomReportDesc LoadFromXMLWithError(string xml)
        {
            try { return LoadFromXML(xml); }
            catch (Exception ex)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Définition de rapport illisible : ") + (ex.InnerException ?? ex).Message, ex);
            }
        }

        public List<string> CollectDependencyUID() => new List<string> { Id };
    }

    /// <summary>One query of a report: a name (section title) and its SQL.</summary>
    [Serializable]
    public class CustomReportQuery
    {
        [XmlAttribute]
        public string Nom = "";
        public string Sql = "";
    }
}
