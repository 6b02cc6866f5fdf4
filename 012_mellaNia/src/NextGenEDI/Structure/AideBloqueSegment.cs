/*
 * Code-and-name entry for a segment block, loaded from XML by AideBloqueSegments.
 */
using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class AideBloqueSegment
	{
		public string Code = "";
		public string Nom = "";

		public AideBloqueSegment()
		{
		}

	}
}
