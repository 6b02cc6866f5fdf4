/*
 * Loads the segment-block help list from an XML resource embedded in the calling assembly. The
 * resource is found at NextGenEDI.CheminAideBloqueSegment plus the given name, and the entries are
 * then indexed by Code in DicBloqueSegments.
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
	public class AideBloqueSegments : SerializableXml<AideBloqueSegments>
	{
		public List<AideBloqueSegment> BloqueSegments = new List<AideBloqueSegment>();

		/// <summary>
		/// Not serialized; it is rebuilt from BloqueSegments after each load.
		/// </summary>
		[NonSerialized, XmlIgnore]
		public Dictionary<string, AideBloqueSegment> DicBloqueSegments = new Dictionary<string, AideBloqueSegment>();

		public static AideBloqueSegments LoadFromRecourceXML(string DonneeXML)
		{
			AideBloqueSegments o = null;

			string Chemin = NextGenEDI.CheminAideBloqueSegment + DonneeXML;
			// If the resource is missing, GetManifestResourceStream returns null and the
			// StreamReader constructor throws.
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<AideBloqueSegments>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			o.DicBloqueSegments.Clear();
			foreach (AideBloqueSegment AideBloqueSegment in o.BloqueSegments)
			{
				// A duplicate Code makes Dictionary.Add throw ArgumentException.
				o.DicBloqueSegments.Add(AideBloqueSegment.Code, AideBloqueSegment);
			}
			return o;
		}
	}
}
