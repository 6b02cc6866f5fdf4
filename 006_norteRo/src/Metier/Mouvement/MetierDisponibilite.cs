/*
 * Keeps the per-size availability rows of one critmod, loaded from the "dispotaille" table.
 * LoadFromCritmod is the only caller of the private constructor: it stores the critmod number,
 * loads that critmod's rows, and can add missing sizes from the article table. After each load, an
 * event maps each row's no_libtaille to its MagicNumber in _DicTaille. The string and long
 * overloads convert their argument and go through that map to the MagicNumber overload, which
 * reads or writes the row. AddDispo updates or creates rows and keeps the map in step.
 */
using Newtonsoft.Json;
using torbeZo;
using ralrifen_Systeme;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using norteRo.Metier.Mouvement;
namespace norteRo.Metier.Mouvement
{
	public class MetierDisponibilite : CMetier
	{
        /// <summary>
        /// Values are ordered from worst to best, so GetDisponibiliteTypeDispoMax can take the
        /// better of two levels with Math.Max. The negative values sit below Indisponible.
        /// </summary>
        public enum TypeDispo
        {
            [Description("Indéterminée")]
            Indeterminee = -3,
            [Description("Jamais")]
            Jamais = -2,
            [Description("Peut-être")]
            Peutetre = -1,
            [Description("Indisponible")]
            InDisponible = 0,
            [Description("Peu Disponible")]
            PeuDisponible = 1,
            [Description("Disponible")]
            Disponible = 2
        }

		/// <summary>
		/// Table reference for "dispotaille". Its construction event gives each new row default
		/// values before AddDispo or other callers write their own.
		/// </summary>
		private class Ref_DispoTaille : TRefTable
		{
			public Ref_DispoTaille() : base("dispotaille")
			{
				#region Evenements

				base.EvConstruction += delegate (object sender, EventArgsConstruction e)
				{
					//Initialisé à 0,
					e.Parent.SetLecture("stockfourn", 0);
					//Peut etre
					e.Parent.SetLecture("dispo", (int)TypeDispo.Peutetre);
					e.Parent.SetLecture("dispopack", (int)TypeDispo.Peutetre);
					// Sets the coderef column of the new row to read-write through its behaviour
					// settings.
					e.Parent.Comportement.Force(TypeRW.RW, "coderef");
				};
				#endregion
			}
		}

		/// <summary>
		/// Built in NewClass. Every getter, setter and loop in this class reads these rows.
		/// </summary>
		TClassTables _DispoTailles;
		/// <summary>
		/// Set by LoadFromCritmod before Load runs. AddDispo copies it into the no_critmod column
		/// of each row it creates.
		/// </summary>
		long _No_CritMod;

		//Dictionnaire pour faire le lien entre No_LibTaille et MagicNumber
		Dictionary<long, MagicNumber> _DicTaille = new Dictionary<long, MagicNumber>();

		private MetierDisponibilite() : base()
		{
			base.TransactionClient = false;
			base.RepPriorities = Constantes.RepPriorities.High;
			#region Evenements
			// Dictionary.Add throws if two loaded rows share a no_libtaille, or if the same size
			// is loaded twice into one instance.
			base.EvApresLoad += delegate (object sender, ContexteMetierForLoadEventArgs e)
			{
				foreach (var item in _DispoTailles)
				{
					_DicTaille.Add((long)item["no_libtaille"], item.MagicNumber);
				}
			};
			#endregion
		}

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			// Kept in a field so the accessors work on the same collection that is returned to the
			// base class.
			_DispoTailles = new TClassTables(Parent, new Ref_DispoTaille(), ContexteCMetier);
			return new TClassTable[] { _DispoTailles };
		}

		public long GetDisponibiliteNoCritMod()
		{
			return _No_CritMod;
		}

		public long? GetDisponibiliteNoLibTaille(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			// Returns null when no row matches the MagicNumber.
			return dr != null ? (long)dr["no_libtaille"] : (long?)null;
		}

