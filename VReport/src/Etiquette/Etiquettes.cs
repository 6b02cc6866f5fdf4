using System;
using System.Xml;
using System.Xml.Serialization;

namespace VReport.Etiquette
{
    /// <summary>
    /// Layout of a label template (stored as XML in etiquette.xml_def). The label designer is not
    /// rebuilt: the layout elements are kept as they are read and written back unchanged.
    /// </summary>
    [Serializable]
    public class Etiquettes : TemplateObjet.SerializableXml<Etiquettes>
    {
        [XmlAnyAttribute]
        public XmlAttribute[] Attributs;

        [XmlAnyElement]
        public XmlElement[] Elements;
    }
}
