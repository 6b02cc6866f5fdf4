/*
 * Imports product classification data, brands and stores from an extracted file into the database,
 * with one importer class per kind of data, all built on IBaseGeneral. ISous_Famille runs in one
 * of two modes chosen by the ImpClassification option. In the first mode, Import and ImportSuite
 * gather rayon, famille and sous-famille codes per row into _DicBase. In the other mode, Import
 * gathers up to eight classification levels per row into a private list. Enregistrement then walks
 * whichever collection the mode filled, loads or creates each level under its parent, saves it,
 * and finally sends the control file to the replicator. IMarque and IMagasin only override the
 * base hooks that supply extra insert or update fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepGestionBase;
using RepGestionBase.Replication;
using RepCommon;
using mellaNia.Common;
using mellaNia.Utilitaire;
using LoadResources;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using logger;
using RepMetier;

namespace mellaNia.Importateur
{
    /// <summary>
    /// Imports a three-level hierarchy (rayon, famille, sous-famille), or a generic classification
    /// tree of up to eight levels, depending on the ImpClassification option, which Import,
    /// ImportSuite and Enregistrement each test the same way.
    /// </summary>
    public class ISous_Famille : IBaseGeneral
    {
        /// <summary>
        /// Error code shared by every UEG_Exception this class raises; the translated text passed
        /// alongside it names the missing or empty input column.
        /// </summary>
        private const Int32 CodeErreurImportation = 16777319;

        /// <summary>
        /// Per-row payload for the rayon/famille/sous-famille mode, stored in
        /// _ImportBase.DonneeSup. Labels default to "" so an inactive label column leaves an empty
        /// label rather than null.
        /// </summary>
        protected class InfoRFS : _DonneeSup
        {
            public String Code_Rayon = "";
            public String LibelleRayon = "";
            public String Code_Famille = "";
            public String LibelleFamille = "";
            public String Code_SousFamille = "";
            public String LibelleSousFamille = "";

            public InfoRFS()
            {

            }
        }
        /// <summary>
        /// Per-row payload for the generic classification mode. Codes and libelles are filled in
        /// step, so libelles[i] is always the label of Codes[i], even when that label is "".
        /// </summary>
        protected class InfoClassification : _DonneeSup
        {
            /// <summary>
            /// Index 0 is the top level. Levels are appended only while each consecutive level
            /// column is active, so Count gives the depth reached on that row.
            /// </summary>
            public List<String> Codes = new List<string>();
            public List<String> libelles = new List<string>();
            public String Options = "";

            public InfoClassification()
            {

            }
        }

        /// <summary>
        /// Filled by Import only in classification mode and read by Enregistrement in that mode.
        /// Every row is appended, with no deduplication.
        /// </summary>
        private List<InfoClassification> list = new List<InfoClassification>();

        public ISous_Famille(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, String No_Param_Referencier)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier)
        {

        }

        #region[Variables]
        public override TImp TypeImport { get { return TImp.RFS; } }

        public override String TitreTraitement { get { return LoadPack.Translate("Importation des sous-familles/classification"); } }
        public override String ActionTraitement { get { return LoadPack.Translate("Traitement des sous-familles/classification"); } }

        /// <summary>
        /// Table, Nom and Code name the database table and columns that Enregistrement looks up in
        /// InfoTables to find field sizes for ALaBonneTaille.
        /// </summary>
        public override String Table { get { return "sous_famille"; } }
        public override String Nom { get { return "code_rfs"; } }
        public override String Code { get { return "code_sous_famille"; } }
        #endregion
        #region[Gestion des tables temporaires]

        /// <summary>
        /// Called once per input row. In the RFS mode, it keeps at most one entry per supplier code
        /// in _DicBase. In classification mode, it appends the row's level codes, labels and
        /// options to list.
        /// </summary>
        protected override void Import(ProgressTraitment Source,Int32 Cpt, String Ligne)
        {
            if ((TBool)_InfoImportation[OptionImportion.ImpClassification].Donnee == TBool.False)
            {
                _ImportBase ImportBase = new _ImportBase();

                // The supplier code column is mandatory in the RFS mode: an inactive column aborts
                // the row with CodeErreurImportation.
                InfoChamp InfoChamp = _InfoImportation[ChampDImportation.Code_Fournisseur];
                if (InfoChamp.Actif)
                {
                    ImportBase.Code_Fournisseur = InfoChamp.Champ;
                }
                else
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code Fournisseur"));

                // ImportSuite validates the rayon/famille/sous-famille columns and throws if one
                // is missing or empty, so a bad row fails before anything is added to the
                // dictionaries.
                ImportBase.DonneeSup = ImportSuite(Source,Cpt,Ligne);

                InfoRFS ToutesInformations = (InfoRFS)ImportBase.DonneeSup;

                // The Polaris code is only optional when CalculRFS is on, because Enregistrement
                // then rebuilds it from the rayon, famille and sous-famille codes.
                InfoChamp = _InfoImportation[ChampDImportation.Code_Polaris];
                if (InfoChamp.Actif)
                {
                    ImportBase.Code_Polaris = InfoChamp.Champ;
                }
                else if (_InfoImportation[OptionImportion.CalculRFS].TBool != TBool.True)
                {
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code Polaris"));
                }

                // The composite key joins the supplier code and the Polaris code, e.g. supplier
                // "R12" and Polaris "A1B" give "R12-A1B".
                String s = String.Format("{0}-{1}", ImportBase.Code_Fournisseur, ImportBase.Code_Polaris);

                // Because _DicBase2 is keyed on the supplier code alone, only the first row seen
                // for a given supplier code is kept. Later rows with the same supplier code are
                // silently dropped, whatever their Polaris code.
                if (!_DicBase.ContainsKey(s) && !_DicBase2.ContainsKey(ImportBase.Code_Fournisseur))
                {
                    _DicBase2.Add(ImportBase.Code_Fournisseur,true);
                    _DicBase.Add(s, ImportBase);
                }
            }
            else
            {
                // Classification mode: levels are read in nesting order, and a deeper level is
                // only considered when every level above it was active. This keeps the code list
                // free of gaps.
                InfoClassification InfoClassification = new InfoClassification();

                #region[Lectures niveau1 ...]
                // Level 1 gates everything. If its code column is inactive, the row is still
                // appended to list, but with empty Codes and libelles.
                InfoChamp InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau1];
                if (InfoCodeChamp.Actif)
                {
                    InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                    InfoChamp InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau1];
                    if (InfoLibelleChamp.Actif)
                    {
                        InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                    }
                    else
                    {
                        InfoClassification.libelles.Add("");
                    }
                    // Level 2 is read only inside the level 1 block, so it cannot appear without
                    // level 1.
                    InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau2];
                    if (InfoCodeChamp.Actif)
                    {
                        InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                        InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau2];
                        if (InfoLibelleChamp.Actif)
                        {
                            InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                        }
                        else
                        {
                            InfoClassification.libelles.Add("");
                        }
                        InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau3];
                        if (InfoCodeChamp.Actif)
                        {
                            InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                            InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau3];
                            if (InfoLibelleChamp.Actif)
                            {
                                InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                            }
                            else
                            {
                                InfoClassification.libelles.Add("");
                            }
                        }
                        // This check sits inside the level 2 block but outside the level 3 block.
                        // The Count == 3 test restores the chain: level 4 is taken only when level
                        // 3 was actually added.
                        InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau4];
                        if (InfoClassification.Codes.Count == 3 && InfoCodeChamp.Actif)
                        {
                            InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                            InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau4];
                            if (InfoLibelleChamp.Actif)
                            {
                                InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                            }
                            else
                            {
                                InfoClassification.libelles.Add("");
                            }
                            // Levels 5 to 8 follow the same nested pattern, each one read only if
                            // the previous level's code column was active.
                            InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau5];
                            if (InfoCodeChamp.Actif)
                            {
                                InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                                InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau5];
                                if (InfoLibelleChamp.Actif)
                                {
                                    InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                                }
                                else
                                {
                                    InfoClassification.libelles.Add("");
                                }
                                InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau6];
                                if (InfoCodeChamp.Actif)
                                {
                                    InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                                    InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau6];
                                    if (InfoLibelleChamp.Actif)
                                    {
                                        InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                                    }
                                    else
                                    {
                                        InfoClassification.libelles.Add("");
                                    }
                                    InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau7];
                                    if (InfoCodeChamp.Actif)
                                    {
                                        InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                                        InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau7];
                                        if (InfoLibelleChamp.Actif)
                                        {
                                            InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                                        }
                                        else
                                        {
                                            InfoClassification.libelles.Add("");
                                        }
                                        InfoCodeChamp = _InfoImportation[ChampDImportation.codeniveau8];
                                        if (InfoCodeChamp.Actif)
                                        {
                                            InfoClassification.Codes.Add(InfoCodeChamp.Champ);
                                            InfoLibelleChamp = _InfoImportation[ChampDImportation.libelleniveau8];
                                            if (InfoLibelleChamp.Actif)
                                            {
                                                InfoClassification.libelles.Add(InfoLibelleChamp.Champ);
                                            }
                                            else
                                            {
                                                InfoClassification.libelles.Add("");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                #endregion
                #region[Options]
                // Options is one string shared by every level of the row; Enregistrement copies it
                // onto each classification it creates or changes.
                InfoChamp champOption = _InfoImportation[ChampDImportation.optionsClassification];
                if (champOption.Actif)
                {
                    InfoClassification.Options = champOption.Champ;
                }
                #endregion
                // Rows are appended in file order, so Enregistrement processes them, and creates
                // parents before children, in that same order.
                list.Add(InfoClassification);
            }
        }

        /// <summary>
        /// Builds the InfoRFS payload for one row in the RFS mode and returns null in
        /// classification mode. The three codes are mandatory and must be non-empty; the three
        /// labels are optional.
        /// </summary>
        protected override _DonneeSup ImportSuite(ProgressTraitment Source, Int32 Cpt, String Ligne)
        {
            if ((TBool)_InfoImportation[OptionImportion.ImpClassification].Donnee == TBool.False)
            {
                InfoRFS InfoRFS = new InfoRFS();

                InfoChamp InfoChamp = _InfoImportation[ChampDImportation.Code_Rayon];
                if (InfoChamp.Actif)
                {
                    InfoRFS.Code_Rayon = InfoChamp.Champ;
                }
                else
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code Rayon"));

                // The empty check runs after the active check. This guarantees that Code_Rayon[0]
                // in Enregistrement never indexes an empty string.
                if (InfoChamp.Champ.Length == 0)
                {
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code Rayon nulle"));
                }

                InfoChamp = _InfoImportation[ChampDImportation.Code_Famille];
                if (InfoChamp.Actif)
                {
                    InfoRFS.Code_Famille = InfoChamp.Champ;
                }
                else
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code famille"));

                // Same rule for the famille code, which Enregistrement also indexes at position 0.
                if (InfoChamp.Champ.Length == 0)
                {
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code famille nulle"));
                }

                InfoChamp = _InfoImportation[ChampDImportation.Code_Sous_Famille];
                if (InfoChamp.Actif)
                {
                    InfoRFS.Code_SousFamille = InfoChamp.Champ;
                }
                else
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code sous-famille"));

                // The sous-famille code only needs one character, since Enregistrement keeps its
                // first one or two characters.
                if (InfoChamp.Champ.Length == 0)
                {
                    throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code sous-famille nulle"));
                }

                // Label columns are optional; when inactive, the field keeps its "" default from
                // InfoRFS.
                InfoChamp = _InfoImportation[ChampDImportation.LibelleRayon];
                if (InfoChamp.Actif)
                {
                    InfoRFS.LibelleRayon = InfoChamp.Champ;
                }

                InfoChamp = _InfoImportation[ChampDImportation.LibelleFamille];
                if (InfoChamp.Actif)
                {
                    InfoRFS.LibelleFamille = InfoChamp.Champ;
                }

                InfoChamp = _InfoImportation[ChampDImportation.LibelleSousFamille];
                if (InfoChamp.Actif)
                {
                    InfoRFS.LibelleSousFamille = InfoChamp.Champ;
                }

                return InfoRFS;
            }
            else
            {
                // In classification mode, Import does not use a per-row payload, so nothing is
                // stored in DonneeSup.
                return null;
            }
        }
        #endregion
        #region[Enregistrement]

        /// <summary>
        /// Writes the collected data to the database through MetierClassification objects. The RFS
        /// mode processes _DicBase; the classification mode processes list. Both end by sending the
        /// control file.
        /// </summary>
        public override void Enregistrement(ProgressTraitment Source)
        {
            // Default size grid, label and season numbers for leaf classifications. An empty
            // string means no value; otherwise Convert.ToInt64 is applied when they are used, and
            // it throws on non-numeric text.
            String Grille = _UserParams.GetString("ParamsGTSousFamille");
            String Etiquette = _UserParams.GetString("ParamsEtipSousFamille");
            String Saison = _UserParams.GetString("ParamsSaisonSousFamille");

            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(TitreTraitement, LoadPack.Translate("Ecriture dans la base"), true));
            // The progress step is sized by _DicBase.Count in both modes.
            Source.Stats.ChangeToStep(0, _DicBase.Count);
            Source.Stats.Invalidate();
            #region[Classifications]
            // RFS mode: each kept row yields one rayon, one famille and one sous-famille, each
            // loaded by code under its parent and created if absent.
            if ((TBool)_InfoImportation[OptionImportion.ImpClassification].Donnee == TBool.False)
            {
                // The rayon table is fetched twice, and both "libelle" descriptions come from it.
                // The rayon and famille labels are therefore sized by the rayon column, and the
                // sous-famille label by the sous_famille column.
                RepCommon.InfoTable InfoTable = _IExtracteur.InfoTables.ReturnObject(Table);
                RepCommon.InfoTable InfoTableRef = _IExtracteur.InfoTables.ReturnObject("ref_" + Table);
                RepCommon.InfoTable InfoTableRayon = _IExtracteur.InfoTables.ReturnObject("rayon");
                RepCommon.InfoTable InfoTableRayon2 = _IExtracteur.InfoTables.ReturnObject("rayon");
                DescriptionChamp DescriptionChampNom = InfoTable.Champs.ReturnObject(Nom);
                DescriptionChamp DescriptionChampCode = InfoTableRef.Champs.ReturnObject(Code);
                DescriptionChamp DescriptionLibelle = InfoTableRayon.Champs.ReturnObject("libelle");
                DescriptionChamp DescriptionLibelle2 = InfoTableRayon2.Champs.ReturnObject("libelle");
                DescriptionChamp DescriptionLibelle3 = InfoTable.Champs.ReturnObject("libelle");

                ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);
                foreach (_ImportBase ImportBase in _DicBase.Values)
                {
                    // Values are trimmed to the target column sizes before any lookup or save, so
                    // the codes and labels used below are the stored forms.
                    ImportBase.Code_Fournisseur = ALaBonneTaille(ImportBase.Code_Fournisseur, DescriptionChampCode);
                    InfoRFS ToutesInformations = (InfoRFS)ImportBase.DonneeSup;

                    ToutesInformations.LibelleFamille = ALaBonneTaille(ToutesInformations.LibelleFamille, DescriptionLibelle);
                    ToutesInformations.LibelleRayon = ALaBonneTaille(ToutesInformations.LibelleRayon, DescriptionLibelle2);
                    ToutesInformations.LibelleSousFamille = ALaBonneTaille(ToutesInformations.LibelleSousFamille, DescriptionLibelle3);

                    // The rayon is identified by only the first character of Code_Rayon, with a
                    // null parent, so codes "H1" and "H2" resolve to the same rayon "H".
                    norteRo.Metier.BaseSetup.MetierClassification MetierRayon = norteRo.Metier.BaseSetup.MetierClassification.LoadClassification(ContexteMetier, ToutesInformations.Code_Rayon[0].ToString(), null);
                    if (MetierRayon == null)
                    {
                        IExtracteur.Message(LoadPack.StringFormat("Création du rayon : {0}", ToutesInformations.LibelleRayon));
                        MetierRayon = norteRo.Metier.BaseSetup.MetierClassification.CreateClassification(ContexteMetier, null);
                        MetierRayon.SetClassificationCode(ToutesInformations.Code_Rayon[0].ToString());
                    }
                    // The label is set and saved even when the rayon already existed, so the last
                    // row processed for a rayon decides its label.
                    MetierRayon.SetClassificationLibelle(ToutesInformations.LibelleRayon);
                    MetierRayon.Sauvegarde(ContexteMetier, true);

                    String s = "";
                    // With CalculRFS, the Polaris code is derived rather than read, and the
                    // famille code may first be converted to a single-character code.
                    if (_InfoImportation[OptionImportion.CalculRFS].TBool == TBool.True)
                    {
                        #region[Famille en alphanumérique]
                        // ConvertFamille maps famille codes onto single characters. Numeric codes
                        // 0 to 9 are kept as their digit; any other value is mapped through
                        // ref_famille, or given a new letter.
                        if (_InfoImportation[OptionImportion.ConvertFamille].TBool == TBool.True)
                        {
                            String s1 = "";
                            Boolean b1 = false;
                            try
                            {
                                // A non-numeric code makes Convert.ToInt32 throw; the catch treats
                                // that the same as a number above 9. For example, "7" stays "7",
                                // while "12" and "AB" both go to the lookup.
                                Int32 i1 = Convert.ToInt32(ToutesInformations.Code_Famille);
                                if (i1 > 9)
                                {
                                    b1 = true;
                                }
                                else
                                {
                                    s1 = i1.ToString();
                                }
                            }
                            catch
                            {
                                b1 = true;
                            }
                            if (b1)
                            {
                                // First looks for an existing mapping from this external famille
                                // code to an internal one, escaping single quotes for the SQL
                                // literal.
                                s = String.Format("SELECT f.code_famille FROM famille AS f LEFT JOIN ref_famille AS rf ON(rf.no_famille = f.no_famille) WHERE rf.code_famille = '{0}'", ToutesInformations.Code_Famille.Replace("'", "''"));
                                s1 = _IExtracteur.DonneeMoiLeNoDe(Source, s);
                                if (s1 == "")
                                {
                                    // With no mapping, the highest famille code already used under
                                    // this rayon decides the next letter.
                                    s = String.Format("SELECT MAX(f.code_famille) FROM famille AS f LEFT JOIN rayon AS r ON(r.no_rayon = f.no_rayon) WHERE r.no_rayon = '{0}'", MetierRayon.GetClassificationNoClassification());
                                    String s2 = _IExtracteur.DonneeMoiLeNoDe(Source, s);
                                    // Starts at "a" when the rayon has no famille yet, or when its
                                    // highest code starts with a digit.
                                    if (s2 == "" || s2 == "%nil%" || (s2[0] >= '0' && s2[0] <= '9'))
                                    {
                                        s1 = "a";
                                    }
                                    else
                                    {
                                        // "z" is the last letter handed out, so a rayon whose
                                        // highest code is "z" cannot receive another converted
                                        // famille.
                                        if (s2 == "z")
                                        {
                                            throw new UEG_Exception(CodeErreurImportation, LoadPack.StringFormat("Plus de code de disponible dans le rayon {0}", ToutesInformations.Code_Rayon[0]));
                                        }
                                        // The next code is the character after the first character
                                        // of the current maximum, e.g. a maximum of "c" gives "d".
                                        s1 = ((Char)(s2[0] + 1)).ToString();
                                    }

                                    // Records the new external-to-internal famille mapping in
                                    // ref_famille with Critic priority. The famille row itself is
                                    // created further down, by MetierFamille.
                                    ContexteMetier.SendToReplicateur(new InstructionInsert("ref_famille", new Field("no_famille", ""), new Field("code_famille", ToutesInformations.Code_Famille), new Field("no_param_referencier", _No_Param_Referencier)), RepCommon.Constantes.RepPriorities.Critic, RepCommon.Constantes.JobTypes.Sql);
                                }
                            }
                            // s1 stays "" when the code was numeric and at most 9 but the
                            // conversion did not apply. Otherwise it holds the digit, the mapped
                            // code or the new letter.
                            ToutesInformations.Code_Famille = s1;
                        }
                        #endregion
                        // The Polaris code is rayon char + famille char + up to two sous-famille
                        // chars. For example, rayon "H", famille "7" and sous-famille "305" give
                        // "H730".
                        ImportBase.Code_Polaris = ToutesInformations.Code_Rayon[0].ToString() + ToutesInformations.Code_Famille[0].ToString() + ToutesInformations.Code_SousFamille.Substring(0, Math.Min(2, ToutesInformations.Code_SousFamille.Length));
                    }
                    else
                    {
                        // Without CalculRFS, the Polaris code read from the file is only trimmed
                        // to the column size.
                        ImportBase.Code_Polaris = ALaBonneTaille(ImportBase.Code_Polaris, DescriptionChampNom);
                    }

                    // The famille is keyed on the first character of its possibly converted code,
                    // under this rayon's number.
                    norteRo.Metier.BaseSetup.MetierClassification MetierFamille = norteRo.Metier.BaseSetup.MetierClassification.LoadClassification(ContexteMetier, ToutesInformations.Code_Famille[0].ToString(), MetierRayon.GetClassificationNoClassification());
                    if (MetierFamille == null)
                    {
                        IExtracteur.Message(LoadPack.StringFormat("Création de la famille : {0}", ToutesInformations.LibelleFamille));
                        MetierFamille = norteRo.Metier.BaseSetup.MetierClassification.CreateClassification(ContexteMetier, MetierRayon.GetClassificationNoClassification());
                        MetierFamille.SetClassificationCode(ToutesInformations.Code_Famille[0].ToString());
                    }
                    MetierFamille.SetClassificationLibelle(ToutesInformations.LibelleFamille);
                    MetierFamille.Sauvegarde(ContexteMetier, true);

                    // The sous-famille code keeps at most two characters, matching the last part
                    // of the computed Polaris code.
                    String sousfamille = ToutesInformations.Code_SousFamille.Substring(0, Math.Min(2, ToutesInformations.Code_SousFamille.Length));
                    norteRo.Metier.BaseSetup.MetierClassification MetierSousFamille = norteRo.Metier.BaseSetup.MetierClassification.LoadClassification(ContexteMetier, sousfamille.ToString(), MetierFamille.GetClassificationNoClassification());
                    if (MetierSousFamille == null)
                    {
                        IExtracteur.Message(LoadPack.StringFormat("Création de la sous-famille : {0}", ToutesInformations.LibelleSousFamille));
                        MetierSousFamille = norteRo.Metier.BaseSetup.MetierClassification.CreateClassification(ContexteMetier, MetierFamille.GetClassificationNoClassification());
                        MetierSousFamille.SetClassificationCode(sousfamille);
                    }
                    MetierSousFamille.SetClassificationLibelle(ToutesInformations.LibelleSousFamille);
                    // The sous-famille gets the default grid, season, label and tax group whether
                    // it was just created or already existed, so existing values are overwritten
                    // on each import.
                    MetierSousFamille.SetClassificationNoGrilleTaille(Grille == "" ? (Int64?)null : Convert.ToInt64(Grille));
                    MetierSousFamille.SetClassificationNoSaison(Saison == "" ? (Int64?)null : Convert.ToInt64(Saison));
                    MetierSousFamille.SetClassificationNoEtiquette(Etiquette == "" ? (Int64?)null : Convert.ToInt64(Etiquette));
                    MetierSousFamille.SetClassificationNoGroupeTaxe(_UserParams.LocalComportement.TaxeDefault == "" ? null : (Int64?)Convert.ToInt64(_UserParams.LocalComportement.TaxeDefault));
                    MetierSousFamille.Importation = true;
                    MetierSousFamille.Sauvegarde(ContexteMetier, true);

                    // Links the import entry to the saved sous-famille's number. The
                    // null-conditional passes null if no number is returned.
                    MappageAuto(Source, ImportBase, MetierSousFamille.GetClassificationNoClassification()?.ToString());
                }
            }
            #endregion
            #region[Options]
            else
            {
                // Classification mode: each row is walked from level 0 down, using each saved
                // node's number as the parent of the next level.
                ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);

                foreach (InfoClassification InfoClassification in list)
                {
                    // A null parent makes level 0 a root classification.
                    Int64? NoClassification = null;

                    for (Int32 i = 0; i < InfoClassification.Codes.Count; i++)
                    {
                        // An empty or null code ends the walk for this row, and deeper levels are
                        // skipped.
                        if (InfoClassification.Codes[i] == "" || InfoClassification.Codes[i] == null) break;

                        // The lookup is by code within the current parent, so the same code under
                        // different parents gives distinct classifications.
                        norteRo.Metier.BaseSetup.MetierClassification MetierClassification = norteRo.Metier.BaseSetup.MetierClassification.LoadClassification(ContexteMetier, InfoClassification.Codes[i], NoClassification);

                        if (MetierClassification == null)
                        {
                            MetierClassification = norteRo.Metier.BaseSetup.MetierClassification.CreateClassification(ContexteMetier, NoClassification);
                        }

                        // An existing classification is written only if its code or label differs,
                        // which avoids saving unchanged rows again.
                        if (MetierClassification.IsCreation() || InfoClassification.Codes[i] != MetierClassification.GetClassificationCode() || InfoClassification.libelles[i] != MetierClassification.GetClassificationLibelle())
                        {
                            MetierClassification.SetClassificationCode(InfoClassification.Codes[i]);
                            MetierClassification.SetClassificationLibelle(InfoClassification.libelles[i]);

                            if (MetierClassification.IsCreation())
                            {
                                // Terminal is decided only at creation: the node is a leaf if it
                                // is the last level on the row, or if the next code is empty or
                                // null. Short-circuiting keeps Codes[i + 1] from going out of
                                // range.
                                MetierClassification.SetClassificationTerminal(i == InfoClassification.Codes.Count - 1 || InfoClassification.Codes[i + 1] == "" || InfoClassification.Codes[i + 1] == null);
                                // Only leaves receive the default grid, season, label and tax
                                // group; intermediate levels are left without them.
                                if (MetierClassification.GetClassificationTerminal())
                                {
                                    MetierClassification.SetClassificationNoGrilleTaille(Grille == "" ? (Int64?)null : Convert.ToInt64(Grille));
                                    MetierClassification.SetClassificationNoSaison(Saison == "" ? (Int64?)null : Convert.ToInt64(Saison));
                                    MetierClassification.SetClassificationNoEtiquette(Etiquette == "" ? (Int64?)null : Convert.ToInt64(Etiquette));
                                    MetierClassification.SetClassificationNoGroupeTaxe(_UserParams.LocalComportement.TaxeDefault == "" ? null : (Int64?)Convert.ToInt64(_UserParams.LocalComportement.TaxeDefault));
                                }
                                // The level number in the log is the zero-based index i, so the
                                // top level is logged as level 0.
                                ContexteMetier.Logs.Info(LoadPack.StringFormat("Création de la classification niveau {2} : {0} {1}", MetierClassification.GetClassificationParantCodeRef() + "-" + InfoClassification.Codes[i], InfoClassification.libelles[i], i));
                            }
                            else
                            {
                                ContexteMetier.Logs.Info(LoadPack.StringFormat("Modification de la classification niveau {2} : {0} {1}", MetierClassification.GetClassificationParantCodeRef() + "-" + InfoClassification.Codes[i], InfoClassification.libelles[i], i));
                            }
                            MetierClassification.Options = InfoClassification.Options;
                            // A failed save is logged as a warning and does not stop the import;
                            // the loop continues with the remaining levels and rows.
                            try
                            {
                                MetierClassification.Importation = true;
                                MetierClassification.Sauvegarde(ContexteMetier, true);
                            }
                            catch (Exception e)
                            {
                                ContexteMetier.Logs.Warning(LoadPack.StringFormat("Erreur lors de la sauvegarde de la classification niveau {2} : {0} {1}", MetierClassification.GetClassificationParantCodeRef() + "-" + InfoClassification.Codes[i], InfoClassification.libelles[i], i));
                                ContexteMetier.Logs.Warning(e);
                            }
                        }

                        // Becomes the parent for the next level. It is taken from the object even
                        // if its save just failed.
                        NoClassification = MetierClassification.GetClassificationNoClassification();
                    }
                }
            }
            #endregion
            // Runs after both modes, sending the control file produced by AddControlFile to the
            // replicator.
            _IExtracteur.SendToReplicateur(Source, AddControlFile());
        }

        #endregion
    }
    /// <summary>
    /// Imports brands into the marque table, adding a default country on insert and a supplier
    /// link.
    /// </summary>
    public class IMarque : IBaseGeneral
    {
        public IMarque(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, String No_Param_Referencier)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier)
        {

        }

        #region[Variables]
        public override TImp TypeImport { get { return TImp.Marque; } }

        public override String TitreTraitement { get { return LoadPack.Translate("Importation des marques"); } }
        public override String ActionTraitement { get { return LoadPack.Translate("Traitement des marques"); } }

        public override String Table { get { return "marque"; } }
        public override String Nom { get { return "nom"; } }
        public override String Code { get { return "code_marque"; } }
        #endregion

        /// <summary>
        /// Each newly inserted brand gets the default country from the local settings.
        /// </summary>
        protected override void GenerationFieldInsert(_ImportBase ImportBase, Fields Fields)
        {
            Fields.Add(new Field("no_pays", _UserParams.LocalComportement.PaysDefaut));
        }

        /// <summary>
        /// Adds a child instruction to the brand insert that writes a lienfourmarque row. This
        /// links the brand to the current _No_Fournisseur, with no_marque given as an empty value.
        /// </summary>
        protected override void AddInsert(_ImportBase ImportBase, Instruction Instruction)
        {
            InstInsertLienMagic InstructionInsertLiensMagic = new InstInsertLienMagic("lienfourmarque", new Field("no_marque", ""), new Field("no_fournisseur", _No_Fournisseur), false);
            Instruction.Instructions.Add(InstructionInsertLiensMagic);
        }
    }

    /// <summary>
    /// Imports stores into the magasin table, reading an optional name and city per row and adding
    /// default country, company and currency on insert.
    /// </summary>
    public class IMagasin : IBaseGeneral
    {
        /// <summary>
        /// Table and column descriptions are looked up once in the constructor and reused for every
        /// row by ALaBonneTaille.
        /// </summary>
        private InfoTable _ITable;
        private DescriptionChamp _INom;
        private DescriptionChamp _IVille;

        public IMagasin(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, String No_Param_Referencier)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier)
        {
            _ITable = _IExtracteur.InfoTables.ReturnObject("magasin");
            _INom = _ITable.Champs.ReturnObject("nom");
            _IVille = _ITable.Champs.ReturnObject("ville");
        }

        /// <summary>
        /// Per-row payload for stores. Null in a field means its column was inactive, which is
        /// distinct from an empty value.
        /// </summary>
        protected class _Magasin : _DonneeSup
        {
            public String Nom = "";
            public String Ville = "";

            public _Magasin()
            {

            }
        }

        #region[Variables]
        public override TImp TypeImport { get { return TImp.Magasin; } }

        public override String TitreTraitement { get { return LoadPack.Translate("Importation des magasins"); } }
        public override String ActionTraitement { get { return LoadPack.Translate("Traitement des magasins"); } }

        public override String Table { get { return "magasin"; } }
        /// <summary>
        /// Nom and Code both point at code_magasin, so the store code serves as both name and code
        /// for the base class.
        /// </summary>
        public override String Nom { get { return "code_magasin"; } }
        public override String Code { get { return "code_magasin"; } }
        #endregion
        #region[Gestion des tables temporaires]

        /// <summary>
        /// Reads the optional store name and city, trimmed to their column sizes. An inactive
        /// column gives null, not "".
        /// </summary>
        protected override _DonneeSup ImportSuite(ProgressTraitment Source,Int32 Cpt, String Ligne)
        {
            _Magasin _Magasin = new _Magasin();
            
            InfoChamp InfoChamp = _InfoImportation[ChampDImportation.NomMagasin];
            if (InfoChamp.Actif)
            {
                _Magasin.Nom = ALaBonneTaille(InfoChamp.Champ, _INom);
            }
            else
                _Magasin.Nom = null;

            InfoChamp = _InfoImportation[ChampDImportation.VilleMagasin];
            if (InfoChamp.Actif)
            {
                _Magasin.Ville = ALaBonneTaille(InfoChamp.Champ, _IVille);
            }
            else
                _Magasin.Ville = null;

            return _Magasin;
        }

        #endregion

        /// <summary>
        /// Adds only the fields that were read for the row, so an inactive name or city column adds
        /// no field for that column.
        /// </summary>
        protected override void GenerationField(_ImportBase ImportBase, Fields Fields)
        {
            _Magasin _Magasin = (_Magasin)ImportBase.DonneeSup;
            if (_Magasin.Nom != null)
            {
                Fields.Add(new Field("nom", _Magasin.Nom));
            }
            if (_Magasin.Ville != null)
            {
                Fields.Add(new Field("ville", _Magasin.Ville));
            }
        }

        /// <summary>
        /// New stores receive the default country, company and currency from the local settings.
        /// </summary>
        protected override void GenerationFieldInsert(_ImportBase ImportBase, Fields Fields)
        {
            Fields.Add(new Field("no_pays", _UserParams.LocalComportement.PaysDefaut));
            Fields.Add(new Field("no_societe", _UserParams.LocalComportement.SocieteDefaut));
            Fields.Add(new Field("no_monnaies", _UserParams.LocalComportement.MonnaieDefaut));
        }
    }
}
