/*
 * Export settings: whether a header line is written and its default text. The nested XmlSerializer
 * wraps one ParametreExport for XML save and load through SerializableXml.
 */
using System.Collections.Generic;
using TemplateObjet;
using System.Windows.Forms;
using System.Xml.Serialization;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;

namespace mellaNia.NextGenEDI.Structure
{
	public class ParametreExport
	{
		public bool LigneEntete = false;
		public string DefautEntete = "";
		private List<NextGenEDI.OrdreNewLigne> NewLigne = new List<NextGenEDI.OrdreNewLigne>();

		public class XmlSerializer : SerializableXml<XmlSerializer>
		{
			public ParametreExport ParametreExport = new ParametreExport();

			public XmlSerializer()
			{
			}
		}
	}
}
