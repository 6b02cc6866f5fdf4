/*
 * Code, name and description of one selectable option.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class Option
	{
		public string Code = "";
		public string Nom = "";
		public string Description = "";
	}
}
