using System;
using System.Xml.Serialization;
using VReport;

namespace ManagedReports.Elements
{
    /// <summary>
    /// A brick of the analysis editions (definitions of category Brique / CalculBrique): a named
    /// piece of SQL or a calculation over other bricks.
    /// </summary>
    [Serializable]
    public abstract class EMElement : TemplateObjet.Interfaces.IRemoteFileDesc
    {
        [XmlAttribute]
        public string UID = Guid.NewGuid().ToString();
        public LangString Title = new LangString();
        /// <summary>Brick delivered by the maker (kept protected)</summary>
        public bool Original;

        /// <summary>The brick as XML (its own root tag).</summary>
        public abstract string ExportToXml();

        public virtual System.Collections.Generic.List<string> CollectDependencyUID()
        {
            return new System.Collections.Generic.List<string> { UID };
        }

        protected static T ReadXml<T>(string xml) where T : EMElement
        {
            try { return (T)new XmlSerializer(typeof(T)).Deserialize(new System.IO.StringReader(xml)); }
            catch (Exception ex)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Brique illisible : ") + (ex.InnerException ?? ex).Message, ex);
            }
        }

        protected string WriteXml()
        {
            var sb = new System.Text.StringBuilder();
            using (var w = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings { Indent = true }))
                new XmlSerializer(GetType()).Serialize(w, this);
            return sb.ToString();
        }
    }
}
