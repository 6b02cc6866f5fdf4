/*
 * Manages one row of one of four parallel level tables, niveau1 to niveau4, plus the AutoSql row
 * shapes that the web services read them through. The level number is fixed at construction and
 * checked before the business object is built. NewClass then wraps the matching niveauN table in a
 * TClassTable, which the label accessors and ListCheckData read. The nested row classes get the
 * level number at query time: most through the typeNiveau macro that their LoadAsync sets, the two
 * Product shapes through the [_arg1] placeholder in their column templates.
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
	public class MetierNiveau : CMetier
	{
		#region Static Ref

		/// <summary>
		/// Table reference bound to niveauN, where N is the level number; level 3 gives the table
		/// name "niveau3".
		/// </summary>
		private class Ref_Niveau : TRefTable
		{
			public Ref_Niveau(byte NumeroNiveau)
				: base("niveau" + NumeroNiveau.ToString())
			{
				// Whenever the construction event fires, the parent's quarantaine column is forced
				// read-only for this business object.
				EvConstruction +=
				(object sender, EventArgsConstruction e) =>
				{
					e.Parent.Comportement.Force(TypeRW.ReadOnly,
						"quarantaine");
				};
			}
		}

		#endregion

		/// <summary>
		/// Wrapped niveauN table. It is created by NewClass and read by every getter and setter, so
		/// those need NewClass to have run first.
		/// </summary>
		private TClassTable _Niveau;
		/// <summary>
		/// Level number from 1 to 4. It selects both the table name and its key column name,
		/// no_niveauN.
		/// </summary>
		private byte _NumeroNiveau;

		#region Constructeur / Destructeur

		/// <summary>
		/// Construit l'objet Métier
		/// </summary>
		public MetierNiveau(byte NumeroNiveau)
			: this(null, NumeroNiveau)
		{
		}

		/// <summary>
		/// Construit l'objet Métier
		/// </summary>
		public MetierNiveau(List<PluginMetier> PluginMetiers, byte NumeroNiveau)
			: base(PluginMetiers, false)
		{
			// Désactive TransactionClient
			TransactionClient = false;

			RepPriorities = Constantes.RepPriorities.Foreground;

			// sauve le numero de niveau
			_NumeroNiveau = NumeroNiveau;

			// Level numbers outside 1 to 4 are rejected before the object is built, so no table
			// name such as niveau0 or niveau5 is formed here.
			if (_NumeroNiveau < 1 || _NumeroNiveau > 4)
			{
				throw new UEG_Exception(16777378, LoadPack.Translate("Le niveau doit être comprise entre 1 et 4"));
			}

			// ... puis on crée l'objet Métier
			NewMetier();
		}

		#endregion

		#region RepPublic - Members

		/// <summary>
		/// Pour charger un objet Métier,
		/// </summary>
		public static MetierNiveau LoadFromNiveau(ContexteMetier Contexte, byte NumeroNiveau, string No_Niveau, List<PluginMetier> PluginMetiers)
		{
			// The constructor validates NumeroNiveau, so an invalid level throws before any query
			// runs.
			var ret = new MetierNiveau(PluginMetiers, NumeroNiveau);

			long noNiveau;
			// Filters on the level's own key column: for level 2 and No_Niveau "15" the condition
			// is niveau2.no_niveau2 = 15. Text that does not parse becomes = NULL, which no row
			// satisfies in SQL.
			ret.Load(Contexte, new ChampWhere("niveau" + NumeroNiveau.ToString(),
											  "niveau" + NumeroNiveau.ToString() + ".no_niveau" + NumeroNiveau.ToString() + " = " + (long.TryParse(No_Niveau, out noNiveau) ? noNiveau.ToString() : "NULL")));

			return ret;
		}

		#endregion

		#region RepMetier.CMetier

		/// <summary>
		/// Builds the single table for the chosen level from _NumeroNiveau, which the constructor
		/// has already stored and validated.
		/// </summary>
		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Niveau = new TClassTable(Parent, new Ref_Niveau(_NumeroNiveau), ContexteCMetier);

			// !ATTENTION! a besoin pour Register (voir TRefTables)
			return new TClassTable[] { _Niveau };
		}

		[ErreurAttribut(" 1 : Le libellé du niveau est vide")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			// Collects error codes; an empty list means the data passed.
			var ret = new List<int>();

            
			// An empty string and null both count as a missing label.
			if ((GetNiveauLibelle() == "" || GetNiveauLibelle() == null))
			{
                // The record numbered 16384 is exempt from the label check. For any other number,
                // a missing label adds code 1.
                if ((long)_Niveau["no_niveau" + _NumeroNiveau.ToString()] != 16384)
                {
                    ret.Add(1);
                }
			}

			return ret;
		}

		#endregion

		#region Private - Members

		/// <summary>
		/// Reads the label column as stored; it is trimmed and lowercased when set through
		/// SetNiveauLibelle.
		/// </summary>
		public string GetNiveauLibelle()
		{
			return (string)_Niveau["libelle"];
		}

		/// <summary>
		/// Reads the key of the current level, for example column no_niveau4 when the level is 4.
		/// </summary>
		public long GetNiveauNoNiveau()
		{
			return (long)_Niveau["no_niveau" + _NumeroNiveau.ToString()];
		}

		/// <summary>
		/// Stores the label trimmed and in lowercase, so "  Rouge " becomes "rouge". Libelle must
		/// not be null, since Trim is called on it.
		/// </summary>
		public void SetNiveauLibelle(string Libelle)
		{
			_Niveau["libelle"] = Libelle.Trim().ToLower();
		}

		#endregion

		/// <summary>
		/// Row shape with the key and label of a level. Its columns name the table and key through
		/// [_arg1] rather than the typeNiveau macro.
		/// </summary>
		[Description("Attribut de produits")]
		public class ApiRFIDProductNiveau : IAutoSql
		{
			[AutoSqlAttribute("{niveau[_arg1]}.no_niveau[_arg1]", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("{niveau[_arg1]}.libelle", "Nom")]
			public string Nom;
		}

		/// <summary>
		/// Row shape for one level table with key, label, change time and quarantine flag; Nom and
		/// CodeOriginal both read the same libelle column.
		/// </summary>
		[Description("Attribut de produits")]
		public class ApiRFIDNiveau : IAutoSql
		{
			[AutoSqlAttribute("{niveau@@typeNiveau}.no_niveau@@typeNiveau", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("{niveau@@typeNiveau}.libelle", "Nom")]
			public string Nom;

			[AutoSqlAttribute("{niveau@@typeNiveau}.t_lastmodif", "Date de la dernière modification de cet attribut")]
			public DateTime DerniereModification;

			[AutoSqlAttribute("{niveau@@typeNiveau}.quarantaine", "Vrai si l'attribut ne doit plus être utilisée")]
			public bool Quarantaine;

			[AutoSqlAttribute("{niveau@@typeNiveau}.libelle", "Code original sous polaris")]
			public string CodeOriginal;

			public static Task<PagedResult<ApiRFIDNiveau>> LoadAsync(ContexteMetier ctx, int noNiveau, string filtreNoNiveau, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
			{
				return WebConnectItem.LoadAsync<ApiRFIDNiveau>(
					ctx: ctx,
					fromSQL: $"niveau{noNiveau} n{noNiveau}",
					filtreNo: filtreNoNiveau,
					depuisDerniereModification: depuisDerniereModification,
					pager: pager,
					queryCallback: query =>
					{
						query.SetCustomMacro("typeNiveau", noNiveau.ToString());
					}
				);
			}
		}

		/// <summary>
		/// Product-side level shape whose name prefers the site-specific label from si_niveau over
		/// the base label, with the site's generic name and color code.
		/// </summary>
		[Description("Attribut de produits")]
		public class WebConnectProductNiveau : IAutoSql
		{
			[AutoSqlAttribute("{niveau[_arg1]}.no_niveau[_arg1]", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("COALESCE(NULLIF({si_niveau[_arg1]}.libelle, ''), {niveau[_arg1]}.libelle)", "Nom")]
			public string Nom;

			[AutoSqlAttribute("{si_niveau[_arg1]}.generic_name", "Nom générique de l'attribut quand il a été renseigné")]
			public string NomGenerique;

			[AutoSqlAttribute("{si_niveau[_arg1]}.code_couleur", "Code couleur au format HTML #RRGGBB si l'attribut est une couleur et que son code a été renseigné")]
			public string CodeCouleur;
		}

		/// <summary>
		/// Level shape that merges each base row with its optional site-specific row.
		/// </summary>
		[Description("Attribut de produits")]
		public class WebConnectNiveau : IAutoSql
		{
			[AutoSqlAttribute("{niveau@@typeNiveau}.no_niveau@@typeNiveau", "Numéro interne (unique)", PK = true)]
			public long No;

			/// <summary>
			/// NULLIF turns an empty site label into NULL, so COALESCE falls back to the base
			/// label: a site label '' yields the niveau label, while a site label 'bleu' is used as
			/// is.
			/// </summary>
			[AutoSqlAttribute("COALESCE(NULLIF({si_niveau@@typeNiveau}.libelle, ''), {niveau@@typeNiveau}.libelle)", "Nom")]
			public string Nom;

			[AutoSqlAttribute("{si_niveau@@typeNiveau}.generic_name", "Nom générique de l'attribut quand il a été renseigné")]
			public string NomGenerique;

			/// <summary>
			/// The change time is the later of the base and site rows, so an edit to either one
			/// counts as a modification.
			/// </summary>
			[AutoSqlAttribute("GREATEST({niveau@@typeNiveau}.t_lastmodif, {si_niveau@@typeNiveau}.t_lastmodif)", "Date de la dernière modification de cet attribut")]
			public DateTime DerniereModification;

			[AutoSqlAttribute("{niveau@@typeNiveau}.quarantaine", "Vrai si l'attribut ne doit plus être utilisée")]
			public bool Quarantaine;

			[AutoSqlAttribute("{niveau@@typeNiveau}.libelle", "Code original sous polaris")]
			public string CodeOriginal;

            /// <summary>
            /// For noNiveau 1 and noSite 5 the join reads si_niveau1 rows with no_si_site = 5, and
            /// a null noSite becomes 0. The LEFT JOIN keeps every level row even when the site has
            /// no matching row; the site columns are then null and the fallbacks apply.
            /// </summary>
            public static Task<PagedResult<WebConnectNiveau>> LoadAsync(ContexteMetier ctx, int noNiveau, long? noSite, string filtreNoNiveau, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectNiveau>(
                    ctx: ctx,
                    fromSQL: $"niveau{noNiveau} n LEFT JOIN si_niveau{noNiveau} s ON (s.no_niveau{noNiveau} = n.no_niveau{noNiveau} AND s.no_si_site = {(noSite ?? 0)})",
                    filtreNo: filtreNoNiveau,
                    depuisDerniereModification: depuisDerniereModification,
                    pager: pager,
                    queryCallback: query =>
                    {
                        query.SetCustomMacro("typeNiveau", noNiveau.ToString());
                    }
                );
            }
		}

		/// <summary>
		/// Adds the site description and color code to the merged fields. Its own LoadAsync repeats
		/// the same join so that rows are read as this type.
		/// </summary>
		[Description("Attribut de produits avec informations étendues")]
		public class WebConnectNiveauComplete : WebConnectNiveau
		{
			[AutoSqlAttribute("{si_niveau@@typeNiveau}.description", "Description")]
			public string Description;

			[AutoSqlAttribute("{si_niveau@@typeNiveau}.code_couleur", "Code couleur au format HTML #RRGGBB si l'attribut est une couleur et que son code a été renseigné")]
			public string CodeCouleur;

            public static Task<PagedResult<WebConnectNiveauComplete>> LoadAsync(ContexteMetier ctx, int noNiveau, long? noSite, string filtreNoNiveau, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectNiveauComplete>(
                    ctx: ctx,
                    fromSQL: $"niveau{noNiveau} n LEFT JOIN si_niveau{noNiveau} s ON (s.no_niveau{noNiveau} = n.no_niveau{noNiveau} AND s.no_si_site = {(noSite ?? 0)})",
                    filtreNo: filtreNoNiveau,
                    depuisDerniereModification: depuisDerniereModification,
                    pager: pager,
                    queryCallback: query =>
                    {
                        query.SetCustomMacro("typeNiveau", noNiveau.ToString());
                    }
                );
		    }
		}

	}
}
