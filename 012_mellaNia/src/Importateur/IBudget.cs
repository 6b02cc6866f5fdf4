/*
 * Imports budget lines and writes them to the database through replication. For each input line,
 * Import reads the quantity, amount, collection, supplier or brand, and classification fields. It
 * resolves each name to a database number and merges lines that share the same collection,
 * supplier, brand and classification into _budget by summing quantity and amount. Init prepares
 * the progress display. Fin stops when errors were counted, and otherwise calls Enregistrement in
 * graphical mode. Enregistrement warns about names that were not found and sends one instruction
 * per fully resolved row in batches.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

using TemplateObjet;
using TemplateObjet.ParamsControl;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using static RepCommon.Constantes;


using mellaNia.Common;
using mellaNia.Utilitaire;

using LoadResources;

using norteRo.Metier.BaseSetup;

namespace mellaNia.Importateur
{
    public class IBudget: Extracteur
    {
		/// <summary>
		/// One aggregated budget row: the names read from the file, plus the numbers found for
		/// them, which are null when the lookup returned nothing.
		/// </summary>
		class budget
		{
			public long? NoCollection = null;
			public long? NoClassification = null;
			public long? NoFournisseur = null;
			public long? NoMarque = null;
			public string Collection = "";
			public string Classification = "";
			public string Fournisseur = "";
			public string Marque = "";
			public int Qte = 0;
			public decimal Montant = 0;
		}

        /// <summary>
        /// Aggregated rows keyed by Collection-Fournisseur-Marque-Classification; Import fills it
        /// and Enregistrement reads it.
        /// </summary>
        Dictionary<string, budget> _budget = new Dictionary<string, budget>();
        /// <summary>
        /// Passed as the step total to the progress display in Enregistrement.
        /// </summary>
        private long _Cpt = 0;
        public IBudget(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, string No_Param_Referencier, Boolean ForcerMonnaies, string No_Monnaies)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, "", ForcerMonnaies, No_Monnaies)
        {
        }

        public override mellaNia.Common.TImp TypeImport
        {
            get { return TImp.Budget; }
        }
        #region Override Methode
        /// <summary>
        /// Called once per input line; the fields are read through _InfoImportation rather than
        /// parsed from Ligne here.
        /// </summary>
        protected override void Import(TemplateObjet.ProgressTraitment Source, int Cpt, string Ligne)
        {
			budget Budget = new budget();
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);

			InfoChamp FOURN = _InfoImportation[ChampDImportation.Code_Fournisseur];
			InfoChamp MARQ = _InfoImportation[ChampDImportation.Code_Marque];
			// Supplier and brand are exclusive: if both columns are active, the line fails with an
			// exception before anything is stored.
			if(FOURN.Actif && MARQ.Actif)
			{
                throw new Exception("L'importation ne fonctionne que sur le fournisseur ou sur la marque, mais pas sur les deux simultanément.");
            }
			InfoChamp QBUD = _InfoImportation[ChampDImportation.qtebudget];
			if(QBUD.Actif)
			{
				Budget.Qte = QBUD.ChampInt;
			}
			InfoChamp MBUD = _InfoImportation[ChampDImportation.montantbudget];
			if(MBUD.Actif)
			{
				Budget.Montant = MBUD.ChampNumeric;
			}
			InfoChamp COLL = _InfoImportation[ChampDImportation.Collection];
			if(COLL.Actif)
			{
				Budget.Collection = COLL.Champ;
			}
			if(FOURN.Actif)
			{
				Budget.Fournisseur = FOURN.Champ;
				// The name is lower-cased before lookup; the cast to long? leaves NoFournisseur
				// null when SQLReader returns null.
				Budget.NoFournisseur = (long?)ContexteMetier.SQLReader(string.Format(@"SELECT no_fournisseur FROM fournisseur WHERE nom = '{0}'", StringSQL.AddSlash(Budget.Fournisseur.ToLower())));
			}
			if(MARQ.Actif)
			{
				Budget.Marque = MARQ.Champ;
				Budget.NoMarque = (long?)ContexteMetier.SQLReader(string.Format(@"SELECT no_marque FROM marque WHERE nom = '{0}'", StringSQL.AddSlash(Budget.Marque.ToLower())));
			}
			InfoChamp CBUD = _InfoImportation[ChampDImportation.codeClabudget];
			if(CBUD.Actif)
			{
				Budget.Classification = CBUD.Champ;
			}
			// Collection and classification are always looked up, even when their column is
			// inactive and the name is empty.
			Budget.NoCollection = (long?)ContexteMetier.SQLReader(string.Format(@"SELECT no_collection FROM collection WHERE libelle = '{0}'", StringSQL.AddSlash(Budget.Collection.ToLower())));
			Budget.NoClassification = (long?)ContexteMetier.SQLReader(string.Format(@"SELECT no_classification FROM classification WHERE t_coderef = '{0}'", StringSQL.AddSlash(Budget.Classification.ToLower())));
			// Example: collection "E24", supplier "ABC", no brand and classification "C1" give the
			// key "E24-ABC--C1".
			string Cle = Budget.Collection + "-" + Budget.Fournisseur + "-" + Budget.Marque + "-" + Budget.Classification;
			if(!_budget.ContainsKey(Cle))
			{
				_budget.Add(Cle, Budget);
			}
			else
			{
				// The stored row keeps the numbers resolved for its first line; later lines with
				// the same key only add their Qte and Montant.
				_budget[Cle].Qte += Budget.Qte;
				_budget[Cle].Montant += Budget.Montant;
			}
		}

        protected override void Init(ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des Budgets"), LoadPack.Translate("Traitement du fichier"), false));
            Source.Stats.Invalidate();
            IExtracteur.Message(LoadPack.Translate("Traitement des Budgets"));
        }

        /// <summary>
        /// Any counted error clears _ToBeContinue and skips writing; outside graphical mode nothing
        /// is written here.
        /// </summary>
        protected override void Fin(ProgressTraitment Source)
        {
            if (CptError != 0)
            {
                _ToBeContinue = false;
                return;
            }

            if (_IExtracteur.Graphique)
            {
                Enregistrement(Source);
            }
        }
        #endregion

        public override void Enregistrement(ProgressTraitment Source)
        {
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des Budgets"), LoadPack.Translate("Ecriture dans la base"), true));
            Source.Stats.ChangeToStep(0, _Cpt);
            Source.Stats.Invalidate();
			RepGestionBase.Replication.Instructions Instructions = new RepGestionBase.Replication.Instructions();
			foreach (KeyValuePair<string, budget> K in _budget)
			{
				// This warning fires whenever the collection number is missing, including when the
				// collection name is empty.
				if (!K.Value.NoCollection.HasValue)
				{
					IExtracteur.Warning(LoadPack.StringFormat("La collection {0} n'existe pas", K.Value.Collection));
				}
				if ((!K.Value.NoFournisseur.HasValue && (K.Value.Fournisseur != "")) || (!K.Value.NoMarque.HasValue && (K.Value.Marque != "")))
				{
					IExtracteur.Warning(LoadPack.StringFormat("Le fournisseur {0} ou la marque {1} n'existe pas", K.Value.Fournisseur, K.Value.Marque));
				}
				if (!K.Value.NoClassification.HasValue && (K.Value.Classification != ""))
				{
					IExtracteur.Warning(LoadPack.StringFormat("La classification {0} n'existe pas", K.Value.Classification));
				}

				// A row is written only when collection, classification and either supplier or
				// brand all resolved; other rows produce only the warnings above.
				if (K.Value.NoCollection.HasValue
					&& (K.Value.NoFournisseur.HasValue || K.Value.NoMarque.HasValue)
					&& K.Value.NoClassification.HasValue)
				{
					Instructions.Add(MetierBudget.GetInstruction(K.Value.NoCollection.Value, K.Value.NoFournisseur, K.Value.NoMarque, K.Value.NoClassification, K.Value.Qte, K.Value.Montant));
				}
				// When the batch passes 100 instructions (at 101), it is sent and a fresh batch is
				// started.
				if (Instructions.Count > 100)
				{
					ContexteMetier.SendToReplicateur(Instructions, RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.UpdateXRecords);
					Instructions = new RepGestionBase.Replication.Instructions();
				}

			}
			// Sends whatever remains of the last batch, through the overload that also takes 100.
			ContexteMetier.SendToReplicateur(100, Instructions, RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.UpdateXRecords);

			// Then hands the control file from AddControlFile to the extractor's replication call.
			_IExtracteur.SendToReplicateur(Source, AddControlFile());
		}
	}
}
