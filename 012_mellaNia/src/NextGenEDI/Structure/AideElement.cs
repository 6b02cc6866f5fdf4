/*
 * Help entry for one EDI element; Element copies Code and FormatEDIFACT into its own Code and
 * Format.
 */
using TemplateObjet;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;

namespace mellaNia.NextGenEDI.Structure
{
	public class AideElement
	{
		public string Code = "";
		public string Description = "";
		public string FormatEDIFACT = "";

		public AideElement()
		{
		}
	}
}
