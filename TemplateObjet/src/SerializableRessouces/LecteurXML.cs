using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace TemplateObjet.SerializableRessouces
{
    /// <summary>
    /// Reads lists of T from XML resources embedded in assemblies and indexes the entries by their
    /// Name. A resource "&lt;anything&gt;.&lt;Name&gt;.xml" holds a root element named Name with
    /// one element per entry. An entry whose Name is already known is not added: EvDoublon is
    /// raised with MessageErr telling which.
    /// </summary>
    public partial class LecteurXML<T> : ILecteurXML where T : IRessourceXML
    {
        /// <summary>Entries read, by Name.</summary>
        public readonly Dictionary<string, T> DicDonnee = new Dictionary<string, T>();

        private string _MessageErr = "";

        public string MessageErr
        {
            get { return _MessageErr; }
        }

        /// <summary>Raised for an entry whose Name was already read.</summary>
        public event EventHandler EvDoublon;

        /// <summary>Called for each entry added.</summary>
        protected virtual void AddOK(T Donnee)
        {
        }

        /// <summary>
        /// Adds an entry; false (and EvDoublon) when its Name is already known.
        /// </summary>
        public bool Add(T Donnee)
        {
            if (Donnee == null)
                return false;
            if (DicDonnee.ContainsKey(Donnee.Name))
            {
                _MessageErr = string.Format("{0} « {1} » en double", typeof(T).Name, Donnee.Name);
                EvDoublon?.Invoke(this, EventArgs.Empty);
                return false;
            }
            DicDonnee.Add(Donnee.Name, Donnee);
            AddOK(Donnee);
            return true;
        }

        /// <summary>
        /// Reads every resource of the assembly named "*.&lt;Name&gt;.xml" (or "&lt;Name&gt;.xml").
        /// Returns the number of entries added.
        /// </summary>
        public int AddAssembly(Assembly Assembly, string Name)
        {
            int Count = 0;
            string Suffix = "." + Name + ".xml";
            foreach (string Resource in Assembly.GetManifestResourceNames())
            {
                if (!Resource.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase) && !string.Equals(Resource, Name + ".xml", StringComparison.OrdinalIgnoreCase))
                    continue;
                using (Stream Stream = Assembly.GetManifestResourceStream(Resource))
                    Count += AddStream(Stream, Name);
            }
            return Count;
        }

        /// <summary>
        /// Reads one list (root element RootName) from an XML stream. Returns the number of entries
        /// added.
        /// </summary>
        public int AddStream(Stream Stream, string RootName)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(T[]), new XmlRootAttribute(RootName));
            T[] Donnees = (T[])Serializer.Deserialize(Stream);
            int Count = 0;
            foreach (T Donnee in Donnees)
                if (Add(Donnee))
                    Count++;
            return Count;
        }
    }
}
