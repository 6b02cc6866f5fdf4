/*
 * Help entry for one segment; SousSegment lists, in order, the element or sub-segment codes that
 * Segment.Construction expands.
 */
using System;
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
	public class AideSegment
	{
		public string Code = "";
		public string Nom = "";
		public string Description = "";
		public List<String> SousSegment = new List<string>();

		public AideSegment()
		{
		}
	}
}
