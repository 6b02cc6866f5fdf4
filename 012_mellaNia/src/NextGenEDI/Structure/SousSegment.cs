/*
 * Composite entry of a segment holding its Elements. It is built from a help entry, keeping only
 * the codes found in the element help table, and it can copy its definition with or without the
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class SousSegment : CodeUtilise
	{
        public readonly List<Element> Elements = new List<Element>();

        public SousSegment()
		{
		}
		internal SousSegment(AideSousSegment AideSousSegment)
			: this()
		{
			Code = AideSousSegment.Code;
			Construction(AideSousSegment);
		}

		#region OverloadableFunction
		/// <summary>
		/// Copy of the definition; elements are copied through ToElement, so values are not kept.
		/// </summary>
		internal SousSegment ToSousSegment()
		{
			SousSegment SousSegment = new SousSegment();
			SousSegment.Code = Code;
			SousSegment.Type = Type;
			foreach (Element Element in Elements)
			{
				SousSegment.Elements.Add(Element.ToElement());
			}
			return SousSegment;
		}

		internal override CodeUtilise ToCodeUtilise()
		{
			return ToSousSegment();
		}

		/// <summary>
		/// Same code and type with no elements; Segment.ToSegment then adds the valued ones.
		/// </summary>
		internal SousSegment ToCodeUtiliseBase()
		{
			SousSegment SousSegment = new SousSegment();
			SousSegment.Code = Code;
			SousSegment.Type = Type;
			return SousSegment;
		}
		#endregion

		#region Methode internes

		internal override void _CalCulCleSegmentDeDonnee(string Cle)
		{
			// Extends the key first, so each element is keyed under this sub-segment.
			base._CalCulCleSegmentDeDonnee(Cle);

			foreach (Element Element in Elements)
			{
				Element._CalCulCleSegmentDeDonnee(_Cle);
			}
		}

		internal void Construction(AideSousSegment AideSousSegment)
		{
			// Unknown element codes are skipped, whereas Segment.Construction throws on unknown
			// codes.
			foreach (string Code in AideSousSegment.Elements)
			{
				if (NextGenEDI._AideElements.DicElements.ContainsKey(Code))
				{
					Element E = new Element(NextGenEDI._AideElements.DicElements[Code]);
					Elements.Add(E);
				}
			}
		}
		#endregion
	}
}