		public DateTime? GetDisponibiliteDateDispoVrac(string No_LibTaille)
		{
			// Convert.ToInt64 throws FormatException on text that is not a number. A null string
			// becomes 0, which then takes the path for a size that is not found.
			return GetDisponibiliteDateDispoVrac(Convert.ToInt64(No_LibTaille));
		}

		public DateTime? GetDisponibiliteDateDispoVrac(long No_LibTaille)
		{
			// A size with no row gives null, so callers cannot tell a missing size from a size
			// with no date.
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteDateDispoVrac(_DicTaille[No_LibTaille]);
			}
			return null;
		}

		public DateTime? GetDisponibiliteDateDispoVrac(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			// Null when the row is missing or its date_dispo is empty.
			return dr != null && dr["date_dispo"] != null ? (DateTime)dr["date_dispo"] : (DateTime?)null;
		}

		public DateTime? GetDisponibiliteDateDispoPack(string No_LibTaille)
		{
			return GetDisponibiliteDateDispoPack(Convert.ToInt64(No_LibTaille));
		}

		public DateTime? GetDisponibiliteDateDispoPack(long No_LibTaille)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteDateDispoPack(_DicTaille[No_LibTaille]);
			}
			return null;
		}

		public DateTime? GetDisponibiliteDateDispoPack(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			return dr != null && dr["date_dispopack"] != null ? (DateTime)dr["date_dispopack"] : (DateTime?)null;
		}

		public DateTime? GetDisponibiliteDateMEP(string No_LibTaille)
		{
			return GetDisponibiliteDateMEP(Convert.ToInt64(No_LibTaille));
		}

		public DateTime? GetDisponibiliteDateMEP(long No_LibTaille)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteDateMEP(_DicTaille[No_LibTaille]);
			}
			return null;
		}

		public DateTime? GetDisponibiliteDateMEP(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			return dr != null && dr["date_mep"] != null ? (DateTime)dr["date_mep"] : (DateTime?)null;
		}

		/// <summary>
		/// Returns the earliest date_dispo over all rows and skips empty dates. DateTime.MaxValue
		/// is the starting point, so if no row has a date the result is null.
		/// </summary>
		public DateTime? GetDisponibiliteDateDispoVrac()
		{
			DateTime ret = DateTime.MaxValue;
			foreach (var item in _DispoTailles)
			{
				if (item["date_dispo"] != null && ret > (DateTime)item["date_dispo"])
				{
					ret = (DateTime)item["date_dispo"];
				}
			}
			if (ret == DateTime.MaxValue)
			{
				return null;
			}
			return ret;
		}

		/// <summary>
		/// Same minimum search on date_dispopack. Unlike the vrac version, it returns
		/// DateTime.MaxValue rather than null when no row has a date, so callers must test for that
		/// value.
		/// </summary>
		public DateTime GetDisponibiliteDateDispoPack()
		{
			DateTime ret = DateTime.MaxValue;
			foreach (var item in _DispoTailles)
			{
				if (item["date_dispopack"] != null && ret > (DateTime)item["date_dispopack"])
				{
					ret = (DateTime)item["date_dispopack"];
				}
			}
			return ret;
		}

		/// <summary>
		/// Minimum of date_mep over all rows. It also returns DateTime.MaxValue when no date is
		/// set.
		/// </summary>
		public DateTime GetDisponibiliteDateMPE()
		{
			DateTime ret = DateTime.MaxValue;
			foreach (var item in _DispoTailles)
			{
				if (item["date_mep"] != null && ret > (DateTime)item["date_mep"])
				{
					ret = (DateTime)item["date_mep"];
				}
			}
			return ret;
		}

		public TypeDispo GetDisponibiliteTypeDispoVrac(string No_LibTaille)
		{
			return GetDisponibiliteTypeDispoVrac(Convert.ToInt64(No_LibTaille));
		}

		public TypeDispo GetDisponibiliteTypeDispoVrac(long No_LibTaille)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteTypeDispoVrac(_DicTaille[No_LibTaille]);
			}
			// A size that is not in the map counts as Jamais.
			return TypeDispo.Jamais;

		}

		public TypeDispo GetDisponibiliteTypeDispoVrac(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];

			// The stored int is cast straight to the enum, so a value outside the enum passes
			// through unchecked.
			return dr != null ? (TypeDispo)dr["dispo"] : TypeDispo.Jamais;
		}

		public TypeDispo GetDisponibiliteTypeDispoPack(string No_LibTaille)
		{
			return GetDisponibiliteTypeDispoPack(Convert.ToInt64(No_LibTaille));
		}

		public TypeDispo GetDisponibiliteTypeDispoPack(long No_LibTaille)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteTypeDispoPack(_DicTaille[No_LibTaille]);
			}
			return TypeDispo.Jamais;

		}

		public TypeDispo GetDisponibiliteTypeDispoPack(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];

			return dr != null ? (TypeDispo)dr["dispopack"] : TypeDispo.Jamais;
		}

		public TypeDispo GetDisponibiliteTypeDispoMax(string No_LibTaille)
		{
			return GetDisponibiliteTypeDispoMax(Convert.ToInt64(No_LibTaille));
		}

		public TypeDispo GetDisponibiliteTypeDispoMax(long No_LibTaille)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteTypeDispoMax(_DicTaille[No_LibTaille]);
			}
			return TypeDispo.Jamais;
		}

		public TypeDispo GetDisponibiliteTypeDispoMax(MagicNumber MagicDispoTaille)
		{
			// Takes the higher level of bulk and pack. Example: vrac Peutetre (-1) and pack
			// PeuDisponible (1) give Max(-1, 1) = 1, which is PeuDisponible. A missing row gives
			// Jamais from both sides.
			return (TypeDispo)Math.Max((int)GetDisponibiliteTypeDispoVrac(MagicDispoTaille), (int)GetDisponibiliteTypeDispoPack(MagicDispoTaille));
		}

		public int GetDisponibiliteStockFourn(string No_LibTaille)
		{
			return GetDisponibiliteStockFourn(Convert.ToInt64(No_LibTaille));
		}

		public int GetDisponibiliteStockFourn(long No_LibTaille)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				return GetDisponibiliteStockFourn(_DicTaille[No_LibTaille]);
			}
			// A missing size reports a supplier stock of 0.
			return 0;

		}

		public int GetDisponibiliteStockFourn(MagicNumber MagicDispoTaille)
		{
			var dr = _DispoTailles[MagicDispoTaille];

			return dr != null ? (int)dr["stockfourn"] : 0;
		}

        public bool GetDisponibiliteVracTaille(string No_LibTaille)
        {
            return GetDisponibiliteVracTaille(Convert.ToInt64(No_LibTaille));
        }

        public bool GetDisponibiliteVracTaille(long No_LibTaille)
        {
            if (_DicTaille.ContainsKey(No_LibTaille))
            {
                return GetDisponibiliteVracTaille(_DicTaille[No_LibTaille]);
            }
            // A missing size defaults to true, the same default AddDispo uses.
            return true;

        }

        public bool GetDisponibiliteVracTaille(MagicNumber MagicDispoTaille)
        {
            var dr = _DispoTailles[MagicDispoTaille];
            return dr != null ? (bool)dr["vractaille"] : true;
        }


        /// <summary>
        /// The setters do nothing when no row has this MagicNumber.
        /// </summary>
        public void SetDisponibiliteVracTaille(MagicNumber MagicDispoTaille, bool VracTaille)
        {
            var dr = _DispoTailles[MagicDispoTaille];
            if (dr != null)
            {
                dr["vractaille"] = VracTaille;
            }
        }

        public void SetDisponibiliteStockFourn(MagicNumber MagicDispoTaille, int StockFourn)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			if (dr != null)
			{
				dr["stockfourn"] = StockFourn;
			}
		}

		public void SetDisponibiliteTypeDispoVrac(MagicNumber MagicDispoTaille, TypeDispo TypeDispo)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			if (dr != null)
			{
				dr["dispo"] = (int)TypeDispo;
			}
		}

		public void SetDisponibiliteTypeDispoPack(MagicNumber MagicDispoTaille, TypeDispo TypeDispoPack)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			if (dr != null)
			{
				dr["dispopack"] = (int)TypeDispoPack;
			}
		}

		public void SetDisponibiliteDateDispoVrac(MagicNumber MagicDispoTaille, DateTime? DateDispo)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			if (dr != null)
			{
				dr["date_dispo"] = DateDispo;
			}
		}

		public void SetDisponibiliteDateDispoPack(MagicNumber MagicDispoTaille, DateTime? DateDispoPack)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			if (dr != null)
			{
				dr["date_dispopack"] = DateDispoPack;
			}
		}

		public void SetDisponibiliteDateMEP(MagicNumber MagicDispoTaille, DateTime? DateDispoPack)
		{
			var dr = _DispoTailles[MagicDispoTaille];
			if (dr != null)
			{
				dr["date_mep"] = DateDispoPack;
			}
		}

		/// <summary>
		/// Overwrites dispo on every row in the collection, whatever its current value.
		/// </summary>
		public void SetDisponibiliteTypeDispoVracAll(TypeDispo TypeDispo)
		{
			foreach (var item in _DispoTailles)
			{
				item["dispo"] = (int)TypeDispo;
			}
		}

		public void SetDisponibiliteTypeDispoPackAll(TypeDispo TypeDispo)
		{
			foreach (var item in _DispoTailles)
			{
				item["dispopack"] = (int)TypeDispo;
			}
		}

		/// <summary>
		/// Upserts the row for a size and returns its MagicNumber. The optional parameters default
		/// to Jamais and null or empty values, not to the Peutetre defaults of the construction
		/// event.
		/// </summary>
		public MagicNumber AddDispo(long No_LibTaille, TypeDispo typedispo = TypeDispo.Jamais, DateTime? DateDispo = null, int stockfourn = 0, TypeDispo typedispoPack = TypeDispo.Jamais, DateTime? DateDispoPack = null, DateTime? DateMEP = null, bool VracTaille = true, string LibelleFour = null)
		{
			if (_DicTaille.ContainsKey(No_LibTaille))
			{
				// An existing row is restored before it is written, so a size deleted earlier, for
				// example by GetDispoTaille, can be reused.
				_DispoTailles[_DicTaille[No_LibTaille]].Restore();

				// Peutetre does not overwrite a known level. Example: a stored 2 (Disponible)
				// stays 2, while a stored -2 (Jamais) becomes -1. Any other requested level is
				// written as given.
				if (typedispo != TypeDispo.Peutetre || (int)_DispoTailles[_DicTaille[No_LibTaille]]["dispo"] <= (int)TypeDispo.Jamais)
				{
					_DispoTailles[_DicTaille[No_LibTaille]]["dispo"] = (int)typedispo;
				}

				if (typedispoPack != TypeDispo.Peutetre || (int)_DispoTailles[_DicTaille[No_LibTaille]]["dispopack"] <= (int)TypeDispo.Jamais)
				{
					_DispoTailles[_DicTaille[No_LibTaille]]["dispopack"] = (int)typedispoPack;
				}

				// Stock, dates and vractaille are always overwritten, even with null, when the row
				// is updated.
				_DispoTailles[_DicTaille[No_LibTaille]]["stockfourn"] = stockfourn;
				_DispoTailles[_DicTaille[No_LibTaille]]["date_dispo"] = DateDispo;
				_DispoTailles[_DicTaille[No_LibTaille]]["date_dispopack"] = DateDispoPack;
				_DispoTailles[_DicTaille[No_LibTaille]]["date_mep"] = DateMEP;
				_DispoTailles[_DicTaille[No_LibTaille]]["vractaille"] = VracTaille;

				// An empty label keeps the stored libellefour, while a new row takes the label as
				// given.
				if (LibelleFour != null && LibelleFour != "")
				{
					_DispoTailles[_DicTaille[No_LibTaille]]["libellefour"] = LibelleFour;
				}

				return _DicTaille[No_LibTaille];
			}
			else
			{
				var dr = _DispoTailles.AddNewClassTable();
				dr["no_critmod"] = _No_CritMod;
				dr["no_libtaille"] = No_LibTaille;
				dr["dispo"] = (int)typedispo;
				dr["stockfourn"] = stockfourn;
				dr["date_dispo"] = DateDispo;
				dr["dispopack"] = (int)typedispoPack;
				dr["date_dispopack"] = DateDispoPack;
				dr["date_mep"] = DateMEP;
				dr["vractaille"] = VracTaille;
				dr["libellefour"] = LibelleFour;
				// Registering the new row lets later lookups and later AddDispo calls for this
				// size find it.
				_DicTaille.Add(No_LibTaille, dr.MagicNumber);
				return dr.MagicNumber;
			}
		}

		/// <summary>
		/// Has side effects: each displayed row whose quarantaine is not SourcePasSource is
		/// deleted, and only the other rows are returned.
		/// </summary>
		public List<DispoTaille> GetDispoTaille()
		{
			List<DispoTaille> lstDispoTaille = new List<DispoTaille>();
			foreach (var dr in _DispoTailles.A_Afficher)
			{
				if ((TypeQuarantaine)dr["quarantaine"] == TypeQuarantaine.SourcePasSource)
				{
					lstDispoTaille.Add(new DispoTaille(dr));
				}
				else
				{
					dr.Delete();
				}
			}

			return lstDispoTaille;
		}

		/// <summary>
		/// Read-only view over one row. Each property reads the row when it is called, so it
		/// reflects later changes made through the setters.
		/// </summary>
		public class DispoTaille : MetierData
		{
			protected TClassTable _DispoTaille;


			public MagicNumber MagicDispoTaille
			{
				get
				{
					return _DispoTaille.MagicNumber;
				}
			}

			public long No_CritMod
			{
				get
				{
					return (long)_DispoTaille["no_critmod"];
				}
			}

			public long No_LibTaille
			{
				get
				{
					return (long)_DispoTaille["no_libtaille"];
				}
			}

			public TypeDispo TypeDispo
			{
				get
				{
					return (TypeDispo)_DispoTaille["dispo"];
				}
			}

			public TypeDispo TypeDispoPack
			{
				get
				{
					return (TypeDispo)_DispoTaille["dispopack"];
				}
			}

			public int StockFourn
			{
				get
				{
					return (int)_DispoTaille["stockfourn"];
				}
			}

			internal DispoTaille(TClassTable DispoTaille) : base(DispoTaille)
			{
				_DispoTaille = DispoTaille;
			}
		}

		public static MetierDisponibilite LoadFromCritmod(ContexteMetier Contexte, string No_Critmod, bool Auto = false)
		{
			return LoadFromCritmod(Contexte, Convert.ToInt64(No_Critmod), Auto);
		}

		/// <summary>
		/// Rows are filtered on no_critmod and ordered by no_dispotaille. Load fires EvApresLoad,
		/// which fills _DicTaille before the Auto step looks at it.
		/// </summary>
		public static MetierDisponibilite LoadFromCritmod(ContexteMetier Contexte, long No_Critmod, bool Auto = false)
		{
			MetierDisponibilite metier = new MetierDisponibilite();
			metier._No_CritMod = No_Critmod;
			//On charge la table dispo tailles 
			metier.Load(Contexte, new ChampWhere("dispotaille", $"dispotaille.no_critmod = {No_Critmod}", "dispotaille.no_dispotaille", ""));

			//auto = si il n'y a pas de ligne dans dispotailles 
			if (Auto)
			{
				//toutes les tailles du critmod 
				Contexte.SQLReader($@"SELECT distinct no_libtaille FROM article WHERE no_critmod = {No_Critmod}", delegate (SQLReaderResult data)
				{
					// Skipping sizes that already exist keeps AddDispo from overwriting their
					// loaded dates and stock with defaults.
					if (!metier._DicTaille.ContainsKey(data.DataReader.GetInt64(0)))
					{
						metier.AddDispo(data.DataReader.GetInt64(0), TypeDispo.Peutetre);
					}
				}
				);
			}
			return metier;
		}

		/// <summary>
		/// Reports no data checks and always returns an empty list.
		/// </summary>
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			return new List<int>();
		}
	}
}
