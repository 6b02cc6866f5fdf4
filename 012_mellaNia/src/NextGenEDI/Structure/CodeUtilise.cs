/*
 * Base of the entries inside a segment (Element or SousSegment): code, type, occurrence counter
 * Cpt and the key built from them.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class CodeUtilise
	{
		public string Code = "";
		public string Type = "";
		internal int Cpt = 0;
		protected string _Cle = "";

		private string Cle { get { return _Cle; } }
		#region OverloadableFunction
		internal virtual CodeUtilise ToCodeUtilise()
		{
			CodeUtilise CodeUtilise = new CodeUtilise();
			CodeUtilise.Code = this.Code;
			CodeUtilise.Type = this.Type;
			return CodeUtilise;
		}
		#endregion
		internal virtual void _CalCulCleSegmentDeDonnee(string Cle)
		{
			// Example: parent key "A-UNH" with Cpt 1 and Code "C" gives "A-UNH-1-C".
			_Cle = Cle + "-" + Cpt.ToString() + "-" + Code;
			return;
		}
	}
}
