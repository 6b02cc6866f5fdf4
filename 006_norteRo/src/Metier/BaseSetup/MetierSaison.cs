/*
 * Handles one row of the saison table, the product seasons, with a single label field that must
 * not be empty. NewClass wraps the table with quarantaine forced read-only, and LoadFromSaison
 * selects the row by its number. The two nested row shapes carry the same columns and are read
 * through WebConnectItem.LoadAsync on the saison table.
 */
using LoadResources;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL.AutoSql;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using WebServiceCore.SQL;

namespace norteRo.Metier.BaseSetup
{
	public class MetierSaison : CMetier
	{
		#region Static Ref

		private class Ref_Saison : TRefTable
		{
			public Ref_Saison()
				: base("saison")
			{
				EvConstruction +=
				(object sender, EventArgsConstruction e) =>
				{
					e.Parent.Comportement.Force(TypeRW.ReadOnly, "quarantaine");
				};
			}
		}

		#endregion

		private TClassTable _Saison;

		#region Constructeur / Destructeur

		/// <summary>
		/// new MetierSaison() binds to this constructor rather than to the one with an optional
		/// list. It sets the same replication options but passes no plugin list to the base class.
		/// </summary>
		public MetierSaison()
		{
			// Désactive TransactionClient
			TransactionClient = false;

			RepPriorities = Constantes.RepPriorities.Foreground;
		}

		/// <summary>
		/// Used by LoadFromSaison to hand the plugin list to the base class.
		/// </summary>
		public MetierSaison(List<PluginMetier> PluginMetiers = null)
			: base(PluginMetiers)
		{
			// Désactive TransactionClient
			TransactionClient = false;

			RepPriorities = Constantes.RepPriorities.Foreground;
		}

		#endregion

		#region RepPublic - Members

		/// <summary>
		/// Pour charger un objet Métier,
		/// </summary>
		public static MetierSaison LoadFromSaison(ContexteMetier Contexte, string No_Saison, List<PluginMetier> PluginMetiers)
		{
			MetierSaison ret = new MetierSaison(PluginMetiers);

			long noSaison;
			// For No_Saison "7" the condition is saison.no_saison = 7. Text that is not a number
			// gives = NULL, which no row satisfies.
			ret.Load(Contexte, new ChampWhere("saison", "saison.no_saison = " + (long.TryParse(No_Saison, out noSaison) ? noSaison.ToString() : "NULL")));

			return ret;
		}

		#endregion

		#region RepMetier.CMetier

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Saison = new TClassTable(Parent, new Ref_Saison(), ContexteCMetier);

			// !ATTENTION! a besoin pour Register (voir TRefTables)
			return new TClassTable[] { _Saison };
		}

		[ErreurAttribut("1 : Le libellé de la saison est vide")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> ret = new List<int>();

			// An empty string and null both count as a missing label and give code 1.
			if ((GetSaisonLibelle() == "" || GetSaisonLibelle() == null))
			{
				ret.Add(1);
			}

			return ret;
		}
		#endregion

		#region Private - Members

		public string GetSaisonLibelle()
		{
			return (string)_Saison["libelle"];
		}
		
		/// <summary>
		/// Stores the label trimmed and lowercased, so "  Ete " becomes "ete". Libelle must not be
		/// null, since Trim is called on it.
		/// </summary>
		public void SetSaisonLibelle(string Libelle)
		{
			_Saison["libelle"] = Libelle.Trim().ToLower();
		}

		#endregion

		/// <summary>
		/// Season row shape for incremental reads; it returns the change time and quarantine flag
		/// along with key and label.
		/// </summary>
		[Description("Saison de produits")]
		public class ApiRFIDSaison : IAutoSql
		{
			[AutoSqlAttribute("{saison}.no_saison", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("{saison}.libelle", "Nom")]
			public string Nom;

			[AutoSqlAttribute("{saison}.t_lastmodif", "Date de la dernière modification de cette saison")]
			public DateTime DerniereModification;

			[AutoSqlAttribute("{saison}.quarantaine", "Vrai si la saison ne doit plus être utilisée")]
			public bool Quarantaine;

			/// <summary>
			/// Hands filtering by number, change time and paging to WebConnectItem.LoadAsync on
			/// alias s. No macro is set because the table name is fixed.
			/// </summary>
			public static Task<PagedResult<ApiRFIDSaison>> LoadAsync(ContexteMetier ctx, string filtreNoSaison, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
			{
				return WebConnectItem.LoadAsync<ApiRFIDSaison>(
					ctx: ctx,
					fromSQL: "saison s",
					filtreNo: filtreNoSaison,
					depuisDerniereModification: depuisDerniereModification,
					pager: pager
				);
			}
		}

		[Description("Saison de produits")]
		public class WebConnectSaison : IAutoSql
		{
			[AutoSqlAttribute("{saison}.no_saison", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("{saison}.libelle", "Nom")]
			public string Nom;

			[AutoSqlAttribute("{saison}.t_lastmodif", "Date de la dernière modification de cette saison")]
			public DateTime DerniereModification;

			[AutoSqlAttribute("{saison}.quarantaine", "Vrai si la saison ne doit plus être utilisée")]
			public bool Quarantaine;

			/// <summary>
			/// Same columns and same FROM clause as ApiRFIDSaison, returned as this type.
			/// </summary>
			public static Task<PagedResult<WebConnectSaison>> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoSaison, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectSaison>(
                    ctx: ctx,
                    fromSQL: "saison s",
                    filtreNo: filtreNoSaison,
                    depuisDerniereModification: depuisDerniereModification,
                    pager: pager
					);
            }
		}
	}
}
