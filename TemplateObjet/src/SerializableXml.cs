using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// Base of the settings and data objects kept as XML text (in a database column or a file):
    /// ToXml writes the object with XmlSerializer, LoadFromXML reads it back.
    /// </summary>
    [Serializable]
    public partial class SerializableXml<T> where T : class
    {
        static XmlSerializer _Serializer;
        static XmlSerializer Serializer => _Serializer ?? (_Serializer = new XmlSerializer(typeof(T)));

        /// <summary>The object as XML text (UTF-16 declaration, indented).</summary>
        public virtual string ToXml()
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
                Serializer.Serialize(w, this);
            return sb.ToString();
        }

        /// <summary>
        /// Reads an object written by ToXml. An empty text gives a new object with its default
        /// values.
        /// </summary>
        public static T LoadFromXML(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return (T)Activator.CreateInstance(typeof(T), true);
            using (var r = new StringReader(xml))
                return (T)Serializer.Deserialize(r);
        }

        public static T LoadFromXML(Stream Stream)
        {
            if (Stream == null)
                throw new ArgumentNullException(nameof(Stream));
            return (T)Serializer.Deserialize(Stream);
        }

        public static T LoadFromXML(TextReader Reader)
        {
            return (T)Serializer.Deserialize(Reader);
        }

        /// <summary>Writes the XML of the object to the writer.</summary>
        public void SaveAsXML(TextWriter Writer)
        {
            Serializer.Serialize(Writer, this);
        }

        /// <summary>Writes the XML to a file.</summary>
        public virtual void SaveToFile(string path)
        {
            File.WriteAllText(path, ToXml(), Encoding.UTF8);
        }

        /// <summary>Reads an object from a file written by SaveToFile.</summary>
        public static T LoadFromFile(string path) => LoadFromXML(File.ReadAllText(path));

        /// <summary>A deep copy through XML.</summary>
        public T CloneXml() => LoadFromXML(ToXml());
    }
}
