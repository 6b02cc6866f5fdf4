/*
 * Loads the element help list from an XML resource embedded in the calling assembly, at
 * NextGenEDI.CheminAideElement plus the given name. It then indexes the entries by Code in
 * DicElements, which Segment and SousSegment read when building their entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class AideElements : SerializableXml<AideElements>
	{
		public List<AideElement> Elements = new List<AideElement>();
		[NonSerialized, XmlIgnore]
		public Dictionary<string, AideElement> DicElements = new Dictionary<string, AideElement>();

		public static AideElements LoadFromRecourceXML(string DonneeXML)
		{
			AideElements o = null;

			string Chemin = NextGenEDI.CheminAideElement + DonneeXML;
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<AideElements>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			o.DicElements.Clear();
			// Holds the code being added, so the error message names the duplicate.
			string Code = "";
			try
			{
				foreach (AideElement AideElement in o.Elements)
				{
					Code = AideElement.Code;
					o.DicElements.Add(AideElement.Code, AideElement);
				}
			}
			catch (Exception ex)
			{
				// Dictionary.Add throws on a repeated code; the code is wrapped into a new
				// exception with the original as inner.
				throw new Exception("Code aideelement en doublons " + Code, ex);
			}
			return o;
		}
	}
}
