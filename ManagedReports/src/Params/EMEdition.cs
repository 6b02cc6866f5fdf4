using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ManagedReports.Constantes;
using VReport;

namespace ManagedReports.Params
{
    /// <summary>
    /// Settings of an analysis edition (definitions of category Analyse, root tag
    /// <c>&lt;EMEdition </c>): its identity, title, menu path, options and the bricks (UIDs of
    /// EMElement) it reads. The analysis engine is not rebuilt (see VReport.ReportOutput).
    /// </summary>
    [Serializable]
    public class EMEdition : TemplateObjet.SerializableXml<EMEdition>, TemplateObjet.Interfaces.IRemoteFileDesc
    {
        [XmlAttribute]
        public string EditionUID = Guid.NewGuid().ToString();
        public LangString Title = new LangString();
        public LangString Path = new LangString();
        public string Selector = "";
        public EMEditionOptions EMOptions = EMEditionOptions.None;
        /// <summary>UIDs of the bricks (EMElement) the edition reads, in order.</summary>
        public List<string> Elements = new List<string>();

        /// <summary>Number of the definitions row it was read from (not stored in the XML).</summary>
        [XmlIgnore]
        public string No_Interne;

        /// <summary>Reads an edition; an unreadable text raises an error naming the cause.</summary>
        public static EMEdition LoadFromXMLWithError(string xml)
        {
            try { return LoadFromXML(xml); }
            catch (Exception ex)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Définition d'analyse illisible : ") + (ex.InnerException ?? ex).Message, ex);
            }
        }

        public List<string> CollectDependencyUID()
        {
            var l = new List<string> { EditionUID };
            l.AddRange(Elements);
            return l;
        }
    }
}
