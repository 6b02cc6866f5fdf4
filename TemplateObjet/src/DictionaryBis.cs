/*
 * Lets a generic dictionary go through XmlSerializer. WriteXml emits each entry as item, key and
 * value elements, serializing the key and the value with a serializer of their own type, and
 * ReadXml reads the same shape back. The protected constructor keeps binary serialization of the
 * base dictionary working.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// A dictionary that XmlSerializer can write and read: &lt;item&gt;&lt;key&gt;..&lt;/key&gt;&lt;value&gt;..&lt;/value&gt;&lt;/item&gt;
    /// for each entry.
    /// </summary>
    [Serializable]
    public partial class DictionaryBis<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public DictionaryBis() { }
        public DictionaryBis(IDictionary<TKey, TValue> source) : base(source) { }
        protected DictionaryBis(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            var ks = new XmlSerializer(typeof(TKey));
            var vs = new XmlSerializer(typeof(TValue));
            // The wrapper element is read even when it is empty, because an empty element has no
            // end tag for the final ReadEndElement to consume.
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty) return;
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                // Non-element nodes between items are stepped over.
                if (reader.NodeType != XmlNodeType.Element) { reader.Read(); continue; }
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var k = (TKey)ks.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var v = (TValue)vs.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer is used rather than Add, so a repeated key keeps its last value
                // instead of throwing.
                this[k] = v;
                reader.MoveToContent();
            }
            // This consumes the wrapper's end tag, so the reader is left after the dictionary's
            // element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var ks = new XmlSerializer(typeof(TKey));
            var vs = new XmlSerializer(typeof(TValue));
            // No wrapper element is written here; the element around the items comes from the
            // caller.
            foreach (var kv in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                ks.Serialize(writer, kv.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                vs.Serialize(writer, kv.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
