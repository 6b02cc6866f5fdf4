using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Parametre
{
    /// <summary>
    /// Comfort settings of a user: the last state of screen options (a check box, a chosen
    /// device...), grouped by screen ("section"). Kept in one XML file per user, in the folder
    /// named by the environment variable POLARIS_CONFORT_DIR or else the user's application data.
    /// </summary>
    public partial class ConfortParams
    {
        private readonly string _FilePath;
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
        private readonly object _Lock = new object();

        public ConfortParams(string User)
        {
            string Dir = Environment.GetEnvironmentVariable("POLARIS_CONFORT_DIR");
            if (string.IsNullOrEmpty(Dir))
                Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Polaris");
            string Name = string.IsNullOrEmpty(User) ? "default" : User;
            foreach (char c in Path.GetInvalidFileNameChars())
                Name = Name.Replace(c, '_');
            _FilePath = Path.Combine(Dir, "confort-" + Name + ".xml");
            Load();
        }

        public string FilePath => _FilePath;

        private static string Key(string Section, string Name) => Section + "\u001f" + Name;

        /// <summary>
        /// Value stored for this screen and name, converted to the type of the default value;
        /// the default when nothing is stored or the stored text does not convert.
        /// </summary>
        public object GetParam(string Section, string Name, object Default)
        {
            string Text;
            lock (_Lock)
            {
                if (!_Values.TryGetValue(Key(Section, Name), out Text))
                    return Default;
            }
            if (Default == null)
                return Text;
            try
            {
                Type T = Default.GetType();
                if (T.IsEnum)
                    return Enum.Parse(T, Text);
                return Convert.ChangeType(Text, T, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return Default;
            }
        }

        /// <summary>
        /// Stores the value and writes the file at once.
        /// </summary>
        public void SetParam(string Section, string Name, object Value)
        {
            lock (_Lock)
            {
                string Text = Value == null ? "" : Convert.ToString(Value is Enum ? Convert.ToInt32(Value) : Value, CultureInfo.InvariantCulture);
                _Values[Key(Section, Name)] = Text;
                Save();
            }
        }

        private void Load()
        {
            if (!File.Exists(_FilePath))
                return;
            try
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(_FilePath);
                foreach (XmlNode Node in Doc.DocumentElement.ChildNodes)
                {
                    if (Node.LocalName != "p" || Node.Attributes == null)
                        continue;
                    string Section = Node.Attributes["section"]?.Value ?? "";
                    string Name = Node.Attributes["name"]?.Value ?? "";
                    _Values[Key(Section, Name)] = Node.InnerText;
                }
            }
            catch (XmlException)
            {
                // A damaged file is replaced at the next SetParam.
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_FilePath));
            XmlDocument Doc = new XmlDocument();
            XmlElement Root = Doc.CreateElement("confort");
            Doc.AppendChild(Root);
            foreach (KeyValuePair<string, string> Kvp in _Values)
            {
                string[] Parts = Kvp.Key.Split('\u001f');
                XmlElement P = Doc.CreateElement("p");
                P.SetAttribute("section", Parts[0]);
                P.SetAttribute("name", Parts.Length > 1 ? Parts[1] : "");
                P.InnerText = Kvp.Value;
                Root.AppendChild(P);
            }
            Doc.Save(_FilePath);
        }
    }
}
