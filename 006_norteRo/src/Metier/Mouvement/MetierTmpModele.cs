/*
 * Reads and saves one row of the tmpmodele table. The row's id, timestamps and insert group are
 * read-only, and its no_critmod link can be read and written. The constructor is private, so
 * instances come from LoadFromTmpModele, which loads the row matching the given number. Before
 * each save the modification date is stamped, and for a new row the insert date as well.
 */
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using norteRo;
using System;
using System.Collections.Generic;

namespace norteRo.Metier.Mouvement
{
	public class MetierTmpModele : CMetier
	{
		private class Ref_TmpModele : TRefTable
		{
			public Ref_TmpModele()
				: base("tmpmodele")
			{
				base.EvConstruction += delegate(object sender, EventArgsConstruction e)
				{
				};
			}
		}

		private TClassTable _TmpModele;

		public long? NoTmpModele => (long?)_TmpModele["no_tmpmodele"];

		public DateTime? DateInsert => (DateTime?)_TmpModele["dateinsert"];

		public DateTime? DateModification => (DateTime?)_TmpModele["dateModification"];

		public string GroupInsert => (string)_TmpModele["groupinsert"];

		public long? NoCritMod
		{
			get
			{
				return (long?)_TmpModele["no_critmod"];
			}
			set
			{
				_TmpModele["no_critmod"] = value;
			}
		}

		private MetierTmpModele()
		{
			base.TransactionClient = false;
			base.RepPriorities = Constantes.RepPriorities.PRIOR_FOND;
			base.EvAvantSauvegarde += delegate(object sender, ContexteMetierEventArgs e)
			{
				// Each stamp reads DateTime.Now separately, so on creation the two dates can
				// differ by a few ticks.
				_TmpModele["dateModification"] = DateTime.Now;
				if (e.Metier.IsCreation())
				{
					_TmpModele["dateinsert"] = DateTime.Now;
				}
			};
		}

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			// Every property reads _TmpModele, which is only set here; until NewClass runs, the
			// properties hit a null field.
			_TmpModele = new TClassTables(Parent, new Ref_TmpModele(), ContexteCMetier);
			return new TClassTable[1] { _TmpModele };
		}

		public static MetierTmpModele LoadFromTmpModele(ContexteMetier Contexte, long No_TmpModele)
		{
			MetierTmpModele metierTmpModele = new MetierTmpModele();
			// The number is written into the where clause as text, for example 42 gives
			// "tmpmodele.no_tmpmodele = 42".
			metierTmpModele.Load(Contexte, new ChampWhere("tmpmodele", $"tmpmodele.no_tmpmodele = {No_TmpModele}", "", ""));
			return metierTmpModele;
		}

		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			// The list is empty, so this object never reports a data check.
			return new List<int>();
		}
	}
}
