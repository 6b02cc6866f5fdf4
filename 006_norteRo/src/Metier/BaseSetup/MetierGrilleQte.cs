/*
 * Loads and edits one grille_qte record and its liste_grille_qte rows, each of which pairs an
 * ordre position with a delivered quantity qt_liv. The number of positions comes from
 * NombreMaxTaille in the IParamsValues given to the constructor. GetListeGrilleQtes fills every
 * position from 1 to that bound, creating rows with qt_liv 0 where none exist, and
 * SetLibTailleOrdre rejects positions outside it. Before saving, the EvAvantSauvegarde handler
 * deletes newly created rows whose qt_liv is null or 0, so positions created only to fill the list
 * are not written. Rows are addressed by their magic number.
 */
namespace norteRo.Metier.BaseSetup
{
    using System;
    using System.Collections.Generic;
	using IOLicence;
	using logger;
	using LoadResources;
	using RepClient;
	using RepCommon;
	using RepGestionBase;
	using RepGestionSQL;
    using RepMetier;
	using Replication = RepGestionBase.Replication;
	using TemplateObjet.ParamsControl;

    public class MetierGrilleQte : CMetier
    {
		/// <summary>
		/// View over one liste_grille_qte row. The getters unbox directly, so a null qt_liv or
		/// ordre makes them throw.
		/// </summary>
		public class ListeGrilleQte : MetierData
		{
			private TClassTable _ListeGrilleQte;
			public Replication.MagicNumber MagicRef { get { return _ListeGrilleQte.MagicNumber; } }
			internal ListeGrilleQte(TClassTable ListeGrilleQte) : base(ListeGrilleQte){ _ListeGrilleQte = ListeGrilleQte; }
			public Int32 Qt_Liv { get { return (Int32)_ListeGrilleQte["qt_liv"]; } set { _ListeGrilleQte["qt_liv"] = value; } }
			public Int32 Ordre { get { return (Int32)_ListeGrilleQte["ordre"]; } set { _ListeGrilleQte["ordre"] = value; } }
		}

		/// <summary>
		/// Its construction handler attaches a TListeGrilleQtes child list to each grille_qte row
		/// and applies TypeRW.Force to the quarantaine field.
		/// </summary>
		private class Ref_GrilleQte : TRefTable
        {
            public Ref_GrilleQte()
               : base("grille_qte")
            {
                EvConstruction += (Object sender, EventArgsConstruction e) =>
                {
                    TClassTables listeGrilleQte = new TListeGrilleQtes(e.Parent);
                    e.Parent.Comportement.Force(TypeRW.Force, "quarantaine");
                };
            }
        }

        private class Ref_ListeGrilleQte : TRefTable
        {
            public Ref_ListeGrilleQte()
               : base("liste_grille_qte")
            {
                EvConstruction += (Object sender, EventArgsConstruction e) =>
                {
                    
                };
            }
        }

        /// <summary>
        /// Child list whose NewClassTable override supplies TListeGrilleQte rows instead of plain
        /// TClassTable rows.
        /// </summary>
        private class TListeGrilleQtes : TClassTables
        {
            public TListeGrilleQtes(TClassTable Parent)
                : base(Parent, new Ref_ListeGrilleQte())
            {

            }

            public override TClassTable NewClassTable()
            {
                return new TListeGrilleQte(this, _Parent, _RefTable, _ContexteCMetier);
            }

        }
        private class TListeGrilleQte : TClassTable
        {
            public TListeGrilleQte(TClassTables ParentList, TClassTable Parent, TRefTable RefTable, ContexteCMetier ContexteCMetier)
                : base(ParentList, Parent, RefTable, ContexteCMetier) { }
            protected override void ConstructionWrite(Replication.Fields Fields, List<Replication.Instruction> EnCours, Int32 Pos, Boolean ErreurStop)
            {
                base.ConstructionWrite(Fields, EnCours, Pos, ErreurStop);
            }
        }

        TClassTable _GrilleQte;
		/// <summary>
		/// Supplies NombreMaxTaille, the number of positions per grid.
		/// </summary>
		private TemplateObjet.ParamsControl.IParamsValues _ParamsValues;

		public MetierGrilleQte(IParamsValues ParamsValues) : base()
        {
            TransactionClient = false;
            RepPriorities = Constantes.RepPriorities.Basse;
			_ParamsValues = ParamsValues;
			EvAvantSauvegarde += (Object sender, ContexteMetierEventArgs e) =>
			{
				foreach (TClassTable item in (TClassTable)_GrilleQte.GetTables("liste_grille_qte"))
				{
					// Only new rows are filtered here; rows already stored are left whatever their
					// quantity.
					if (item.IsCreation)
					{
						if ((item["qt_liv"] != null) && ((int)item["qt_liv"] != 0))
						{
							item.Restore();
						}
						else
						{
							item.Delete();
						}
					}
				}
			};
        }
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _GrilleQte = new TClassTable(Parent, new Ref_GrilleQte(), ContexteCMetier);
            return new TClassTable[] { _GrilleQte };
        }
        
        public long GetGrilleQteNoGrilleQte()
        {
            return (long)_GrilleQte["no_grille_qte"];
        }
        public String GetGrilleQteLibelle()
        {
			// A missing libelle is returned as an empty string, which ListCheckData reports as
			// error 1.
			object r = _GrilleQte["libelle"];
			if (r == null)
			{
				return "";
			} else
			{
				return (String)r;
			}
		}
        
