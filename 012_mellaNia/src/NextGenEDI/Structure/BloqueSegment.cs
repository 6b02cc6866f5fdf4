/*
 * Node of the EDI message tree: a block with a code and type whose child blocks sit in Segments;
 * Segment specialises it. It keeps an error flag holding only the first message. It also keeps a
 * hierarchical key built top-down by _CalCulCleSegmentDeDonnee, and a count of present segments
 * summed recursively.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class BloqueSegment : IBloque
	{
		public int CptMax = 0;
		internal bool _FileExist = false;
		internal int _Cpt = 0;
		public string Code = "";
		public string Type = "";
		private string _MessageErreur = "";
		private bool _Erreur = false;
		protected string _Cle = "";
		public readonly Segments Segments = new Segments();

		[NonSerialized, XmlIgnore]
		internal NextGenEDI NextGenEDI;

		public bool FileExist { get { return _FileExist; } }
		public int Cpt { get { return _Cpt; } }
		public bool Erreur { get { return _Erreur; } }
		public string MessageErreur { get { return _MessageErreur; } }
		public string Cle { get { return _Cle; } }

		#region OverloadableFunction
		/// <summary>
		/// Utilisation par les messages
		/// </summary>
		/// <param name="NextGenEDI"></param>
		/// <returns></returns>
		internal virtual BloqueSegment ToBloqueSegment(NextGenEDI NextGenEDI)
		{
			// Copies only Code, Type and CptMax; children are not copied.
			BloqueSegment BloqueSegment = new BloqueSegment();
			BloqueSegment.Code = this.Code;
			BloqueSegment.Type = this.Type;
			BloqueSegment.CptMax = this.CptMax;
			BloqueSegment.NextGenEDI = NextGenEDI;
			return BloqueSegment;
		}

		internal virtual BloqueSegment ToBloqueSegment(NextGenEDI NextGenEDI, bool SegmentFilsAussi)
		{
			// When children are wanted, the node itself is returned rather than a copy.
			if (!SegmentFilsAussi)
			{
				return ToBloqueSegment(NextGenEDI);
			}
			return this;
		}
		#endregion
		#region Methode internes
		internal void AddMessageErr(string Info)
		{
			// Only the first call records anything; once _Erreur is set, later messages are
			// dropped.
			if(!_Erreur)
			{
				if (_MessageErreur.Length > 0)
				{
					_MessageErreur += "\n";
				}
				_MessageErreur += Info;
				_Erreur = true;
			}
		}

		internal virtual void _CalCulCleSegmentDeDonnee(string Cle)
		{
			// Example: parent key "X" and Code "UNH" give "X-UNH", which each child then extends
			// with its own code.
			_Cle = Cle + "-" + Code;
			foreach (BloqueSegment BloqueSegment in Segments)
			{
				BloqueSegment._CalCulCleSegmentDeDonnee(_Cle);
			}
		}

		#endregion

		public string GetKeyShort()
		{
			return Cle;
		}

		public string GetKeyLong()
		{
			return Cle;
		}

		/// <summary>
		/// A plain block counts nothing itself and only sums its children.
		/// </summary>
		public virtual int CptSegment()
		{
			int Cpt = 0;
			foreach (BloqueSegment BloqueSegment in Segments)
			{
				Cpt += BloqueSegment.CptSegment();
			}
			return Cpt;
		}
	}
}
