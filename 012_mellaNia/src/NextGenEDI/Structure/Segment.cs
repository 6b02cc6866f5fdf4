/*
 * Defines a concrete EDI segment and SousSegments, its list of Element and SousSegment entries.
 * When Messages loads, Construction fills that list from the static help tables in NextGenEDI.
 * ToSegment numbers repeated codes once per template and, given parsed data, builds a new Segment
 * whose elements carry the values. AddElement indexes those elements in DicSElements.
 * CalculInfoSegments lazily indexes InfoSegments for Element.OptionDisponible. CptSegment counts
 * this segment and its descendants only when FileExist is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using RepCommon;
using RepGestionBase;

namespace mellaNia.NextGenEDI.Structure
{
	/// <summary>
	/// XmlInclude lets the serializer handle both derived entry types in this list.
	/// </summary>
	[XmlInclude(typeof(SousSegment))]
	[XmlInclude(typeof(Element))]
	public class SousSegments : List<CodeUtilise>
	{

	}

	public class Segment : BloqueSegment
	{
		[NonSerialized, XmlIgnore]
		public readonly SousSegments SousSegments = new  SousSegments();
		[NonSerialized, XmlIgnore]
		internal int _OrdreEDI = 0;
		/// <summary>
		/// Order numbers of zero or below, as Messages gives the first segments, read as 0.
		/// </summary>
		public int OrdreEDI { get { if (_OrdreEDI > 0)
			{
				return _OrdreEDI;
			}
			return 0; } }
		public List<InfoSegment> InfoSegments = new List<InfoSegment>();
		/// <summary>
		/// Null until CalculInfoSegments builds it; ToSegment shares the same reference with the
		/// new segment.
		/// </summary>
		internal Dictionary<string, InfoSegment> DicInfoSegments = null;
		[NonSerialized, XmlIgnore]
		private bool _CodageSegment = false;
		/// <summary>
		/// Keys come from AddElement, such as "1234-1" or "C001-1234-2".
		/// </summary>
		internal Dictionary<string, Element> DicSElements = new Dictionary<string, Element>();

		internal void CalculInfoSegments()
		{
			// Built only once; a duplicate InfoSegment Code makes Add throw.
			if(DicInfoSegments == null)
			{
				DicInfoSegments = new Dictionary<string, InfoSegment>();
				foreach (InfoSegment InfoSegment in InfoSegments)
				{
					DicInfoSegments.Add(InfoSegment.Code, InfoSegment);
				}
			}
		}

		internal Segment ToSegment(NextGenEDI NextGenEDI, List<NextGenEDI._Segment> Donnes)
		{
			if(!_CodageSegment)
			{
				int Cpt = 0;
				string CodeTemp = "";
				foreach (CodeUtilise CodeUtilise in SousSegments)
				{
					// Cpt restarts at 0 whenever the code changes: codes A, A, B get 0, 1, 0.
					if (CodeTemp != CodeUtilise.Code)
					{
						Cpt = 0;
					}
					CodeTemp = CodeUtilise.Code;
					CodeUtilise.Cpt = Cpt++;
					if (!(CodeUtilise is Element))
					{
						// Elements inside a sub-segment start from the sub-segment's own Cpt and
						// restart there when their code changes: with Cpt 1, elements X, X, Y get
						// 1, 2, 1.
						int Cpt2 = CodeUtilise.Cpt;
						string CodeTemp2 = "";
						foreach (Element Element in ((SousSegment)CodeUtilise).Elements)
						{
							if (CodeTemp2 != Element.Code)
							{
								Cpt2 = CodeUtilise.Cpt;
							}
							CodeTemp2 = Element.Code;
							Element.Cpt = Cpt2++;
						}
					}
				}
				_CodageSegment = true;
			}
			// Without data, the numbered template itself is returned.
			if(Donnes == null)
			{
				return this;
			}
			Segment o = new Segment();
			o.Code = Code;
			o.CptMax = CptMax;
			o._OrdreEDI = _OrdreEDI;
			o.Type = Type;
			o.NextGenEDI = NextGenEDI;
			// Donnes[0] is not read; data entries are taken from index 1, one per SousSegments
			// entry.
			int NbDonne = 1;

			Dictionary<string, int> DCount = new Dictionary<string, int>();
			foreach (CodeUtilise CodeUtilise in SousSegments)
			{
				// With _SansSousSeg, entries beyond the supplied data are left out instead of
				// being added empty.
				if (NbDonne >= Donnes.Count && NextGenEDI._SansSousSeg)
				{
					break;
				}
				if (CodeUtilise is Element)
				{
					CodeUtilise CU = null;
					// A standalone element gets a copy valued with the first field of its data
					// entry; without data, the template element itself is added.
					if (NbDonne < Donnes.Count && Donnes[NbDonne].ChampSegments.Count > 0)
					{
						CU = CodeUtilise.ToCodeUtilise();
						((Element)CU).Valeur = Donnes[NbDonne].ChampSegments[0].Champ;
					}
					else
					{
						CU = CodeUtilise;
					}
					o.SousSegments.Add(CU);
					o.AddElement("", (Element)CU, CodeUtilise.Cpt, DCount);
				}
				else
				{
					SousSegment SousSegment = null;
					int NbSousSegment = 0;
					if (NbDonne < Donnes.Count && Donnes[NbDonne].ChampSegments.Count > 0)
					{
						// The sub-segment's elements are matched by position to the data fields;
						// the first valued element creates the copy via ToCodeUtiliseBase.
						foreach (Element Element in ((SousSegment)CodeUtilise).Elements)
						{
							if (NbSousSegment < Donnes[NbDonne].ChampSegments.Count)
							{
								Element ElementA = Element.ToElement();
								ElementA.Valeur = Donnes[NbDonne].ChampSegments[NbSousSegment].Champ;
								if (SousSegment == null)
								{
									SousSegment = ((SousSegment)CodeUtilise).ToCodeUtiliseBase();
									o.SousSegments.Add(SousSegment);
								}
								SousSegment.Elements.Add(ElementA);
								o.AddElement(CodeUtilise.Code, ElementA, Element.Cpt, DCount);
							}
							else
							{
								if (SousSegment == null)
								{
									break;
								}
								if (NbSousSegment >= Donnes[NbDonne].ChampSegments.Count && NextGenEDI._SansSousSeg)
								{
									break;
								}
								// The template element object itself is added, so AddElement
								// points its Segment at the new segment.
								SousSegment.Elements.Add(Element);
								o.AddElement(CodeUtilise.Code, Element, Element.Cpt, DCount);
							}
							NbSousSegment++;
						}
					}
					// No data for this sub-segment: the template is added whole, with all its
					// elements indexed.
					if (SousSegment == null)
					{
						o.SousSegments.Add(CodeUtilise);
						foreach (Element Element in ((SousSegment)CodeUtilise).Elements)
						{
							o.AddElement(CodeUtilise.Code, Element, Element.Cpt, DCount);
						}
					}
				}
				NbDonne++;
			}
			// The info table is built on the template, and its reference is given to the copy.
			CalculInfoSegments();
			o.InfoSegments = InfoSegments;
			o.DicInfoSegments = DicInfoSegments;
			return o;
		}

		/// <summary>
		/// Example: elements 1234 and 1234 directly in the segment get keys "1234-1" and "1234-2";
		/// in sub-segment C001 the key is "C001-1234-1". DCount keeps the running count per base
		/// key for one ToSegment call.
		/// </summary>
		private void AddElement(string Code_SousSegment, Element Element, int ISeg, Dictionary<string, int> DCount)
		{
			string Cle = "";
			if (Code_SousSegment != "")
			{
				Cle = string.Format("{0}-{1}", Code_SousSegment, Element.Code);
			}
			else
			{
				Cle = string.Format("{0}", Element.Code);
			}
			if (DCount.ContainsKey(Cle))
			{
				DCount[Cle] += 1;
			}
			else
			{
				DCount.Add(Cle, 1);
			}
			Cle += string.Format("-{0}", DCount[Cle]);

			DicSElements.Add(Cle, Element);
			Element.Segment = this;
			Element.PosSegment = ISeg;
			ISeg++;
		}

		internal Segment ToSegment(NextGenEDI NextGenEDI, bool SegmentFilsAussi)
		{
			// When children are wanted, the segment itself is returned; otherwise it is the
			// numbered template without data.
			if(SegmentFilsAussi)
			{
				return this;
			}
			return ToSegment(NextGenEDI, null);

		}

		#region OverloadableFunction
		internal override BloqueSegment ToBloqueSegment(NextGenEDI NextGenEDI)
		{
			return ToSegment(NextGenEDI, null);
		}

		#endregion

		#region Methode internes

		internal override void _CalCulCleSegmentDeDonnee(string Cle)
		{
			// Extends the block key, then keys each entry from the segment's new key.
			base._CalCulCleSegmentDeDonnee(Cle);
			foreach (CodeUtilise CodeUtilise in SousSegments)
			{
				CodeUtilise._CalCulCleSegmentDeDonnee(_Cle);
			}
		}

		internal void Construction()
		{
			// Requires the help tables in NextGenEDI to be loaded. Each listed code becomes an
			// Element if it is an element code, or otherwise a SousSegment. An unknown segment
			// code or entry code throws.
			if (mellaNia.NextGenEDI.NextGenEDI._AideSegments.DicSegments.ContainsKey(Code))
			{
				foreach (string CodeSousSegment in mellaNia.NextGenEDI.NextGenEDI._AideSegments.DicSegments[Code].SousSegment)
				{
					if (mellaNia.NextGenEDI.NextGenEDI._AideElements.DicElements.ContainsKey(CodeSousSegment))
					{
						Element E = new Element(mellaNia.NextGenEDI.NextGenEDI._AideElements.DicElements[CodeSousSegment]);
						SousSegments.Add(E);
					}
					else if (mellaNia.NextGenEDI.NextGenEDI._AideSousSegments.DicSousSegments.ContainsKey(CodeSousSegment))
					{
						SousSegment SS = new SousSegment(mellaNia.NextGenEDI.NextGenEDI._AideSousSegments.DicSousSegments[CodeSousSegment]);
						SousSegments.Add(SS);
					}
					else
					{
						throw new Exception("Code existant " + Code + " " + CodeSousSegment);
					}
				}
			}
			else
			{
				throw new Exception("Code existant " + Code);
			}
		}

		#endregion

		public override int CptSegment()
		{
			int Cpt = 0;
			// Counts 1 plus descendants only when FileExist is set; otherwise the whole subtree
			// counts 0.
			if (FileExist)
			{
				Cpt += 1;
				foreach (BloqueSegment BloqueSegment in Segments)
				{
					Cpt += BloqueSegment.CptSegment();
				}
			}
			return Cpt;
		}
	}
}
