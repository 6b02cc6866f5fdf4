/*
 * Builds the SQL WHERE fragment that identifies a model during an import, together with a
 * dash-joined key for that model. The constructor caches, once per instance, the table and field
 * descriptions that each raw import value is sized against. RetourWhere then reads the import
 * fields in a fixed order: model code, sub-family (RFS), brand, categories 1 to 4, levels 1 to 4,
 * and size. It resolves codes to internal numbers or labels through the extractor's _CalculNo
 * lookups. Finally it adds one condition per value, but only for values whose control option is
 * off.
 */
using LoadResources;

using logger;

using mellaNia.Common;

using RepCommon;

using System;




using System.Linq;

using System.Text;




using TemplateObjet;




namespace mellaNia.Utilitaire
{
	/// <summary>
	/// Stateless apart from the descriptions cached at construction, so one instance can serve
	/// every line of an import that uses the same extractor and brand.
	/// </summary>
	internal class RModele
	{
		/// <summary>
		/// Shared extractor: it supplies the current line's field values (_InfoImportation), the
		/// import options, the lookup helpers and the per-table error and open-state variables
		/// passed by reference.
		/// </summary>
		private Extracteur _Extracteur;

		/// <summary>
		/// Table descriptions fetched by name from the extractor; they are kept only to reach the
		/// field descriptions below.
		/// </summary>
		private InfoTable infomodele;

		private InfoTable inforfs;

		private InfoTable infomarque;

		private InfoTable infocategorie1;

		private InfoTable infocategorie2;

		private InfoTable infocategorie3;

		private InfoTable infocategorie4;

		private InfoTable infolniveau1;

		private InfoTable infolniveau2;

		private InfoTable infolniveau3;

		private InfoTable infolniveau4;

		private InfoTable infolgrtaille;

		/// <summary>
		/// Field descriptions handed to ALaBonneTaille with the matching raw value; infocoderfs
		/// also supplies the Taille limit checked for a concatenated RFS code.
		/// </summary>
		private DescriptionChamp infocodemodele;

		private DescriptionChamp infocoderfs;

		private DescriptionChamp infocodemarque;

		private DescriptionChamp infocodecat1;

		private DescriptionChamp infocodecat2;

		private DescriptionChamp infocodecat3;

		private DescriptionChamp infocodecat4;

		private DescriptionChamp infon1;

		private DescriptionChamp infon2;

		private DescriptionChamp infon3;

		private DescriptionChamp infon4;

		private DescriptionChamp infotaille;

		/// <summary>
		/// Brand number used when the import has no active brand field.
		/// </summary>
		private string _No_Marque = "";

		/// <summary>
		/// Every ReturnObject lookup runs here, before any line is processed, so RetourWhere never
		/// looks up table metadata itself.
		/// </summary>
		public RModele(Extracteur Extracteur, string No_Marque)
		{
			_Extracteur = Extracteur;
			_No_Marque = No_Marque;
			// All twelve tables must be present, because each one's Champs is read further down.
			infomodele = _Extracteur._IExtracteur.InfoTables.ReturnObject("modele");
			inforfs = _Extracteur._IExtracteur.InfoTables.ReturnObject("ref_sous_famille");
			infomarque = _Extracteur._IExtracteur.InfoTables.ReturnObject("ref_marque");
			infocategorie1 = _Extracteur._IExtracteur.InfoTables.ReturnObject("ref_categorie1");
			infocategorie2 = _Extracteur._IExtracteur.InfoTables.ReturnObject("ref_categorie2");
			infocategorie3 = _Extracteur._IExtracteur.InfoTables.ReturnObject("ref_categorie3");
			infocategorie4 = _Extracteur._IExtracteur.InfoTables.ReturnObject("ref_categorie4");
			infolniveau1 = _Extracteur._IExtracteur.InfoTables.ReturnObject("niveau1");
			infolniveau2 = _Extracteur._IExtracteur.InfoTables.ReturnObject("niveau2");
			infolniveau3 = _Extracteur._IExtracteur.InfoTables.ReturnObject("niveau3");
			infolniveau4 = _Extracteur._IExtracteur.InfoTables.ReturnObject("niveau4");
			infolgrtaille = _Extracteur._IExtracteur.InfoTables.ReturnObject("libtaille");
			// The model code is sized with the modele.code_modele description; the other codes are
			// sized with their reference-table descriptions; levels and size are sized with the
			// libelle field of their label tables.
			infocodemodele = infomodele.Champs.ReturnObject("code_modele");
			infocoderfs = inforfs.Champs.ReturnObject("code_sous_famille");
			infocodemarque = infomarque.Champs.ReturnObject("code_marque");
			infocodecat1 = infocategorie1.Champs.ReturnObject("code_categorie1");
			infocodecat2 = infocategorie2.Champs.ReturnObject("code_categorie2");
			infocodecat3 = infocategorie3.Champs.ReturnObject("code_categorie3");
			infocodecat4 = infocategorie4.Champs.ReturnObject("code_categorie4");
			infon1 = infolniveau1.Champs.ReturnObject("libelle");
			infon2 = infolniveau2.Champs.ReturnObject("libelle");
			infon3 = infolniveau3.Champs.ReturnObject("libelle");
			infon4 = infolniveau4.Champs.ReturnObject("libelle");
			infotaille = infolgrtaille.Champs.ReturnObject("libelle");
		}

