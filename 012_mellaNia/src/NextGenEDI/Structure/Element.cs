/*
 * Single data element of a segment: its value, EDIFACT format, owning segment and position.
 * OptionDisponible returns the allowed codes by looking up the owning segment's InfoSegments with
 * parts of the element's key. GetKeyLong extends that key with tag options.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using TemplateObjet;

namespace mellaNia.NextGenEDI.Structure
{
	public class Element : CodeUtilise, IBloque
	{
		private bool _Donnee = false;
		public string Format = "";
		[NonSerialized, XmlIgnore]
		public Segment Segment = null;
		[XmlIgnore]
		public int PosSegment = 0;

		private string _Valeur = "";

		[XmlIgnore]
		public string Valeur
		{
			get { return _Valeur; }
			set 
			{
				_Valeur = value;
				// Donnee mirrors whether Valeur is non-empty.
				if (_Valeur !="")
				{
					_Donnee = true;
				}
				else
				{
					_Donnee = false;
				}
			}
		}

		[XmlIgnore]
		public bool Donnee
		{
			get { return _Donnee; }
		}

		public Element()
        {
        }
		internal Element(AideElement AideElement)
			: this()
		{
			Code = AideElement.Code;
			Format = AideElement.FormatEDIFACT;
		}

		#region OverloadableFunction
		/// <summary>
		/// Copies the definition and Cpt but not Valeur, Segment or PosSegment.
		/// </summary>
		internal Element ToElement()
		{
			Element Element = new Element();
			Element.Code = Code;
			Element.Format = Format;
			Element.Type = Type;
			Element.Cpt = Cpt;
			return Element;
		}

		internal override CodeUtilise ToCodeUtilise()
		{
			return ToElement();
		}
		#endregion

		public string[] OptionDisponible()
		{
			if (Segment != null)
			{
				// The key ends in Cpt-Code, so its parts give the parent code and the element
				// code.
				string[] Cles = _Cle.Split('-');
				if (Cles.Length > 2)
				{
					string Cle = "";
					// Example: key "P-SEG-0-C001-0-1234" gives "C001-1234", the enclosing
					// sub-segment or segment code plus the element code.
					Cle = string.Format("{0}-{1}", Cles[Cles.Length - 3], Cles[Cles.Length - 1]);
					Segment.CalculInfoSegments();
					if (Segment.DicInfoSegments.ContainsKey(Cle))
					{
						return Segment.DicInfoSegments[Cle].Codes.Split(';');
					}
					// Next, it finds this instance among the DicSElements keys (such as
					// "C001-1234-2") and tries that key.
					foreach (KeyValuePair<string, Element> Element in Segment.DicSElements)
					{
						if (Element.Value == this)
						{
							if(Segment.DicInfoSegments.ContainsKey(Element.Key))
							{
								return Segment.DicInfoSegments[Element.Key].Codes.Split(';');
							}
							break;
						}
					}
				}
				// Last try: the element code alone, such as "1234".
				if (Cles.Length > 1)
				{
					string Cle = Cles[Cles.Length - 1];
					Segment.CalculInfoSegments();
					if (Segment.DicInfoSegments.ContainsKey(Cle))
					{
						return Segment.DicInfoSegments[Cle].Codes.Split(';');
					}
				}
			}
			// Empty when there is no owning segment or no key matched.
			return new string[] { };
		}

		public string GetKeyShort()
		{
			return _Cle;
		}

		public string GetKeyLong()
		{
			if (Segment != null)
			{
				// Appends the TagOptions key only when it is non-empty.
				NextGenEDI.TagOptions TagOptions = new NextGenEDI.TagOptions(this);
				string Key = TagOptions.GetKey();
				if (Key != "")
				{
					return _Cle + "-" + Key;
				}
			}
			return _Cle;
		}
	}
}
