/*
 * Help entry for a composite sub-segment; Elements lists the element codes that
 * SousSegment.Construction turns into Element objects.
 */
using System.Collections.Generic;
using TemplateObjet;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;

namespace mellaNia.NextGenEDI.Structure
{
	public class AideSousSegment
	{
		public string Code = "";
		public string Description = "";
        public readonly List<string> Elements = new List<string>();

		public AideSousSegment()
		{
		}

	}
}
