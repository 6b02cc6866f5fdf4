/*
 * Collects the nested data types used when moving stock and prices between stores, and the MajCde
 * workflow that turns open order lines into transfers. MajCde.LoadMetier finds one entry's order
 * lines for a model and an issuing store that still have quantity left to deliver, and wraps each
 * one in a Commande, cached in _dicLigne by line id. GetMagasinCdes then lays these out as display
 * rows: four total rows first, then four rows per line (demanded, stock, entry, stock after).
 * Quantities typed into the entry rows go to the Commande objects. MiseTransfert groups them by
 * model, issuing store, receiving store and size, and hands them to MetierMvt.MiseTransfert.
 */
using System;
using System.Collections.Generic;
using System.Text;
using logger;
using LoadResources;
using norteRo;
using norteRo.Metier;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierMvt : CMetier, IOptionOArondi
	{
		public partial class MvtPrixTra : IMetierData
		{
			/// <summary>
			/// When the issuing store is the same as the store, the direction is forced to 0.
			/// NoMagasinEmetteur must hold a boxed long here, because the unboxing cast throws for
			/// any other boxed type.
			/// </summary>
			public MvtPrixTra(MetierMvt MetierMvt, long No_Magasin, object NoMagasinEmetteur, int Sens, TClassTable CritMod, MvtTaille MvtTaille = null)
			{
				this._MetierMvt = MetierMvt;
				this._No_Magasin = No_Magasin;
				this._NoMagasinEmetteur = NoMagasinEmetteur;
				this._MvtTaille = MvtTaille;
				this._CritMod = CritMod;
				this._Sens = Sens;
				if (NoMagasinEmetteur != null && No_Magasin == (long)NoMagasinEmetteur)
				{
					this._Sens = 0;
				}
			}

			/// <summary>
			/// Looks up the detail row in the parent's _DicMvtDet, which is nested by CritMod
			/// magic, store, direction, size order and link store. The method returns null when any
			/// level is missing. Without a MvtTaille it scans every size and returns the first row
			/// that has the link key, in dictionary enumeration order.
			/// </summary>
			private TClassTable _GetMvtDet(long No_Magasin, object MagasinLien, int Sens)
			{
				// This is the same rule as the constructor: a link to the store itself is filed
				// under direction 0.
				if (MagasinLien != null && (long)MagasinLien == No_Magasin)
				{
					Sens = 0;
				}
				// Each level is checked before it is indexed, so a missing entry gives null
				// instead of KeyNotFoundException.
				if (this._MetierMvt._DicMvtDet.ContainsKey(this._CritMod.MagicNumber.Magic) && this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic].ContainsKey(No_Magasin) && this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin].ContainsKey(Sens))
				{
					// A null link store is filed under key 0.
					long key = (MagasinLien == null) ? 0L : ((long)MagasinLien);
					if (this._MvtTaille == null)
					{
						foreach (Dictionary<long, TClassTable> dic in this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens].Values)
						{
							if (dic.ContainsKey(key))
							{
								return dic[key];
							}
						}
					}
					else if (this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens].ContainsKey(this._MvtTaille.Ordre) && this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens][this._MvtTaille.Ordre].ContainsKey(key))
					{
						// When a MvtTaille is given, only its Ordre is used, so the lookup is a
						// direct path with no scan.
						return this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens][this._MvtTaille.Ordre][key];
					}
				}
				return null;
			}

			/// <summary>
			/// Writes one column of the matching detail rows. Unlike _GetMvtDet, Sens is used
			/// exactly as passed. Values go through CalculPrixCoef with the two currency ids before
			/// they are stored, while null is stored unchanged. Example: Value 10m with both
			/// currency ids left at 0 is written as whatever CalculPrixCoef(10m, 0, 0) returns.
			/// </summary>
			private void _SetMvtDet(long No_Magasin, object MagasinLien, int Sens, string NomVariable, object Value, long No_Monnaieslien = 0L, long No_Monnaies = 0L)
			{
				// Only null or decimal is accepted, because the conversion below casts to decimal.
				if (Value != null && !(Value is decimal))
				{
					throw new UEG_Exception(16777378, new object[]
					{
						LoadPack.Translate("La valeur doit être null ou decimal")
					});
				}
				if (this._MetierMvt._DicMvtDet.ContainsKey(this._CritMod.MagicNumber.Magic) && this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic].ContainsKey(No_Magasin) && this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin].ContainsKey(Sens))
				{
					long key = (MagasinLien == null) ? 0L : ((long)MagasinLien);
					// Without a size, every size row that has the link key is written, not only
					// the first one as in _GetMvtDet.
					if (this._MvtTaille == null)
					{
						foreach (Dictionary<long, TClassTable> dic in this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens].Values)
						{
							if (dic.ContainsKey(key))
							{
								dic[key][NomVariable] = ((Value != null) ? ((object)this._MetierMvt.CalculPrixCoef((decimal)Value, No_Monnaieslien, No_Monnaies)) : Value);
							}
						}
					}
					else if (this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens].ContainsKey(this._MvtTaille.Ordre) && this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens][this._MvtTaille.Ordre].ContainsKey(key))
					{
						this._MetierMvt._DicMvtDet[this._CritMod.MagicNumber.Magic][No_Magasin][Sens][this._MvtTaille.Ordre][key][NomVariable] = ((Value != null) ? ((object)this._MetierMvt.CalculPrixCoef((decimal)Value, No_Monnaieslien, No_Monnaies)) : Value);
					}
				}
			}
		}

		/// <summary>
		/// Describes one transfer line: issuing and receiving stores, collection, members, and a
		/// set of size entries each with prices and a quantity.
		/// </summary>
		public class LigneTra
		{
			/// <summary>
			/// If an id was assigned explicitly, that id wins. Otherwise the id falls back to the
			/// matching StructNo's No, and stays null when both are unset. The four properties
			/// below follow the same pattern.
			/// </summary>
			public long? No_Membre
			{
				get
				{
					if (this._No_Membre == null && this.NoMembre != null)
					{
						return this.NoMembre.No;
					}
					return this._No_Membre;
				}
				set
				{
					this._No_Membre = value;
				}
			}

			public long? No_MembreVte
			{
				get
				{
					if (this._No_MembreVte == null && this.NoMembreVte != null)
					{
						return this.NoMembreVte.No;
					}
					return this._No_MembreVte;
				}
				set
				{
					this._No_MembreVte = value;
				}
			}

			public long? No_MagasinE
			{
				get
				{
					if (this._No_MagasinE == null && this.NoMagasinE != null)
					{
						return this.NoMagasinE.No;
					}
					return this._No_MagasinE;
				}
				set
				{
					this._No_MagasinE = value;
				}
			}

			public long? No_MagasinR
			{
				get
				{
					if (this._No_MagasinR == null && this.NoMagasinR != null)
					{
						return this.NoMagasinR.No;
					}
					return this._No_MagasinR;
				}
				set
				{
					this._No_MagasinR = value;
				}
			}

			public long? No_Collection
			{
				get
				{
					if (this._No_Collection == null && this.NoCollection != null)
					{
						return this.NoCollection.No;
					}
					return this._No_Collection;
				}
				set
				{
					this._No_Collection = value;
				}
			}

			/// <summary>
			/// Builds a copy that can be saved as a new movement. The store movement id is reset,
			/// and each size entry reached through the copy has its quantity and detail id set to
			/// 0, while prices and codes are kept.
			/// </summary>
			public MetierMvt.LigneTra CloneZero()
			{
				MetierMvt.LigneTra ligneTra = (MetierMvt.LigneTra)AutoObject.StaticClone(this);
				ligneTra.No_MvtMagasin = 0L;
				foreach (MetierMvt.LigneTra.CTailles tailles in ligneTra.Tailles.Values)
				{
					tailles.Qte = 0;
					tailles.No_MvtDet = 0L;
				}
				return ligneTra;
			}

			public long? No_CritMod;

			public StructNo NoMagasinE;

			public StructNo NoMagasinR;

			public StructNo NoCollection;

			public StructNo NoMembre;

			public StructNo NoMembreVte;

			private long? _No_MagasinE = null;

			private long? _No_MagasinR = null;

			private long? _No_Membre = null;

			private long? _No_MembreVte = null;

			private long? _No_Collection = null;

			public TypeVenteInternet? TypeVenteInternet = null;

			public long No_MvtMagasin = 0L;

			public bool Pm = false;

			public MetierMvt.LigneTra LienLigneTra;

			public DateTime DateTra = DateTime.MinValue;

			public string TagCde = "";

			/// <summary>
			/// The size entries of the line, keyed by string.
			/// </summary>
			public Dictionary<string, MetierMvt.LigneTra.CTailles> Tailles = new Dictionary<string, MetierMvt.LigneTra.CTailles>();

			public string MagasinE = "";

			public string MagasinR = "";

			public string Collection = "";

			public string TagTra = "";

			public string TagVteTra = "";

			public MetierMvt.TypeUniversalMvt TypeUniversalMvt = MetierMvt.TypeUniversalMvt.ReceptionTra;

			public int PolitiquePrixCession = -1;

			public int PolitiquePrixBoutique = -1;

			public decimal Coef_Pa = 1m;

			/// <summary>
			/// Only the list reference is readonly; its contents can still be added to or removed.
			/// </summary>
			public readonly List<MagicField> No_MvtMagasinsLien = new List<MagicField>();

			/// <summary>
			/// Holds the prices and quantity of one size: E columns for the issuing side, R columns
			/// for the receiving side.
			/// </summary>
			public class CTailles
			{
				internal CTailles()
				{
				}

				public CTailles(int Ordre)
				{
					this.Ordre = Ordre;
				}

				/// <summary>
				/// Copies the entry for another size with a new Ordre, size label and quantity. The
				/// detail id and barcode are cleared so the copy is not tied to the source size's
				/// row, and all prices are carried over.
				/// </summary>
				public MetierMvt.LigneTra.CTailles Metamorphose(int Ordre, long No_LibTaille, int Qte)
				{
					MetierMvt.LigneTra.CTailles result = (MetierMvt.LigneTra.CTailles)AutoObject.StaticClone(this);
					result.No_MvtDet = 0L;
					result.Gencod = "";
					result.Ordre = Ordre;
					result.No_LibTaille = No_LibTaille;
					result.Qte = Qte;
					return result;
				}

				/// <summary>
				/// Unlike Metamorphose, this keeps Ordre, Gencod and the size label. Only the
				/// quantity and the detail id are reset.
				/// </summary>
				public MetierMvt.LigneTra.CTailles CloneZero()
				{
					MetierMvt.LigneTra.CTailles result = (MetierMvt.LigneTra.CTailles)AutoObject.StaticClone(this);
					result.Qte = 0;
					result.No_MvtDet = 0L;
					return result;
				}

				public int Ordre;

				public string Gencod = "";

				public decimal PaE = 0m;

				public decimal Pa_hcE = 0m;

				public decimal PampE = 0m;

				public decimal PvE = 0m;

				public decimal PvHt = 0m;

				public decimal PaR = 0m;

				public decimal Pa_hcR = 0m;

				public decimal PvR = 0m;

				public int Qte = 0;

				public decimal? PvVgTTC = null;

				public decimal? PvVgHT = null;

				public int Manuel = 0;

				public int Tarification = 0;

				public long No_MvtDet = 0L;

				public long No_LibTaille = 0L;
			}
		}

		/// <summary>
		/// An error count keyed by model, size, receiving store and issuing store.
		/// </summary>
		public class RefErreur
		{
			public RefErreur(long? No_Critmod, long? No_LibTaille, long? No_MagasinR, long? No_MagasinE, int Qte)
			{
				this.No_MagasinR = No_MagasinR;
				this.No_MagasinE = No_MagasinE;
				this.No_Critmod = No_Critmod;
				this.No_LibTaille = No_LibTaille;
				this.Qte = Qte;
			}

			/// <summary>
			/// Merges by key. If an entry with the same model, size and stores already exists, its
			/// Qte grows and the new instance is discarded. Example: Qte 2 followed by Qte 3 under
			/// key "12-3-5-7" leaves one entry with Qte 5.
			/// </summary>
			public static void Add(Dictionary<string, MetierMvt.RefErreur> DicErreur, MetierMvt.RefErreur RefErreur)
			{
				string cle = RefErreur.GetCle();
				if (DicErreur.ContainsKey(cle))
				{
					DicErreur[cle].Qte += RefErreur.Qte;
					return;
				}
				DicErreur.Add(cle, RefErreur);
			}

			/// <summary>
			/// All four ids must be set: .Value throws InvalidOperationException on a null one, so
			/// Add fails for partial errors.
			/// </summary>
			private string GetCle()
			{
				return string.Format("{0}-{1}-{2}-{3}", new object[]
				{
					this.No_Critmod.Value,
					this.No_LibTaille.Value,
					this.No_MagasinR.Value,
					this.No_MagasinE.Value
				});
			}

			public readonly long? No_MagasinR;

			public readonly long? No_MagasinE;

			public readonly long? No_Critmod;

			public readonly long? No_LibTaille;

			public int Qte;
		}

		public class InfoMagasin : IMetierData
		{
			/// <summary>
			/// True only when a depot is set, the argument is not null, the currencies match, and
			/// the argument equals the depot id. The comparison goes through long.Equals(object),
			/// so a boxed int with the same number gives false.
			/// </summary>
			public bool IsDepot(object No_Magasin, long No_Monnaies)
			{
				return this.No_MagasinDepot != null && No_Magasin != null && this.No_Monnaies == No_Monnaies && this.No_MagasinDepot.Equals(No_Magasin);
			}

			public object[] Nom;

			public long No_Monnaies;

			public bool ActifPlan;

			public long No_Magasin;

			public int Code_Magasin;

			public int OrderMagasin;

			public long? No_MagasinDepot;

			public string Symbole = "";

			public decimal OptionsCoefDepot = 1m;

			public decimal OptionsCoefMagasin = 1m;

			public bool OptionsCoefLocal = false;

			public PolitiquePrixCession OptionsPolitiquePrixCessionVteMagasin = PolitiquePrixCession.Pcf;

			public bool OptionsPolitiquePrixCessionVteLocal = false;

			public bool EnHT = false;
		}

		/// <summary>
		/// A view of one InfoMagasin tied to its MetierMvt. Reads come from the InfoMagasin.
		/// </summary>
		public class MvtMagasin : IMetierData
		{
			public object[] NomMagasin
			{
				get
				{
					return this._InfoMagasin.Nom;
				}
			}

			/// <summary>
			/// The getter reads ActifPlan directly, while the setter goes through the parent's
			/// SetMagasinCheck instead of writing the field.
			/// </summary>
			public bool SelectMagain
			{
				get
				{
					return this._InfoMagasin.ActifPlan;
				}
				set
				{
					this._MetierMvt.SetMagasinCheck(this._InfoMagasin, value);
				}
			}

			public MetierMvt.InfoMagasin InfoMagasin
			{
				get
				{
					return this._InfoMagasin;
				}
			}

			internal MvtMagasin(MetierMvt.InfoMagasin InfoMagasin, MetierMvt MetierMvt)
			{
				this._InfoMagasin = InfoMagasin;
				this._MetierMvt = MetierMvt;
			}

			private MetierMvt.InfoMagasin _InfoMagasin;

			private MetierMvt _MetierMvt;
		}

	    public partial class MajCde : CMetier
	    {
	        public event EventHandler EvChangedModele;

	        public event EventHandler EvSauveVirtual;

	        /// <summary>
	        /// Widens the given store movements to every movement of the same entry (no_mvtent) for
	        /// the same effective store. The effective store is no_magasinlien when typeent is
	        /// x'80' and no_magasin otherwise. The result replaces the field's empty default list
	        /// and is later passed to MetierMvt.MiseTransfert.
	        /// </summary>
	        public MajCde(ContexteMetier ContexteMetier, List<long> MvtMagasins)
	        {
	            // The ids are inlined into the SQL text through GenerationIN rather than passed as
	            // parameters.
	            string s = string.Format("SELECT mm.no_mvtmagasin                 \r\n                FROM (SELECT CASE WHEN mm1.typeent = x'80'::int THEN mm1.no_magasinlien ELSE  mm1.no_magasin END as mag, mm1.no_mvtent FROM mvtmagasin AS mm1 WHERE no_mvtmagasin IN({0})) AS mm1\r\n                LEFT JOIN mvtmagasin as mm ON((CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasinlien ELSE  mm.no_magasin END) = mm1.mag and mm.no_mvtent = mm1.no_mvtent)", StringSQL.GenerationIN(MvtMagasins));
	            this._MvtMagasins = ContexteMetier.SqlList<long>(s, Array.Empty<object>());
	        }

	        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
	        {
	            return new List<int>();
	        }

	        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
	        {
	            TClassTable tclassTable = new TClassTable(Parent, new Ref_MvtEnt(0L), ContexteCMetier);
	            return new TClassTable[]
	            {
	                tclassTable
	            };
	        }

	        public List<long> GetMvtMagasins()
	        {
	            return this._MvtMagasins;
	        }

	        public override bool IsCreation()
	        {
	            return false;
	        }

		    /// <summary>
		    /// The loop returns on its first pass, so the result comes from whichever loaded
		    /// MetierMvt the dictionary enumerates first. It is Aucune when none has been loaded.
		    /// </summary>
		    public TypeRealMvt GetMvtEntTypeEntConfiguration()
		    {
		        foreach (MetierMvt metierMvt in _DicMetierMvt.Values)
		        {
		            return metierMvt.GetMvtEntTypeEntConfiguration();
                }
		        return TypeRealMvt.Aucune;
		    }

	        /// <summary>
	        /// Reads from the first loaded line, and gives 1 when nothing is loaded. Unlike
	        /// GetTailles, it does not take MutexRead.
	        /// </summary>
	        public int GetModeleTailleEnAchat()
	        {
	            if (this._Commandes != null && this._Commandes.Count > 0)
	            {
	                return this._Commandes[0].MetierMvt.GetModeleTailleEnAchat();
	            }
	            return 1;
	        }

	        public int GetModeleTailleEnVente()
	        {
	            if (this._Commandes != null && this._Commandes.Count > 0)
	            {
	                return this._Commandes[0].MetierMvt.GetModeleTailleEnVente();
	            }
	            return 1;
	        }

	        /// <summary>
	        /// Returns a new empty list when no lines are loaded, and the first line's sizes
	        /// otherwise.
	        /// </summary>
	        public List<MetierMvt.MvtTaille> GetTailles()
	        {
	            List<MetierMvt.MvtTaille> result = new List<MetierMvt.MvtTaille>();
	            lock (this.MutexRead)
	            {
	                if (this._Commandes != null && this._Commandes.Count > 0)
	                {
	                    return this._Commandes[0].MetierMvt.GetTailles();
	                }
	            }
	            return result;
	        }

	        public SystemeMetrique GetModeleUnite()
	        {
	            lock (this.MutexRead)
	            {
	                if (this._Commandes != null && this._Commandes.Count > 0)
	                {
	                    return this._Commandes[0].MetierMvt.GetModeleUnite();
	                }
	            }
	            return SystemeMetrique.ToutUnite;
	        }

	        /// <summary>
	        /// Loads the open order lines of one model for one issuing store within one entry. The
	        /// MetierMvt is cached per entry, and each line's Commande is cached in _dicLigne, so
	        /// quantities already entered survive a reload. The change event is raised after the
	        /// lock is released, and only when ActifLecture is set.
	        /// </summary>
	        public void LoadMetier(ContexteMetier ContexteMetier, long No_CritMod, long No_MvtEnt, long No_MagasinE, bool ActifLecture = true, MetierModele.ModeleSuivi? ModeleSuivi = null, DateTime? DateRef = null)
	        {
	            lock (this.MutexRead)
	            {
	                // The first load of an entry builds its MetierMvt with ControlMagasin on.
	                // Later loads reuse it and only reload the model.
	                if (!this._DicMetierMvt.ContainsKey(No_MvtEnt))
	                {
	                    MetierMvt metierMvt = MetierMvt.LoadFromMetierMvtEnt(ContexteMetier, No_MvtEnt.ToString());
	                    metierMvt.ControlMagasin = true;
	                    this._DicMetierMvt.Add(No_MvtEnt, metierMvt);
	                }
	                this._DicMetierMvt[No_MvtEnt].LoadCritMod(ContexteMetier, No_CritMod, ModeleSuivi, DateRef);
	                List<MetierMvt.MajCde.Commande> cdes = new List<MetierMvt.MajCde.Commande>();
	                // Column 0 is the receiving store, column 1 the raw no_magasin, and column 2
	                // the line id. A line is kept only if ordered minus moved minus the third
	                // quantity is above 0: 10 − 4 − 6 = 0 is dropped, while 10 − 4 − 5 = 1 is
	                // kept. Rows come back in store display order.
	                ContexteMetier.SQLReader(string.Format("SELECT CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE  mm.no_magasinlien  END, mm.no_magasin, l.no_mvtlig \r\n                                                            FROM mvtmagasin as mm \r\n                                                            LEFT JOIN mvtlig as l USING(no_mvtmagasin) \r\n                                                            LEFT JOIN magasin as m ON(m.no_magasin = CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE  mm.no_magasinlien  END)\r\n                                                            WHERE (mm.typeent = x'80'::int or mm.typeent = x'20'::int) and \r\n                                                            (l.t_qt_cde - l.t_qt_mvtcde - l.t_qt_a) > 0 and\r\n                                                            mm.no_mvtent = {2} and l.no_critmod = {0} and \r\n                                                            (CASE WHEN mm.typeent = x'80'::int THEN  mm.no_magasinlien  ELSE mm.no_magasin END) = {1}                       ORDER BY m.ordermagasin", No_CritMod, No_MagasinE, No_MvtEnt), delegate (SQLReaderResult data)
	                {
	                    long noMvtLig = data.DataReader.GetInt64(2);
	                    long noMagasin = data.DataReader.GetInt64(1);
	                    long noMagasinR = data.DataReader.GetInt64(0);
	                    // An existing Commande is reused instead of rebuilt, so it keeps its
	                    // entered quantities.
	                    if (!this._dicLigne.ContainsKey(noMvtLig))
	                    {
	                        this._dicLigne.Add(noMvtLig, new MajCde.Commande(this._DicMetierMvt[No_MvtEnt], No_MagasinE, noMagasinR, No_CritMod, noMvtLig, noMagasin, this._DicMetierMvt[No_MvtEnt].GetMvtEntCoefPa()));
	                    }
	                    cdes.Add(this._dicLigne[noMvtLig]);
	                });
	                // _Commandes is replaced, but _dicLigne keeps lines from earlier loads, and
	                // CalculInfoTra reads _dicLigne.
	                this._Commandes = cdes;
	            }
	            if (ActifLecture && this.EvChangedModele != null)
	            {
	                this.EvChangedModele(this, EventArgs.Empty);
	            }
	        }

	        /// <summary>
	        /// Only the current row set is dropped. _dicLigne and the cached MetierMvt objects
	        /// stay, so MiseTransfert still sees every line loaded before.
	        /// </summary>
	        public void Clear()
	        {
	            lock (this.MutexRead)
	            {
	                this._Commandes = null;
	            }
	        }

	        /// <summary>
	        /// Builds the rows in a fixed layout. Indices 0–3 are the totals (demanded, stock,
	        /// entry, stock after). After them come four rows per loaded line in the same order.
	        /// Example: two lines give 12 rows, with the first line's entry row at index 6 and the
	        /// second's at 10. The result is empty when nothing is loaded, and holds no totals when
	        /// _Commandes is empty.
	        /// </summary>
	        public List<MetierMvt.MajCde.MagasinCde> GetMagasinCdes(ContexteMetier ContexteMetier, MetierModele.ModeleSuivi? ModeleSuivi, DateTime? DateRef = null)
	        {
	            List<MetierMvt.MajCde.MagasinCde> result = new List<MetierMvt.MajCde.MagasinCde>();
	            lock (this.MutexRead)
	            {
	                if (this._Commandes == null)
	                {
	                    return result;
	                }
	                List<MetierMvt.MajCde.MagasinCde> saisies = new List<MetierMvt.MajCde.MagasinCde>();
	                List<MetierMvt.MajCde.MagasinCde> demandes = new List<MetierMvt.MajCde.MagasinCde>();
	                foreach (MetierMvt.MajCde.Commande commande in this._Commandes)
	                {
	                    if (ContexteMetier != null)
	                    {
	                        // If a context is given, ModeleSuivi must have a value, because .Value
	                        // throws otherwise.
	                        commande.MetierMvt.ReLoadVieProduit(ContexteMetier, ModeleSuivi.Value, DateRef);
	                    }
	                    MetierMvt.MajCde.MagasinCde demande = new MetierMvt.MajCde.MagasinCde(this, commande, MetierMvt.MajCde.MagasinCde.TypeLigne.Demande, false, null);
	                    result.Add(demande);
	                    demandes.Add(demande);
	                    result.Add(new MetierMvt.MajCde.MagasinCde(this, commande, MetierMvt.MajCde.MagasinCde.TypeLigne.Stock, false, null));
	                    MetierMvt.MajCde.MagasinCde saisie = new MetierMvt.MajCde.MagasinCde(this, commande, MetierMvt.MajCde.MagasinCde.TypeLigne.Saisie, false, null);
	                    result.Add(saisie);
	                    saisies.Add(saisie);
	                    // The per-line stock-after row is linked to its own entry row, so it shows
	                    // stock plus the quantity typed.
	                    result.Add(new MetierMvt.MajCde.MagasinCde(this, commande, MetierMvt.MajCde.MagasinCde.TypeLigne.StockApres, false, new MetierMvt.MajCde.MagasinCde[] { saisie }));
	                }
	                TypeRealMvt mvtEntTypeEntConfiguration = this.GetMvtEntTypeEntConfiguration();
	                // The break means only the first line feeds the four total rows, which are
	                // inserted in front of all the line rows.
	                foreach (MetierMvt.MajCde.Commande premiereCommande in this._Commandes)
	                {
	                    result.Insert(0, new MetierMvt.MajCde.MagasinCde(this, premiereCommande, MetierMvt.MajCde.MagasinCde.TypeLigne.Demande, true, demandes.ToArray()));
	                    result.Insert(1, new MetierMvt.MajCde.MagasinCde(this, premiereCommande, MetierMvt.MajCde.MagasinCde.TypeLigne.Stock, true, null));
	                    result.Insert(2, new MetierMvt.MajCde.MagasinCde(this, premiereCommande, MetierMvt.MajCde.MagasinCde.TypeLigne.Saisie, true, saisies.ToArray()));
	                    // The total stock-after row is linked to the entry rows only for
	                    // CommandeInterne. Otherwise it has no links and shows the first line's
	                    // stock alone.
	                    result.Insert(3, new MetierMvt.MajCde.MagasinCde(this, premiereCommande, MetierMvt.MajCde.MagasinCde.TypeLigne.StockApres, true, (mvtEntTypeEntConfiguration == TypeRealMvt.CommandeInterne) ? saisies.ToArray() : null));
	                    break;
	                }
	            }
	            return result;
	        }

	        /// <summary>
	        /// Turns every line in _dicLigne into transfer data and calls MetierMvt.MiseTransfert
	        /// with the widened store movements.
	        /// </summary>
	        public ULogInfo MiseTransfert(ContexteMetier ContexteMetier, DateTime Date, long No_Collection, string Libelle, decimal Coef, bool Reliquat, bool Preparation, List<long> NoMvtEnts, ULog ULog = null)
	        {
	            if (this._dicLigne.Count == 0)
	            {
	                // With a ULog, an empty _dicLigne logs a message and returns early. Without
	                // one, the message goes to a "Transfert" log scope and execution continues
	                // with an empty DicTra.
	                if (ULog == null)
	                {
	                    using (ContexteMetier.UseLog("Transfert", true, true, false, false, null, Array.Empty<object>()))
	                    {
	                        ContexteMetier.Logs.Info(LoadPack.Translate("Aucune quantité a mettre à jour"), Array.Empty<object>());
	                    }
	                }
	                else
	                {
	                    ULog.Info(LoadPack.Translate("Aucune quantité a mettre à jour"), Array.Empty<object>());
	                    return SUlogInfo.GetUlogInfo(ULog);
	                }
	            }
	            // Nested by key "model-issuing store-receiving store", then by size order, with a
	            // list of InfoTra entries.
	            Dictionary<string, Dictionary<int, List<MetierMvt.InfoTra>>> DicTra = new Dictionary<string, Dictionary<int, List<MetierMvt.InfoTra>>>();
	            this.CalculInfoTra(ContexteMetier, DicTra);
	            return MetierMvt.MiseTransfert(ContexteMetier, this._MvtMagasins, new DateTime?(Date), No_Collection, Libelle, Coef, Reliquat, Preparation, DicTra, NoMvtEnts, ULog);
	        }

	        /// <summary>
	        /// Groups the entered quantities of every cached line by model and stores, then by size
	        /// order. Lines that share a model and both stores end up in the same lists. Each line
	        /// costs one query for its model's size grid.
	        /// </summary>
	        internal void CalculInfoTra(ContexteMetier ContexteMetier, Dictionary<string, Dictionary<int, List<MetierMvt.InfoTra>>> DicTra)
	        {
	            foreach (MetierMvt.MajCde.Commande commande in this._dicLigne.Values)
	            {
	                // Example: model 42 sent from store 1 to store 3 gives key "42-1-3".
	                string key = string.Format("{0}-{1}-{2}", commande.No_CritMod, commande.No_MagasinE, commande.No_MagasinR);
	                if (!DicTra.ContainsKey(key))
	                {
	                    DicTra.Add(key, new Dictionary<int, List<MetierMvt.InfoTra>>());
	                }
	                // Maps a size order to its size label id for this model. Add throws if the
	                // grid returns the same order twice.
	                Dictionary<int, long> dictaille = new Dictionary<int, long>();
	                StringBuilder stringBuilder = new StringBuilder();
	                stringBuilder.Append("SELECT lt.ordre, lt.no_libtaille ");
	                stringBuilder.Append("FROM libtaille AS lt ");
	                stringBuilder.Append("LEFT JOIN modele AS m ON(lt.no_grille_taille = m.no_grille_taille) ");
	                stringBuilder.Append("LEFT JOIN critmod AS c ON(c.no_modele = m.no_modele) ");
	                stringBuilder.AppendFormat("WHERE no_critmod =  {0}", commande.No_CritMod);
	                ContexteMetier.SQLReader(stringBuilder.ToString(), delegate (SQLReaderResult SqlDataResult)
	                {
	                    dictaille.Add(SqlDataResult.DataReader.GetInt32(0), SqlDataResult.DataReader.GetInt64(1));
	                });
	                // Quantities whose order is not in the model's grid are dropped without
	                // notice.
	                foreach (KeyValuePair<int, int> keyValuePair in commande.OrdreQte)
	                {
	                    if (dictaille.ContainsKey(keyValuePair.Key))
	                    {
	                        MetierMvt.InfoTra infoTra = new MetierMvt.InfoTra(commande.No_CritMod, commande.No_MagasinE, commande.No_MagasinR, keyValuePair.Key, keyValuePair.Value, 0, 0L, dictaille[keyValuePair.Key], commande.No_MvtLig, commande.No_MagasinRep, commande.Coef_PA, 0L, null, null);
	                        if (!DicTra[key].ContainsKey(infoTra.Ordre))
	                        {
	                            DicTra[key].Add(infoTra.Ordre, new List<MetierMvt.InfoTra>());
	                        }
	                        DicTra[key][infoTra.Ordre].Add(infoTra);
	                    }
	                }
	            }
	        }

	        public void OnEvSauveVirtual()
	        {
	            if (this.EvSauveVirtual != null)
	            {
	                this.EvSauveVirtual(this, EventArgs.Empty);
	            }
	        }

	        /// <summary>
	        /// Copies each line's demanded quantity into its entry row, for every size from 1 to
	        /// NombreMaxTaille. The rows are built without a context, so nothing is reloaded.
	        /// </summary>
	        public void SetQuantiteTotal(ContexteMetier ContexteMetier)
	        {
	            List<MetierMvt.MajCde.MagasinCde> magasinCdes = this.GetMagasinCdes(null, new MetierModele.ModeleSuivi?(MetierModele.ModeleSuivi.VieTotal), null);
	            // The loop starts at 4 to skip the total rows and steps 4 per line. Row i is the
	            // line's demand row and row i + 2 is its entry row. Example: two lines visit i = 4
	            // and i = 8.
	            for (int i = 4; i < magasinCdes.Count; i += 4)
	            {
	                for (int j = 0; j < this._Commandes[0].MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; j++)
	                {
	                    // Sizes with zero demand are skipped, so any quantity already typed for
	                    // them stays.
	                    magasinCdes[i + 2].SetQuantiteNotZero(j + 1, magasinCdes[i].GetQuantite(j + 1));
	                }
	            }
	        }

	        /// <summary>
	        /// Null until LoadMetier runs, and set to null again by Clear.
	        /// </summary>
	        private List<MetierMvt.MajCde.Commande> _Commandes;

	        private List<long> _MvtMagasins = new List<long>();

	        private Dictionary<long, MetierMvt> _DicMetierMvt = new Dictionary<long, MetierMvt>();

	        /// <summary>
	        /// Keyed by order line id. Nothing in this class removes entries, so it keeps every
	        /// line loaded since construction.
	        /// </summary>
	        public Dictionary<long, MetierMvt.MajCde.Commande> _dicLigne = new Dictionary<long, MetierMvt.MajCde.Commande>();

	        public partial class MagasinCde : IMetierData
	        {
	            /// <summary>
	            /// The text depends on the row type, and on whether the row is a total row
	            /// (Inversion).
	            /// </summary>
	            public string Libelle
	            {
	                get
	                {
	                    switch (this._Type)
	                    {
	                        case MetierMvt.MajCde.MagasinCde.TypeLigne.Demande:
	                            if (this._Inversion)
	                            {
	                                return LoadPack.Translate("Total des quantités demandées");
	                            }
	                            return LoadPack.Translate("Quantités demandées");
	                        case MetierMvt.MajCde.MagasinCde.TypeLigne.Stock:
	                            return LoadPack.Translate("Stock");
	                        case MetierMvt.MajCde.MagasinCde.TypeLigne.StockApres:
	                            return LoadPack.Translate("Stock après modification");
	                        case MetierMvt.MajCde.MagasinCde.TypeLigne.Saisie:
	                            if (this._Inversion)
	                            {
	                                return LoadPack.Translate("Total des quantités transferées");
	                            }
	                            return LoadPack.Translate("Saisissez ici  =>");
	                        default:
	                            return "";
	                    }
	                }
	            }

	            public MetierMvt.MajCde.MagasinCde.TypeLigne TypeDeLigne
	            {
	                get
	                {
	                    return this._Type;
	                }
	            }

	            public bool Inversion
	            {
	                get
	                {
	                    return this._Inversion;
	                }
	                set
	                {
	                    this._Inversion = value;
	                }
	            }

	            /// <summary>
	            /// Size orders start at 1. Total rows add up their linked rows, while detail rows
	            /// read the stock data or the Commande.
	            /// </summary>
	            public int GetQuantite(int Ordre)
	            {
	                switch (this._Type)
	                {
	                    case MetierMvt.MajCde.MagasinCde.TypeLigne.Demande:
	                        // The total demand row adds up the linked demand rows. Example: 4 + 6
	                        // gives 10.
	                        if (this._Inversion)
	                        {
	                            int totalDemande = 0;
	                            if (this._MagasinCdeLiens != null)
	                            {
	                                foreach (MetierMvt.MajCde.MagasinCde lien in this._MagasinCdeLiens)
	                                {
	                                    totalDemande += lien.GetQuantite(Ordre);
	                                }
	                            }
	                            return totalDemande;
	                        }
	                        // A detail demand row with no transfer data shows 0.
	                        if (this._MvtTransfert != null)
	                        {
	                            return this._MvtTransfert.GetQuantite(Ordre);
	                        }
	                        return 0;
	                    case MetierMvt.MajCde.MagasinCde.TypeLigne.Stock:
	                        // Unlike the demand case, there is no null check here, so a stock row
	                        // needs its transfer data.
	                        return this._MvtTransfert.GetQuantite(Ordre);
	                    // The detail row gives stock + its own entry: 10 + 3 = 13. The total row
	                    // is linked to the entry rows and subtracts their sum: with stock 10 and
	                    // entries 3 and 2, it gives 10 − 5 = 5.
	                    case MetierMvt.MajCde.MagasinCde.TypeLigne.StockApres:
	                        {
	                            int totalSaisie = 0;
	                            if (this._MagasinCdeLiens != null)
	                            {
	                                foreach (MetierMvt.MajCde.MagasinCde lien in this._MagasinCdeLiens)
	                                {
	                                    totalSaisie += lien.GetQuantite(Ordre);
	                                }
	                            }
	                            if (this._Inversion)
	                            {
	                                totalSaisie = -totalSaisie;
	                            }
	                            return this._MvtTransfert.GetQuantite(Ordre) + totalSaisie;
	                        }
	                    case MetierMvt.MajCde.MagasinCde.TypeLigne.Saisie:
	                        // The total entry row returns the negated sum of the linked entries: 3
	                        // and 2 give −5.
	                        if (this._Inversion)
	                        {
	                            int totalTransfere = 0;
	                            if (this._MagasinCdeLiens != null)
	                            {
	                                foreach (MetierMvt.MajCde.MagasinCde lien in this._MagasinCdeLiens)
	                                {
	                                    totalTransfere -= lien.GetQuantite(Ordre);
	                                }
	                            }
	                            return totalTransfere;
	                        }
	                        // A detail entry row reads the quantity stored in its Commande.
	                        return this._Commande.GetQuantite(Ordre);
	                    default:
	                        return 0;
	                }
	            }

	            /// <summary>
	            /// Adds up every size order from 1 to the model's NombreMaxTaille. Each size goes
	            /// through GetQuantite, so total rows add up totals.
	            /// </summary>
	            public int GetQuantiteTotal()
	            {
	                int total = 0;
	                for (int i = 0; i < this._Commande.MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
	                {
	                    int quantite = this.GetQuantite(i + 1);
	                    total += quantite;
	                }
	                return total;
	            }

	            /// <summary>
	            /// Returns the raw quantity and its display form, converted between the sale and
	            /// purchase size units and formatted for the model's unit system.
	            /// </summary>
	            public object[] GetQuantiteMetrique(int Ordre)
	            {
	                int value = this.GetQuantite(Ordre);
	                return new object[]
	                {
	                    value,
	                    ConvertionMetrique.AfficheQte(this._Commande.MetierMvt.GetModeleUnite(), ConvertionMetrique.Convert((decimal)value, this._Commande.MetierMvt.GetModeleTailleEnVente(), this._Commande.MetierMvt.GetModeleTailleEnAchat()), this._Commande.MetierMvt.GetModeleTailleEnAchat())
	                };
	            }

	            public object[] GetQuantiteMetriqueTotal()
	            {
	                int value = this.GetQuantiteTotal();
	                return new object[]
	                {
	                    value,
	                    ConvertionMetrique.AfficheQte(this._Commande.MetierMvt.GetModeleUnite(), ConvertionMetrique.Convert((decimal)value, this._Commande.MetierMvt.GetModeleTailleEnVente(), this._Commande.MetierMvt.GetModeleTailleEnAchat()), this._Commande.MetierMvt.GetModeleTailleEnAchat())
	                };
	            }

	            /// <summary>
	            /// Only modifiable rows write to the Commande, which returns the stored quantity.
	            /// Other rows return Qte unchanged and write nothing.
	            /// </summary>
	            public int SetQuantite(int Ordre, int Qte)
	            {
	                if (this.Modifiable)
	                {
	                    return this._Commande.SetQuantite(Ordre, Qte);
	                }
	                return Qte;
	            }

	            /// <summary>
	            /// A zero quantity returns 0 without writing anything, so an existing value is not
	            /// cleared.
	            /// </summary>
	            public int SetQuantiteNotZero(int Ordre, int Qte)
	            {
	                if (Qte == 0)
	                {
	                    return 0;
	                }
	                if (this.Modifiable)
	                {
	                    return this.SetQuantite(Ordre, Qte);
	                }
	                return Qte;
	            }

	            private MetierMvt.MajCde.MagasinCde.TypeLigne _Type;

	            private MetierMvt.MajCde _MetierMajCde;

	            private MetierMvt.MajCde.Commande _Commande;

	            private MetierMvt.MvtTransfert _MvtTransfert;

	            /// <summary>
	            /// Set once at construction. It controls whether SetQuantite reaches the Commande.
	            /// </summary>
	            public readonly bool Modifiable;

	            /// <summary>
	            /// The rows that total, demand and stock-after rows add up. Null when the row has
	            /// no links.
	            /// </summary>
	            private MetierMvt.MajCde.MagasinCde[] _MagasinCdeLiens;

	            private bool _Inversion = false;
	        }
	    }
	}
}
