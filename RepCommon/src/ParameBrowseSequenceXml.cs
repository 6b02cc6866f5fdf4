using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RepCommon
{
    /// <summary>
    /// XML text of a browse definition (root element ParameBrowseSequenceXml, table definitions).
    /// </summary>
    public partial class ParameBrowseSequenceXml : TemplateObjet.Interfaces.IRemoteFileDesc
    {
        public ParameBrowseSequence ParameBrowseSequence = new ParameBrowseSequence();

        static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(ParameBrowseSequenceXml));

        public static ParameBrowseSequenceXml LoadFromXML(string Xml)
        {
            using (var r = new StringReader(Xml ?? ""))
                return (ParameBrowseSequenceXml)_Serializer.Deserialize(r);
        }

        /// <summary>A browse definition needs no other file: its own UID.</summary>
        public List<string> CollectDependencyUID() => new List<string> { ParameBrowseSequence.UID };

        public string ToXml()
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                _Serializer.Serialize(w, this);
            return sb.ToString();
        }
    }
}