		/// <summary>
		/// Returns the WHERE fragment and, through Code_Modele, the escaped model code followed by
		/// each filtering value, separated by '-'. With AutoMappeRFS true, both the sub-family and
		/// the size steps are skipped. Cpt and Ligne are not read here.
		/// </summary>
		public string RetourWhere(ProgressTraitment Source, int Cpt, string Ligne, ref string Code_Modele, bool AutoMappeRFS = false)
		{
			string Err = "";
			string text = "";
			string text2 = "";
			string text3 = "";
			string text4 = "";
			string Err2 = "";
			string text5 = "";
			string text6 = "";
			string text7 = "";
			string Err3 = "";
			string text8 = "";
			string Err4 = "";
			string text9 = "";
			string Err5 = "";
			string text10 = "";
			string Err6 = "";
			string text11 = "";
			string text12 = "";
			// The model code is mandatory: an inactive field aborts the line with UEG_Exception
			// before any lookup runs.
			InfoChamp infoChamp = _Extracteur._InfoImportation[ChampDImportation.Code_modele];
			if (infoChamp.Actif)
			{
				text = _Extracteur.ALaBonneTaille(infoChamp.Champ, infocodemodele);
			}
			else
			{
				throw new UEG_Exception(16777319, LoadPack.Translate("Modèles"));
			}
			// Sub-family resolution; text2 stays empty when it is skipped or when no group field
			// is active.
			if (!AutoMappeRFS)
			{
				// The RFSPolaris mode takes the code only from Groupe3 and matches it against
				// sous_famille.code_rfs, not ref_sous_famille.
				if (_Extracteur._InfoImportation[OptionImportion.RFSPolaris].TBool == TBool.True)
				{
					InfoChamp infoChamp2 = _Extracteur._InfoImportation[ChampDImportation.Groupe3];
					if (infoChamp2.Actif)
					{
						text2 = _Extracteur._CalculNo(Source, infoChamp2.Champ, _Extracteur._ErrSous_Famille, "SELECT no_sous_famille FROM sous_famille WHERE code_rfs = '{0}' AND quarantaine = 0", ref _Extracteur._OpenSous_Famille, ref text3, "ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref Err);
					}
					else
					{
						throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
					}
				}
				else
				{
					InfoChamp infoChamp3 = _Extracteur._InfoImportation[ChampDImportation.Groupe0];
					InfoChamp infoChamp4 = _Extracteur._InfoImportation[ChampDImportation.Groupe1];
					InfoChamp infoChamp5 = _Extracteur._InfoImportation[ChampDImportation.Groupe2];
					InfoChamp infoChamp6 = _Extracteur._InfoImportation[ChampDImportation.Groupe3];
					// Otherwise the code is the active Groupe0–Groupe3 values joined by SepRFS.
					// For example, Groupe0 "A", Groupe1 inactive, Groupe2 "C" and separator "."
					// give "A.C".
					string @string = _Extracteur._InfoImportation[OptionImportion.SepRFS].String;
					string text13 = "";
					// num counts the active groups, so the separator goes only between values and
					// never before the first one.
					int num = 0;
					if (infoChamp3.Actif)
					{
						text13 += infoChamp3.Champ;
						num++;
					}
					if (infoChamp4.Actif)
					{
						if (num > 0)
						{
							text13 += @string;
						}
						text13 += infoChamp4.Champ;
						num++;
					}
					if (infoChamp5.Actif)
					{
						if (num > 0)
						{
							text13 += @string;
						}
						text13 += infoChamp5.Champ;
						num++;
					}
					if (infoChamp6.Actif)
					{
						if (num > 0)
						{
							text13 += @string;
						}
						text13 += infoChamp6.Champ;
						num++;
					}
					// A joined code longer than the code_sous_famille size is rejected instead of
					// being truncated.
					if ((decimal)text13.Length > infocoderfs.Taille)
					{
						throw new UEG_Exception(16777331);
					}
					// An empty code is only an error if at least one group field was active; with
					// none active, the sub-family is simply left out.
					if (text13 != "")
					{
						text2 = _Extracteur._CalculNo(Source, text13, _Extracteur._ErrSous_Famille, "SELECT no_sous_famille FROM ref_sous_famille WHERE code_sous_famille = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenSous_Famille, ref text3, "ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref Err);
					}
					else if (num != 0)
					{
						throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
					}
				}
			}
			// Errors from each lookup collect in Err, which is passed by reference. Err also
			// receives the fixed brand, raw level labels and size appended after a '-'.
			InfoChamp infoChamp7 = _Extracteur._InfoImportation[ChampDImportation.Marque];
			if (infoChamp7.Actif)
			{
				text4 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp7.Champ, infocodemarque), _Extracteur._ErrMarque, "SELECT no_marque FROM ref_marque WHERE code_marque = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenMarque, ref Err2, "ref_marque", "code_marque", LoadPack.Translate("Le code marque ({0}) n'est pas défini"), ref Err);
			}
			else
			{
				// Without a brand column, every line uses the brand number given to the
				// constructor.
				text4 = _No_Marque;
				Err += "-" + text4;
			}
			// Inactive categories keep an empty value, and _AModifier later decides whether they
			// filter.
			InfoChamp infoChamp8 = _Extracteur._InfoImportation[ChampDImportation.Categorie1];
			if (infoChamp8.Actif)
			{
				text5 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp8.Champ, infocodecat1), _Extracteur._ErrCategorie1, "SELECT no_categorie1 FROM ref_categorie1 WHERE code_categorie1 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenCategorie1, ref Err3, "ref_categorie1", "code_categorie1", LoadPack.Translate("Le code categorie1 ({0}) n'est pas défini"), ref Err);
			}
			InfoChamp infoChamp9 = _Extracteur._InfoImportation[ChampDImportation.Categorie2];
			if (infoChamp9.Actif)
			{
				text6 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp9.Champ, infocodecat2), _Extracteur._ErrCategorie2, "SELECT no_categorie2 FROM ref_categorie2 WHERE code_categorie2 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenCategorie2, ref Err4, "ref_categorie2", "code_categorie2", LoadPack.Translate("Le code categorie2 ({0}) n'est pas défini"), ref Err);
			}
			InfoChamp infoChamp10 = _Extracteur._InfoImportation[ChampDImportation.Categorie3];
			if (infoChamp10.Actif)
			{
				text7 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp10.Champ, infocodecat3), _Extracteur._ErrCategorie3, "SELECT no_categorie3 FROM ref_categorie3 WHERE code_categorie3 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenCategorie3, ref Err5, "ref_categorie3", "code_categorie3", LoadPack.Translate("Le code categorie3 ({0}) n'est pas défini"), ref Err);
			}
			InfoChamp infoChamp11 = _Extracteur._InfoImportation[ChampDImportation.Categorie4];
			if (infoChamp11.Actif)
			{
				text8 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp11.Champ, infocodecat4), _Extracteur._ErrCategorie4, "SELECT no_categorie4 FROM ref_categorie4 WHERE code_categorie4 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenCategorie4, ref Err6, "ref_categorie4", "code_categorie4", LoadPack.Translate("Le code categorie4 ({0}) n'est pas défini"), ref Err);
			}
			InfoChamp infoChamp12 = _Extracteur._InfoImportation[ChampDImportation.Niveau1];
			if (infoChamp12.Actif)
			{
				// With CodeNiv1 false, the file already holds the label itself; otherwise it holds
				// a ref_niveau1 code, which is resolved to the niveau1 libelle. An empty code
				// leaves the label empty.
				if (_Extracteur._InfoImportation[OptionImportion.CodeNiv1].TBool == TBool.False)
				{
					text11 = _Extracteur.ALaBonneTaille(infoChamp12.Champ, infon1);
					Err += "-" + text11;
				}
				else if (infoChamp12.Champ != "")
				{
					// The result variable is passed both by reference and as the assignment
					// target, so the returned value is the one that is kept.
					text11 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp12.Champ, infon1), _Extracteur._ErrNiveau1, "SELECT libelle FROM ref_niveau1 AS r LEFT JOIN niveau1 AS n ON(r.no_niveau1 = n.no_niveau1) WHERE r.code_niveau1 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0", ref _Extracteur._OpenNiveau1, ref text11, "ref_niveau1", "code_niveau1", LoadPack.Translate("Le code niveau1 ({0}) n'est pas défini"), ref Err);
				}
			}
			InfoChamp infoChamp13 = _Extracteur._InfoImportation[ChampDImportation.Niveau2];
			if (infoChamp13.Actif)
			{
				if (_Extracteur._InfoImportation[OptionImportion.CodeNiv2].TBool == TBool.False)
				{
					text9 = _Extracteur.ALaBonneTaille(infoChamp13.Champ, infon2);
					Err += "-" + text9;
				}
				else if (infoChamp13.Champ != "")
				{
					text9 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp13.Champ, infon2), _Extracteur._ErrNiveau2, "SELECT libelle FROM ref_niveau2 AS r LEFT JOIN niveau2 AS n ON(r.no_niveau2 = n.no_niveau2) WHERE r.code_niveau2 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0", ref _Extracteur._OpenNiveau2, ref text9, "ref_niveau2", "code_niveau2", LoadPack.Translate("Le code niveau2 ({0}) n'est pas défini"), ref Err);
				}
			}
			InfoChamp infoChamp14 = _Extracteur._InfoImportation[ChampDImportation.Niveau3];
			if (infoChamp14.Actif)
			{
				if (_Extracteur._InfoImportation[OptionImportion.CodeNiv3].TBool == TBool.False)
				{
					text10 = _Extracteur.ALaBonneTaille(infoChamp14.Champ, infon3);
					Err += "-" + text10;
				}
				else if (infoChamp14.Champ != "")
				{
					text10 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp14.Champ, infon3), _Extracteur._ErrNiveau3, "SELECT libelle FROM ref_niveau3 AS r LEFT JOIN niveau3 AS n ON(r.no_niveau3 = n.no_niveau3) WHERE r.code_niveau3 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0", ref _Extracteur._OpenNiveau3, ref text10, "ref_niveau3", "code_niveau3", LoadPack.Translate("Le code niveau3 ({0}) n'est pas défini"), ref Err);
				}
			}
			InfoChamp infoChamp15 = _Extracteur._InfoImportation[ChampDImportation.Niveau4];
			if (infoChamp15.Actif)
			{
				if (_Extracteur._InfoImportation[OptionImportion.CodeNiv4].TBool == TBool.False)
				{
					text12 = _Extracteur.ALaBonneTaille(infoChamp15.Champ, infon4);
					Err += "-" + text12;
				}
				else if (infoChamp15.Champ != "")
				{
					text12 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(infoChamp15.Champ, infon4), _Extracteur._ErrNiveau4, "SELECT libelle FROM ref_niveau4 AS r LEFT JOIN niveau4 AS n ON(r.no_niveau4 = n.no_niveau4) WHERE r.code_niveau4 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0", ref _Extracteur._OpenNiveau4, ref text12, "ref_niveau4", "code_niveau4", LoadPack.Translate("Le code niveau4 ({0}) n'est pas défini"), ref Err);
				}
			}
			// Size is resolved only outside AutoMappeRFS mode. In every case it replaces whatever
			// the sub-family lookup left in text3.
			if (!AutoMappeRFS)
			{
				InfoChamp Champ = _Extracteur._InfoImportation[ChampDImportation.Taille];
				if (Champ.Actif)
				{
					string Err9 = "";
					// The sized raw value is the default; it stays the result when CodeTaille is
					// false, or when the size code is empty.
					text3 = _Extracteur.ALaBonneTaille(Champ.Champ, infotaille);
					if (_Extracteur._InfoImportation[OptionImportion.CodeTaille].TBool == TBool.False)
					{
						text3 = _Extracteur.ALaBonneTaille(Champ.Champ, infotaille);
					}
					else if (Champ.Champ != "")
					{
						string text14 = "";
						// When a grid code is present, size codes are grid-qualified: grid "G1"
						// and size "M" give lookup code "G1-M".
						InfoChamp infoChamp16 = _Extracteur._InfoImportation[ChampDImportation.Code_Grille];
						if (infoChamp16.Actif)
						{
							text14 = infoChamp16.Champ + "-" + Champ.Champ;
						}
						else
						{
							text14 = Champ.Champ;
						}
						// This lookup reports into the local Err9, so size errors do not reach
						// Err.
						text3 = _Extracteur._CalculNo(Source, _Extracteur.ALaBonneTaille(text14, infotaille), _Extracteur._ErrTaille, "SELECT libtaille FROM ref_taille WHERE code_taille = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0", ref _Extracteur._OpenTaille, ref text3, "ref_taille", "code_taille", LoadPack.Translate("Le code taille ({0}) n'est pas défini"), ref Err9);
					}
				}
				else
				{
					// With no size column, the translated "tu" value is used as the size label.
					text3 = _Extracteur.ALaBonneTaille(LoadPack.Translate("tu"), infotaille);
				}
				Err += "-" + text3;
			}
			// The fragment relies on the aliases m, n1–n4 and lt, which the calling query must
			// define.
			StringBuilder stringBuilder = new StringBuilder();
			// Quotes are doubled for SQL: the code L'ETE becomes m.code_modele = 'L''ETE'.
			stringBuilder.AppendFormat("m.code_modele = '{0}'", text.Replace("'", "''"));
			Code_Modele = text.Replace("'", "''");
			// An identifier filters only when _AModifier accepts it and its Crontrole option is
			// false. The same value is then appended to Code_Modele, so the key and the WHERE
			// clause stay in step.
			if (_Extracteur._AModifier(text4) && _Extracteur._InfoImportation[OptionImportion.CrontroleMarque].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND m.no_marque = '{0}'", text4);
				Code_Modele = Code_Modele + "-" + text4;
			}
			if (_Extracteur._AModifier(text5) && _Extracteur._InfoImportation[OptionImportion.CrontroleCat1].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND m.no_categorie1 = '{0}'", text5);
				Code_Modele = Code_Modele + "-" + text5;
			}
			if (_Extracteur._AModifier(text6) && _Extracteur._InfoImportation[OptionImportion.CrontroleCat2].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND m.no_categorie2 = '{0}'", text6);
				Code_Modele = Code_Modele + "-" + text6;
			}
			if (_Extracteur._AModifier(text7) && _Extracteur._InfoImportation[OptionImportion.CrontroleCat3].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND m.no_categorie3 = '{0}'", text7);
				Code_Modele = Code_Modele + "-" + text7;
			}
			if (_Extracteur._AModifier(text8) && _Extracteur._InfoImportation[OptionImportion.CrontroleCat4].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND m.no_categorie4 = '{0}'", text8);
				Code_Modele = Code_Modele + "-" + text8;
			}
			// The sub-family number is added after the four categories, so it comes after them in
			// the key.
			if (_Extracteur._AModifier(text2) && _Extracteur._InfoImportation[OptionImportion.CrontroleRFS].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND m.no_sous_famille = '{0}'", text2);
				Code_Modele = Code_Modele + "-" + text2;
			}
			// Level conditions depend only on the option and not on whether the field was active.
			// An inactive level therefore adds n1.libelle = '' and an empty key segment.
			if (_Extracteur._InfoImportation[OptionImportion.CrontroleNiv1].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND n1.libelle = '{0}' ", text11.Replace("'", "''"));
				Code_Modele = Code_Modele + "-" + text11.Replace("'", "''");
			}
			if (_Extracteur._InfoImportation[OptionImportion.CrontroleNiv2].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND n2.libelle = '{0}' ", text9.Replace("'", "''"));
				Code_Modele = Code_Modele + "-" + text9.Replace("'", "''");
			}
			if (_Extracteur._InfoImportation[OptionImportion.CrontroleNiv3].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND n3.libelle = '{0}' ", text10.Replace("'", "''"));
				Code_Modele = Code_Modele + "-" + text10.Replace("'", "''");
			}
			if (_Extracteur._InfoImportation[OptionImportion.CrontroleNiv4].TBool == TBool.False)
			{
				stringBuilder.AppendFormat(" AND n4.libelle = '{0}' ", text12.Replace("'", "''"));
				Code_Modele = Code_Modele + "-" + text12.Replace("'", "''");
			}
			// Size filtering follows the same option rule, but it is skipped entirely in
			// AutoMappeRFS mode.
			if (!AutoMappeRFS && _Extracteur._InfoImportation[OptionImportion.CrontroleTaille].TBool == TBool.False)
			{
				if (_Extracteur._InfoImportation[OptionImportion.RechTaille].TBool == TBool.True)
				{
					StringBuilder stringBuilder2 = new StringBuilder();
					// With RechTaille, the size label is looked up again, using a code built from
					// the model's critmod tag and the size value.
					stringBuilder2.AppendFormat("SELECT libtaille FROM ref_taille WHERE no_param_referencier = {0} and code_taille = concat((  ", _Extracteur._No_Param_Referencier);
					stringBuilder2.Append("SELECT c.tag ");
					stringBuilder2.Append("FROM critmod AS c ");
					stringBuilder2.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					stringBuilder2.Append("LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = c.no_niveau1) ");
					stringBuilder2.Append("LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = c.no_niveau2) ");
					stringBuilder2.Append("LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = c.no_niveau3) ");
					stringBuilder2.Append("LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = c.no_niveau4) ");
					// The subquery reuses the WHERE fragment built so far, which does not yet
					// include a size condition, so it must run before the condition below is
					// appended. The concat produces tag-size, for example "G1-M"; the ::character
					// varying casts are PostgreSQL syntax.
					stringBuilder2.AppendFormat("WHERE {0}), '-'::character varying,'{1}'::character varying)", stringBuilder.ToString(), text3.Replace("'", "''"));
					// The trimmed libtaille that is returned replaces text3, and it is what both
					// the lt.libelle condition and the key use.
					text3 = _Extracteur.IExtracteur.DonneeMoiLeNoDe(Source, stringBuilder2.ToString()).Trim();
				}
				stringBuilder.AppendFormat("AND lt.libelle = '{0}'", text3.Replace("'", "''"));
				Code_Modele = Code_Modele + "-" + text3;
			}
			// The fragment always starts with the model-code condition, and each further condition
			// is prefixed with AND.
			return stringBuilder.ToString();
		}
	}
}
