/*
 * Declares the nested types of the invoice business object. Three private table references bind to
 * the facturelig, ligvtefacture and mvtmagasinfacture tables. Enums describe the invoice kind, the
 * recipient, the billing interval and the billing mode, and two argument holders carry the issuer,
 * the recipient and the numbers of the sale lines or store movements to invoice. The remaining
 * classes are thin wrappers that hold no values of their own: each getter casts a named column
 * straight from its table row, so an empty or differently typed column throws when it is read.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using norteRo;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;
using System;
using System.ComponentModel;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierFacture : CMetier
	{
		private class Ref_FactureLig : TRefTable
		{
			public Ref_FactureLig()
				: base("facturelig")
			{
				base.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
				};
			}
		}

		private class Ref_LigVteFacture : TRefTable
		{
			public Ref_LigVteFacture()
				: base("ligvtefacture")
			{
				base.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
				};
			}
		}

		private class Ref_MvtMagasinFacture : TRefTable
		{
			public Ref_MvtMagasinFacture()
				: base("mvtmagasinfacture")
			{
				base.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
				};
			}
		}

		public enum TypeFacture
		{
			[Description("Ventes au détail")]
			VteDetail,
			[Description("Ventes en gros")]
			VteEnGros,
			[Description("Ventes internes")]
			VteInterne
		}

		public enum TypeRecepteurFacture
		{
			/// <summary>
			/// The Field attached to each recipient type names the column that holds that
			/// recipient's number, for example Famille maps to no_familleclient.
			/// </summary>
			[FieldAttribute("no_membre")]
			[Description("Factures clients")]
			Client,
			[FieldAttribute("no_familleclient")]
			[Description("Factures clubs / familles")]
			Famille,
			[FieldAttribute("no_societe")]
			[Description("Factures société")]
			Societe,
			[FieldAttribute("no_magasin")]
			[Description("Factures magasins")]
			Magasin
		}

		public enum IntervaleFacturation
		{
			[Description("Journalière")]
			Journaliere,
			[Description("Hebdomadaire")]
			Hebdomadaire,
			[Description("Mensuelle")]
			Mensuelle
		}

		public enum ModeFacturationMembre
		{
			[Description("Facturation depuis les sociétés")]
			Societe,
			[Description("Facturation depuis les magasins")]
			Magasin
		}

		public enum ModeFacturationTra
		{
			[Description("Facturation inter-sociétés")]
			Societe,
			[Description("Facturation inter-magasins")]
			Magasin
		}

		public class InfosFacture
		{
			public long NoFacture;

			public TypeRecepteurFacture Type;

			public long NoPaysMag;

			public long NoPaysSoc;

			public long NoEntity;

			public long NoPaysCli;

			public int NbMvtMagasin;

			public string MailCli = "";

			/// <summary>
			/// A sale counts as a transfer only when at least one store movement is attached, so a
			/// zero or negative count returns false.
			/// </summary>
			public bool IsVteTra()
			{
				return NbMvtMagasin > 0;
			}

			/// <summary>
			/// When a store country is set (positive), it is compared with the customer's country;
			/// otherwise the company's country is used. Example: NoPaysMag 0, NoPaysSoc 5,
			/// NoPaysCli 7 gives true, while NoPaysMag 5 and NoPaysCli 5 gives false whatever the
			/// company country is.
			/// </summary>
			public bool International()
			{
				if (NoPaysMag > 0)
				{
					return NoPaysMag != NoPaysCli;
				}
				return NoPaysSoc != NoPaysCli;
			}
		}

		public class FieldAttribute : Attribute
		{
			private string _Field;

			public string Field => _Field;

			public FieldAttribute(string Field)
			{
				_Field = Field;
			}
		}

		public class MetierActionFacture : MetierAction<MetierActionFacture.Ref_Action_Fact>
		{
			public class Ref_Action_Fact : TRefTable
			{
				public Ref_Action_Fact()
					: base("facture")
				{
					base.EvConstruction += delegate(object sender, EventArgsConstruction e)
					{
						// Every column starts as read-write, then no_facture alone is set to TR_R
						// and action alone to TR_W.
						e.Parent.Comportement.ForceAll(TypeRW.TR_RW);
						e.Parent.Comportement.Force(TypeRW.TR_R, "no_facture");
						e.Parent.Comportement.Force(TypeRW.TR_W, "action");
					};
					base.EvAddNewClassTable += delegate(object sender, EventArgsAddNewClassTable e)
					{
						// Champs must be an object array holding the invoice number at index 0 and
						// the action at index 1; any other shape throws on the cast or the index.
						e.ClassTable["no_facture"] = ((object[])e.Champs)[0];
						e.ClassTable["action"] = ((object[])e.Champs)[1];
					};
				}
			}

			/// <summary>
			/// The action object works on one table, built on Ref_Action_Fact and therefore on the
			/// facture table.
			/// </summary>
			protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
			{
				return new TClassTable[1]
				{
					new TClassTables(Parent, new Ref_Action_Fact(), ContexteCMetier)
				};
			}
		}

		public class SaisieFactureArgsDet
		{
			public TypeRecepteurFacture Type;

			public ModeFacturationMembre ModeMembre;

			public long NoEmet;

			public long NoRecept;

			/// <summary>
			/// Nos starts as an empty array, so an instance built with no arguments never holds a
			/// null list.
			/// </summary>
			public string[] Nos = new string[0];

			public SaisieFactureArgsDet()
			{
			}

			public SaisieFactureArgsDet(TypeRecepteurFacture TypeFact, ModeFacturationMembre ModeMembre, long NoEmet, long NoRecept, params string[] NosLigVte)
			{
				Type = TypeFact;
				this.ModeMembre = ModeMembre;
				this.NoEmet = NoEmet;
				this.NoRecept = NoRecept;
				// When the caller passes an array directly, Nos keeps that same array, so later
				// changes to it show through here. When the caller passes no numbers, Nos is an
				// empty array.
				Nos = NosLigVte;
			}
		}

		public class SaisieFactureArgsTra
		{
			public TypeRecepteurFacture Type;

			public ModeFacturationTra ModeTra;

			public long NoEmet;

			public long NoRecept;

			public string[] Nos = new string[0];

			public SaisieFactureArgsTra()
			{
			}

			public SaisieFactureArgsTra(TypeRecepteurFacture TypeFact, ModeFacturationTra ModeTra, long NoEmet, long NoRecept, params string[] NosMvtMag)
			{
				Type = TypeFact;
				this.ModeTra = ModeTra;
				this.NoEmet = NoEmet;
				this.NoRecept = NoRecept;
				Nos = NosMvtMag;
			}
		}

		public class LigVteFacture : MetierData
		{
			private TClassTable _LigVteFacture;

			public long No_LigVte
			{
				get
				{
					// The column is unboxed straight to long, so a null or non-long value throws
					// here.
					return (long)_LigVteFacture["no_ligvte"];
				}
				set
				{
					_LigVteFacture["no_ligvte"] = value;
				}
			}

			public MagicNumber InfoMagicNumberMagasin => _LigVteFacture.MagicNumber;

			internal LigVteFacture(TClassTable LigVteFacture)
				: base(LigVteFacture)
			{
				_LigVteFacture = LigVteFacture;
			}
		}

		public class MvtMagasinFacture : MetierData
		{
			private TClassTable _MvtMagasinFacture;

			public long No_MvtMagasin
			{
				get
				{
					return (long)_MvtMagasinFacture["no_mvtmagasin"];
				}
				set
				{
					_MvtMagasinFacture["no_mvtmagasin"] = value;
				}
			}

			public MagicNumber InfoMagicNumberMagasin => _MvtMagasinFacture.MagicNumber;

			internal MvtMagasinFacture(TClassTable MvtMagasinFacture)
				: base(MvtMagasinFacture)
			{
				_MvtMagasinFacture = MvtMagasinFacture;
			}
		}

		/// <summary>
		/// Every value is read from ParentClassTable on each access. The constructor stores nothing
		/// itself and does not use its MetierFacture argument.
		/// </summary>
		public class TVAFacture : MetierData
		{
			public int Code_Ligne => (int)ParentClassTable["code_ligne"];

			public string CodeTVA => (string)ParentClassTable["code_tva"];

			public decimal Taxe => (decimal)ParentClassTable["taxe1"];

			public decimal PvtHT => (decimal)ParentClassTable["pvtht"];

			public decimal PvtTTC => (decimal)ParentClassTable["pvtttc"];

			public decimal TVA => (decimal)ParentClassTable["tva"];

			public decimal RemiseTTC => (decimal)ParentClassTable["remisettc"];

			public decimal RemiseHT => (decimal)ParentClassTable["remiseht"];

			public decimal RemiseArtTTC => (decimal)ParentClassTable["remiseartttc"];

			public decimal RemiseArtHT => (decimal)ParentClassTable["remiseartht"];

			internal TVAFacture(MetierFacture MetierFacture, TClassTable TVAFacture)
				: base(TVAFacture)
			{
			}
		}
	}
}
