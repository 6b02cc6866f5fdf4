/*
 * Pair of indexes, segment and sub-segment; ToPosSegment returns a new object with the same two
 * values.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class PosSegment
	{
		public int Segment = 0;
		public int SousSegment = 0;

		public PosSegment()
		{
		}

		public PosSegment(int Segment, int SousSegment)
			: this()
		{
			this.Segment = Segment;
			this.SousSegment = SousSegment;
		}

		internal PosSegment ToPosSegment()
		{
			return new PosSegment(Segment, SousSegment);
		}
	}
}
