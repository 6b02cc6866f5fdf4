/*
 * Declares table-mapping descriptors and small data types nested in the movement business class
 * MetierMvt. Each TRefTable subclass names a database table and, when its row object is built,
 * attaches child tables, sets read-time default values and picks per-field read/write modes.
 * Together these form two trees: movement header (mvtent) down to stores, lines and details, and
 * model (modele) down to size grids, criteria, levels and articles. TArticle and TArticles replace
 * the generic article write with their own insert/update instructions. SortCreateMvtMagasin orders
 * store-movement rows, and MvtPrixTra reads and writes prices on the detail row that matches a
 * store, its emitting store and the movement type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase.Replication;
using RepMetier;
using LoadResources;
using RepGestionBase;
using System.Diagnostics.Eventing.Reader;
using RepClient;
using static System.Net.Mime.MediaTypeNames;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierMvt : CMetier, IOptionOArondi
	{

        #region Action
        public partial class MetierAction : CMetier
        {
            /// <summary>
            /// Descriptor over mvtmagasin used for the action flag only. Every column is read-only
            /// except the key no_mvtmagasin, which is written, and action, which is handled as an
            /// event field.
            /// </summary>
            public class Ref_Action : TRefTable
            {
                public Ref_Action()
                    : base("mvtmagasin")
                {
                    // ForceAll runs first and Force runs afterwards, so the two named columns are
                    // the only ones taken out of read mode.
                    this.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                    {
                        e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                        e.Parent.Comportement.Force(TypeRW.Ecriture, "no_mvtmagasin");
                        e.Parent.Comportement.Force(TypeRW.Evt, "action");
                    };

                    // Builds a row from a positional object array: index 0 is no_mvtmagasin, 1 is
                    // no_magasin, 2 is action. A Champs value that is not an object[] with at
                    // least three items throws here.
                    this.EvAddNewClassTable += delegate (object sender, TRefTable.EventArgsAddNewClassTable e)
                    {
                        e.ClassTable["no_mvtmagasin"] = ((object[])e.Champs)[0];
                        e.ClassTable["no_magasin"] = ((object[])e.Champs)[1];
                        e.ClassTable["action"] = ((object[])e.Champs)[2];
                    };
                }
            }
        }
        #endregion

        #region Ref_MvtEnt
        /// <summary>
        /// Root descriptor of a movement header (mvtent). It carries the collection number into the
        /// store-movement children so that every mvtmagasin under this header gets the same
        /// no_collection.
        /// </summary>
        class Ref_MvtEnt : TRefTable
		{
			public Ref_MvtEnt(long no_collection)
				: base("mvtent")
			{
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    // The header owns three child collections: store movements (which receive the
                    // collection number), order links (mvtcde) and reception links (mvtrec).
                    new TClassTables(e.Parent, new Ref_MvtMagasin(no_collection));
                    new TClassTables(e.Parent, new Ref_MvtCde());
                    new TClassTables(e.Parent, new Ref_MvtRec());
                    // Read-time defaults, so a new header starts with empty texts, zero costs,
                    // unit coefficient and parity, and both flags false.
                    e.Parent.SetLecture("libelle", "");
                    e.Parent.SetLecture("textinfo", "");
                    e.Parent.SetLecture("frais", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("coef_pa", CstSql.cstCdecimal_1);
                    e.Parent.SetLecture("parite", CstSql.cstCdecimal_1);
                    e.Parent.SetLecture("multi", false);
                    e.Parent.SetLecture("tarification", 0);
                    // Unlike the defaults around it, no_collection is assigned through the indexer
                    // rather than SetLecture, using the constructor value.
                    e.Parent["no_collection"] = no_collection;
                    e.Parent.SetLecture("autocoef", false);
                };
            }
		}
        #endregion

        #region Ref_MvtCde
        /// <summary>
        /// Descriptor over mvtcde with no extra construction step; it only serves as the child
        /// collection declared by Ref_MvtEnt.
        /// </summary>
        class Ref_MvtCde : TRefTable
        {
            public Ref_MvtCde()
                : base("mvtcde")
            {
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                };
            }
        }
        #endregion

        #region Ref_MvtRec
        /// <summary>
        /// Descriptor over mvtrec with no extra construction step; it only serves as the child
        /// collection declared by Ref_MvtEnt.
        /// </summary>
        class Ref_MvtRec : TRefTable
        {
            public Ref_MvtRec()
                : base("mvtrec")
            {
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                };
            }
        }
        #endregion

        #region Ref_MvtMagasin
        /// <summary>
        /// Descriptor of one store movement under a header. Its lines are built with
        /// TypeRW.EcritureEvt, and that mode is passed down through Ref_MvtLig to every Ref_MvtDet
        /// below it.
        /// </summary>
        class Ref_MvtMagasin : TRefTable
		{
			public Ref_MvtMagasin(long no_collection)
                : base("mvtmagasin")
			{
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_MvtLig(TypeRW.EcritureEvt));
                    // Stamps the collection number received from Ref_MvtEnt, so children built
                    // with the same value agree with their header.
                    e.Parent["no_collection"] = no_collection;
                    // Read-time defaults for a new store movement: zero flags and direction, not
                    // cancelled, empty codes and tags, and a unit purchase coefficient.
                    e.Parent.SetLecture("flag", 0);
                    e.Parent.SetLecture("maj", 0);
                    e.Parent.SetLecture("annulation", false);
                    e.Parent.SetLecture("anciencode", "");
                    e.Parent.SetLecture("tag", "");
                    e.Parent.SetLecture("tagmeta", "");
                    e.Parent.SetLecture("sens", 0);
                    e.Parent.SetLecture("action", false);
                    e.Parent.SetLecture("coef_pa", CstSql.cstCdecimal_1);
                    // code_ent is computed automatically from no_collection and typeent, so both
                    // must be set on the row before the code is produced.
                    e.Parent.AddAutoCalcul(new AutoCode("code_ent", "no_collection", "typeent", ""));
                };
            }
        }
        #endregion

        #region Ref_MvtMagasinLien
        /// <summary>
        /// Descriptor over mvtmagasinlien that writes through TypeInsWrite.WUpdate instead of the
        /// default insert mode; its only read default is an empty tag.
        /// </summary>
        class Ref_MvtMagasinLien : TRefTable
        {
            public Ref_MvtMagasinLien()
                : base("mvtmagasinlien")
            {
                TypeInsWrite = TypeInsWrite.WUpdate;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    e.Parent.SetLecture("tag", "");
                };
            }
        }
        #endregion

        #region Ref_MvtLig
        /// <summary>
        /// Descriptor of a movement line. The TypeRW given here is both stored on this descriptor
        /// and handed to the detail descriptor, so lines and details always share one mode.
        /// </summary>
        class Ref_MvtLig : TRefTable
        {
            public Ref_MvtLig(TypeRW TypeRW)
                : base("mvtlig")
            {
                this.TypeRW = TypeRW;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    // Each line owns a collection of detail rows built with the same TypeRW.
                    new TClassTables(e.Parent, new Ref_MvtDet(TypeRW));
                    e.Parent.SetLecture("flag", 0);
                    e.Parent.SetLecture("maj", 0);
                    // code_ligne is generated from no_mvtmagasin, so line codes are numbered
                    // within their store movement; ligmulti is filled by its own AutoMulti
                    // calculation.
                    e.Parent.AddAutoCalcul(new AutoCode("code_ligne", "no_mvtmagasin", "", ""));
                    e.Parent.AddAutoCalcul(new AutoMulti("ligmulti"));
                };
            }
        }
        #endregion

        #region Ref_MvtDet
        /// <summary>
        /// Descriptor of a movement detail (mvtdet). It keeps the TypeRW supplied by its line and
        /// sets only read-time defaults.
        /// </summary>
        class Ref_MvtDet : TRefTable
		{
			public Ref_MvtDet(TypeRW TypeRW)
                : base("mvtdet")
			{
                this.TypeRW = TypeRW;

                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    // Defaults for a new detail: zero free quantity, zero secondary prices, metric
                    // factors of 1, and zero for each tracked quantity.
                    e.Parent.SetLecture("qtegratuite", 0);
                    e.Parent.SetLecture("pcf2", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("paht2", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("paht2", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("pvttc2", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("pvht2", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("pvht2", CstSql.cstCdecimal_0);
                    e.Parent.SetLecture("metriqueqte", 1);
                    e.Parent.SetLecture("metriquepv", 1);
                    e.Parent.SetLecture("qt_mvtcde", 0);
                    e.Parent.SetLecture("qt_a", 0);
                    e.Parent.SetLecture("qt_mvt", 0);
                    e.Parent.SetLecture("qt_cde", 0);
                };
			}
		}
        #endregion

        #region Ref_Article
        /// <summary>
        /// Article descriptor used as a child collection under Ref_Critmod. Except for the listed
        /// columns, every field is read-only; the listed ones (keys, prices, stock and quantity
        /// counters) are written directly.
        /// </summary>
        class Ref_Article : TRefTable
		{
			public Ref_Article()
                : base("article")
			{
                TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, TRefTable.EventArgsConstruction e)
                {
                    // Each article has one size-label row attached under the alias libtaille.
                    new TClassTable(e.Parent, new Ref_LibTaille("libtaille"));
                    e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                    e.Parent.Comportement.Force(TypeRW.Ecriture, "no_article",
                                                                 "no_critmod",
                                                                 "no_libtaille",
                                                                 "no_magasin",
                                                                 "pa",
                                                                 "pa_hc",
                                                                 "stock",
                                                                 "pva",
                                                                 "pvb",
                                                                 "pvc",
                                                                 "pvd",
                                                                 "pve",
                                                                 "pvf",
                                                                 "pamp",
                                                                 "cde",
                                                                 "qlv",
                                                                 "qrc",
                                                                 "qrd",
                                                                 "qtraem",
                                                                 "qtrarep",
                                                                 "qvt",
                                                                 "qcim",
                                                                 "qcip",
                                                                 "pvaht"
                                                                 );
                };
			}
		}
        #endregion

        #region TArticle
        /// <summary>
        /// Article row that supplies its own write instruction instead of the generic one. It is
        /// built from its nested descriptor, where prices are event fields and stock counters are
        /// plain writes.
        /// </summary>
        class TArticle : TClassTable
		{
            #region Ref_Article
            /// <summary>
            /// Article descriptor for TArticle and TArticles. Keys and price columns are forced to
            /// Evt, stock and quantity counters to Ecriture, and everything else stays in read
            /// mode.
            /// </summary>
            internal class Ref_Article : TRefTable
            {
                public Ref_Article()
                    : base("article")
                {
                    TypeRW = TypeRW.EcritureEvt;
                    this.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                    {
                        new TClassTable(e.Parent, new Ref_LibTaille("libtaille"));
                        e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                        e.Parent.Comportement.Force(TypeRW.Evt, "no_article",
                                                                     "no_critmod",
                                                                     "no_libtaille",
                                                                     "no_magasin",
                                                                     "pa",
                                                                     "pa_hc",
                                                                     "pva",
                                                                     "pvb",
                                                                     "pvc",
                                                                     "pvd",
                                                                     "pve",
                                                                     "pvf",
                                                                     "pamp");

                        e.Parent.Comportement.Force(TypeRW.Ecriture, "stock",
                                                                "cde",
                                                                "qlv",
                                                                "qrc",
                                                                "qrd",
                                                                "qtraem",
                                                                "qtrarep",
                                                                "qvt",
                                                                "qcim",
                                                                "qcip");
                        // Prices are assigned through the indexer, while the quantity counters
                        // below get SetLecture defaults; both groups start at zero.
                        e.Parent["pa"] = CstSql.cstCdecimal_0;
                        e.Parent["pa_hc"] = CstSql.cstCdecimal_0;
                        e.Parent["pva"] = CstSql.cstCdecimal_0;
                        e.Parent["pvb"] = CstSql.cstCdecimal_0;
                        e.Parent["pvc"] = CstSql.cstCdecimal_0;
                        e.Parent["pvd"] = CstSql.cstCdecimal_0;
                        e.Parent["pve"] = CstSql.cstCdecimal_0;
                        e.Parent["pvf"] = CstSql.cstCdecimal_0;
                        e.Parent["pamp"] = CstSql.cstCdecimal_0;
                        e.Parent.SetLecture("stock", 0);
                        e.Parent.SetLecture("cde", 0);
                        e.Parent.SetLecture("qlv", 0);
                        e.Parent.SetLecture("qrc", 0);
                        e.Parent.SetLecture("qrd", 0);
                        e.Parent.SetLecture("qtraem", 0);
                        e.Parent.SetLecture("qtrarep", 0);
                        e.Parent.SetLecture("qvt", 0);
                        e.Parent.SetLecture("qcim", 0);
                        e.Parent.SetLecture("qcip", 0);
                    };
                }
            }
            #endregion

            /// <summary>
            /// Builds an article under an existing parent using a fresh nested descriptor.
            /// </summary>
            public TArticle(TClassTable Parent)
                : base(Parent, new Ref_Article())
			{
			}
			/// <summary>
			/// Builds a standalone article from a given descriptor and business context.
			/// </summary>
			public TArticle(TRefTable TRefTable, ContexteCMetier ContexteCMetier)
                : base(TRefTable, ContexteCMetier)
			{
			}
			/// <summary>
			/// Builds an article under a parent with a given descriptor and context;
			/// TArticles.NewClassTable uses this form.
			/// </summary>
			public TArticle(TClassTable Parent, TRefTable TRefTable, ContexteCMetier ContexteCMetier)
                : base(Parent, TRefTable, ContexteCMetier)
			{
			}

            /// <summary>
            /// Chooses the write instruction for this article and appends it to the pending list. A
            /// row whose internal number is still new becomes an InstArticle insert; otherwise an
            /// InsUpdateMagic update is keyed on that number converted to a string.
            /// </summary>
            protected override void ConstructionWrite(Fields Fields, List<Instruction> EnCours, int Pos, bool ErreurStop)
			{
                if (IsNew(_Comportement.NomNo_Interne))
				{
					_Instruction = new InstArticle(Fields);
				}
				else
				{
					_Instruction = new InsUpdateMagic(_Comportement.Table, Fields, Convert.ToString(this[_Comportement.NomNo_Interne]));
				}
				EnCours.Add(_Instruction);
			}
		}
        #endregion

        #region TArticles
        /// <summary>
        /// Collection of articles. Because NewClassTable is overridden, every row it creates is a
        /// TArticle, so each one writes through TArticle.ConstructionWrite.
        /// </summary>
        class TArticles : TClassTables
        {
            public TArticles(ContexteCMetier ContexteCMetier)
                : base(new TArticle.Ref_Article(), ContexteCMetier)
            {
            }
            /// <summary>
            /// Creates rows with the collection's own parent, descriptor and context, so new rows
            /// share the settings of the collection.
            /// </summary>
            public override TClassTable NewClassTable()
            {
                return new TArticle(_Parent, _RefTable, _ContexteCMetier);
            }
        }
        #endregion

        #region Ref_LibTaille
        /// <summary>
        /// Size-label descriptor over libtaille. The alias lets the same table appear as libtaille
        /// under an article and as taille under a size grid. Only the key, label, order and grid
        /// number are writable.
        /// </summary>
        class Ref_LibTaille : TRefTable
		{
			public Ref_LibTaille(string Alias)
                : base("libtaille", Alias)
			{
				TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
					e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                    e.Parent.Comportement.Force(TypeRW.Ecriture,
                                                            "no_libtaille",
                                                            "libelle",
                                                            "ordre",
                                                            "no_grille_taille");
				};
			}
		}
        #endregion

        #region Ref_DispoTaille
        /// <summary>
        /// Descriptor over dispotaille with Ecriture mode and no construction step; it only serves
        /// as a child collection of Ref_Critmod.
        /// </summary>
        class Ref_DispoTaille : TRefTable
        {
            public Ref_DispoTaille()
                : base("dispotaille")
            {
                TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                };
            }
        }
        #endregion

        #region Ref_Critmod
        /// <summary>
        /// Descriptor of a model/criteria combination. It attaches one row for each of the four
        /// niveau tables, plus collections of articles and size availabilities, and opens only its
        /// key and reference columns to writing.
        /// </summary>
        class Ref_Critmod : TRefTable
		{
			public Ref_Critmod()
                : base("critmod")
			{
				TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
					// The four single children are named niveau1 to niveau4 by Ref_Niveau;
					// MvtPrixTra.Niveau1 to Niveau4 read their libelle through these names.
					new TClassTable(e.Parent, new Ref_Niveau(1));
					new TClassTable(e.Parent, new Ref_Niveau(2));
					new TClassTable(e.Parent, new Ref_Niveau(3));
					new TClassTable(e.Parent, new Ref_Niveau(4));
					new TClassTables(e.Parent, new Ref_Article());
					new TClassTables(e.Parent, new Ref_DispoTaille());
					e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                    e.Parent.Comportement.Force(TypeRW.Ecriture,
                                                                "no_critmod",
                                                                "no_modele",
                                                                "pm",
                                                                "no_niveau1",
                                                                "no_niveau2",
                                                                "no_niveau3",
                                                                "no_niveau4",
                                                                "t_dispo");
				};
			}
		}
        #endregion

        #region Ref_Niveau
        /// <summary>
        /// Descriptor for one classification level; the number picks both the table and its key.
        /// For example x = 3 maps to table niveau3 with writable columns no_niveau3 and libelle.
        /// </summary>
        class Ref_Niveau : TRefTable
		{
            int _X;
			public Ref_Niveau(int x)
                : base("niveau" + x.ToString())
			{
                _X = x;
				TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
					e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                    e.Parent.Comportement.Force(TypeRW.Ecriture, "no_niveau" + x.ToString(), "libelle");
				};
			}
		}
        #endregion

        #region Ref_Modele
        /// <summary>
        /// Descriptor of a model. It owns a collection of criteria rows and a single size-grid row,
        /// and only the key and the size/unit settings are writable.
        /// </summary>
        class Ref_Modele : TRefTable
		{
			public Ref_Modele()
                : base("modele")
			{
				TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
					new TClassTables(e.Parent, new Ref_Critmod());
					new TClassTable(e.Parent, new Ref_Grille_taille());
					e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                    e.Parent.Comportement.Force(TypeRW.Ecriture,
                                                                "no_modele",
                                                                "tailleenvente",
                                                                "tailleenachat",
                                                                "unite");
				};
			}
		}
        #endregion

        #region Ref_Grille_taille
        /// <summary>
        /// Descriptor of a size grid, holding a collection of size labels under the alias taille.
        /// Only no_grille_taille is writable.
        /// </summary>
        class Ref_Grille_taille : TRefTable
		{
			public Ref_Grille_taille()
                : base("grille_taille")
			{
				TypeRW = TypeRW.Ecriture;
                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
					new TClassTables(e.Parent, new Ref_LibTaille("taille"));
					e.Parent.Comportement.ForceAll(TypeRW.Lecture);
                    e.Parent.Comportement.Force(TypeRW.Ecriture, "no_grille_taille");
				};
			}
		}
		#endregion

        #region InfomagasinLien
        /// <summary>
        /// Pairs two store-movement rows, held as E and R.
        /// </summary>
        class InfomagasinLien
        {
            public TClassTable MvtMagasinE;
            public TClassTable MvtMagasinR;
        }
        #endregion

		#region EventArgData
		/// <summary>
		/// Event argument that carries an untyped payload together with an integer type code chosen
		/// by the sender.
		/// </summary>
		public class EventArgData : EventArgs
		{
			public object Data;
			public int Type;
            public EventArgData()
            {
            }
			public EventArgData(int Type, object Data)
			{
				this.Type = Type;
				this.Data = Data;
			}
		}
        #endregion

        #region CodeQte
        /// <summary>
        /// Ligne de code mvt avec quantité
        /// </summary>
        public class CodeQte
		{
            /// <summary>
            /// Quantité
            /// </summary>
            public int Qte = 0;
            /// <summary>
            /// Code
            /// </summary>
            public string Code = "";

            /// <summary>
            /// Constructeur
            /// </summary>
            public CodeQte()
            {
            }

            /// <summary>
            /// Constructeur avec les variables
            /// </summary>
            /// <param name="code">Code</param>
            /// <param name="qte">Quantité</param>
            public CodeQte(string code, int qte)
			{
				// Negative quantities are clamped, so new CodeQte("X", -3) holds Qte 0. The
				// parameterless constructor skips this and keeps the field initializers.
				Code = code;
				Qte = qte;
				if (Qte < 0)
					Qte = 0;
			}
		}
		#endregion

        #region InfoTra
        /// <summary>
        /// Immutable description of one transfer entry: criteria, size, line, the stores involved,
        /// ordered and moved quantities, and purchase coefficient. Only flag, ReelQteM and
        /// DateValeur can change after construction, and the link list's contents can still grow.
        /// </summary>
        internal class InfoTra
		{
			public readonly int Qte_d;
			public readonly int Qte_m;
			public readonly int Ordre;
			public readonly long No_Critmod;
			public readonly long No_Tracode;
			public readonly long No_LibTaille;
			public readonly long No_MvtLig;
			public readonly long No_MagasinE;
            public readonly long No_MagasinR;
            public readonly long No_MagasinRep;
            public readonly long No_Collection;
            /// <summary>
            /// The single constructor always assigns Coef_Pa, so this initializer value is replaced
            /// every time.
            /// </summary>
            public readonly decimal Coef_Pa = CstSql.cstCdecimal_1;
            public Nullable<DateTime> DateValeur;
			public int flag;
            public readonly List<MagicField> No_MvtMagasinsLien = new List<MagicField>();
			public int ReelQteM;

			public InfoTra(long no_critmod, long no_magasinE, long no_magasinR, int Ordre, int qte_d, int qte_m, long no_tracode, long No_LibTaille, long No_MvtLig, long No_MagasinRep, decimal Coef_Pa,long No_Collection = 0, Nullable<DateTime> DateValeur = null, Nullable<long> No_MvtMagasin = null)
			{
				Qte_d = qte_d;
				Qte_m = qte_m;
				this.Ordre = Ordre;
				No_Critmod = no_critmod;
				No_MagasinE = no_magasinE;
				No_MagasinR = no_magasinR;
				No_Tracode = no_tracode;
				this.No_LibTaille = No_LibTaille;
				this.No_MvtLig = No_MvtLig;
                this.No_MagasinRep = No_MagasinRep;
                this.Coef_Pa = Coef_Pa;
                this.No_Collection = No_Collection;
                this.DateValeur = DateValeur;
                // When a store-movement number is given, it is recorded as the first link in
                // No_MvtMagasinsLien; otherwise the list starts empty.
                if (No_MvtMagasin != null)
                {
                    No_MvtMagasinsLien.Add(new MagicField("no_mvtmagasin", (long)No_MvtMagasin));
                }
            }
            /// <summary>
            /// Returns Qte_d; Qte_m is not used here.
            /// </summary>
            public int Qte()
            {
                return this.Qte_d;
            }
        }
        #endregion

        #region SortCreateMvtMagasin
        /// <summary>
        /// Orders store-movement rows for creation. Ranks come first: rows kept unchanged (0), then
        /// new rows (1), then rows to delete (2). Within a rank, higher movement type values come
        /// first, then stores follow their OrderMagasin from the store dictionary.
        /// </summary>
        class SortCreateMvtMagasin : IComparer<TClassTable>
        {
            MetierMvt _MetietMvt;

            #region Compare
            public int Compare(TClassTable x, TClassTable y)
            {
                // Example: x to delete and y existing gives a = 2, b = 0, so the result is
                // positive and x sorts after y.
                int a = x.A_Supprimer ? 2 : (x.IsCreation ? 1 : 0);
                int b = y.A_Supprimer ? 2 : (y.IsCreation ? 1 : 0);
                if (a == b)
                {
                    TypeRealMvt Type_a = _MetietMvt.GetMvtMagasinsTypeEnt(x.MagicNumber);
                    TypeRealMvt Type_b = _MetietMvt.GetMvtMagasinsTypeEnt(y.MagicNumber);
                    if (Type_a == Type_b)
                    {
                        // For ReceptionStock the store compared first is no_magasinlien, and for
                        // other types it is no_magasin. When those are equal, the other column
                        // decides.
                        string nom_no_magasin = "no_magasin";
                        if (Type_a == TypeRealMvt.ReceptionStock)
                        {
                            nom_no_magasin = "no_magasinlien";
                        }
                        // A null store number is read as -1 before the OrderMagasin lookup.
                        long No_Magasin_a = x[nom_no_magasin] == null ? -1 : (long)x[nom_no_magasin];
                        long No_Magasin_b = y[nom_no_magasin] == null ? -1 : (long)y[nom_no_magasin];
                        if (No_Magasin_a == No_Magasin_b)
                        {
                            nom_no_magasin = "no_magasinlien";
                            if (Type_a == TypeRealMvt.ReceptionStock)
                            {
                                nom_no_magasin = "no_magasin";
                            }
                            No_Magasin_a = x[nom_no_magasin] == null ? -1 : (long)x[nom_no_magasin];
                            No_Magasin_b = y[nom_no_magasin] == null ? -1 : (long)y[nom_no_magasin];
                            if (No_Magasin_a == No_Magasin_b)
                            {
                                return 0;
                            }
                            else
                            {
                                return _MetietMvt._DicNomMagasins[No_Magasin_a].OrderMagasin.CompareTo(_MetietMvt._DicNomMagasins[No_Magasin_b].OrderMagasin);
                            }
                        }
                        else
                        {
                            return _MetietMvt._DicNomMagasins[No_Magasin_a].OrderMagasin.CompareTo(_MetietMvt._DicNomMagasins[No_Magasin_b].OrderMagasin);
                        }
                    }
                    else
                    {
                        // The sign is reversed, so the higher TypeRealMvt value sorts first.
                        return -((int)Type_a).CompareTo((int)Type_b);
                    }
                }
                else
                {
                    return a.CompareTo(b);
                }
            }
            #endregion

            /// <summary>
            /// Constructeur
            /// </summary>
            /// <param name="MetietMvt">Machine à état</param>
            public SortCreateMvtMagasin(MetierMvt MetietMvt)
            {
                _MetietMvt = MetietMvt;
            }
        }
        #endregion

		#region MAJCBErreur
		/// <summary>
		/// Barcode error record: the EAN, its message and an optional error reference.
		/// </summary>
		public class MAJCBErreur
		{
			public string ean;
			public string erreur;
            public RefErreur refErreur;
            public MAJCBErreur(string ean, string erreur, RefErreur refErreur = null)
			{
				this.ean = ean;
				this.erreur = erreur;
				this.refErreur = refErreur;
			}
		}
        #endregion

        #region EnteteInfo
        /// <summary>
        /// Header summary: collection label, header code and store-movement number.
        /// </summary>
        class EnteteInfo
		{
			public string LibelleCollection = "";
			public long Code_Ent, No_MvtMagasin;
			
			public EnteteInfo(string LibelleCollection, long Code_Ent, long No_MvtMagasin)
			{
				this.LibelleCollection = LibelleCollection;
				this.Code_Ent = Code_Ent;
				this.No_MvtMagasin = No_MvtMagasin;
			}
		}
        #endregion

        #region MvtPrixTra
        public partial class MvtPrixTra : IMetierData
        {
            /// <summary>
            /// Shared state read by every property below. _No_Magasin is the store this price line
            /// shows, _NoMagasinEmetteur the emitting store (boxed, and unboxed as long), _Sens the
            /// movement direction, _CritMod the criteria row, and _MvtTaille the size, which may be
            /// null.
            /// </summary>
            MetierMvt _MetierMvt;
            MvtTaille _MvtTaille;
            long _No_Magasin;
            object _NoMagasinEmetteur;
            TClassTable _CritMod;
            int _Sens;
            #region PVMagE
            /// <summary>
            /// Sale price on the emitting side. For internal orders, stock emissions and stock
            /// receptions, it reads the emitter's detail row toward this store with the direction
            /// reversed; for other types it reads this store's own row. A missing pvht gives 0,
            /// except when the row exists and both stores are the same, in which case paht is
            /// returned.
            /// </summary>
            public decimal PVMagE
            {
                get
                {
                    TClassTable MvtDet=null;

                    switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                    {
                        case TypeRealMvt.CommandeInterne:
                        case TypeRealMvt.EmissionStock:
                        case TypeRealMvt.ReceptionStock:
                            MvtDet = _GetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, -_Sens);
                            break;

                        default:
                            MvtDet = _GetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens);
                            break;
                    }                    
                    if (MvtDet == null || MvtDet["pvht"] == null)
                    {
                        if (MvtDet != null && (long)_NoMagasinEmetteur == _No_Magasin)
                        {
                            return (decimal)MvtDet["paht"];
                        }
                        return CstSql.cstCdecimal_0;
                    }
                    return (decimal)MvtDet["pvht"];
                }
                set
                {
                    switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                    {
                        case TypeRealMvt.CommandeInterne:
                        case TypeRealMvt.EmissionStock:
                        case TypeRealMvt.ReceptionStock:
                            // For the three inter-store types, the emitter's HT sale price is
                            // written only when the stores differ, and its TTC price is set to
                            // null in the same step. This store's purchase price always takes the
                            // same value, passed with the currency numbers of this store and then
                            // the emitter.
                            if ((long)_NoMagasinEmetteur != _No_Magasin)
                            {
                                _SetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, -_Sens, "pvht", value, 0, 0);
                                _SetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, -_Sens, "pvttc", null, 0, 0);
                            }
                            _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "paht", value, _MetierMvt._DicNomMagasins[_No_Magasin].No_Monnaies, _MetierMvt._DicNomMagasins[(long)_NoMagasinEmetteur].No_Monnaies);
                            break;

                        default:
                            // For other types, this store's HT sale price is written and its TTC
                            // price is set to null.
                            _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "pvht", value, 0, 0);
                            _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "pvttc", null, 0, 0);
                            break;
                    }                    
                }
            }
            #endregion

            #region IsSaisieQte
            /// <summary>
            /// True when a detail row exists for the same store/direction pair that PVMagE uses, so
            /// quantity entry is only offered where a price row exists.
            /// </summary>
            public bool IsSaisieQte
            {
                get
                {
                    TClassTable MvtDet = null;

                    switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                    {
                        case TypeRealMvt.CommandeInterne:
                        case TypeRealMvt.EmissionStock:
                        case TypeRealMvt.ReceptionStock:
                            MvtDet = _GetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, -_Sens);
                            break;

                        default:
                            MvtDet = _GetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens);
                            break;
                    }                    
                    return MvtDet != null;
                }
            }
            #endregion

            #region PAMagR
            /// <summary>
            /// Purchase price. For internal orders it comes from the emitter's row with the same
            /// direction (not reversed, unlike PVMagE); otherwise from this store's row. A missing
            /// row or null paht gives 0.
            /// </summary>
            public decimal PAMagR
            {
                get
                {
                    TClassTable MvtDet = null;
                    if (_MetierMvt.GetMvtEntTypeEntConfiguration() == TypeRealMvt.CommandeInterne)
                    {
                        MvtDet = _GetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, _Sens);
                    }
                    else
                    {
                        MvtDet = _GetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens);
                    }
                    if (MvtDet == null || MvtDet["paht"] == null)
                        return CstSql.cstCdecimal_0;
                    return (decimal)MvtDet["paht"];
                }
                set
                {
                    // For stock emissions and receptions, the value is this store's purchase price
                    // and also the emitter's HT sale price toward this store, with currency
                    // numbers in emitter-then-receiver order; the emitter's TTC price is set to
                    // null.
                    switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                    {
                        case TypeRealMvt.CommandeInterne:
                            _SetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, _Sens, "paht", value, 0, 0);
                            break;

                        case TypeRealMvt.EmissionStock:
                        case TypeRealMvt.ReceptionStock:
                            _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "paht", value, 0, 0);
                            _SetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, -_Sens, "pvht", value, _MetierMvt._DicNomMagasins[(long)_NoMagasinEmetteur].No_Monnaies, _MetierMvt._DicNomMagasins[_No_Magasin].No_Monnaies);
                            _SetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, -_Sens, "pvttc", null, 0, 0);
                            break;

                        default:
                            _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "paht", value, 0, 0);
                            break;
                    }                    
                }
            }
            #endregion

            #region PvBoutiqueR
            /// <summary>
            /// TTC shop price, always taken from this store's own detail row whatever the movement
            /// type; 0 when the row or the value is missing.
            /// </summary>
            public decimal PvBoutiqueR
            {
                get
                {
                    TClassTable MvtDet = _GetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens);
                    if (MvtDet == null || MvtDet["pvttc"] == null)
                        return CstSql.cstCdecimal_0;
                    return (decimal)MvtDet["pvttc"];
                }
                set
                {
                    _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "pvttc", value, 0, 0);
                }
            }
            #endregion

            #region PvBoutiqueHT
            /// <summary>
            /// HT shop price. The getter and setter use the same row choice as PAMagR: the
            /// emitter's row for internal orders, this store's row otherwise.
            /// </summary>
            public decimal PvBoutiqueHT
            {
                get
                {
                    TClassTable MvtDet = null;
                    if (_MetierMvt.GetMvtEntTypeEntConfiguration() == TypeRealMvt.CommandeInterne)
                    {
                        MvtDet = _GetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, _Sens);
                    }
                    else
                    {
                        MvtDet = _GetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens);
                    }
                    if (MvtDet == null || MvtDet["pvht"] == null)
                        return CstSql.cstCdecimal_0;
                    return (decimal)MvtDet["pvht"];
                }
                set
                {
                    if (_MetierMvt.GetMvtEntTypeEntConfiguration() == TypeRealMvt.CommandeInterne)
                        _SetMvtDet((long)_NoMagasinEmetteur, _No_Magasin, _Sens, "pvht", value, 0, 0);
                    else
                        _SetMvtDet(_No_Magasin, _NoMagasinEmetteur, _Sens, "pvht", value, 0, 0);
                }
            }
            #endregion

            #region SymboleR
            /// <summary>
            /// Currency symbol on the receiving side: the emitter's for internal orders, this
            /// store's otherwise.
            /// </summary>
            public string SymboleR
            {
                get
                {
                    if (_MetierMvt.GetMvtEntTypeEntConfiguration() == TypeRealMvt.CommandeInterne)
                    {
                        return _MetierMvt._DicNomMagasins[(long)_NoMagasinEmetteur].Symbole;
                    }
                    else
                    {
                        return _MetierMvt._DicNomMagasins[_No_Magasin].Symbole;
                    }
                }
            }
            #endregion

            #region SymboleE
            /// <summary>
            /// Currency symbol on the emitting side: the emitter's for the three inter-store types,
            /// this store's otherwise.
            /// </summary>
            public string SymboleE
            {
                get
                {
                    switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                    {
                        case TypeRealMvt.CommandeInterne:
                        case TypeRealMvt.EmissionStock:
                        case TypeRealMvt.ReceptionStock:
                            return _MetierMvt._DicNomMagasins[(long)_NoMagasinEmetteur].Symbole;

                        default:
                            return _MetierMvt._DicNomMagasins[_No_Magasin].Symbole;
                    }
                }
            }
            #endregion

            #region Niveau1
            /// <summary>
            /// Labels come from the niveau1 to niveau4 rows that Ref_Critmod attaches under the
            /// criteria row.
            /// </summary>
            public string Niveau1
            {
                get
                {
                    return (string)_CritMod.GetTable("niveau1")["libelle"];
                }
            }
            #endregion

            #region Niveau2
            public string Niveau2
            {
                get
                {
                    return (string)_CritMod.GetTable("niveau2")["libelle"];
                }
            }
            #endregion

            #region Niveau3
            public string Niveau3
            {
                get
                {
                    return (string)_CritMod.GetTable("niveau3")["libelle"];
                }
            }
            #endregion

            #region Niveau4
            public string Niveau4
            {
                get
                {
                    return (string)_CritMod.GetTable("niveau4")["libelle"];
                }
            }
            #endregion

            #region NomMagasin
            /// <summary>
            /// Store name as stored in the store dictionary entry, returned as an object array.
            /// </summary>
            public object[] NomMagasin
            {
                get
                {
                    return _MetierMvt._DicNomMagasins[_No_Magasin].Nom;
                }
            }
            #endregion

            #region Taille
            /// <summary>
            /// An empty string when no size is attached.
            /// </summary>
            public string Taille
            {
                get
                {
                    if (_MvtTaille == null)
                    {
                        return "";
                    }
                    return _MvtTaille.libTaille;
                }
            }
            #endregion

            #region PosTaille
            /// <summary>
            /// Size position, 0 when no size is attached.
            /// </summary>
            public int PosTaille
            {
                get
                {
                    if (_MvtTaille == null)
                    {
                        return 0;
                    }
                    return _MvtTaille.Ordre;
                }
            }
            #endregion

            #region CoefMult
            /// <summary>
            /// TTC multiplier: shop price over purchase price, rounded to 2 decimals, or 0 when the
            /// purchase price is 0. Example: purchase 20 and TTC 50 give 2.50.
            /// </summary>
            public decimal CoefMult
            {
                get
                {
                    decimal pamag = PAMagR;
                    if (pamag == CstSql.cstCdecimal_0)
                        return CstSql.cstCdecimal_0;
                    return Math.Round(PvBoutiqueR / pamag, 2);
                }
                set
                {
                    // A write only happens when the value differs from the current rounded
                    // coefficient. Example: purchase 3 and TTC 10 show 3.33, and writing 3.33 back
                    // leaves TTC at 10 instead of 9.99. A new value sets TTC to purchase times
                    // value, unrounded.
                    if (value != (PAMagR == CstSql.cstCdecimal_0 ? CstSql.cstCdecimal_0 : Math.Round(PvBoutiqueR / PAMagR, 2)))
                    {
                        PvBoutiqueR = PAMagR * value;
                    }
                }
            }
            #endregion

            #region CoefMultHT
            /// <summary>
            /// Same as CoefMult, but computed on the HT shop price: HT over purchase price, rounded
            /// to 2 decimals, 0 when the purchase price is 0.
            /// </summary>
            public decimal CoefMultHT
            {
                get
                {
                    decimal pamag = PAMagR;
                    if (pamag == CstSql.cstCdecimal_0)
                        return CstSql.cstCdecimal_0;
                    return Math.Round(PvBoutiqueHT / pamag, 2);
                }
                set
                {
                    // Same guard as CoefMult: an unchanged rounded coefficient leaves the HT price
                    // untouched. Otherwise HT becomes purchase times value; with a zero purchase
                    // price any non-zero value writes 0.
                    if (value != (PAMagR == CstSql.cstCdecimal_0 ? CstSql.cstCdecimal_0 : Math.Round(PvBoutiqueHT / PAMagR, 2)))
                    {
                        PvBoutiqueHT = PAMagR * value;
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
