/*
 * Maintains a dated top-sales list: one topventeent root record carrying a date, with child
 * topvente rows that hold a description, two info strings and a position. NewClass binds the root
 * table to Ref_TopVenteEnt. That type's construction hook adds the topvente child collection and,
 * when instructions are built, puts a delete on topventeent at their head. LoadFromTopVente fills
 * an instance for one date. The date accessors and AddTopVente all go through _TopVentes, which
 * only NewClass assigns.
 */
using RepMetier;
using RepGestionBase;
using System;
using System.Collections.Generic;
using RepGestionBase.Replication;
using RepCommon;

namespace norteRo.Metier.Autre
{
    public class MetierTopVente : CMetier
    {
        /// <summary>
        /// Root table; stays null until NewClass runs, so every accessor below depends on that
        /// call.
        /// </summary>
        private TClassTable _TopVentes;

		public MetierTopVente()
		{
			TransactionClient = true;
			TailleBlockInstructions = 50;
			JobTypes = Constantes.JobTypes.GestionClientTCP;
			RepPriorities = Constantes.RepPriorities.IHM;
		}

		protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
			_TopVentes = new TClassTable(Parent, new Ref_TopVenteEnt(), ContexteCMetier);
			return new TClassTable[] { _TopVentes };
		}

		public DateTime GetTopVenteEntDate()
		{
			// The unboxing cast throws if the field holds null or a value that is not a DateTime.
			return (DateTime)_TopVentes["date"];
		}

		public MagicNumber AddTopVente(string Description, string Info1, string Info2, int Position)
		{
			TClassTable TopVente = _TopVentes.GetTables("topvente").AddNewClassTable();
			// Texts are trimmed and lower-cased, so " Chaise " is stored as "chaise"; a null
			// argument throws.
			TopVente["description"] = Description.Trim().ToLower();
			TopVente["info1"] = Info1.Trim().ToLower();
			TopVente["info2"] = Info2.Trim().ToLower();
			TopVente["position"] = Position;

			return TopVente.MagicNumber;
		}

		/// <summary>
		/// This overload writes Date into the root's date field.
		/// </summary>
		public void GetTopVenteEntDate(DateTime Date)
		{
			_TopVentes["date"] = Date;
		}

		public static MetierTopVente LoadFromTopVente(ContexteMetier Contexte, DateTime Date)
		{
			MetierTopVente ret = new MetierTopVente();
			// Selects the topventeent rows whose date equals Date, as formatted by
			// StringSQL.FormatSQLDate.
			ret.Load(Contexte, new ChampWhere("topventeent", $"topventeent.date = '{StringSQL.FormatSQLDate(Date)}'", "", ""));
			return ret;
		}

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // No data checks are defined, so the list is always empty.
            return new List<int>();
        }

        #region classes de référence

        class Ref_TopVenteEnt : TRefTable
		{
			public Ref_TopVenteEnt() : base("topventeent")
			{
				EvConstruction += delegate (object sender, EventArgsConstruction e)
				{
					new TClassTables(e.Parent, new Ref_TopVente());
					e.Parent.SetLecture("quarantaine", 0);

					// Inserting at index 0 puts the delete ahead of every instruction already in
					// the list, and the condition true matches every topventeent row.
					e.Parent.EvConstructionInstructions += delegate (object sender2, InstructionsEventArgs e2)
					{
						//S'il existe déjà une popularité, il faut supprimer toutes les lignes de popularité
						e2.Instructions.Insert(0, new InstructionDeleteWithCondition("topventeent", $"true", false));

					};
				};
			}
		}

		class Ref_TopVente : TRefTable
		{
			public Ref_TopVente() : base("topvente")
			{
				EvConstruction += delegate (object sender, EventArgsConstruction e)
				{
					e.Parent.SetLecture("quarantaine", 0);
				};
			}
		}

		#endregion
	}
}
