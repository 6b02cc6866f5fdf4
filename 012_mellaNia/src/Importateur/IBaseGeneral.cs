using System;
using System.Collections.Generic;
using LoadResources;
using logger;
using mellaNia.Common;
using mellaNia.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace mellaNia.Importateur
{
    /// <summary>
    /// Import of a simple reference table (brands, stores, sub-families...) from a supplier's
    /// file: each line gives the supplier's code (Code_Fournisseur) and the program's code
    /// (Code_Polaris, kept in the column Nom of Table), plus what ImportSuite reads. The
    /// program's row is created when no row of Table has that code (GenerationFieldInsert and
    /// AddInsert completing it), else updated with GenerationField; the supplier's code is
    /// mapped to it in ref_&lt;Table&gt; (column Code) for the reference imported. The rows are
    /// written in one transaction with the MD5 of the file (refused when imported again).
    /// </summary>
    public abstract class IBaseGeneral : Extracteur
    {
        private const Int32 CodeErreurImportation = 16777319;

        /// <summary>What a line gives besides the two codes.</summary>
        protected class _DonneeSup
        {
        }

        /// <summary>One row to import: the two codes and what ImportSuite read.</summary>
        protected class _ImportBase
        {
            public String Code_Fournisseur = "";
            public String Code_Polaris = "";
            public _DonneeSup DonneeSup;
        }

        /// <summary>The rows read, one per supplier code and program code.</summary>
        protected Dictionary<String, _ImportBase> _DicBase = new Dictionary<String, _ImportBase>();

        /// <summary>The supplier codes already read (a later row of the same code is ignored).</summary>
        protected Dictionary<String, Boolean> _DicBase2 = new Dictionary<String, Boolean>();

        /// <summary>The supplier of the reference imported (param_referencier.no_fournisseur).</summary>
        protected String _No_Fournisseur = "";

        protected IBaseGeneral(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, String No_Param_Referencier)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, "", false, "")
        {
        }

        public abstract String TitreTraitement { get; }
        public abstract String ActionTraitement { get; }

        /// <summary>The program's table.</summary>
        public abstract String Table { get; }

        /// <summary>Its column holding the program's code.</summary>
        public abstract String Nom { get; }

        /// <summary>The column of ref_&lt;Table&gt; holding the supplier's code.</summary>
        public abstract String Code { get; }

        protected override void Init(ProgressTraitment Source)
        {
            _DicBase.Clear();
            _DicBase2.Clear();
            _No_Fournisseur = _IExtracteur.DonneeMoiLeNoDe(Source, String.Format("SELECT no_fournisseur FROM param_referencier WHERE no_param_referencier = '{0}'", _No_Param_Referencier.Replace("'", "''")));
            _IExtracteur.Message(ActionTraitement);
        }

        protected override void Fin(ProgressTraitment Source)
        {
        }

        protected override void Import(ProgressTraitment Source, Int32 Cpt, String Ligne)
        {
            _ImportBase ImportBase = new _ImportBase();
            InfoChamp InfoChamp = _InfoImportation[ChampDImportation.Code_Fournisseur];
            if (!InfoChamp.Actif)
                throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code Fournisseur"));
            ImportBase.Code_Fournisseur = InfoChamp.Champ;
            InfoChamp = _InfoImportation[ChampDImportation.Code_Polaris];
            if (!InfoChamp.Actif)
                throw new UEG_Exception(CodeErreurImportation, LoadPack.Translate("Code Polaris"));
            ImportBase.Code_Polaris = InfoChamp.Champ;
            if (ImportBase.Code_Fournisseur == "" || ImportBase.Code_Polaris == "")
            {
                MessageErr(LoadPack.StringFormat("Ligne {0} sans code : {1}", Cpt, Ligne));
                return;
            }
            ImportBase.DonneeSup = ImportSuite(Source, Cpt, Ligne);
            String s = String.Format("{0}-{1}", ImportBase.Code_Fournisseur, ImportBase.Code_Polaris);
            if (!_DicBase.ContainsKey(s) && !_DicBase2.ContainsKey(ImportBase.Code_Fournisseur))
            {
                _DicBase2.Add(ImportBase.Code_Fournisseur, true);
                _DicBase.Add(s, ImportBase);
            }
        }

        /// <summary>Reads what the line gives besides the codes.</summary>
        protected virtual _DonneeSup ImportSuite(ProgressTraitment Source, Int32 Cpt, String Ligne)
        {
            return new _DonneeSup();
        }

        /// <summary>Columns written on the program's row, created or updated.</summary>
        protected virtual void GenerationField(_ImportBase ImportBase, Fields Fields)
        {
        }

        /// <summary>Columns written only when the program's row is created.</summary>
        protected virtual void GenerationFieldInsert(_ImportBase ImportBase, Fields Fields)
        {
        }

        /// <summary>Instructions attached to the creation of a row (they receive its key).</summary>
        protected virtual void AddInsert(_ImportBase ImportBase, Instruction Instruction)
        {
        }

        public override void Enregistrement(ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(TitreTraitement, LoadPack.Translate("Ecriture dans la base"), true));
            Source.Stats.ChangeToStep(0, _DicBase.Count);
            InfoTable InfoTable = _IExtracteur.InfoTables.ReturnObject(Table);
            DescriptionChamp DescriptionChampNom = InfoTable?.Champs.ReturnObject(Nom);
            using (ContexteMetier ctx = _IExtracteur.CreateContexteMetier(Source))
            {
                var ins = new Instructions();
                foreach (_ImportBase ImportBase in _DicBase.Values)
                {
                    Source.CancelCheck();
                    if (DescriptionChampNom != null)
                        ImportBase.Code_Polaris = ALaBonneTaille(ImportBase.Code_Polaris, DescriptionChampNom);
                    List<long> existe = ctx.SqlList<long>(String.Format("SELECT no_{0} FROM {0} WHERE {1}::text = {{0}} AND quarantaine = 0 ORDER BY no_{0} LIMIT 1", Table, Nom), ImportBase.Code_Polaris);
                    Fields fields = new Fields();
                    GenerationField(ImportBase, fields);
                    if (existe.Count == 0)
                    {
                        MagicField cle = new MagicField("no_" + Table);
                        fields.Insert(0, cle);
                        if (!fields.Contains(Nom)) fields.Add(new Field(Nom, ImportBase.Code_Polaris));
                        GenerationFieldInsert(ImportBase, fields);
                        Instruction creation = new InsInsertMagic(Table, fields.ToArray());
                        AddInsert(ImportBase, creation);
                        creation.Instructions.Add(new InsInsertMagic("ref_" + Table,
                            new Field("no_param_referencier", _No_Param_Referencier), new Field(Code, ImportBase.Code_Fournisseur), new Field("quarantaine", 0)));
                        ins.Add(creation);
                        _IExtracteur.Message(LoadPack.StringFormat("Création : {0} ({1})", ImportBase.Code_Polaris, ImportBase.Code_Fournisseur));
                    }
                    else
                    {
                        if (fields.Count > 0)
                            ins.Add(new InstructionUpdate(Table, fields, existe[0]));
                        ins.Add(Mappage(ImportBase, existe[0].ToString()));
                    }
                }
                ins.Add(AddControlFile());
                _IExtracteur.SendToReplicateur(Source, ins);
            }
        }

        /// <summary>
        /// Maps the supplier's code of the row to the program's number No (a new row when the
        /// reference has no mapping of that code yet).
        /// </summary>
        protected void MappageAuto(ProgressTraitment Source, _ImportBase ImportBase, String No)
        {
            _IExtracteur.SendToReplicateur(Source, Mappage(ImportBase, No ?? ""));
        }

        Instruction Mappage(_ImportBase ImportBase, String No)
        {
            var champs = new List<Field>
            {
                new Field("no_param_referencier", _No_Param_Referencier),
                new Field(Code, ImportBase.Code_Fournisseur),
                new Field("quarantaine", 0),
            };
            if (No != "") champs.Add(new Field("no_" + Table, No));
            return new InstInsertToUpdateMagic("ref_" + Table, new[] { "no_param_referencier", Code }, champs);
        }
    }
}
