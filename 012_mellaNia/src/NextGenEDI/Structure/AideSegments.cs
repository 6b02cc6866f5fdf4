/*
 * Loads the segment help list from an XML resource embedded in the calling assembly, at
 * NextGenEDI.CheminAideSegment plus the given name. It indexes the entries by Code in DicSegments,
 * which Segment.Construction requires.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;

namespace mellaNia.NextGenEDI.Structure
{
	public class AideSegments : SerializableXml<AideSegments>
	{
		public List<AideSegment> Segments = new List<AideSegment>();

		/// <summary>
		/// Not serialized; it is rebuilt from Segments after each load.
		/// </summary>
		[NonSerialized, XmlIgnore]
		public Dictionary<string, AideSegment> DicSegments = new Dictionary<string, AideSegment>();

		public static AideSegments LoadFromRecourceXML(string DonneeXML)
		{
			AideSegments o = null;

			string Chemin = NextGenEDI.CheminAideSegment + DonneeXML;
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<AideSegments>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			o.DicSegments.Clear();
			foreach (AideSegment AideSegment in o.Segments)
			{
				// A duplicate segment Code makes Add throw ArgumentException.
				o.DicSegments.Add(AideSegment.Code, AideSegment);
			}
			return o;
		}
	}
}
