/*
 * Loads a message layout from an embedded XML resource and walks its blocks depth-first. Each
 * Segment is given an order number and has its entries built from the help tables.
 */
using TemplateObjet;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;

namespace mellaNia.NextGenEDI.Structure
{
	public class Messages : SerializableXml<Messages>
	{
		public Segments Segments = new Segments();

		public static Messages LoadFromRecourceXML(string DonneeXML)
		{
			Messages o = null;

			string Chemin = NextGenEDI.CheminMessage + DonneeXML;
			StreamReader Source = new StreamReader(System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Chemin), System.Text.Encoding.Default);
			try
			{
				o = SerializableXml<Messages>.LoadFromXML(Source);
			}
			finally
			{
				Source.Close();
			}
			// Starts at -3 and pre-increments, so the first three segments get -2, -1 and 0;
			// OrdreEDI reports those as 0, and the fourth segment reads as 1.
			int OrdreEnCours = -3;
			foreach (BloqueSegment BloqueSegment in o.Segments)
			{
				o._CalculSegment(BloqueSegment, ref OrdreEnCours);
			}
			return o;
		}

		private void _CalculSegment(BloqueSegment BloqueSegment, ref int Ordre)
		{
			if (BloqueSegment is Segment)
			{
				Segment Segment = (Segment)BloqueSegment;
				// A segment is numbered and constructed before its children are visited.
				Segment._OrdreEDI = ++Ordre;
				((Segment)BloqueSegment).Construction();
			}
			foreach (BloqueSegment BS in BloqueSegment.Segments)
			{
				_CalculSegment(BS, ref Ordre);
			}
		}
	}
}
