/*
 * Named list of options loaded from embedded XML and indexed by Code. ReadOptions loads every
 * embedded resource whose name starts with a given prefix and keys each list by its own Code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class Options: SerializableXml<Options>
	{
		public string Code = "";
		public string Nom = "";
		public string Description = "";
		public readonly List<Option> Elements = new List<Option>();

		[NonSerialized, XmlIgnore]
		public Dictionary<string, Option> DicElements = new Dictionary<string, Option>();

		internal static Options LoadFromRecourceXML(string DonneeXML)
		{
			Options o = null;

			string Chemin = NextGenEDI.CheminOption + DonneeXML;
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<Options>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			o.DicElements.Clear();
			foreach (Option Option in o.Elements)
			{
				try
				{
					o.DicElements.Add(Option.Code, Option);
				}
				catch(Exception ex)
				{
					// A duplicate option code is rethrown with the list's and the option's codes.
					throw new Exception(o.Code + " " + Option.Code, ex);
				}
			}
			return o;
		}

		internal static Dictionary<string, Options> ReadOptions(string Chemin)
		{
			Dictionary<string, Options> Dic = new Dictionary<string, Options>();
			// Resource names come from this assembly. Only the part after the prefix is passed on,
			// and LoadFromRecourceXML prepends NextGenEDI.CheminOption again, so Chemin has to
			// match that prefix.
			foreach (string Nom in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				if(Nom.StartsWith(Chemin))
				{
					Options O = LoadFromRecourceXML(Nom.Substring(Chemin.Length));
					if(O != null)
					{
						// Two lists with the same Code make Add throw.
						Dic.Add(O.Code, O);
					}
				}
			}
			return Dic;
		}
	}
}
