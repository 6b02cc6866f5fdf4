/*
 * Entry screens for orders and receptions use this code to load a product model's lines, fill in
 * one detail per size, and move between line groups. It also computes free-quantity ratios,
 * manages the expected date, and converts quantities for display. It saves changed header fields
 * through the replicator, sets cancellation flags, and moves delivery dates in bulk.
 * `_MetierModele`, `_Tailles` and the availability cache are shared state and are only changed
 * under the `_DicMetierDisponibilite` lock. `ResetLigne` clears them, so a model has to be loaded
 * again after any reset or `Sauvegarde`.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;

namespace norteRo.Metier.Mouvement;

public partial class MetierEntrer : CMetier, IOptionOArondi
{
	public void SauveAutreDate(ContexteMetier ContexteMetier)
	{
		// Calls the base save directly rather than this class's override, so the lines and date
		// stay loaded. The code below still needs them to read the current `LigMulti` and date.
		base.Sauvegarde(ContexteMetier, Reload: true);
		DateTime? allDatePre = GetAllDatePre();
		// For orders, nothing is done without a date. Receptions go on, because their date is
		// given a fixed value below.
		if (!allDatePre.HasValue && _TypeEntrer != TypeEntrer.Reception)
		{
			return;
		}
		// `LigMulti` is taken from the first line only. It stays 0 when there are no lines.
		long ligMulti = 0L;
		foreach (Ligne allLigne in GetLignes())
		{
			ligMulti = allLigne.LigMulti;
			break;
		}
		List<KeyValuePair<long, DateTime>> list = new List<KeyValuePair<long, DateTime>>();
		// Orders list every line group of the model across headers that share `entmulti`, sorted
		// by delivery date and then `ligmulti`. Receptions have no delivery date, so every row
		// gets 1900-01-01 and the order comes from `ligmulti` alone.
		if (_TypeEntrer != TypeEntrer.Reception)
		{
			ContexteMetier.SQLReader($"SELECT date_liv, ligmulti FROM ligcde LEFT JOIN entcde USING (no_entcde) LEFT JOIN critmod USING (no_critmod) WHERE entmulti = {GetAllEntMulti()} and no_modele = {MetierModele.GetModeleNoModele()} ORDER BY date_liv, ligmulti ", delegate(SQLReaderResult data)
			{
				list.Add(new KeyValuePair<long, DateTime>(data.DataReader.GetInt64(1), data.DataReader.GetDateTime(0)));
			});
		}
		else
		{
			ContexteMetier.SQLReader($"SELECT ligmulti FROM ligmvt LEFT JOIN entmvt USING (no_entmvt) LEFT JOIN critmod USING (no_critmod) WHERE entmulti = {GetAllEntMulti()} and no_modele = {MetierModele.GetModeleNoModele()} ORDER BY ligmulti ", delegate(SQLReaderResult data)
			{
				list.Add(new KeyValuePair<long, DateTime>(data.DataReader.GetInt64(0), new DateTime(1900, 1, 1)));
				allDatePre = new DateTime(1900, 1, 1);
			});
		}
		// With one row or none, there is no other group to move to.
		if (list.Count <= 1)
		{
			return;
		}
		bool flag = false;
		// Loads the first row that is later than the current position: a later date, or the same
		// date with a higher `ligmulti`. Example with rows (5, Jan 1), (7, Jan 1), (3, Jan 2),
		// current date Jan 1 and `ligMulti` 5: row 7 is chosen.
		foreach (KeyValuePair<long, DateTime> item in list)
		{
			if ((item.Value == allDatePre.Value && item.Key > ligMulti) || item.Value > allDatePre.Value)
			{
				LoadLigMulti(ContexteMetier, item.Key);
				flag = true;
				break;
			}
		}
		if (flag)
		{
			return;
		}
		// No later row exists, so it wraps around to the first row. In the example, from (3, Jan
		// 2) it returns to 5.
		foreach (KeyValuePair<long, DateTime> item2 in list)
		{
			LoadLigMulti(ContexteMetier, item2.Key);
			break;
		}
	}

	/// <summary>
	/// Rebuilds the entry around one model and returns its lines. Lines whose criteria are in
	/// quarantine are left out.
	/// </summary>
	public List<Ligne> LoadLigneModeleSansQuarantaine(ContexteMetier ContexteMetier, long No_Modele, DateTime? DatePrev = null, bool ForceALL = false, MetierModele.ModeleSuivi? ModeleSuivi = null, DateTime? DateRef = null)
	{
		List<Ligne> list = new List<Ligne>();
		// `ResetLigne` also clears the model, so `LoadModele` has to come after it.
		ResetLigne();
		LoadModele(ContexteMetier, No_Modele);
		foreach (TClassTable item in _Entete)
		{
			// Only headers already stored in the database have lines to read.
			if (!item.IsPrimaryKey)
			{
				continue;
			}
			// Lines are read read-only. For orders, a `DatePrev` also limits them to that delivery
			// date.
			TClassTables tablesByAlias = item.GetTables("lig" + TypeText);
			tablesByAlias.TypeRW = TypeRW.RO;
			string text = "";
			if (DatePrev.HasValue && _TypeEntrer == TypeEntrer.Cde)
			{
				text = $" and lig{TypeText}.date_liv = '{StringSQL.FormatSQLDate(DatePrev.Value)}'";
			}
			tablesByAlias.Read(ContexteMetier, new ChampWhere("lig" + TypeText, $"lig{TypeText}.no_critmod IN(SELECT no_critmod FROM critmod WHERE no_modele = {No_Modele} and quarantaine = 0) and lig{TypeText}.no_ent{TypeText} = {item["no_ent" + TypeText]}{text}", "", ""));
			_RemoveAutreMulti(tablesByAlias);
			foreach (TClassTable item2 in tablesByAlias)
			{
				list.Add(new Ligne(item2, this));
			}
			// The magasin/criteria lookup is updated only for headers that returned lines, keyed
			// by the header's `no_magasin`.
			if (tablesByAlias.Count <= 0)
			{
				continue;
			}
			long key = (long)item["no_magasin"];
			_CalCulDicLigneMagCrit(key, tablesByAlias);
			if (_TypeEntrer == TypeEntrer.Cde)
			{
				continue;
			}
			// For receptions, the order link is taken from `list[0]`, the first line gathered
			// across all headers so far.
			if (list[0].No_LigCde.HasValue)
			{
				_SymcCommand(ContexteMetier, list[0].No_LigCde.Value, true);
			}
		}
		// `ForceALL` replaces the loaded list with the result of `AddNewLigne` and gives those
		// lines a detail for every size.
		if (ForceALL)
		{
			list = AddNewLigne();
			AllTaille(ContexteMetier, list);
		}
		if (ModeleSuivi.HasValue)
		{
			ReLoadVieProduit(ContexteMetier, ModeleSuivi.Value, DateRef);
		}
		return list;
	}

	/// <summary>
	/// Adds one detail per model size to each line and spreads one set of prices (purchase, sale,
	/// PCF and their second values) across them. The price source comes from the line's last stored
	/// detail. Failing that, it is the first size whose article exists, and failing that, the last
	/// size without one.
	/// </summary>
	private void AllTaille(ContexteMetier ContexteMetier, List<Ligne> lignes, bool ChangerGrille = false)
	{
		// With no sizes loaded, nothing is added.
		if (Tailles == null)
		{
			return;
		}
		// Clearing the grid is cancelled as soon as any line is already stored, so existing
		// details are only wiped on entirely new lines.
		if (ChangerGrille)
		{
			foreach (Ligne ligne in lignes)
			{
				if (ligne.IsPrimaryKey)
				{
					ChangerGrille = false;
					break;
				}
			}
		}
		foreach (Ligne ligne2 in lignes)
		{
			if (ChangerGrille)
			{
				ligne2.ClearDetail();
			}
			Detail detail = null;
			Detail detail2 = null;
			// The last stored detail is taken as the price source. `Pm` lines never get a source.
			if (ligne2.IsPrimaryKey && !ligne2.CritMod.Pm)
			{
				foreach (Detail detail3 in ligne2.GetDetails())
				{
					if (detail3.IsPrimaryKey)
					{
						detail = detail3;
					}
				}
			}
			int num = 0;
			bool flag = false;
			foreach (MetierModele.Taille tailles in Tailles)
			{
				Detail detail4 = ligne2.AddDetail(ContexteMetier, null, tailles.No_LibTaille);
				if (detail != null)
				{
					detail4.PA = detail.PA;
					detail4.PV = detail.PV;
					detail4.PCF = detail.PCF;
					detail4.PA2 = detail.PA2;
					detail4.PV2 = detail.PV2;
					detail4.PCF2 = detail.PCF2;
				}
				else
				{
					// `Pm` lines with no source skip the counter. This keeps `num` at 0 for them,
					// and they never reach the second pass.
					if (ligne2.CritMod.Pm)
					{
						continue;
					}
					if (detail4.IsArticleExist)
					{
						detail = detail4;
						// If the source is found after the first size, the sizes added before it
						// did not get its prices, so the second pass is required.
						if (num != 0)
						{
							flag = true;
						}
					}
					else
					{
						detail2 = detail4;
					}
				}
				num++;
			}
			// If no size has an existing article, the last created detail is used as the price
			// source.
			if (detail == null && detail2 != null)
			{
				detail = detail2;
				flag = true;
			}
			if (!flag)
			{
				continue;
			}
			{
				// Second pass: calls `AddDetail` again for every size and copies the source's
				// prices onto each detail it returns.
				foreach (MetierModele.Taille tailles2 in Tailles)
				{
					Detail detail5 = ligne2.AddDetail(ContexteMetier, null, tailles2.No_LibTaille);
					if (detail != null)
					{
						detail5.PA = detail.PA;
						detail5.PV = detail.PV;
						detail5.PCF = detail.PCF;
						detail5.PA2 = detail.PA2;
						detail5.PV2 = detail.PV2;
						detail5.PCF2 = detail.PCF2;
					}
				}
				continue;
			}
		}
	}

	/// <summary>
	/// Convenience overload that resolves the line and size from the detail.
	/// </summary>
	public decimal CalculCoefQteGratuite(bool Gratuitall, Detail Detail)
	{
		Detail.GetTaille();
		return CalculCoefQteGratuite(Gratuitall, Detail.Ligne, Detail.GetTaille());
	}

	/// <summary>
	/// Returns the paying share of a quantity, (Qte − QteGratuite) / Qte. For example, Qte 10 with
	/// 2 free gives 0.8. It returns 1 when the quantity is 0 or the free part is larger than the
	/// quantity.
	/// </summary>
	public decimal CalculCoefQteGratuite(bool Gratuitall, Ligne Ligne, MetierModele.Taille Taille)
	{
		// With `Gratuitall`, the totals are summed over every line sharing the same
		// `MagicCritMod`, not just this line.
		if (Gratuitall)
		{
			// For `Pm` lines with a known size, only the detail of that size is counted on each
			// matching line.
			if (Ligne.CritMod.Pm && Taille != null)
			{
				int num = 0;
				int num2 = 0;
				foreach (Ligne lignes in GetLignes(null, null, null))
				{
					if (lignes.CritMod.MagicCritMod.Equals(Ligne.CritMod.MagicCritMod))
					{
						Detail detail = lignes.GetDetail(Taille.No_LibTaille.Value);
						if (detail != null)
						{
							num += detail.Qte;
							num2 += detail.QteGratuite;
						}
					}
				}
				if (num2 <= num && num != 0)
				{
					return (decimal)(num - num2) / (decimal)num;
				}
				return decimal.One;
			}
			int num3 = 0;
			int num4 = 0;
			foreach (Ligne lignes2 in GetLignes(null, null, null))
			{
				if (lignes2.CritMod.MagicCritMod.Equals(Ligne.CritMod.MagicCritMod))
				{
					foreach (Detail details in lignes2.GetDetails())
					{
						num3 += details.Qte;
						num4 += details.QteGratuite;
					}
				}
			}
			if (num4 <= num3 && num3 != 0)
			{
				return (decimal)(num3 - num4) / (decimal)num3;
			}
			return decimal.One;
		}
		// Without `Gratuitall`, only this line's own details are counted: the size's detail for
		// `Pm` lines, and all details otherwise.
		if (Ligne.CritMod.Pm && Taille != null)
		{
			Detail detail2 = Ligne.GetDetail(Taille.No_LibTaille.Value);
			if (detail2.QteGratuite <= detail2.Qte && detail2.Qte != 0)
			{
				return (decimal)(detail2.Qte - detail2.QteGratuite) / (decimal)detail2.Qte;
			}
			return decimal.One;
		}
		int num5 = 0;
		int num6 = 0;
		foreach (Detail details2 in Ligne.GetDetails())
		{
			num5 += details2.Qte;
			num6 += details2.QteGratuite;
		}
		if (num6 <= num5 && num5 != 0)
		{
			return (decimal)(num5 - num6) / (decimal)num5;
		}
		return decimal.One;
	}

	/// <summary>
	/// Groups details by magasin for one criteria id. When `noCritmod` is null, the first line's
	/// criteria id is used. Only the first matching line per magasin is kept.
	/// </summary>
	public Dictionary<long, List<Detail>> GetCopie(long? noCritmod = null)
	{
		Dictionary<long, List<Detail>> dictionary = new Dictionary<long, List<Detail>>();
		foreach (Ligne lignes in GetLignes(null, null, null))
		{
			if (!noCritmod.HasValue)
			{
				noCritmod = lignes.No_CritMod;
			}
			long? num = noCritmod;
			long? no_CritMod = lignes.No_CritMod;
			// This is nullable equality written out: two nulls match, and a null never matches a
			// value.
			if (!(num.GetValueOrDefault() == no_CritMod.GetValueOrDefault() && num.HasValue == no_CritMod.HasValue))
			{
				continue;
			}
			List<Detail> list = new List<Detail>();
			list.AddRange(lignes.GetDetails());
			if (!dictionary.ContainsKey(lignes.No_Magasin))
			{
				dictionary.Add(lignes.No_Magasin, list);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Stored criteria are left alone. For any other criteria, every line with the same
	/// `MagicCritMod` is deleted before the criteria itself.
	/// </summary>
	public void RemoveCritMod(MetierModele.CritMod CritMod)
	{
		if (CritMod.IsPrimaryKey)
		{
			return;
		}
		foreach (Ligne lignes in GetLignes(null, null, null))
		{
			if (lignes.CritMod.MagicCritMod.Equals(CritMod.MagicCritMod))
			{
				lignes.Delete();
			}
		}
		CritMod.Delete();
	}

	/// <summary>
	/// With `ChangeDate`, every line and the entry get the date part of `datePre`. Without it, only
	/// lines with no date are set, and a line that already has a date passes it on to `_DatePre`
	/// (the last such line wins). `_DatePre` then takes `datePre` only if it is still empty.
	/// </summary>
	public void SetAllDatePre(DateTime? datePre, bool ChangeDate = true)
	{
		foreach (Ligne lignes in GetLignes(null, null, null))
		{
			if (ChangeDate || !lignes.DatePrev.HasValue)
			{
				lignes.DatePrev = datePre?.Date;
			}
			else
			{
				_DatePre = lignes.DatePrev;
			}
		}
		if (ChangeDate || !_DatePre.HasValue)
		{
			_DatePre = datePre?.Date;
		}
	}

	/// <summary>
	/// The first line's date stands for all lines. `_DatePre` is used only when there are no lines.
	/// </summary>
	public DateTime? GetAllDatePre()
	{
		using (IEnumerator<Ligne> enumerator = GetLignes().GetEnumerator())
		{
			if (enumerator.MoveNext())
			{
				return enumerator.Current.DatePrev;
			}
		}
		return _DatePre;
	}

	public MetierModele MetierModele => _MetierModele;

	/// <summary>
	/// Order matters here: clear the old state, set the model, then load its availability and
	/// sizes.
	/// </summary>
	private void SetMetierModele(ContexteMetier ContexteMetier, MetierModele MetierModele)
	{
		RazModele();
		_MetierModele = MetierModele;
		Complement(ContexteMetier);
	}

	public MetierDisponibilite GetMetierDisponibilite(long No_Critmod)
	{
		// `_DicMetierDisponibilite` is also the lock object that guards the model, the default
		// availability and the sizes.
		lock (_DicMetierDisponibilite)
		{
			if (_DicMetierDisponibilite.ContainsKey(No_Critmod))
			{
				return _DicMetierDisponibilite[No_Critmod];
			}
			return null;
		}
	}

	public MetierDisponibilite MetierDisponibilite
	{
		get
		{
			lock (_DicMetierDisponibilite)
			{
				return _MetierDisponibilite;
			}
		}
	}

	public List<MetierModele.Taille> Tailles
	{
		get
		{
			lock (_DicMetierDisponibilite)
			{
				// If the sizes were cleared while a model is still set, the model's current size
				// list is used as a fallback.
				if (_Tailles == null && _MetierModele != null)
				{
					_Tailles = _MetierModele._EncoursListeTaille;
				}
				return _Tailles;
			}
		}
	}

	private void LoadCritmod(ContexteMetier ContexteMetier, long No_CritMod)
	{
		SetMetierModele(ContexteMetier, MetierModele.LoadFromCritMod(ContexteMetier, No_CritMod));
	}

	private void LoadCritmod(ContexteMetier ContexteMetier, string codeBarre)
	{
		// Surrounding spaces and leading zeros are removed before lookup, so " 000123 " is
		// searched as "123".
		SetMetierModele(ContexteMetier, MetierModele.LoadFromCodeBarre(ContexteMetier, codeBarre.Trim().TrimStart('0')));
	}

	private void LoadModele(ContexteMetier ContexteMetier, long No_Modele)
	{
		SetMetierModele(ContexteMetier, MetierModele.LoadFromModele(ContexteMetier, No_Modele));
	}

	private void LoadCritmodAll(ContexteMetier ContexteMetier, long No_CritMod)
	{
		SetMetierModele(ContexteMetier, MetierModele.LoadFromCritModAll(ContexteMetier, No_CritMod));
	}

	private void Complement(ContexteMetier ContexteMetier)
	{
		// A model that is not yet stored clears `_MetierModele`, so the null check below leaves
		// the caches empty.
		if (_MetierModele.IsCreation())
		{
			RazModele();
		}
		lock (_DicMetierDisponibilite)
		{
			_DicMetierDisponibilite.Clear();
			_MetierDisponibilite = null;
			if (MetierModele == null)
			{
				return;
			}
			foreach (MetierModele.CritMod critMod in MetierModele.GetCritMods())
			{
				if (!critMod.No_CritMod.HasValue)
				{
					continue;
				}
				// Availability is loaded for each criteria that has an id. Results that are not
				// yet stored are dropped, and the first one kept becomes the default
				// `MetierDisponibilite`.
				MetierDisponibilite metierDisponibilite = MetierDisponibilite.LoadFromCritmod(ContexteMetier, critMod.No_CritMod.Value, false);
				if (metierDisponibilite.IsCreation())
				{
					metierDisponibilite = null;
				}
				if (metierDisponibilite != null)
				{
					_DicMetierDisponibilite.Add(critMod.No_CritMod.Value, metierDisponibilite);
					if (_MetierDisponibilite == null)
					{
						_MetierDisponibilite = metierDisponibilite;
					}
				}
			}
			_Tailles = _MetierModele.GetTailles(ContexteMetier);
		}
	}

	public void RazModele()
	{
		lock (_DicMetierDisponibilite)
		{
			_DicMetierDisponibilite.Clear();
			_MetierDisponibilite = null;
			_MetierModele = null;
			_Tailles = null;
		}
	}

	/// <summary>
	/// Returns a pair: the raw quantity and its display text. Without a model, the quantity is
	/// shown as a plain integer with a size of 1.
	/// </summary>
	public object[] GetQte(decimal Qte)
	{
		if (_MetierModele == null)
		{
			return new object[2]
			{
				Qte,
				ConvertionMetrique.AfficheQte(SystemeMetrique.Entier, Qte, 1)
			};
		}
		// Receptions and outgoing movements convert the quantity from the sale size to the
		// purchase size and display it in the purchase size. Every other type displays it in the
		// sale size.
		if (GetAllMvtFlagType() == TypeMvt.Reception || GetAllMvtFlagType() == TypeMvt.Sortie)
		{
			return new object[2]
			{
				Qte,
				ConvertionMetrique.AfficheQte(MetierModele.GetModeleUnite(), ConvertionMetrique.Convert(Qte, MetierModele.GetModeleTailleEnVente(), MetierModele.GetModeleTailleEnAchat()), MetierModele.GetModeleTailleEnAchat())
			};
		}
		return new object[2]
		{
			Qte,
			ConvertionMetrique.AfficheQte(MetierModele.GetModeleUnite(), Qte, MetierModele.GetModeleTailleEnVente())
		};
	}

	/// <summary>
	/// The factor is 1 unless a model is loaded and the movement is a reception or an outgoing
	/// movement. The same rule applies to `FacteurPv`.
	/// </summary>
	public int FacteurQte()
	{
		if (_MetierModele == null)
		{
			return 1;
		}
		if (GetAllMvtFlagType() != TypeMvt.Reception && GetAllMvtFlagType() != TypeMvt.Sortie)
		{
			return 1;
		}
		return ConvertionMetrique.FacteurQte(MetierModele.GetModeleUnite(), MetierModele.GetModeleTailleEnAchat(), MetierModele.GetModeleTailleEnVente());
	}

	public int FacteurPv()
	{
		if (_MetierModele == null)
		{
			return 1;
		}
		if (GetAllMvtFlagType() != TypeMvt.Reception && GetAllMvtFlagType() != TypeMvt.Sortie)
		{
			return 1;
		}
		return ConvertionMetrique.FacteurPv(MetierModele.GetModeleUnite(), MetierModele.GetModeleTailleEnAchat(), MetierModele.GetModeleTailleEnVente());
	}

	/// <summary>
	/// Starts a blank model with one criteria. The season and levels 1 to 4 all get the same code,
	/// 16384, and the collection comes from the entry.
	/// </summary>
	public MetierModele NewModele()
	{
		ResetLigne();
		_MetierModele = new MetierModele();
		MetierModele.CritMod critMod = _MetierModele.GetCritMod(_MetierModele.AddCritMod());
		critMod.SetSaison(16384L, "");
		critMod.SetNiveau(1, 16384L, "");
		critMod.SetNiveau(2, 16384L, "");
		critMod.SetNiveau(3, 16384L, "");
		critMod.SetNiveau(4, 16384L, "");
		critMod.SetCollection(GetAllNoCollection(), "");
		return _MetierModele;
	}

	public void SauveEntete(ContexteMetier ContexteMetier)
	{
		// Only the last header is checked, and only if it is stored.
		if (_Entete.Count <= 0)
		{
			return;
		}
		TClassTable tClassTable = null;
		foreach (TClassTable item in _Entete)
		{
			tClassTable = item;
		}
		if (!tClassTable.IsPrimaryKey)
		{
			return;
		}
		InsUpdateConditionMagic insUpdateConditionMagic = null;
		// When any tracked field differs from its loaded value, one update is built that applies
		// to every header sharing the same `entmulti`. Orders also track `flag_type`. Other entry
		// types send nothing.
		switch (_TypeEntrer)
		{
		case TypeEntrer.Cde:
			if (tClassTable.GetOldValue("libelle") != tClassTable["libelle"] || tClassTable.GetOldValue("memo") != tClassTable["memo"] || tClassTable.GetOldValue("date_ent") != tClassTable["date_ent"] || tClassTable.GetOldValue("flag_type") != tClassTable["flag_type"])
			{
				insUpdateConditionMagic = new InsUpdateConditionMagic("entcde", new Field[] { new Field("libelle", (string)tClassTable["libelle"]), new Field("memo", (string)tClassTable["memo"]), new Field("date_ent", StringSQL.FormatSQLDate((DateTime)tClassTable["date_ent"])), new Field("flag_type", Convert.ToInt32(tClassTable["flag_type"])) }, $"entmulti = {(long)tClassTable["entmulti"]}", false);
			}
			break;
		case TypeEntrer.Reception:
			if (tClassTable.GetOldValue("libelle") != tClassTable["libelle"] || tClassTable.GetOldValue("memo") != tClassTable["memo"] || tClassTable.GetOldValue("date_ent") != tClassTable["date_ent"])
			{
				insUpdateConditionMagic = new InsUpdateConditionMagic("entmvt", new Field[] { new Field("libelle", (string)tClassTable["libelle"]), new Field("memo", (string)tClassTable["memo"]), new Field("date_ent", StringSQL.FormatSQLDate((DateTime)tClassTable["date_ent"])) }, $"entmulti = {(long)tClassTable["entmulti"]}", false);
			}
			break;
		}
		if (insUpdateConditionMagic != null)
		{
			ContexteMetier.SendToReplicateur(insUpdateConditionMagic);
		}
	}

	public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
	{
		// After a save, the lines and model are cleared, so callers must load again before reading
		// lines.
		base.Sauvegarde(ContexteMetier, Reload);
		ResetLigne();
	}

	private void ResetLigne()
	{
		// Lines, the lookup and the model are cleared together under the `_Entete` lock, so no
		// reader sees a partial reset.
		lock (_Entete)
		{
			_DatePre = null;
			foreach (TClassTable item in _Entete)
			{
				Clear(item);
			}
			_DicLigneMagCrit.Clear();
			RazModele();
		}
	}

	/// <summary>
	/// Unlike `ResetLigne`, this keeps the model loaded and only removes its criteria and the line
	/// state.
	/// </summary>
	public void ResetCritmods()
	{
		lock (_Entete)
		{
			MetierModele.DeleteCritMod();
			foreach (TClassTable item in _Entete)
			{
				Clear(item);
			}
			_DicLigneMagCrit.Clear();
		}
	}

	/// <summary>
	/// Sets the cancellation flag on every header first. With `Full` and cancellation, it maps the
	/// current type range to a cancelled type. For orders: up to 255 becomes partial, up to 511
	/// becomes supplier, and up to 767 becomes cancelled. For movements the limits are 63, 127 and
	/// 255. A type above the last range returns false after the flag has already been set.
	/// </summary>
	internal bool SetAllAnnulation(bool Annulation, bool Full = false)
	{
		foreach (TClassTable item in _Entete)
		{
			item["annulation"] = Annulation;
		}
		if (Full && Annulation)
		{
			if (_TypeEntrer == TypeEntrer.Cde)
			{
				int allCdeFlagType = (int)GetAllCdeFlagType();
				if (allCdeFlagType <= 255)
				{
					SetAllFlagType(TypeCde.CdeAnnuleePartiel);
				}
				else if (allCdeFlagType <= 511)
				{
					SetAllFlagType(TypeCde.CdeAnnuleeFournisseur);
				}
				else if (allCdeFlagType <= 767)
				{
					SetAllFlagType(TypeCde.CdeAnnulee);
				}
				else
				{
					return false;
				}
			}
			else
			{
				int allMvtFlagType = (int)GetAllMvtFlagType();
				if (allMvtFlagType <= 63)
				{
					SetAllFlagType(TypeMvt.ReceptionAnnule);
				}
				else if (allMvtFlagType <= 127)
				{
					SetAllFlagType(TypeMvt.RetourFournisseur);
				}
				else if (allMvtFlagType <= 255)
				{
					SetAllFlagType(TypeMvt.ReceptionPartielleAnnule);
				}
				else
				{
					return false;
				}
			}
		}
		else if (_TypeEntrer == TypeEntrer.Cde)
		{
			GetAllCdeFlagType();
		}
		else if ((int)GetAllMvtFlagType() > 255)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Any header that is explicitly not cancelled makes the result false. Otherwise the first
	/// non-null value is returned, and false when every value is null.
	/// </summary>
	public bool GetAllAnnulation()
	{
		foreach (TClassTable item in _Entete)
		{
			if (item["annulation"] != null && !(bool)item["annulation"])
			{
				return (bool)item["annulation"];
			}
		}
		foreach (TClassTable item2 in _Entete)
		{
			if (item2["annulation"] != null)
			{
				return (bool)item2["annulation"];
			}
		}
		return false;
	}

	/// <summary>
	/// Moves order lines from `OldDate` to `NewDate` for the given headers, optionally limited by
	/// an XML model filter. It returns false when no line matched.
	/// </summary>
	public static bool ChangementDateMassif(ContexteMetier ContexteMetier, DateTime OldDate, List<long> ListeEnt, string XLMFilter, DateTime NewDate)
	{
		string text = "";
		Filters.UserFilterComponent userFilterComponent = ContexteMetier.CreateFilter("");
		userFilterComponent.FilterQuery("FROM modele LEFT JOIN critmod USING(no_modele)");
		if (XLMFilter != "" && XLMFilter != null)
		{
			userFilterComponent.XMLFilter = XLMFilter;
			if (userFilterComponent.SQLFilter != "")
			{
				// The filter is applied only when it produces SQL. Otherwise every model's lines
				// are considered.
				text = $" and no_critmod IN(SELECT no_critmod FROM modele LEFT JOIN critmod USING(no_modele) WHERE {userFilterComponent.SQLFilter})";
			}
		}
		Dictionary<long, Instructions> dicins = new Dictionary<long, Instructions>();
		// A line is skipped when its header already has a line with the same criteria at
		// `NewDate`.
		ContexteMetier.SQLReader($"SELECT no_ligcde, no_magasin FROM ligcde as l LEFT JOIN entcde USING(no_entcde) WHERE no_entcde IN({StringSQL.GenerationIN(ListeEnt)}) and date_liv = '{StringSQL.FormatSQLDate(OldDate)}'{text} and (SELECT count(*) FROM ligcde as l2 WHERE l2.date_liv = '{StringSQL.FormatSQLDate(NewDate)}' and l2.no_entcde = l.no_entcde and l2.no_critmod = l.no_critmod) = 0", delegate(SQLReaderResult date)
		{
			if (!dicins.ContainsKey(date.DataReader.GetInt64(1)))
			{
				dicins.Add(date.DataReader.GetInt64(1), new Instructions());
			}
			dicins[date.DataReader.GetInt64(1)].Add(new InsUpdateMagic("ligcde", new Field[] { new Field("date_liv", NewDate) }, date.DataReader.GetInt64(0)));
		});
		if (dicins.Count <= 0)
		{
			return false;
		}
		// Updates are grouped and sent per `no_magasin`, with the magasin id passed as the
		// replication target.
		foreach (KeyValuePair<long, Instructions> item in dicins)
		{
			ContexteMetier.SendToReplicateur(item.Value, Constantes.RepPriorities.Normal, Constantes.JobTypes.Replication, new string[1] { item.Key.ToString() });
		}
		return true;
	}

	public static MetierEntrer CreateCommand(ContexteMetier ContexteMetier)
	{
		return new MetierEntrer(ContexteMetier, TypeEntrer.Cde, ContexteMetier.UserParams);
	}

	public static MetierEntrer CreateReception(ContexteMetier ContexteMetier)
	{
		return new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
	}

	public static MetierEntrer CreateReception(ContexteMetier ContexteMetier, long? No_EntCde)
	{
		if (!No_EntCde.HasValue)
		{
			return CreateReception(ContexteMetier);
		}
		List<long> list = new List<long>();
		list.Add(No_EntCde.Value);
		return CreateReception(ContexteMetier, list);
	}

	/// <summary>
	/// Requires that the listed orders share exactly one supplier. Zero or several suppliers throw.
	/// </summary>
	public static MetierEntrer CreateReception(ContexteMetier ContexteMetier, List<long> No_EntCdes = null)
	{
		if (No_EntCdes == null)
		{
			return CreateReception(ContexteMetier);
		}
		List<long> list = ContexteMetier.SqlList<long>($"SELECT distinct no_fournisseur FROM entcde WHERE no_entcde IN({RepCommon.StringSQL.GenerationIN(No_EntCdes)}) ");
		if (list.Count != 1)
		{
			throw new logger.UEG_Exception(16777219, "Il a plus d'un fournisseur dans cette réception de commandes");
		}
		return new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
	}

	public static MetierEntrer CreateReception2(ContexteMetier ContexteMetier, string TagCde = null)
	{
		List<long> list = null;
		if (TagCde != null && TagCde != "")
		{
			// Orders are looked up by tag, with single quotes doubled. A null or empty tag creates
			// a plain reception.
			list = ContexteMetier.SqlList<long>($"SELECT no_entcde FROM entcde WHERE tag = '{TagCde.Replace("'", "''")}'");
			return CreateReception(ContexteMetier, list);
		}
		return CreateReception(ContexteMetier);
	}
}
