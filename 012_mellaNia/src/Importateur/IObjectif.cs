/*
 * Reads sales targets from an import file one line per Import call and turns them into database
 * write instructions. Each line is resolved to a store number or a salesperson number, depending
 * on the ObjectifVendeur option. It is then merged into an in-memory dictionary keyed by date and
 * code, so lines with the same key add up. Init sets up the progress display before the lines are
 * read. Fin stops the run when errors were counted; otherwise, in graphical mode, it calls
 * Enregistrement, which sends the gathered targets to the replicator in batches.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using TemplateObjet.ParamsControl;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;
using static RepCommon.Constantes;
using RepGestionSQL;
using mellaNia.Utilitaire;
using mellaNia.Common;
using TemplateObjet;
using System.Xml.Serialization;
using norteRo;
using norteRo.Metier;

namespace mellaNia.Importateur
{
	public class IObjectif : Extracteur
	{
		public IObjectif(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, String No_Param_Referencier, bool ForcerMonnaies, String No_Monnaies)
			: base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, "", ForcerMonnaies, No_Monnaies)
		{
		}

		public override TImp TypeImport
		{
			get
			{
				return TImp.Objectif;
			}
		}

		/// <summary>
		/// Merges lines by the key date-store-salesperson, where the unused code is empty. For
		/// example, two lines for the same date and store M01 worth 100 and 50 become a single
		/// entry worth 150.
		/// </summary>
		Dictionary<String, objectif> _objectif = new Dictionary<string,objectif>();

		long _Cpt = 0;

		/// <summary>
		/// One merged target. The raw codes feed the dictionary key, and the resolved numbers feed
		/// the write instructions.
		/// </summary>
		class objectif
		{
			public long? NoVendeur = null;
			public long? NoMagasin = null;
			public DateTime? Date = null;
			public decimal valeur = 0;
			public string Vendeur = "";
			public string Magasin = "";
		}

		protected override void Import(ProgressTraitment Source, int Cpt, string Ligne)
		{
			objectif budget = new objectif();

			InfoTable tbl;
			tbl = _IExtracteur.InfoTables.ReturnObject("ref_magasin");

			DescriptionChamp chp;
			// The description of the code_magasin column is used to cut store codes to that
			// column's length before lookup.
			chp = tbl.Champs.ReturnObject("code_magasin");

			_IExtracteur.CreateContexteMetier(Source);

			InfoChamp champ;
			champ = _InfoImportation[ChampDImportation.ObjectifDate];

			InfoChamp magasinChamp;
			magasinChamp = _InfoImportation[ChampDImportation.Magasin];

			InfoChamp vendeurChamp;
			vendeurChamp = _InfoImportation[ChampDImportation.ObjectifVendeur];

			// A target cannot be keyed without a date, so the whole import stops here rather than
			// skipping the line.
			if (!champ.Actif)
			{
				throw new Exception("L'importation des objectifs ne fonctionne pas en l’absence de date.");
			}

            string retour = "";
            // With ObjectifVendeur set to Non, targets are per store; otherwise they are per
            // salesperson.
            if ((TBool)_InfoImportation[OptionImportion.ObjectifVendeur].Donnee == TBool.Non)
            {
                if (magasinChamp.Actif)
                {
                    budget.Magasin = magasinChamp.Champ;

                    if (_InfoImportation[OptionImportion.MagasinPolaris].TBool == TBool.Non)
                    {
                        retour = _CalculNo(Source, ALaBonneTaille(magasinChamp.Champ, chp), _ErrMagasin, _RMagasin, ref _OpenMagasin, ref budget.Magasin, "ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref retour, null);
                        // An empty result from _CalculNo means no store number was resolved. The
                        // instructions pending in _Instructions are then sent at once and the list
                        // is cleared, so they are not sent a second time.
                        budget.NoMagasin = (retour != "" ? Convert.ToInt64(retour) : (long?)null);
                        if (budget.NoMagasin == null)
                        {
                            _IExtracteur.SendToReplicateur(Source, _Instructions);
                            _Instructions.Clear();
                        }
                    }
                    else
                    {
                        // When the MagasinPolaris option is set, the number comes from NoMagasin
                        // instead of _CalculNo.
                        string NoMagasin = this.NoMagasin(Source, ALaBonneTaille(magasinChamp.Champ, chp));
                        budget.NoMagasin = (NoMagasin != "" ? Convert.ToInt64(NoMagasin) : (long?)null);
                    }
                }
            }
            else // objectifVendeur
            {
                if (vendeurChamp.Actif)
                {
                    budget.Vendeur = vendeurChamp.Champ;
                }
                else
                {
                    throw new Exception("L'importation des objectifs ne fonctionne pas sans vendeur.");
                }

                // The salesperson code is cut to the length of vendeur.code_vendeur, the column it is looked up in.
                DescriptionChamp chpVendeur = _IExtracteur.InfoTables.ReturnObject("vendeur").Champs.ReturnObject("code_vendeur");
                retour = _CalculNo(Source, ALaBonneTaille(vendeurChamp.Champ, chpVendeur), _ErrVendeur, _RVendeur, ref _OpenVendeur, ref budget.Vendeur, "ref_Vendeur", "code_vendeur", LoadPack.Translate("Le code vendeur ({0}) n'est pas défini"), ref retour, null);
                budget.NoVendeur = (retour != "" ? Convert.ToInt64(retour) : (long?)null);
                if (budget.NoVendeur == null)
                {
                    _IExtracteur.SendToReplicateur(Source, _Instructions);
                    _Instructions.Clear();
                }
            }

            InfoChamp valeurChamp;

            valeurChamp = _InfoImportation[ChampDImportation.ObjectifValeur];
            if (valeurChamp.Actif)
            {
                // Negative values are clamped, so -20 is stored as 0.
                budget.valeur = Math.Max(valeurChamp.ChampNumeric, 0);
            }

            if (champ.Actif)
            {
                if ( champ.Champ != "" )
                {
                    // An empty date string leaves Date null, and that row is then skipped.
                    budget.Date = DeFormatDate(champ.Champ, OptionImportion.TypeDate);
                }
            }

            // Lines without a date are dropped silently, which also guarantees that every stored
            // entry has a Date.
            if (budget.Date == null)
            {
                return;
            }

            // retour is reused here as the dictionary key, after having held the resolved number.
            retour = budget.Date.ToString() + "-" + budget.Magasin + "-" + budget.Vendeur;
            if (!_objectif.ContainsKey(retour))
            {
                _objectif.Add(retour, budget);
            }
            else
            {
                // A repeated key sums the values; the other fields of the later line are
                // discarded.
                _objectif[retour].valeur += budget.valeur;
            }
        }

        protected override void Init(ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des objectifs"),
                LoadPack.Translate("Traitement du fichier"), false));
            Source.Stats.Invalidate();

            IExtracteur.Message(LoadPack.Translate("Traitement des objectifs"));
        }

		/// <summary>
		/// Any counted error clears _ToBeContinue and nothing is written. Writing happens here only
		/// when _IExtracteur.Graphique is set.
		/// </summary>
		protected override void Fin(ProgressTraitment Source)
		{
			if (CptError != 0)
            {
                _ToBeContinue = false;
            }
            else
            {
                if (_IExtracteur.Graphique) Enregistrement(Source);
            }
		}

		/// <summary>
		/// Builds one store or salesperson instruction per merged entry, using the same
		/// ObjectifVendeur test as Import.
		/// </summary>
		public override void Enregistrement(ProgressTraitment Source)
		{
			ContexteMetier Contexte = _IExtracteur.CreateContexteMetier(Source);

            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des Budgets"),
                LoadPack.Translate("Ecriture dans la base"), true));
            Source.Stats.ChangeToStep(0, _Cpt);
            Source.Stats.Invalidate();

            Instructions InstGlobal = new Instructions();

            foreach (KeyValuePair<String, objectif> kv in _objectif)
            {
                if ((TBool)_InfoImportation[OptionImportion.ObjectifVendeur].Donnee == TBool.Non)
                {
                    InstGlobal.Add(MetierObjectifMagasin.GetInstruction(kv.Value.NoMagasin.Value, kv.Value.Date.Value, kv.Value.valeur));
                }
                else // objectifVendeur
                {
                    InstGlobal.Add(MetierObjectifVendeur.GetInstruction(kv.Value.NoVendeur.Value, kv.Value.Date.Value, kv.Value.valeur));
                }

                // A batch is sent once it exceeds 100 instructions, so full batches hold 101. With
                // 250 entries this sends 101 and 101 here, then 48 in the final call.
                if (InstGlobal.Count > 100)
                {
                    Contexte.SendToReplicateur(InstGlobal, RepPriorities.Normal, JobTypes.Base);
                    InstGlobal = new Instructions();
                }
            }

            // This call always runs, even when no instructions remain, and sends the remainder
            // through the overload that also takes 100.
            Contexte.SendToReplicateur(100, InstGlobal, RepPriorities.Normal, JobTypes.Base);

            // After the targets, the control file instructions from AddControlFile are sent
            // through the extractor.
            _IExtracteur.SendToReplicateur( Source, AddControlFile() );
		}
    }
}
