/*
 * Ordered list of child blocks; XmlInclude lets it hold Segment as well as BloqueSegment items.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	[XmlInclude(typeof(Segment))]
	[XmlInclude(typeof(BloqueSegment))]
	public class Segments : List<BloqueSegment>
	{
		public Segments()
		{
		}
	}
}
