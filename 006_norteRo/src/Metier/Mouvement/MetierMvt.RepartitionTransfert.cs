/*
 * Fills the per-size quantities of a transfer line and provides helpers to list and sort such
 * lines. Each Set method except SetSupresssionAll does nothing on a line that is not Modifiable;
 * the others compute a quantity for every size from 1 to the local maximum, often from the
 * emitter's start or end stock rows given to the constructor, and write it through SetQuantite.
 * Distribution by percentage or by fixed total goes through SetStock, which truncates each share
 * and hands out the missing units by largest remainder. ListMvtTransfert keeps only lines matching
 * a type mask, and the two comparers order store numbers or lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using Variant = System.String;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierMvt : CMetier, IOptionOArondi
	{
		public partial class MvtTransfert : IMetierData
		{
			#region Enums

			#region TypeLigneAffiche Enum

			/// <summary>
			/// Each member is a distinct bit, so values combine into a mask such as Cde | Stock =
			/// 0x11 for ListMvtTransfert.
			/// </summary>
			[Flags]
			public enum TypeLigneAffiche
			{
				Cde = 1,
				QciM = 2,
				Liv = 4,
				Vte = 8,
				Stock = 0x10,
				Demande = 0x20,
				StockFin = 0x40,
				QteStockFinAttente = 0x80,
				QteReste = 0x100,
				QtCde = 0x200,
				QtMvt = 0x400,
				QtA = 0x800,
				QtMvtCde = 0x1000,
				QtTotalCdeTra = 0x2000,
				QtTotalCdeTraRes = 0x4000,
				QtCdeTra = 0x8000,
				QtCdeTraRes = 0x10000,
				DemandeMagUnique = 0x20000,
				PerfVte = 0x40000
			}

			#endregion

			#endregion

			#region class QteReparti

			/// <summary>
			/// Working record for one size during a distribution: Post is the size position, QteRef
			/// the exact share, QteReel its truncated integer part and RestQteRef the fraction
			/// left, used to rank sizes for extra units.
			/// </summary>
			private class QteReparti
			{
				public int Post;
				public int QteEmetteur;
				public int QteEmetteurRestant;

				public decimal QteRef;
				public int QteReel;
				public decimal RestQteRef;
			}

			#endregion

			#region private methodes


			/// <summary>
			/// Does nothing once _MagicLigRecep is set. With a receiving store it creates a
			/// paired send/receive transfer line, otherwise a single line.
			/// </summary>
			void _Ligne(MagicNumber MagasinEmetteur, MagicNumber MagasinRecepteur = null)
			{
				if (_MagicLigRecep == null)
				{
					if (MagasinRecepteur != null)
						_MetierMvt.AddLigneTransFert(MagasinEmetteur, MagasinRecepteur, _CritMod.MagicNumber, out _MagicLigEmis, out _MagicLigRecep);
					else
						_MagicLigRecep = _MetierMvt.AddLigne(MagasinEmetteur, _CritMod.MagicNumber);
				}
			}



			#endregion

			#region public methodes

			public void SetStockRestant(ContexteMetier ContexteMetier)
			{
				if (Modifiable)
				{
					// Each size becomes the emitter's end stock plus what the line already holds,
					// e.g. end stock 2 and line quantity 3 give 5.
					for (int i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
						SetQuantite(ContexteMetier, i, _StockFinEmetteur.GetQuantite(i) + GetQuantite(i));
				}
			}

			public void SetResteEnCde(ContexteMetier ContexteMetier)
			{
				if (Modifiable)
				{
					// Adds the remaining ordered quantity read from the QtCdeTraRes row to what
					// the line already holds.
					for (int i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
					{
						bool Trouver = false;
						SetQuantite(ContexteMetier, i, GetQuantite(i, TypeLigneAffiche.QtCdeTraRes, ref Trouver)
											 + GetQuantite(i));
					}
				}
			}

			public void SetSuppression(ContexteMetier ContexteMetier)
			{
				if (Modifiable)
				{
					for (int i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
						if (GetQuantite(i) > 0)
							SetQuantite(ContexteMetier, i, 0);
				}
			}
			public void SetSupresssionAll()
			{
				// Unlike the other Set methods this one does not check Modifiable.
				Metier.SupresssionAll();
			}
			/// <summary>
			///  Remplis la grille avec les quantites ordonnées
			/// </summary>
			public void SetQuantites(ContexteMetier ContexteMetier, List<int> Liste)
			{
				if (Modifiable && Liste != null)
				{
					for (int i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
					{
						// List index i-1 feeds size i; sizes past the end of the list keep their
						// value, and list items past the maximum size are ignored.
						if (i > Liste.Count)
							break;
						SetQuantite(ContexteMetier, i, Liste[i - 1]);
					}
				}
			}


			/// <summary>
			/// Pour répartir les qtés du stock en pourcentage
			/// </summary>		
			public void SetStockPourcentage(ContexteMetier ContexteMetier,
									  decimal p100)
			{
				if (Modifiable)
				{
					var QteTotalePourDistrib = 0;
					var ListeDistri = new List<QteReparti>();

					for (var i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
					{
						var QteEmetteur = _StockDebutEmetteur.GetQuantite(i);
						QteTotalePourDistrib += QteEmetteur;
						if (QteEmetteur != 0)
						{
							var Distri = new QteReparti();
							Distri.QteEmetteur = QteEmetteur;
							Distri.Post = i;
							ListeDistri.Add(Distri);
						}
					}
					if (QteTotalePourDistrib == 0)
						return;
					// The target is the emitter's total stock times p100, truncated toward zero,
					// e.g. 10 units at 0.35 give 3.
					var QteTotal = (int)(QteTotalePourDistrib * p100);
					SetStock(ContexteMetier, ListeDistri, QteTotal, p100);
				}
			}

			/// <summary>
			/// Pour répartir les qtés du stock en quantité fixe
			/// </summary>		
			public void SetStockQuantite(ContexteMetier ContexteMetier,
									  int QteTotal)
			{
				if (Modifiable)
				{
					var QteTotalePourDistrib = 0;
					var ListeDistri = new List<QteReparti>();

					for (var i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
					{
						int QteEmetteur = _StockDebutEmetteur.GetQuantite(i);
						bool ATrouver = false;
						// The emitter's end stock plus what this line already sends becomes the
						// cap used when SetStock hands out extra units.
						var QteEmetteurRestant = _StockDebutEmetteur.GetQuantite(i, TypeLigneAffiche.StockFin, ref ATrouver);
						QteTotalePourDistrib += QteEmetteur;
						if (QteEmetteur != 0)
						{
							var Distri = new QteReparti();
							Distri.QteEmetteur = QteEmetteur;
							Distri.QteEmetteurRestant = QteEmetteurRestant + GetQuantite(i);
							Distri.Post = i;
							ListeDistri.Add(Distri);
						}
					}
					if (QteTotalePourDistrib == 0)
						return;

					var P100 = (decimal)QteTotal / (decimal)QteTotalePourDistrib;
					SetStock(ContexteMetier, ListeDistri, QteTotal, P100);
				}
			}

			private void SetStock(ContexteMetier ContexteMetier,
									List<QteReparti> list,
									int QteTotal,
									decimal P100)
			{
				var QteTotaleDistri = 0;
				foreach (var Distri in list)
				{
					// Worked case with ratio 5 / 10 = 0.5 and stocks 3, 5, 2: shares 1.5, 2.5, 1.0
					// truncate to 1, 2, 1, total 4, with remainders 0.5, 0.5, 0.
					Distri.QteRef = Distri.QteEmetteur * P100;
					Distri.QteReel = (int)Math.Truncate(Distri.QteRef);
					Distri.RestQteRef = Distri.QteRef - Distri.QteReel;

					QteTotaleDistri += Distri.QteReel;
				}
				if (QteTotaleDistri < QteTotal)
				{
					// Largest remainder first, ties to the size with more stock left; in the case
					// above sizes 1 and 2 lead, and the first whose cap exceeds its current value
					// gets the fifth unit.
					list.Sort(
							 (x, y) =>
							 {
								 var c = -x.RestQteRef.CompareTo(y.RestQteRef);
								 if (c == 0)
									 c = -x.QteEmetteurRestant.CompareTo(y.QteEmetteurRestant);
								 return c;
							 });
					foreach (var Distri in list)
					{
						// A size never goes above its cap, so the loop can end below the target
						// when too little stock is left.
						if (Distri.QteEmetteurRestant > Distri.QteReel)
						{
							Distri.QteReel++;
							QteTotaleDistri++;
						}
						if (QteTotaleDistri >= QteTotal)
							break;
					}
				}
				/// On affecte les qtés calculées aux qtés envoyées.
				for (var i = 1; i <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
					SetQuantite(ContexteMetier, i, 0);
				// Sizes absent from the list were zeroed by the loop above and stay at 0; each
				// listed size now gets its computed quantity.
				foreach (var Distri in list)
					SetQuantite(ContexteMetier, Distri.Post, Distri.QteReel);
			}

			#endregion

			#region Constructeur

			internal MvtTransfert(MetierMvt MetierMvt,
							  TypeLigneAffiche Type,
							  long No_Magasin,
							  TClassTable CritMod,
							  int Sens,
							  long? No_MagasinLien = null,
							  bool Modifiable = false,
							  MvtTransfert StockDebutEmetteur = null,
							  MvtTransfert StockFinEmetteur = null)
			{
				// StockDebutEmetteur and StockFinEmetteur default to null, yet SetStockRestant,
				// SetStockPourcentage and SetStockQuantite read them on a modifiable line, so such
				// a line needs them.
				this._MetierMvt = MetierMvt;
				this._Type = Type;
				this._No_Magasin = No_Magasin;
				this._No_MagasinLien = No_MagasinLien;
				this._CritMod = CritMod;
				this.Modifiable = Modifiable;
				this._Sens = Sens;
				_StockFinEmetteur = StockFinEmetteur;
				_StockDebutEmetteur = StockDebutEmetteur;
			}

			#endregion
		}

		#region class ListMvtTransfert

		class ListMvtTransfert : List<MvtTransfert>
		{
			private readonly MvtTransfert.TypeLigneAffiche _TypeLigne;
			public ListMvtTransfert(MvtTransfert.TypeLigneAffiche TypeLigne)
			{
				_TypeLigne = TypeLigne;
			}

			/// <summary>
			/// Declared without override, this Add hides List&lt;T&gt;.Add, so the filter applies
			/// only through a ListMvtTransfert reference; a line is kept only if all its type bits
			/// are in the mask, e.g. mask 0x11 keeps a Stock line (0x10) and drops a Liv line (4).
			/// </summary>
			public void Add(MvtTransfert MvtTransfert)
			{
				if ((_TypeLigne & MvtTransfert.TypeDeLigne) == MvtTransfert.TypeDeLigne)
					base.Add(MvtTransfert);
			}
		}

		#endregion

		#region class _SortSaisie

		class _SortSaisie : IComparer<long>
		{
			private MetierMvt _MetierMvt;
			public _SortSaisie(MetierMvt MetierMvt)
			{
				this._MetierMvt = MetierMvt;
			}


			public int Compare(long x, long y)
			{
				var sx = ProcedureFormatage.PMagasin(_MetierMvt._ParamsValues, null, _MetierMvt._DicNomMagasins[x].Nom);
				var sy = ProcedureFormatage.PMagasin(_MetierMvt._ParamsValues, null, _MetierMvt._DicNomMagasins[y].Nom);

				var cx = _MetierMvt._DicNomMagasins[x].Nom;
				var cy = _MetierMvt._DicNomMagasins[y].Nom;
				// When both raw names start with a digit only that character decides:
				// Convert.ToInt32 on a char returns its character code, '0' to '9' have increasing
				// codes, and equal first digits return 0; otherwise the formatted names are
				// compared as strings.
				if (FormatString.IsNumeric(cx[0].ToString()) && FormatString.IsNumeric(cy[0].ToString()))
				{
					try
					{
						int ix = Convert.ToInt32(cx[0]);
						return ix.CompareTo(Convert.ToInt32(cy[0]));
					}
					catch { }
				}

				return sx.CompareTo(sy);
			}
		}

		#endregion

		#region class _SortSaisieGeneral

		class _SortSaisieGeneral : IComparer<MvtTransfert>
		{
			private MetierMvt _MetierMvt;
			public _SortSaisieGeneral(MetierMvt MetierMvt)
			{
				this._MetierMvt = MetierMvt;
			}

			public int Compare(MvtTransfert mx, MvtTransfert my)
			{
				var x = mx._No_Magasin;
				var y = my._No_Magasin;
				// Lines sort by the store's OrderMagasin, then by the rank _OrdreDeTypeDeTrie
				// gives their line type; a store or type missing from those dictionaries throws.
				var c = _MetierMvt._DicNomMagasins[x].OrderMagasin.CompareTo(_MetierMvt._DicNomMagasins[y].OrderMagasin);
				if (c == 0)
					c = _MetierMvt._OrdreDeTypeDeTrie[mx.TypeDeLigne].CompareTo(_MetierMvt._OrdreDeTypeDeTrie[my.TypeDeLigne]);

				return c;
			}
		}

		#endregion
	}
}
