using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// Base of the objects saved as XML (settings, filter categories, caches): XmlSerializer over
    /// the public fields and properties of T.
    /// </summary>
    [Serializable]
    public partial class SerializableXml<T>
    {
        private static XmlSerializer _Serializer;

        protected static XmlSerializer Serializer
        {
            get
            {
                if (_Serializer == null)
                    _Serializer = new XmlSerializer(typeof(T));
                return _Serializer;
            }
        }

        /// <summary>Reads an object from its XML text.</summary>
        public static T LoadFromXML(string Xml)
        {
            using (StringReader Reader = new StringReader(Xml))
                return LoadFromXML(Reader);
        }

        /// <summary>Reads an object from an XML stream.</summary>
        public static T LoadFromXML(Stream Stream)
        {
            if (Stream == null)
                throw new ArgumentNullException(nameof(Stream));
            return (T)Serializer.Deserialize(Stream);
        }

        /// <summary>Reads an object from the rest of a text reader.</summary>
        public static T LoadFromXML(TextReader Reader)
        {
            return (T)Serializer.Deserialize(Reader);
        }

        /// <summary>XML text of this object.</summary>
        public string ToXml()
        {
            StringBuilder Sb = new StringBuilder();
            using (StringWriter Writer = new StringWriter(Sb))
                SaveAsXML(Writer);
            return Sb.ToString();
        }

        /// <summary>Writes this object as XML into the writer.</summary>
        public void SaveAsXML(TextWriter Writer)
        {
            Serializer.Serialize(Writer, this);
        }
    }
}