        public Int32 GetListeGrilleQteQtLiv(Replication.MagicNumber MagicListeGrilleQte)
        {
            return (Int32)((TClassTable)_GrilleQte.GetTables("liste_grille_qte"))[MagicListeGrilleQte]["qt_liv"];
        }
		public Int32 GetListeGrilleQteOrdre(Replication.MagicNumber MagicListeGrilleQte)
		{
			// A null ordre is reported as 0.
			object r = ((TClassTable)_GrilleQte.GetTables("liste_grille_qte"))[MagicListeGrilleQte]["ordre"];
			if (r == null)
			{
				return 0;
			} else
			{
				return (int)r;
			}
		}
		public void SetGrilleQteLibelle(String Libelle)
        {
            // Stored trimmed and lower-cased. A null Libelle throws.
            _GrilleQte["libelle"] = Libelle.Trim().ToLower();
        }

        /// <summary>
        /// Writes Qt_Liv into the row identified by the magic number.
        /// </summary>
        public void GetListeGrilleQteQtLiv(Replication.MagicNumber MagicListeGrilleQte, Int32 Qt_Liv)
        {
            ((TClassTable)_GrilleQte.GetTables("liste_grille_qte"))[MagicListeGrilleQte]["qt_liv"] = Qt_Liv;
        }
		public void SetLibTailleOrdre(Replication.MagicNumber MagicListeGrilleQte, Int32 Ordre)
		{
			// Example: with NombreMaxTaille 12, an ordre of 12 is accepted, while 0 or 13 throws
			// UEG_Exception.
			if (Ordre > 0 && Ordre <= _ParamsValues.LocalComportement.NombreMaxTaille)
			{
				((TClassTable)_GrilleQte.GetTables("liste_grille_qte"))[MagicListeGrilleQte]["ordre"] = Ordre;
			}
			else
			{
				throw new logger.UEG_Exception(logger.UEG_Exception.RepErreur.ERR_LIBRE, LoadPack.StringFormat("L'ordre doit être comprise entre 1 et {0}", _ParamsValues.LocalComportement.NombreMaxTaille));
			}
		}
        
        public List<ListeGrilleQte> GetListeGrilleQtes()
        {
            List<ListeGrilleQte> listeGrilleQte = new List<ListeGrilleQte>();
			Dictionary<Int32, TClassTable> list = new Dictionary<Int32, TClassTable>();

			// Keeps the first row seen for each ordre and deletes any later row with the same
			// ordre.
			foreach (TClassTable item in (TClassTable)_GrilleQte.GetTables("liste_grille_qte"))
			{
				if (!list.ContainsKey((Int32)item["ordre"]))
				{
					list.Add((Int32)item["ordre"], item);
				}
				else
				{
					item.Delete();
				}
			}
			TClassTables r = _GrilleQte.GetTables("liste_grille_qte");
			// Example: NombreMaxTaille 4 with stored ordres 1, 2 and 4 creates a row for ordre 3
			// with qt_liv 0, and the result comes back in ordre 1 to 4. Rows whose ordre lies
			// outside that range stay in the table but are not returned.
			for (Int32 i = 1; i <= _ParamsValues.LocalComportement.NombreMaxTaille; i++)
			{
				if (!list.ContainsKey(i))
				{
					TClassTable item = r.AddNewClassTable();
					item["ordre"] = i;
					item["qt_liv"] = 0;
					listeGrilleQte.Add(new ListeGrilleQte(item));
				}
				else
				{
					listeGrilleQte.Add(new ListeGrilleQte(list[i]));
				}
			}

			return listeGrilleQte;
        }

        /// <summary>
        /// The new row has no ordre or qt_liv set, and the save handler deletes it unless a
        /// non-zero qt_liv has been set.
        /// </summary>
        public Replication.MagicNumber AddListeGrilleQte()
        {
            TClassTable table = _GrilleQte.GetTables("liste_grille_qte").AddNewClassTable();
            return table.MagicNumber;
        }
        public void DeleteListeGrilleQte(Replication.MagicNumber MagicListeGrilleQte)
        {
            ((TClassTable)_GrilleQte.GetTables("liste_grille_qte")).Delete(MagicListeGrilleQte);
        }

        public static MetierGrilleQte LoadFroGrilleQte(ContexteMetier Contexte, String No_Grille_Qte)
        {
			MetierGrilleQte retour = new MetierGrilleQte(Contexte.UserParams);
			Int64 noGrilleQte;
			// TryParse leaves noGrilleQte at 0 when the text does not parse, so the load then
			// filters on no_grille_qte = 0.
			Int64.TryParse(No_Grille_Qte, out noGrilleQte);
			retour.Load(Contexte, new ChampWhere("grille_qte",
				String.Format("grille_qte.no_grille_qte = {0}",
					noGrilleQte)));
			return retour;
		}
        [ErreurAttribut(@"1 : Nom de la grille non défini
                         2 : (obsolète) Groupe de grille de tailles non défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
			List<int> checkError = new List<Int32> { };
			// Only error 1 is ever produced, when the libelle is empty.
			if (GetGrilleQteLibelle() == "" || GetGrilleQteLibelle() == null)
				checkError.Add(1);
			return checkError;
        }
    }
}
