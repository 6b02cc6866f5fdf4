/*
 * Allowed codes for one element: Codes is a ;-separated list, keyed by Code, that
 * Element.OptionDisponible splits.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class InfoSegment 
	{
		public string Code = "";
		public string Codes = null;

		internal InfoSegment ToInfoSegment()
		{
			InfoSegment InfoSegment = new InfoSegment();
			InfoSegment.Code = Code;
			InfoSegment.Codes = Codes;
			return InfoSegment;
		}
	}
}
