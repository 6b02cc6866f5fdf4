/*
 * Represents one selectable filter entry: an identifier, indices into the owning category's branch
 * labels, a raw title and a quarantine byte. Format turns a raw value into text. An object array
 * is read as a format code in its first cell followed by arguments: code 0 returns the second
 * cell, codes 1 and 2 pass the arguments to formatting procedures, and any other code gives an
 * empty string. Other values are trimmed, and a blank result becomes the translated default label.
 */
using System;
using LoadResources;
using TemplateObjet.ParamsControl;
using TemplateObjet;
using RepCommon;

namespace Filters.Extractor
{
	public class ExtractItem
	{
		public enum TypeFormat : int
		{
			Normal			= 0,
			Magasin			= 1,
			Vendeur			= 2
		}

		public string Identifier;
		public int[] Branches;
		private object _Title;

		public byte Quarantaine;

		public ExtractItem()
		{
		}

		public string GetTitre(IParamsValues UserParams)
		{
			return Format(UserParams, this._Title);
		}

		public static string Format(IParamsValues UserParams, object Donnee)
		{
			if (Donnee is object[])
			{
				object[] RubriqueFormat = (object[])Donnee;
				switch ((TypeFormat)Convert.ToInt32(RubriqueFormat[0]))
				{
					case TypeFormat.Normal:
						return Convert.ToString(RubriqueFormat[1]);
					case TypeFormat.Magasin:
						return ProcedureFormatage.PMagasin(UserParams, null, Convert.ToInt32(RubriqueFormat[1]), RubriqueFormat[2], RubriqueFormat[3], RubriqueFormat[4]);
					case TypeFormat.Vendeur:
						return ProcedureFormatage.PVendeur(UserParams, null, Convert.ToInt32(RubriqueFormat[1]), RubriqueFormat[2], RubriqueFormat[3]);
					default:
						return "";
				}
			}
			else
			{
				string Titre = Convert.ToString(Donnee).Trim();
				if (Titre != "")
					return Titre;
			}
			return LoadPack.Translate("Par défaut");
		}

		public ExtractItem(string id, object title, int[] rubr, byte Quarantaine)
		{
			Identifier = id;
			_Title = title;
			Branches = rubr;
			this.Quarantaine = Quarantaine;
		}

		public override string ToString()
		{
			return _Title.ToString();
		}
	}
}
