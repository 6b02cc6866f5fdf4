/*
 * Handles one row of the reglement table, the payment methods, as a business object with
 * validation and field accessors. NewClass wraps the table in the nested Reglement class, whose
 * write step adds an InsRevReglement instruction when descriptive columns change. The
 * ComportementReglement constants give preset flag combinations for
 * SetReglementComportementReglement, and IsRemise reads back one bit of the same flag field. A
 * static method updates remiseaveugle for many rows at once through the replicator without loading
 * them, and WebConnectReglement lists the non-quarantined methods for web use.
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
using System.Linq.Expressions;
using WebServiceCore.SQL;

namespace norteRo.Metier.BaseSetup
{
	public class MetierReglement : CMetier
	{
		#region RepPublic - Const

		/// <summary>
		/// Preset values for the flag column, each an OR of ComportementReglement values to pass to
		/// SetReglementComportementReglement.
		/// </summary>
		public const ComportementReglement CreateCarte = ComportementReglement.Numerotation | ComportementReglement.Regulation | ComportementReglement.Materiel;
		public const ComportementReglement CreateRemise = ComportementReglement.Remise;
		public const ComportementReglement CreateAutre = ComportementReglement.Aucun;
		public const ComportementReglement CreateRemisefidelite = ComportementReglement.Remise | ComportementReglement.Fidelite | ComportementReglement.GenerationOffreFid;
		public const ComportementReglement CreateRemiseAuto = ComportementReglement.Remise | ComportementReglement.RemiseAuto;
		#endregion

		#region Static Ref

		private class Ref_Reglement : TRefTable
		{
			public Ref_Reglement()
				: base("reglement")
			{
				EvConstruction +=
				(object sender, EventArgsConstruction e) =>
				{
					e.Parent.Comportement.Force(TypeRW.ReadOnly,
						"quarantaine");
				};
			}
		}

		#endregion

		#region Static - Registering Ref and Class

		#region Reglement

		private class Reglement : TClassTable
		{
			public Reglement(TClassTable Parent, ContexteCMetier ContexteCMetier)
				: base(Parent, new Ref_Reglement(), ContexteCMetier)
			{
			}

			/// <summary>
			/// Keeps the base instructions first and appends InsRevReglement after them, but only
			/// when libelle, libellecourt, type_reg, flag or no_monnaies changed. A change to
			/// remiseaveugle alone adds nothing.
			/// </summary>
			protected override List<Instruction> ConstructionWrite(Fields Fields, ref int Pos, bool ErreurStop)
			{
				List<Instruction> ReturnValue = new List<Instruction>();
				ReturnValue.AddRange(base.ConstructionWrite(Fields, ref Pos, ErreurStop));
				if (GetIsModifDonnee("libelle", "libellecourt", "type_reg", "flag", "no_monnaies"))
				{
					ReturnValue.Add(new InsRevReglement(Fields.ReturnObject("no_reglement")));
				}
				return ReturnValue;
			}

		}

		#endregion

		#endregion

		/// <summary>
		/// Wrapped reglement table, created by NewClass and used by every instance accessor.
		/// </summary>
		private TClassTable _Reglement;

		#region Constructeur / Destructeur

		/// <summary>
		/// Construit l'objet Métier
		/// </summary>
		public MetierReglement()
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
		public static MetierReglement LoadFromReglement(ContexteMetier Contexte, string No_Reglement)
		{
			var ret = new MetierReglement();

			long noReglement;
			// For No_Reglement "12" the condition is reglement.no_reglement = 12. Text that is not
			// a number gives = NULL, which no row satisfies.
			ret.Load(Contexte, new ChampWhere("reglement",
											  "reglement.no_reglement = " + (long.TryParse(No_Reglement, out noReglement) ? noReglement.ToString() : "NULL")));

			return ret;
		}

		#endregion

		#region RepMetier.CMetier

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Reglement = new Reglement(Parent, ContexteCMetier);

			// !ATTENTION! a besoin pour Register (voir TRefTables)
			return new TClassTable[] { _Reglement };
		}

		/// <summary>
		/// Codes accumulate, so a record with an empty label and an empty short label returns [1,
		/// 5].
		/// </summary>
		[ErreurAttribut(@"1 : Nom de réglement non défini
                         2 : Type de réglment non défini
                         3 : Monnaies non defini
                         4 : Les réglements par défaut ne sont pas modifiable
                         5 : libelle court n'est pas définie")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> ret = new List<int>();

			if ((GetReglementLibelle() == "" || GetReglementLibelle() == null))
			{
				ret.Add(1);
			}



			if ((GetReglementTypeReg() == "" || GetReglementTypeReg() == null))
			{
				ret.Add(2);
			}

			// A null currency passes; only an explicit 0 gives error 3.
			if (GetReglementNoMonnaies() != null && (long)GetReglementNoMonnaies() == 0)
			{
				ret.Add(3);
			}

			// Rows carrying the Defaut bit may be created, but once they exist they fail
			// validation whatever field changed.
			if (!IsCreation() && (GetReglementComportementReglement() & ComportementReglement.Defaut) != 0)
			{
				ret.Add(4);
			}

			if ((GetReglementLibelleCourt() == "" || GetReglementLibelleCourt() == null))
			{
				ret.Add(5);
			}
			return ret;
		}

		#endregion

		#region Publics - Members

		public string GetReglementLibelle()
		{
			return (string)_Reglement["libelle"];
		}

		public string GetReglementLibelleCourt()
		{
			return (string)_Reglement["libellecourt"];
		}

		public string GetReglementTypeReg()
		{
			return (string)_Reglement["type_reg"];
		}

		public bool GetReglementRemiseAveugle()
		{
			return (bool)_Reglement["remiseaveugle"];
		}

		public object GetReglementNoMonnaies()
		{
			return _Reglement["no_monnaies"];
		}

		/// <summary>
		/// Keeps only the flag bits shared with ComportementReglement.Autre.
		/// </summary>
		public ComportementReglement GetReglementTypeReglement()
		{
			return (ComportementReglement)_Reglement["flag"] & ComportementReglement.Autre;
		}

		public ComportementReglement GetReglementComportementReglement()
		{
			return (ComportementReglement)_Reglement["flag"];
		}

		public void SetReglementLibelle(string Libelle)
		{
			_Reglement["libelle"] = Libelle.Trim().ToLower();
		}

		public void SetReglementLibelleCourt(string LibelleCourt)
		{
			_Reglement["libellecourt"] = LibelleCourt.Trim().ToLower();
		}

		public void SetReglementTypeReg(string Type_Reg)
		{
			_Reglement["type_reg"] = Type_Reg.Trim().ToLower();
		}

		public void SetReglementRemiseAveugle(bool RemiseAveugle)
		{
			_Reglement["remiseaveugle"] = RemiseAveugle;
		}

		/// <summary>
		/// Accepts only null or a boxed long, so an int such as 5 is rejected with an exception
		/// rather than converted.
		/// </summary>
		public void SetReglementNoMonnaies(object No_Monnaies)
		{
			if (No_Monnaies == null || No_Monnaies is long)
			{
				_Reglement["no_monnaies"] = No_Monnaies;
			}
			else
				throw new UEG_Exception(16777378, LoadPack.Translate("La valeur de No_Monnaies ne peut être qu'un long ou null"));
		}

		/// <summary>
		/// The flag is stored as an int, which is the type IsRemise reads back.
		/// </summary>
		public void SetReglementComportementReglement(ComportementReglement ComportementReglement)
		{
			_Reglement["flag"] = (int)ComportementReglement;
		}

		public bool IsMonnaies()
		{
			return (_Reglement["no_monnaies"] != null);
		}

		/// <summary>
		/// Tests bit 4096 of the stored flag; other bits do not affect the result.
		/// </summary>
		public bool IsRemise()
		{
			return ((int)_Reglement["flag"] & 4096) == 4096;
		}

		/// <summary>
		/// Builds one InsUpdateMagic per row number, true for No_Checks and false for No_NoChecks,
		/// and sends them as one foreground manual batch. Nothing is sent when both lists are
		/// empty. A number found in both lists gets both instructions, with the false one last.
		/// </summary>
		public static void SetCheckRemiseAveugle(ContexteMetier ContexteMetier, List<string> No_Checks, List<string> No_NoChecks)
		{
			Instructions Is = new Instructions();
			foreach (string No in No_Checks)
			{

				InsUpdateMagic i = new InsUpdateMagic("reglement", new Field[] { new Field("remiseaveugle", "true") }, No);
				Is.Add(i);
			}
			foreach (string No in No_NoChecks)
			{

				InsUpdateMagic i = new InsUpdateMagic("reglement", new Field[] { new Field("remiseaveugle", "false") }, No);
				Is.Add(i);
			}
			if (Is.Count > 0)
			{
				ContexteMetier.SendToReplicateur(Is, Constantes.RepPriorities.Foreground, Constantes.JobTypes.RepManuel);
			}
		}

		#endregion

		[Description("Type de règlements d'encaissement")]
		public class WebConnectReglement : IAutoSql
		{
			[AutoSqlAttribute("{reglement}.type_reg", "Code du règlement", PK = true)]
			public string Code;

			[AutoSqlAttribute("{reglement}.libelle", "Nom")]
			public string Nom;

			/// <summary>
			/// Reads every reglement row whose quarantaine is 0 in one synchronous pass with no
			/// paging, keyed by type_reg; query.Fetch maps each reader row.
			/// </summary>
			public static List<WebConnectReglement> Load(ContexteMetier ctx)
			{
				var query = new AutoSqlQuery<WebConnectReglement>(
					from: "reglement r",
					where: "r.quarantaine = 0"
				);

				var results = new List<WebConnectReglement>();

				ctx.SQLReader(
					query.BuildQuery(), r =>
					{
						results.Add(query.Fetch(r.DataReader));
					}
				);

				return results;
			}

		}

	}
}
