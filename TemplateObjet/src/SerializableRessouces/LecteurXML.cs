using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TemplateObjet.SerializableRessouces
{
    /// <summary>
    /// Reads entries of type T from XML resources embedded in assemblies (or from XML text) into
    /// <see cref="DicDonnee"/>, keyed by their Name. The XML holds one element per entry under the
    /// root, each read by XmlSerializer as a T:
    /// &lt;TypeDynamique&gt;&lt;ParamDynamique&gt;&lt;Id&gt;..&lt;/Id&gt;...&lt;/ParamDynamique&gt;...&lt;/TypeDynamique&gt;.
    /// An entry whose name is already known is rejected: <see cref="EvDoublon"/> is raised with
    /// <see cref="MessageErr"/> set.
    /// </summary>
    public partial class LecteurXML<T> : ILecteurXML where T : IRessourceXML
    {
        public readonly Dictionary<string, T> DicDonnee = new Dictionary<string, T>();

        /// <summary>Raised for each entry rejected because its name is already known</summary>
        public event EventHandler EvDoublon;

        public string MessageErr { get; protected set; } = "";

        /// <summary>Called for each entry accepted</summary>
        protected virtual void AddOK(T Donnee) { }

        /// <summary>
        /// Reads the resource named Nom of the assembly: the manifest resource "Nom", "Nom.xml" or
        /// ending with ".Nom.xml". False when the assembly holds no such resource.
        /// </summary>
        public bool AddAssembly(Assembly Asm, string Nom)
        {
            string found = null;
            foreach (string r in Asm.GetManifestResourceNames())
            {
                if (r == Nom || r == Nom + ".xml" || r.EndsWith("." + Nom + ".xml", StringComparison.OrdinalIgnoreCase) || r.EndsWith("." + Nom, StringComparison.OrdinalIgnoreCase))
                {
                    found = r;
                    break;
                }
            }
            if (found == null)
                return false;
            using (Stream s = Asm.GetManifestResourceStream(found))
            using (var sr = new StreamReader(s))
                AddXML(sr.ReadToEnd());
            return true;
        }

        /// <summary>Reads the entries of an XML text.</summary>
        public void AddXML(string Xml)
        {
            XDocument doc = XDocument.Parse(Xml);
            if (doc.Root == null) return;
            foreach (XElement e in doc.Root.Elements())
            {
                var ser = new XmlSerializer(typeof(T), new XmlRootAttribute(e.Name.LocalName));
                T item;
                using (var r = e.CreateReader())
                    item = (T)ser.Deserialize(r);
                Add(item);
            }
        }

        /// <summary>Adds one entry (rejected when its name is already known).</summary>
        public void Add(T Donnee)
        {
            string key = Donnee.Name ?? "";
            if (DicDonnee.ContainsKey(key))
            {
                MessageErr = string.Format("{0} : {1}", typeof(T).Name, key);
                EvDoublon?.Invoke(this, EventArgs.Empty);
                return;
            }
            DicDonnee.Add(key, Donnee);
            AddOK(Donnee);
        }
    }
}
