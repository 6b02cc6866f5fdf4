/*
 * Loads the sub-segment help list from an XML resource embedded in the calling assembly, at
 * NextGenEDI.CheminAideSousSegment plus the given name. It indexes the entries by Code in
 * DicSousSegments for Segment.Construction.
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
	public class AideSousSegments : SerializableXml<AideSousSegments>
	{
		public List<AideSousSegment> SousSegments = new List<AideSousSegment>();
		/// <summary>
		/// Not serialized; it is rebuilt from SousSegments after each load.
		/// </summary>
		[NonSerialized, XmlIgnore]
		public Dictionary<string, AideSousSegment> DicSousSegments = new Dictionary<string, AideSousSegment>();

		public static AideSousSegments LoadFromRecourceXML(string DonneeXML)
		{
			AideSousSegments o = null;

			string Chemin = NextGenEDI.CheminAideSousSegment + DonneeXML;
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<AideSousSegments>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			o.DicSousSegments.Clear();
			foreach (AideSousSegment AideSousSegment in o.SousSegments)
			{
				// A duplicate Code makes Add throw ArgumentException.
				o.DicSousSegments.Add(AideSousSegment.Code, AideSousSegment);
			}
			return o;
		}
	}
}
