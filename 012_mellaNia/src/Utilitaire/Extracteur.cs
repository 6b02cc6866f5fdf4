/*
 * Imports one data file of a chosen kind, with Importer calling the subclass hooks in a fixed
 * order. It logs, calls Init, skips a file already recorded in filecontrol, and hands a
 * LecteurFile the TraitmentEntete callback, which routes lines to Import. It then calls Fin, and
 * calls Enregistrement only if _ToBeContinue is still true. While lines are handled, subclasses
 * use the helpers here to read barcodes from the current line's fields in _InfoImportation, turn
 * codes such as store, brand or category into database numbers or labels, and reformat dates and
 * prices. Resolved codes are cached in dictionaries that last as long as the instance. An unknown
 * code is warned about once and becomes insert instructions queued in _Instructions. Every
 * warning, debug message and caught exception adds one to _CptError.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using IOLicence;
using logger;
using NetworkLayer.Utilitaires;
using norteRo.Metier.BaseSetup;
using ICSharpCode.SharpZipLib.Zip;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;
using LoadResources;
using mellaNia.Common;
using mellaNia.EDI;
using mellaNia.Importateur;
using GroupRef = mellaNia.Importateur.IModeleNew.GroupRef;

#endregion

namespace mellaNia.Utilitaire
{
    /// <summary>
    /// Subclasses supply TypeImport and the Init, Import, Fin and Enregistrement hooks. All per-run
    /// state lives in instance fields, so one instance handles one file at a time, and its code
    /// caches carry over from one Importer call to the next on the same instance.
    /// </summary>
    public abstract class Extracteur
    {
        #region Constructeur

        /// <summary>
        /// Stores the settings and resolves the import profile for this kind of import; the
        /// parameters are kept as given and not checked.
        /// </summary>
        public Extracteur(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, string No_Param_Referencier, string No_Collection, bool ForcerMonnaies, string No_Monnaies)
        {
            _OptionImp = OptionImp;
            _No_Param_Referencier = No_Param_Referencier;
            _No_Collection = No_Collection;
            _UserParams = UserParams;
            _IExtracteur = IExtracteur;
            // TypeImport is abstract, so this calls the subclass override before the subclass
            // constructor body has run; that override must not depend on fields the subclass
            // constructor sets.
            _InfoImportation = _OptionImp[TypeImport];
            _ForcerMonnaies = ForcerMonnaies;
            _No_Monnaies = No_Monnaies;
        }

        #endregion

        /// <summary>
        /// Set by ControleDuFichier and read by AddControlFile, so the check must run first or the
        /// control row is built with an empty hash; Modele imports return from ControleDuFichier
        /// before this is assigned.
        /// </summary>
        protected string MD5 = "";
        protected internal string _No_Param_Referencier = "";
        protected string _No_Monnaies = "";
        /// <summary>
        /// Cache of currency parities keyed by store number, consulted by RetourMonnaiesMagasin
        /// before it queries the database.
        /// </summary>
        private Dictionary<Int64, MetierMonnaiesParites> _MagMonnaies = new Dictionary<long, MetierMonnaiesParites>();

        #region Requetes

        /// <summary>
        /// Query templates filled with string.Format: {0} is the code from the file and {1} the
        /// referencier number. Callers escape the code first, either by doubling single quotes or
        /// with StringSQL.AddSlash. Every query keeps only rows whose quarantaine is 0.
        /// </summary>
        protected internal const string _RMagasin = "SELECT no_magasin FROM ref_magasin WHERE code_magasin = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        /// <summary>
        /// Takes only {0}: it searches the magasin table directly by its own code, with no
        /// referencier link; NoMagasin picks it when the MagasinPolaris option is on.
        /// </summary>
        protected internal const string _RMagasinCode = "SELECT no_magasin FROM magasin WHERE code_magasin = '{0}' AND quarantaine = 0";
        protected internal const string _RCollection = "SELECT no_collection FROM ref_collection WHERE code_collection = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RSaison = "SELECT no_saison FROM ref_saison WHERE code_saison = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RMarque = "SELECT no_marque FROM ref_marque WHERE code_marque = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RCat1 = "SELECT no_categorie1 FROM ref_categorie1 WHERE code_categorie1 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RCat2 = "SELECT no_categorie2 FROM ref_categorie2 WHERE code_categorie2 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RCat3 = "SELECT no_categorie3 FROM ref_categorie3 WHERE code_categorie3 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RCat4 = "SELECT no_categorie4 FROM ref_categorie4 WHERE code_categorie4 = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RTaille = "SELECT libtaille FROM ref_taille WHERE code_taille = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        /// <summary>
        /// These return the level label through a LEFT JOIN, so a ref row with no matching niveau
        /// row still yields a row whose libelle is null.
        /// </summary>
        protected internal const string _RNiv1 = "SELECT libelle FROM ref_niveau1 AS r LEFT JOIN niveau1 AS n ON(r.no_niveau1 = n.no_niveau1) WHERE r.code_niveau1 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0";
        protected internal const string _RNiv2 = "SELECT libelle FROM ref_niveau2 AS r LEFT JOIN niveau2 AS n ON(r.no_niveau2 = n.no_niveau2) WHERE r.code_niveau2 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0";
        protected internal const string _RNiv3 = "SELECT libelle FROM ref_niveau3 AS r LEFT JOIN niveau3 AS n ON(r.no_niveau3 = n.no_niveau3) WHERE r.code_niveau3 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0";
        protected internal const string _RNiv4 = "SELECT libelle FROM ref_niveau4 AS r LEFT JOIN niveau4 AS n ON(r.no_niveau4 = n.no_niveau4) WHERE r.code_niveau4 = '{0}' AND r.no_param_referencier = '{1}' AND r.quarantaine = 0";
        protected internal const string _RSousFamille = "SELECT no_sous_famille FROM ref_sous_famille WHERE code_sous_famille = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        /// <summary>
        /// Same filter as _RSousFamille but returns the ref row's own key instead of the linked
        /// sub-family number.
        /// </summary>
        protected internal const string _RefSousFamille = "SELECT no_ref_sous_famille FROM ref_sous_famille WHERE code_sous_famille = '{0}' AND no_param_referencier = '{1}' AND quarantaine = 0";
        protected internal const string _RSousFamilleNormal = "SELECT no_sous_famille FROM sous_famille WHERE code_rfs = '{0}' AND quarantaine = 0";
        protected internal const string _RVendeur = "SELECT no_vendeur FROM vendeur WHERE code_vendeur = '{0}' AND quarantaine = 0";

        #region
        /// <summary>
        /// The "New" variants return the number in column 0 and a label in column 1, the shape
        /// _CalculNoNew reads with GetInt64(0) and GetString(1).
        /// </summary>
        protected internal const string _RMarqueNew = "SELECT rm.no_marque, ma.nom FROM ref_marque as rm LEFT JOIN marque as ma USING(no_marque) WHERE code_marque = '{0}' AND no_param_referencier = '{1}' AND rm.quarantaine = 0";
        protected internal const string _RCollectionNew = "SELECT rc.no_collection, co.libelle FROM ref_collection as rc LEFT JOIN collection as co USING(no_collection) WHERE code_collection = '{0}' AND no_param_referencier = '{1}' AND rc.quarantaine = 0";
        protected internal const string _RSaisonNew = "SELECT rs.no_saison, s.libelle FROM ref_saison as rs LEFT JOIN saison as s using(no_saison) WHERE code_saison = '{0}' AND no_param_referencier = '{1}' AND rs.quarantaine = 0";
        protected internal const string _RCat1New = "SELECT no_categorie1, c.libelle FROM ref_categorie1 as rc LEFT JOIN categorie1 as c USING(no_categorie1) WHERE code_categorie1 = '{0}' AND no_param_referencier = '{1}' AND rc.quarantaine = 0";
        protected internal const string _RCat2New = "SELECT no_categorie2, c.libelle FROM ref_categorie2 as rc LEFT JOIN categorie2 as c USING(no_categorie2) WHERE code_categorie2 = '{0}' AND no_param_referencier = '{1}' AND rc.quarantaine = 0";
        protected internal const string _RCat3New = "SELECT no_categorie3, c.libelle FROM ref_categorie3 as rc LEFT JOIN categorie3 as c USING(no_categorie3) WHERE code_categorie3 = '{0}' AND no_param_referencier = '{1}' AND rc.quarantaine = 0";
        protected internal const string _RCat4New = "SELECT no_categorie4, c.libelle FROM ref_categorie4 as rc LEFT JOIN categorie4 as c USING(no_categorie4) WHERE code_categorie4 = '{0}' AND no_param_referencier = '{1}' AND rc.quarantaine = 0";
        /// <summary>
        /// The store variants return six columns, which sends _CalculNoNew into its FieldCount &gt;
        /// 2 branch, where the label is built by ProcedureFormatage.PMagasin instead of read
        /// directly.
        /// </summary>
        protected internal const string _RMagasinNew = "SELECT no_magasin, ma.ordermagasin, ma.code_magasin, ma.nom, ma.ville, ma.t_nomsociete FROM ref_magasin as rm LEFT JOIN magasin as ma USING(no_magasin) WHERE rm.code_magasin = '{0}' AND no_param_referencier = '{1}' AND rm.quarantaine = 0";
        protected internal const string _RMagasinCodeNew = "SELECT no_magasin, ma.ordermagasin, ma.code_magasin, ma.nom, ma.ville, ma.t_nomsociete FROM magasin as ma WHERE ma.code_magasin = '{0}' AND ma.quarantaine = 0";
        /// <summary>
        /// Has only a {0} slot; the referencier argument that _CalculNoNew also passes is ignored
        /// by string.Format. Only classifications flagged terminal match.
        /// </summary>
        protected internal const string _RSousFamilleNormalNew = "SELECT no_classification, classLibelle(c.t_coderef , array_to_string(getnomclassification(c.no_classification), ', ')) FROM classification as c WHERE t_coderef = '{0}' AND terminal and quarantaine = 0";

        protected internal const string _RSousFamilleNew = "SELECT rf.no_sous_famille,  classLibelle(c.t_coderef , array_to_string(getnomclassification(c.no_classification), ', ')) FROM ref_sous_famille as rf LEFT JOIN classification as c ON(rf.no_sous_famille = c.no_classification) WHERE code_sous_famille = '{0}' AND no_param_referencier = '{1}' AND rf.quarantaine = 0";
        #endregion

        #endregion

        #region field

        /// <summary>
        /// The host the importer reports to and queries through: messages, warnings, logging, SQL
        /// lookups and business contexts all go through it.
        /// </summary>
        protected internal IExtracteur _IExtracteur;
        protected IParamsValues _UserParams;
        protected OptionImp _OptionImp;

        #region Open

        /// <summary>
        /// Per-kind flags with the shape of the ref OpenX argument of the _Calcul methods. Those
        /// methods set OpenX true when a code is unknown and the bare reference-row insert is
        /// queued, and false when an auto-creation path takes over.
        /// </summary>
        protected internal bool _OpenSous_Famille;
        protected internal bool _OpenCollection;
        protected internal bool _OpenMagasin;
        protected internal bool _OpenVendeur;
        protected internal bool _OpenSaison;
        protected internal bool _OpenMarque;
        protected internal bool _OpenCategorie1;
        protected internal bool _OpenCategorie2;
        protected internal bool _OpenCategorie3;
        protected internal bool _OpenCategorie4;
        protected internal bool _OpenNiveau1;
        protected internal bool _OpenNiveau2;
        protected internal bool _OpenNiveau3;
        protected internal bool _OpenNiveau4;
        protected internal bool _OpenTaille;
        #endregion

        #region

        /// <summary>
        /// Path of the file being imported, set at the start of Importer; AddControlFile reads its
        /// size from here.
        /// </summary>
        protected string _FileName = "";
        /// <summary>
        /// Count of everything reported during a run: reset to 0 by Importer, raised by MessageErr,
        /// MessageDebug, WriteException and the value returned by the reader's Run.
        /// </summary>
        protected int _CptError;

        /// <summary>
        /// Set true at the start of each run; if a subclass clears it during reading or Fin,
        /// Importer skips Enregistrement and reports that nothing will be imported.
        /// </summary>
        protected bool _ToBeContinue = true;
        /// <summary>
        /// Cache for the string overload of NoMagasin, keyed by the raw code; only found stores are
        /// added, so an unknown code is queried and warned about again each time.
        /// </summary>
        private Dictionary<string, string> DicMagasin = new Dictionary<string, string>();
        /// <summary>
        /// Cache for the long? overload of NoMagasin, keyed by the code after StringSQL.AddSlash
        /// escaping, not the raw code.
        /// </summary>
        private Dictionary<string, long> DicNoMagasin = new Dictionary<string, long>();

        /// <summary>
        /// Collects the insert instructions queued by the _Calcul methods for codes missing from
        /// the database, in the order they were found.
        /// </summary>
        protected Instructions _Instructions = new Instructions();

        /// <summary>
        /// String caches, one per reference kind, passed as DicNo to _CalculLibelle or the
        /// ProgressTraitment _CalculNo. A code found missing is stored with an empty or null value,
        /// so its warning and insert are produced only once per instance.
        /// </summary>
        protected internal Dictionary<string, string> _ErrNiveau1 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrNiveau2 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrNiveau3 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrNiveau4 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrCategorie1 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrCategorie2 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrCategorie3 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrCategorie4 = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrSaison = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrMarque = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrMagasin = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrVendeur = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrCollection = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrSous_Famille = new Dictionary<string, string>();
        protected internal Dictionary<string, string> _ErrTaille = new Dictionary<string, string>();

        /// <summary>
        /// long? caches for the ContexteMetier _CalculNo. A code stored with null marks one already
        /// reported missing, and a cache hit returns that null without querying again.
        /// </summary>
        protected internal Dictionary<string, long?> _ErrNoNiveau1 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoNiveau2 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoNiveau3 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoNiveau4 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoCategorie1 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoCategorie2 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoCategorie3 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoCategorie4 = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoSaison = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoMarque = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoMagasin = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoCollection = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoSous_Famille = new Dictionary<string, long?>();
        protected internal Dictionary<string, long?> _ErrNoTaille = new Dictionary<string, long?>();
        /// <summary>
        /// GroupRef caches for _CalculNoNew. A missing code is stored as a GroupRef holding only
        /// LibelleFourn, so later hits return an entry without a number.
        /// </summary>
        protected internal Dictionary<string, GroupRef> _ErrNoMarqueRef = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoCollectionRef = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoSaisonRef = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoCategorie1Ref = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoCategorie2Ref = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoCategorie3Ref = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoCategorie4Ref = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrNoMagasinRef = new Dictionary<string, GroupRef>();
        protected internal Dictionary<string, GroupRef> _ErrSous_FamilleRef = new Dictionary<string, GroupRef>();

        protected string _No_Collection;
        #endregion

        #endregion





        /// <summary>
        /// When true, Importer loads the parities of _No_Monnaies before reading. _No_Monnaies must
        /// then hold digits, because Convert.ToInt64 throws on its empty default.
        /// </summary>
        protected bool _ForcerMonnaies = false;
        /// <summary>
        /// Parities loaded by Importer when _ForcerMonnaies is set, valued at the moment of
        /// loading; otherwise left as it was.
        /// </summary>
        protected MetierMonnaiesParites _MetierMonnaiesParites;

        #region properties
        /// <summary>
        /// Number of warnings, debug messages and errors of the last run; read it after Importer
        /// returns.
        /// </summary>
        public int CptError
        {
            get { return _CptError; }
        }

        public IExtracteur IExtracteur
        {
            get { return _IExtracteur; }
        }

        public OptionImp OptionImp
        {
            get { return _OptionImp; }
        }

        #region info

        /// <summary>
        /// Import profile for TypeImport, taken from OptionImp in the constructor. It is indexed by
        /// ChampDImportation to reach the current line's field values (Champ, Actif) and by
        /// OptionImportion to reach settings.
        /// </summary>
        protected internal InfoImportation _InfoImportation;


        #endregion
        #endregion

        #region fonction
        /// <summary>
        /// Chooses the profile, the reader and the filecontrol type for the subclass; it is also
        /// read during construction.
        /// </summary>
        public abstract TImp TypeImport { get; }

        /// <summary>
        /// Runs one complete import of FileName. Exceptions from reading, Fin and Enregistrement
        /// are counted and stored in Source.ContextReturnData rather than thrown. Exceptions from
        /// Init, from the duplicate check or from loading parities leave the method after the log
        /// switch is closed.
        /// </summary>
        public virtual void Importer(string FileName, ProgressTraitment Source)
        {
            // Every per-run field is shared instance state, so the lock keeps two threads from
            // importing through the same instance at once.
            lock (this)
            {
                // The audit entry is written before anything else, so even a file later skipped as
                // already processed is recorded.
                Source.Logs.NF525.Audit140_ImportationDonnees(LoadPack.StringFormat("Importation {0} du fichier {1}", TypeImport.ReturnDescription(), FileName));
            
            
                    // Resets the per-run counters and the continue flag; the code caches and
                    // _Instructions are not touched here.
                    _CptError = 0;
                    _ToBeContinue = true;
                    _FileName = FileName;
                    ProgressTraitment.LogSwitch LogSwitch = null;
                    try
                    {
                        // Switches logging to an "Importation" log when the host is graphical or
                        // has no log active; the switch is kept so the finally block can close it.
                        if (_IExtracteur.Graphique || !IExtracteur.IsLog())
                        {
                            LogSwitch = Source.UseLog("Importation");
                            Source.Logs.Info(LoadPack.StringFormat(LoadPack.StringFormat("Importation : {0}", TypeImport.ReturnDescription())));
                            _IExtracteur.SetLog(Source.Logs);
                        }
                        // Init runs before the duplicate check, so it is called even for a file
                        // that is then skipped.
                        Init(Source);
                        // The duplicate check only happens in non-graphical mode, and graphical
                        // mode never reaches Enregistrement either.
                        if (!_IExtracteur.Graphique)
                        {
                            if (ControleDuFichier(Source, FileName))
                            {
                                // MessageErr also adds one to _CptError, so a skipped file reports
                                // one error; the finally block still runs on this return.
                                MessageErr(LoadPack.StringFormat("Le fichier \"{0}\" a déjà été traité. Il est donc ignoré", new FileInfo(FileName).Name.ToUpper()));
                                return;
                            }
                        }
                        _IExtracteur.Message(LoadPack.StringFormat("Traitement du fichier \"{0}\"", new FileInfo(FileName).Name.ToUpper()));
                        if (_ForcerMonnaies)
                        {
                            // A ContexteMetier is built only here, for the parity lookup;
                            // Convert.ToInt64 throws when _No_Monnaies is not a number, and that
                            // exception is outside the inner try.
                            ContexteMetier ctxMetier = _IExtracteur.CreateContexteMetier(Source);
                            _MetierMonnaiesParites = MetierMonnaiesParites.LoadFromParite(ctxMetier, Convert.ToInt64(_No_Monnaies), DateTime.Now);
                        }

                        try
                        {
                            // The reader is given the file, the profile, TraitmentEntete as its
                            // callback and the host; whatever count Run returns is added to the
                            // errors already counted.
                            LecteurFile lecteur = LecteurFile.ReturnLecteurEDI(_FileName, _InfoImportation, TraitmentEntete, _IExtracteur, TypeImport);
                            _CptError += lecteur.Run(Source, this);

                            // Fin always runs once Run returns without throwing, whether or not
                            // errors were reported.
                            Fin(Source);

                            if (!_IExtracteur.Graphique)
                            {
                                // Only a subclass clearing _ToBeContinue stops the save; a
                                // non-zero _CptError alone does not.
                                if (_ToBeContinue)
                                {
                                    Enregistrement(Source);
    
                                }
                                else
                                {
                                    IExtracteur.Message(LoadPack.Translate("Il y a eu des erreurs rien ne sera importer"));
                                }
                            }
                            // Printed also after a refused save, so this message only means the
                            // run reached its end.
                            IExtracteur.Message(LoadPack.Translate("Traitement terminé"));
                        }
                        catch (Exception e1)
                        {
                            // WriteException adds one error and forwards the exception to the
                            // host; keeping it in ContextReturnData lets the caller see why the
                            // run stopped.
                            WriteException(e1);
                            Source.ContextReturnData = e1;
                        }
                    }
                    finally
                    {
                        // LogSwitch is non-null only when the log was switched at the start, so
                        // only that case writes the closing line and disposes it.
                        if (LogSwitch != null)
                        {
                            Source.Logs.Info(LoadPack.Translate("Fin du traitement"));
                            // The empty using block just disposes the switch, which requires it to
                            // be IDisposable.
                            using (LogSwitch){}
                        }
                    }

            }
        }



        /// <summary>
        /// Decides whether and how a line reaches Import. When the header field is active, its
        /// value is looked up, ignoring case, in the semicolon-separated list of option
        /// EnteteDeLigne, and its zero-based position becomes Cpt. For example, with the list
        /// "H;L;T" and a header value "l", Import gets Cpt 1. A header that is not in the list
        /// drops the line silently.
        /// </summary>
        protected virtual void TraitmentEntete(ProgressTraitment Source, string Ligne)
        {
            InfoChamp IEntete = _InfoImportation[ChampDImportation.EnteteLigne];
            if (IEntete != null)
            {
                if (IEntete.Actif)
                {
                    // The list entries are lowered but not trimmed, so "H; L" yields " l", which
                    // does not match a header value of "l".
                    string[] entet = _InfoImportation[OptionImportion.EnteteDeLigne].String.ToLower().Split(';');
                    
                    bool ok = false;
                    int i = 0;
                    foreach (string enteteligne in entet)
                    {
                        if (IEntete.Champ.ToLower() == enteteligne)
                        {
                            ok = true;
                            break;
                        }
                        i++;
                    }

                    if(ok)_Import(Source, i, Ligne);
                    return;
                }
            }
            // With no header field, or an inactive one, every line reaches Import with Cpt 0.
            _Import(Source, 0, Ligne);
        }

        /// <summary>
        /// Hook order in Importer: Init once, Import for each line the reader delivers, Fin once,
        /// then Enregistrement only in non-graphical mode when _ToBeContinue is still true.
        /// </summary>
        protected abstract void Import(ProgressTraitment Source, int Cpt, string Ligne);
        protected abstract void Init(ProgressTraitment Source);
        protected abstract void Fin(ProgressTraitment Source);
        public abstract void Enregistrement(ProgressTraitment Source);
        /// <summary>
        /// Counts the exception as one error before handing it to the host's own reporting.
        /// </summary>
        public void WriteException(Exception e)
        {
            _CptError += 1;
            IExtracteur.WriteException(e);
        }

        private void _Import(ProgressTraitment Source, int Cpt, string Ligne)
        {
            Import(Source, Cpt, Ligne);
        }

        #region Acesseur

        /// <summary>
        /// Cuts a value to the size described by DChamp, where a size of 0 means no limit. For
        /// example, "ABCDEFG" with Taille 3 gives "ABC", and with Taille 10 it stays "ABCDEFG".
        /// </summary>
        protected internal string ALaBonneTaille(string Donnne, DescriptionChamp DChamp)
        {
            int Taille = Convert.ToInt32(DChamp.Taille);
            if (Taille == 0)
            {
                Taille = Int32.MaxValue;
            }
            return Donnne.Substring(0, Math.Min(Taille, Donnne.Length));
        }

        /// <summary>
        /// Returns the second barcode of the current line, or "" when model lookup is on for a
        /// non-Modele import. The value is trimmed and has its leading zeros removed; for example "
        /// 0012345 " becomes "12345". Unless CodeBizarre is set, a non-numeric value gives ""
        /// without any warning. When CalCle is on, the result goes through Ean13.CalculEan.
        /// </summary>
        protected string GencodBis(string ligne)
        {
            if (_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True &&
                TypeImport != TImp.Modele)
            {
                return "";
            }
            InfoChamp Gencodbis = _InfoImportation[ChampDImportation.Gencodbis];
            if (Gencodbis != null && Gencodbis.Actif)
            {
                // The cleaned value is written back into the profile field, so any later reader of
                // Gencodbis on this line sees the stripped form.
                Gencodbis.Champ = Gencodbis.Champ.Trim().TrimStart(new char[] { '0' });
                if (!(_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True))
                {
                    if (!Ean13.Numeric(Gencodbis.Champ))
                    {
                        return "";
                    }
                    if (_InfoImportation[OptionImportion.CalCle].TBool == TBool.True)
                    {
                        return Ean13.CalculEan(Gencodbis.Champ);
                    }
                    return Gencodbis.Champ;
                }
                return Gencodbis.Champ;
            }
            return "";
        }

        /// <summary>
        /// Returns the main barcode of the current line. Model lookup on a non-Client, non-Modele
        /// import gives "". Otherwise the code is taken, in order, from the automatic code, the
        /// code built from blocks, or the Gencod field. If none applies, the method throws when
        /// Error is true and returns "" when it is false.
        /// </summary>
        protected string Gencod(string ligne, bool Error = true)
        {
            if (TypeImport != TImp.Client &&
                (_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True &&
                TypeImport != TImp.Modele))
            {
                return "";
            }

            InfoChamp Gencod = _InfoImportation[ChampDImportation.Gencod];

            // For a Modele import with AutoGencod, an active but empty Gencod becomes "_auto_"
            // plus the trimmed size field; for example a size of " 42 " gives "_auto_42".
            if (TypeImport == TImp.Modele && _InfoImportation[OptionImportion.AutoGencod].TBool == TBool.True)
            {
                if (Gencod.Actif && Gencod.Champ == "")
                {
                    return "_auto_" + _InfoImportation[ChampDImportation.Taille].Champ.Trim();
                }

            }

            // With ConstArt, the code is built from the four block fields through FormatArt, which
            // defaults to plain concatenation. For example, blocks "0", "12", "34" and "5" give
            // "012345", which becomes "12345" once the leading zeros are removed.
            if (_InfoImportation[OptionImportion.ConstArt].TBool == TBool.True)
            {
                string Format = _InfoImportation[OptionImportion.FormatArt].String;
                if (Format == "")
                {
                    Format = "{0}{1}{2}{3}";
                }
                string b1 = _InfoImportation[ChampDImportation.blockArt1].Champ;
                string b2 = _InfoImportation[ChampDImportation.blockArt2].Champ;
                string b3 = _InfoImportation[ChampDImportation.blockArt3].Champ;
                string b4 = _InfoImportation[ChampDImportation.blockArt4].Champ;
                string gc = String.Format(Format, b1, b2, b3, b4);
                if (!(_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True))
                {
                    gc = gc.Trim().TrimStart(new char[] { '0' });
                    // A code that is empty after stripping gives "" without a warning, while a
                    // non-numeric one is reported together with the whole line.
                    if (gc == "")
                    {
                        return "";

                    }
                    if (!Ean13.Numeric(gc))
                    {
                        MessageErr(LoadPack.StringFormat("Erreur sur le code ean ({0}). Il n'est pas numeric\n{1}",
                            gc, ligne));

                        return "";
                    }
                    if (_InfoImportation[OptionImportion.CalCle].TBool == TBool.True)
                    {
                        return (Ean13.CalculEan(gc));
                    }
                    return gc;
                }
                return (gc);
            }
            if (Gencod != null && Gencod.Actif)
            {
                // The Gencod field is trimmed and stripped of leading zeros even when CodeBizarre
                // is set, and the cleaned value is written back into the profile field.
                Gencod.Champ = Gencod.Champ.Trim().TrimStart(new char[] { '0' });
                if (!(_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True))
                {
                    if (!Ean13.Numeric(Gencod.Champ))
                    {
                        MessageErr(LoadPack.StringFormat("Erreur sur le gencod ({0}). Il n'est pas numeric\n{1}",
                           Gencod.Champ, ligne));
                        return "";
                    }
                    if (_InfoImportation[OptionImportion.CalCle].TBool == TBool.True)
                    {
                        return Ean13.CalculEan(Gencod.Champ);
                    }
                    return Gencod.Champ;
                }
                return Gencod.Champ;
            }
            if (Error)
            {
                throw new UEG_Exception(16777319, LoadPack.Translate("Gencod"));
            }
            return "";
        }

        /// <summary>
        /// Returns the EAN of the current line. It follows the same block-building and validation
        /// rules as Gencod, but with no model-lookup or automatic-code step. A missing or inactive
        /// Ean field always throws.
        /// </summary>
        protected string Ean(string ligne)
        {

            InfoChamp Ean = _InfoImportation[ChampDImportation.Ean];
            if (_InfoImportation[OptionImportion.ConstArt].TBool == TBool.True)
            {
                string Format = _InfoImportation[OptionImportion.FormatArt].String;
                if (Format == "")
                {
                    Format = "{0}{1}{2}{3}";
                }
                string b1 = _InfoImportation[ChampDImportation.blockArt1].Champ;
                string b2 = _InfoImportation[ChampDImportation.blockArt2].Champ;
                string b3 = _InfoImportation[ChampDImportation.blockArt3].Champ;
                string b4 = _InfoImportation[ChampDImportation.blockArt4].Champ;
                string gc = String.Format(Format, b1, b2, b3, b4);
                if (!(_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True))
                {
                    gc = gc.Trim().TrimStart(new char[] { '0' });
                    if (gc == "")
                    {
                        return "";

                    }
                    if (!Ean13.Numeric(gc))
                    {

                        MessageErr(LoadPack.StringFormat("Erreur sur le code ean ({0}). Il n'est pas numeric\n{1}",
                            gc, ligne));
                        return "";
                    }
                    if (_InfoImportation[OptionImportion.CalCle].TBool == TBool.True)
                    {
                        return (Ean13.CalculEan(gc));
                    }
                    return gc;
                }
                return (gc);
            }
            if (Ean != null && Ean.Actif)
            {
                // Unlike Gencod, the field is trimmed and stripped of leading zeros only when
                // CodeBizarre is off; with CodeBizarre on it is returned exactly as read.
                if (!(_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True))
                {
                    Ean.Champ = Ean.Champ.Trim().TrimStart(new char[] { '0' });
                    if (Ean.Champ == "")
                    {
                        return "";

                    }
                    if (!Ean13.Numeric(Ean.Champ))
                    {
                        MessageErr(LoadPack.StringFormat("Erreur sur le code ean ({0}). Il n'est pas numeric\n{1}",
                            Ean.Champ, ligne));

                        return "";
                    }
                    if (_InfoImportation[OptionImportion.CalCle].TBool == TBool.True)
                    {
                        return (Ean13.CalculEan(Ean.Champ));
                    }
                    return Ean.Champ;
                }
                return (Ean.Champ);
            }
            throw new UEG_Exception(16777319, LoadPack.Translate("Ean13"));
        }

        /// <summary>
        /// Turns a store code into its number as a string, through DonneeMoiLeNoDe. With
        /// MagasinPolaris the code is looked up in magasin itself, otherwise through ref_magasin
        /// for this referencier. Found numbers are cached by raw code. An unknown code, meaning an
        /// empty or "%nil%" result, is warned about every time and gives "".
        /// </summary>
        public string NoMagasin(ProgressTraitment Source, String Code)
        {
            if (DicMagasin.ContainsKey(Code))
            {
                return DicMagasin[Code];
            }
            string NoMagasin = "";
            if(_InfoImportation[OptionImportion.MagasinPolaris].TBool == TBool.True)
            {
                NoMagasin = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RMagasinCode, Code.Replace("'", "''")));
            }
            else
            {
                NoMagasin = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RMagasin, Code.Replace("'", "''"), _No_Param_Referencier));
            }
            
            if (_AModifier(NoMagasin))
            {
                DicMagasin.Add(Code, NoMagasin);
                return NoMagasin;
            }
            MessageErr(LoadPack.StringFormat("Le code magasin ({0}) n'est pas défini", Code));
            return "";
        }

        /// <summary>
        /// Same lookup as the string overload but through a ContexteMetier, returning null for an
        /// unknown code. Only a null result counts as unknown here, so a 0 is cached and returned
        /// as a store number.
        /// </summary>
        public long? NoMagasin(ContexteMetier ctx, String Code)
        {
            // The code is escaped first, so both the cache key and the warning text use the
            // escaped form, with its backslashes.
            Code = RepCommon.StringSQL.AddSlash(Code);
            if (DicNoMagasin.ContainsKey(Code))
            {
                return DicNoMagasin[Code];
            }
            long? NoMagasin = 0L;
            if (_InfoImportation[OptionImportion.MagasinPolaris].TBool == TBool.True)
            {
                NoMagasin = (long?)ctx.SQLReader(string.Format(_RMagasinCode, Code));
            }
            else
            {
                NoMagasin = (long?)ctx.SQLReader(string.Format(_RMagasin, Code, _No_Param_Referencier));
            }

            if (NoMagasin != null)
            {
                DicNoMagasin.Add(Code, (long)NoMagasin);
                return (long)NoMagasin;
            }
            MessageErr(LoadPack.StringFormat("Le code magasin ({0}) n'est pas défini", Code));
            return null;
        }

        #endregion

        #region calcul

        /// <summary>
        /// Finds a number with a query that takes only the code, caching only successful lookups.
        /// On a miss, Message is formatted with the upper-cased code and reported, and the empty or
        /// null result is returned as is. The same missing code is queried and warned about again
        /// on each call.
        /// </summary>
        protected internal string _CalculNoIdentiquePolaris(ProgressTraitment Source, string Champ, string Message, Dictionary<string, string> DicNo, string ChaineSQL)
        {
            string NoM = "";
            if (DicNo.ContainsKey(Champ))
            {
                NoM = DicNo[Champ];
            }
            else
            {
                NoM = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(ChaineSQL, Champ.Replace("'", "''")));
                if (NoM == null || NoM == "")
                {
                    MessageErr(string.Format(Message, Champ.ToUpper()));
                }
                else
                {
                    DicNo.Add(Champ, NoM);
                }
            }
            return NoM;
        }

        /// <summary>
        /// Resolves a reference code to its number through ctx, with the DicNo cache. A result that
        /// is null or 0 counts as missing. The code is then reported once and insert instructions
        /// are queued according to the auto-creation options. Control always receives the code.
        /// cle, when not null, gets "-" plus the code appended, on a cache hit as well. On a cache
        /// hit OpenX keeps the caller's value.
        /// </summary>
        protected internal long? _CalculNo(ContexteMetier ctx, string Champ, Dictionary<string, long?> DicNo, string ChaineSQL, ref bool OpenX, ref string Control, string table, string ChampTable, string Message, ref string cle, Dictionary<string, InstInsertToUpdateMagic> DicInstruction = null)
        {
            Control = Champ;
            long? NoM;
            #region
            if (DicNo.ContainsKey(Champ))
            {
                NoM = DicNo[Champ];
            }
            else
            {

                NoM = (long?)ctx.SQLReader(string.Format(ChaineSQL, StringSQL.AddSlash(Champ), _No_Param_Referencier));
                if (!_AModifier(NoM))
                {
                    if (!DicNo.ContainsKey(Champ))
                    {
                        MessageErr(string.Format(Message, Champ.ToUpper()));

                        // OpenX starts true for every missing code; each auto-creation branch that
                        // handles the code sets it back to false, and whatever remains true leads
                        // to the bare reference row below.
                        OpenX = true;
                        // Category auto-creation is chosen by ChampTable containing "categorie".
                        // For table "ref_categorie1" and code "PULL", it queues an insert into
                        // categorie1 with libelle "PULL", then a ref_categorie1 row with the
                        // referencier and code_categorie1 "PULL". The same MagicField object for
                        // no_categorie1 is placed in both instructions, and the base-table insert
                        // is queued first.
                        if (_InfoImportation[OptionImportion.AutoCreationCategorie].TBool == TBool.True && ChampTable.IndexOf("categorie") >= 0)
                        {
                            OpenX = false;

                            String tableCat = table.Replace("ref_", "");
                            MagicField NoCat = new MagicField("no_" + tableCat);
                            InstInsertToUpdateMagic insCat = new InstInsertToUpdateMagic(tableCat,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCat,
                                    new Field("libelle", Champ),
                                } );

                            InstInsertToUpdateMagic insRefCat = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCat
                                });
                            _Instructions.Add(insCat);
                            _Instructions.Add(insRefCat);
                        }
                        // Collections follow the same two-insert pattern as categories, keyed on
                        // ChampTable containing "collection".
                        if (_InfoImportation[OptionImportion.AutoCreationCollection].TBool == TBool.True && ChampTable.IndexOf("collection") >= 0)
                        {
                            OpenX = false;

                            String tableCol = table.Replace("ref_", "");
                            MagicField NoCol = new MagicField("no_" + tableCol);

                            InstInsertToUpdateMagic insCol = new InstInsertToUpdateMagic(tableCol,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCol,
                                    new Field("libelle", Champ),
                                });

                            InstInsertToUpdateMagic insRefColl = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCol
                                });
                            _Instructions.Add(insCol);
                            _Instructions.Add(insRefColl);
                        }

                        // For brands, no brand is created: an existing marque whose name equals
                        // the escaped, lower-cased code is looked up. Only when it is found is a
                        // ref row queued carrying that number; otherwise OpenX stays true.
                        if (_InfoImportation[OptionImportion.AutoCreationMarque].TBool == TBool.True && ChampTable.IndexOf("marque") >= 0)
                        {
                            String tableMarq = table.Replace("ref_", "");
                            MagicField NoMarq = new MagicField("no_" + tableMarq);

                            long? noM = (long?)ctx.SQLReader(String.Format("SELECT no_marque FROM marque WHERE nom = '{0}'", StringSQL.AddSlash(Champ).ToLower()));
                            if (_AModifier(noM))
                            {
                                NoMarq.Value = noM.Value.ToString();
                                InstInsertToUpdateMagic insRefMarq = new InstInsertToUpdateMagic(table,
                                   new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoMarq
                                   });
                                OpenX = false;
                                _Instructions.Add(insRefMarq);
                            }


                        }

                        // Fallback: a ref row with only the referencier and the code, with no
                        // linked number. It is also registered in DicInstruction under the code,
                        // and Add there throws if the code is already a key.
                        if (OpenX)
                        {
                            InstInsertToUpdateMagic insMag = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                });
                            _Instructions.Add(insMag);
                            if (DicInstruction != null)
                            {
                                DicInstruction.Add(Champ, insMag);
                            }
                        }
                        // Caching null marks the code as handled, so later rows with the same code
                        // return null without a new warning or insert.
                        DicNo.Add(Champ, null);
                    }
                }
                else
                {
                    if (!DicNo.ContainsKey(Champ))
                        DicNo.Add(Champ, NoM);
                }
            }
            #endregion
            if (cle != null)
            {
                cle += "-" + Champ;
            }
            return NoM;
        }

        /// <summary>
        /// Same resolution as _CalculNo, but returns a GroupRef with the number, the label found in
        /// the database and the code as LibelleFourn. The row callback reads column 0 as the
        /// number. With more than two columns, the store label is built by
        /// ProcedureFormatage.PMagasin; otherwise column 1 is taken as the label. A missing code
        /// returns a GroupRef without a number and caches a placeholder holding only LibelleFourn.
        /// </summary>
        protected internal GroupRef _CalculNoNew(ContexteMetier ctx, string Champ, Dictionary<string, GroupRef> DicNo, string ChaineSQL, ref bool OpenX, string table, string ChampTable, string Message, ref string cle, Dictionary<string, InstInsertToUpdateMagic> DicInstruction = null)
        {

            GroupRef Interieur = new GroupRef();
            Interieur.LibelleFourn = Champ;

            #region
            // A cache hit replaces the fresh GroupRef, so the caller gets the very instance stored
            // in DicNo and shares it with every other hit on that code.
            if (DicNo.ContainsKey(Champ))
            {
                Interieur = DicNo[Champ];
            }
            else
            {

                ctx.SQLReader(string.Format(ChaineSQL, StringSQL.AddSlash(Champ), _No_Param_Referencier),
                    data =>
                    {
                        Interieur.No = data.DataReader.GetInt64(0);
                        if(data.DataReader.FieldCount > 2)
                        {
                            Interieur.LibellePolaris = ProcedureFormatage.PMagasin(ctx.UserParams, null,
                                data.DataReader.GetInt32(1),
                                data.DataReader.GetInt32(1),
                                data.DataReader.GetString(2),
                                data.DataReader.GetString(3));
                            
                        }
                        else
                        {
                            Interieur.LibellePolaris = data.DataReader.GetString(1);
                        }
                        Interieur.LibelleFourn = Champ;
                    });
                // Missing means the callback left No null or set it to 0, as judged by
                // _AModifier(long?).
                if (!_AModifier(Interieur.No))
                {
                    
                    if (!DicNo.ContainsKey(Champ))
                    {
                        MessageErr(string.Format(Message, Champ.ToUpper()));

                        OpenX = true;
                        if (_InfoImportation[OptionImportion.AutoCreationCategorie].TBool == TBool.True && ChampTable.IndexOf("categorie") >= 0)
                        {
                            OpenX = false;

                            String tableCat = table.Replace("ref_", "");
                            MagicField NoCat = new MagicField("no_" + tableCat);
                            InstInsertToUpdateMagic insCat = new InstInsertToUpdateMagic(tableCat,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCat,
                                    new Field("libelle", Champ),
                                } );

                            InstInsertToUpdateMagic insRefCat = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCat
                                });
                            _Instructions.Add(insCat);
                            _Instructions.Add(insRefCat);
                        }
                        if (_InfoImportation[OptionImportion.AutoCreationCollection].TBool == TBool.True && ChampTable.IndexOf("collection") >= 0)
                        {
                            OpenX = false;

                            String tableCol = table.Replace("ref_", "");
                            MagicField NoCol = new MagicField("no_" + tableCol);

                            InstInsertToUpdateMagic insCol = new InstInsertToUpdateMagic(tableCol,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCol,
                                    new Field("libelle", Champ),
                                });

                            InstInsertToUpdateMagic insRefColl = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCol
                                });
                            _Instructions.Add(insCol);
                            _Instructions.Add(insRefColl);
                        }

                        if (_InfoImportation[OptionImportion.AutoCreationMarque].TBool == TBool.True && ChampTable.IndexOf("marque") >= 0)
                        {
                            String tableMarq = table.Replace("ref_", "");
                            MagicField NoMarq = new MagicField("no_" + tableMarq);

                            long? noM = (long?)ctx.SQLReader(String.Format("SELECT no_marque FROM marque WHERE nom = '{0}'", StringSQL.AddSlash(Champ).ToLower()));
                            if (_AModifier(noM))
                            {
                                NoMarq.Value = noM.Value.ToString();
                                InstInsertToUpdateMagic insRefMarq = new InstInsertToUpdateMagic(table,
                                   new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoMarq
                                   });
                                OpenX = false;
                                _Instructions.Add(insRefMarq);
                            }


                        }

                        if (OpenX)
                        {
                            InstInsertToUpdateMagic insMag = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                });
                            _Instructions.Add(insMag);
                            if (DicInstruction != null)
                            {
                                DicInstruction.Add(Champ, insMag);
                            }
                        }
                        // The placeholder cached here is a new object, not the one returned, so
                        // the GroupRef built for this first call is not shared with later hits.
                        DicNo.Add(Champ, new GroupRef() { LibelleFourn = Champ });
                    }
                }
                else
                {
                    if (!DicNo.ContainsKey(Champ))
                        DicNo.Add(Champ, Interieur);
                }
            }
            #endregion
            if (cle != null)
            {
                cle += "-" + Champ;
            }
            return Interieur;
        }

        /// <summary>
        /// Label-returning version of _CalculNo, used with the libelle queries: the single result
        /// is cast to string. A code judged missing by _AModifier(string), that is an empty or
        /// "%nil%" label, is reported, queues the same inserts as _CalculNo and is cached as null.
        /// </summary>
        protected internal string _CalculLibelle(ContexteMetier ctx, string Champ, Dictionary<string, string> DicNo, string ChaineSQL, ref bool OpenX, ref string Control, string table, string ChampTable, string Message, ref string cle, Dictionary<string, InstInsertToUpdateMagic> DicInstruction = null)
        {
            Control = Champ;
            string NoM;
            #region
            if (DicNo.ContainsKey(Champ))
            {
                NoM = DicNo[Champ];
            }
            else
            {

                NoM = (string)ctx.SQLReader(string.Format(ChaineSQL, StringSQL.AddSlash(Champ), _No_Param_Referencier));
                if (!_AModifier(NoM))
                {
                    if (!DicNo.ContainsKey(Champ))
                    {
                        MessageErr(string.Format(Message, Champ.ToUpper()));

                        OpenX = true;
                        if (_InfoImportation[OptionImportion.AutoCreationCategorie].TBool == TBool.True && ChampTable.IndexOf("categorie") >= 0)
                        {
                            OpenX = false;

                            String tableCat = table.Replace("ref_", "");
                            MagicField NoCat = new MagicField("no_" + tableCat);
                            InstInsertToUpdateMagic insCat = new InstInsertToUpdateMagic(tableCat,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCat,
                                    new Field("libelle", Champ),
                                } );

                            InstInsertToUpdateMagic insRefCat = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCat
                                });
                            _Instructions.Add(insCat);
                            _Instructions.Add(insRefCat);
                        }
                        if (_InfoImportation[OptionImportion.AutoCreationCollection].TBool == TBool.True && ChampTable.IndexOf("collection") >= 0)
                        {
                            OpenX = false;

                            String tableCol = table.Replace("ref_", "");
                            MagicField NoCol = new MagicField("no_" + tableCol);

                            InstInsertToUpdateMagic insCol = new InstInsertToUpdateMagic(tableCol,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCol,
                                    new Field("libelle", Champ),
                                });

                            InstInsertToUpdateMagic insRefColl = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCol
                                });
                            _Instructions.Add(insCol);
                            _Instructions.Add(insRefColl);
                        }

                        if (_InfoImportation[OptionImportion.AutoCreationMarque].TBool == TBool.True && ChampTable.IndexOf("marque") >= 0)
                        {
                            String tableMarq = table.Replace("ref_", "");
                            MagicField NoMarq = new MagicField("no_" + tableMarq);

                            long? noM = (long?)ctx.SQLReader(String.Format("SELECT no_marque FROM marque WHERE nom = '{0}'", StringSQL.AddSlash(Champ).ToLower()));
                            if (_AModifier(noM))
                            {
                                NoMarq.Value = noM.Value.ToString();
                                InstInsertToUpdateMagic insRefMarq = new InstInsertToUpdateMagic(table,
                                   new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoMarq
                                   });
                                OpenX = false;
                                _Instructions.Add(insRefMarq);
                            }
                        }

                        if (OpenX)
                        {
                            InstInsertToUpdateMagic insMag = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                });
                            _Instructions.Add(insMag);
                            if (DicInstruction != null)
                            {
                                DicInstruction.Add(Champ, insMag);
                            }
                        }
                        DicNo.Add(Champ, null);
                    }
                }
                else
                {
                    if (!DicNo.ContainsKey(Champ))
                        DicNo.Add(Champ, NoM);
                }
            }
            #endregion
            if (cle != null)
            {
                cle += "-" + Champ;
            }
            return NoM;
        }

        /// <summary>
        /// String version of _CalculNo that queries through DonneeMoiLeNoDe and escapes by doubling
        /// single quotes. A missing code is cached as "" rather than null. The returned value is
        /// trimmed, while the cache keeps the untrimmed text.
        /// </summary>
        protected internal string _CalculNo(ProgressTraitment Source, string Champ, Dictionary<string, string> DicNo, string ChaineSQL, ref bool OpenX, ref string Control, string table, string ChampTable, string Message, ref string cle, Dictionary<string, InstInsertToUpdateMagic> DicInstruction = null)
        {
            Control = Champ;
            string NoM;
            #region
            if (DicNo.ContainsKey(Champ))
            {
                NoM = DicNo[Champ];
            }
            else
            {

                NoM = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(ChaineSQL, Champ.Replace("'", "''"), _No_Param_Referencier));
                if (!_AModifier(NoM))
                {
                    if (!DicNo.ContainsKey(Champ))
                    {
                        MessageErr(string.Format(Message, Champ.ToUpper()));
                        // Sizes are never auto-created: a missing size returns "" right after the
                        // warning, without touching OpenX, the cache or _Instructions, so every
                        // later row with that size warns again.
                        if (ChampTable.IndexOf("code_taille") >= 0)
                        {
                            return "";
                        }
                        OpenX = true;
                        if (_InfoImportation[OptionImportion.AutoCreationCategorie].TBool == TBool.True && ChampTable.IndexOf("categorie") >= 0)
                        {
                            OpenX = false;

                            String tableCat = table.Replace("ref_", "");
                            MagicField NoCat = new MagicField("no_" + tableCat);
                            InstInsertToUpdateMagic insCat = new InstInsertToUpdateMagic(tableCat,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCat,
                                    new Field("libelle", Champ),
                                } );

                            InstInsertToUpdateMagic insRefCat = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCat
                                });
                            _Instructions.Add(insCat);
                            _Instructions.Add(insRefCat);
                        }
                        if (_InfoImportation[OptionImportion.AutoCreationCollection].TBool == TBool.True && ChampTable.IndexOf("collection") >= 0)
                        {
                            OpenX = false;

                            String tableCol = table.Replace("ref_", "");
                            MagicField NoCol = new MagicField("no_" + tableCol);

                            InstInsertToUpdateMagic insCol = new InstInsertToUpdateMagic(tableCol,
                                new string[] { "libelle" },
                                new Field[]{
                                    NoCol,
                                    new Field("libelle", Champ),
                                });

                            InstInsertToUpdateMagic insRefColl = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoCol
                                });
                            _Instructions.Add(insCol);
                            _Instructions.Add(insRefColl);
                        }

                        if (_InfoImportation[OptionImportion.AutoCreationMarque].TBool == TBool.True && ChampTable.IndexOf("marque") >= 0)
                        {
                            String tableMarq = table.Replace("ref_", "");
                            MagicField NoMarq = new MagicField("no_" + tableMarq);

                            // Here the brand number stays a string and is copied into the
                            // MagicField value unchanged.
                            string noM = IExtracteur.DonneeMoiLeNoDe(Source, string.Format("SELECT no_marque FROM marque WHERE nom = '{0}'", Champ.Replace("'", "''").ToLower()));
                            if (_AModifier(noM))
                            {
                                NoMarq.Value = noM;
                                InstInsertToUpdateMagic insRefMarq = new InstInsertToUpdateMagic(table,
                                   new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                    NoMarq
                                   });
                                OpenX = false;
                                _Instructions.Add(insRefMarq);
                            }


                        }

                        if (OpenX)
                        {
                            InstInsertToUpdateMagic insMag = new InstInsertToUpdateMagic(table,
                                new Field[]{
                                    new Field("no_param_referencier", _No_Param_Referencier),
                                    new Field(ChampTable, Champ),
                                });
                            _Instructions.Add(insMag);
                            if (DicInstruction != null)
                            {
                                DicInstruction.Add(Champ, insMag);
                            }
                        }
                        DicNo.Add(Champ, "");
                    }
                }
                else
                {
                    if (!DicNo.ContainsKey(Champ))
                        DicNo.Add(Champ, NoM);
                }
            }
            #endregion
            if (cle != null)
            {
                cle += "-" + Champ;
            }
            return NoM.Trim();
        }

        /// <summary>
        /// An empty string and "%nil%" both count as "no value"; any other text, spaces included,
        /// counts as a usable number or label.
        /// </summary>
        protected internal bool _AModifier(string No)
        {
            return No != "" && No != "%nil%";
        }

        /// <summary>
        /// Null and 0 both count as "no record"; any other number, negative ones included, counts
        /// as found.
        /// </summary>
        protected internal bool _AModifier(long? No)
        {
            if (No != null && No != 0)
            {
                return true;
            }
            return false;
        }


        #endregion

        #region message

        /// <summary>
        /// Every warning is also counted as an error, so CptError mixes real failures with
        /// unknown-code reports.
        /// </summary>
        public void MessageErr(string Msg)
        {
            _CptError++;
            _IExtracteur.Warning(Msg);
        }

        /// <summary>
        /// Debug output increments the same counter, so it too raises CptError.
        /// </summary>
        public void MessageDebug(string Msg)
        {
            _CptError++;
            _IExtracteur.Debug(Msg);
        }

        #endregion

        #region controle
        /// <summary>
        /// Return true: Le fichier a déjà été traité
        /// Return false: Le fichier n'a pas encore été traité
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool ControleDuFichier(ProgressTraitment Source, string fileName)
        {
            // Model imports are never treated as duplicates and leave MD5 unchanged.
            if (TypeImport == TImp.Modele)
            {
                return false;
            }

            // The hash is kept in the MD5 field so that AddControlFile can later record this file
            // with the same value.
            MD5 = Md5Hash.FormatHash(Md5Hash.Hash(fileName), false);

            FileInfo Finfo = new FileInfo(fileName);

            // A file counts as already processed only if a filecontrol row matches all three of
            // hash, byte size and the integer value of TypeImport; the same file imported under
            // another type is not skipped.
            SQLDirectReader CReader = new SQLDirectReader(_IExtracteur.SqlConnection,
                string.Format("SELECT Count(*) FROM filecontrol WHERE md5 = '{0}' AND size = '{1}' AND type = '{2}'", MD5, Finfo.Length, (int)TypeImport));

            CReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readcontrol_DatasTraitment);

            CReader.Execute(Source);
            // A null result means the callback read no row, and that is turned into an exception
            // instead of being taken as "not processed".
            if (CReader.ContextReturnData == null)
            {
                throw new UEG_Exception(16777332);
            }
            else
            {
                return (int)CReader.ContextReturnData >= 1;
            }

        }

        void readcontrol_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            // Cleared first so that a result with no rows leaves null for ControleDuFichier to
            // detect; the first row's count is stored and reading stops there.
            Reader.ContextReturnData = null;

            while (SqlDataResult.DataReader.Read())
            {
                // Gives the reader a chance to stop on cancellation before the value is taken.
                Reader.CancelCheck();
                Reader.ContextReturnData = SqlDataResult.DataReader.GetInt32(0);
                return;
            }
        }

        /// <summary>
        /// Builds the filecontrol row that marks this file as processed, from the MD5 computed by
        /// ControleDuFichier and the file's size at the time of the call. It must therefore come
        /// after that check, or the hash is empty.
        /// </summary>
        protected InstInsToUpdate AddControlFile()
        {
            FileInfo Finfo = new FileInfo(_FileName);

            return new InstInsToUpdate("filecontrol", new Field("md5", MD5),
                                                      new Field("size", Finfo.Length),
                                                      new Field("type", (int)TypeImport));
        }

        #endregion

        #region formatage

        /// <summary>
        /// Parses a date field according to the date format chosen for option Type. Standard uses
        /// Convert.ToDateTime with the current culture. The fixed layouts read digits by position:
        /// YYYYMMDD takes positions 0-3, 4-5 and 6-7, and YYYY_MM_DD skips one separator after the
        /// year and one after the month. Non-digits or out-of-range values throw, and any other
        /// format throws UEG_Exception.
        /// </summary>
        protected DateTime DeFormatDate(String Champ, OptionImportion Type)
        {
            TDate FormatDate = (TDate)_InfoImportation[Type].Donnee;
            switch (FormatDate)
            {

                case TDate.Standard:
                    return Convert.ToDateTime(Champ);
                case TDate.YYYYMMDD:
                    return new DateTime(Convert.ToInt32(Champ.Substring(0, 4)), Convert.ToInt32(Champ.Substring(4, 2)), Convert.ToInt32(Champ.Substring(6, 2)));
                case TDate.YYYY_MM_DD:
                    return new DateTime(Convert.ToInt32(Champ.Substring(0, 4)), Convert.ToInt32(Champ.Substring(5, 2)), Convert.ToInt32(Champ.Substring(8, 2)));
                case TDate.YYMMDD:
                    // The two-digit year always has 2000 added, so YYMMDD can only express years
                    // from 2000 to 2099.
                    return new DateTime(Convert.ToInt32(Champ.Substring(0, 2)) + 2000, Convert.ToInt32(Champ.Substring(2, 2)), Convert.ToInt32(Champ.Substring(4, 2)));
                default:
                    throw new UEG_Exception(16777319, LoadPack.Translate("Date non supporté"));
            }
        }

        #endregion

        #region monnaies

        /// <summary>
        /// Converts the store number text with Convert.ToInt64 and defers to the long overload;
        /// text that is not a number throws.
        /// </summary>
        protected MetierMonnaiesParites RetourMonnaiesMagasin(ContexteMetier ContexteMetier, string No_Magasin)
        {
            return RetourMonnaiesMagasin(ContexteMetier, Convert.ToInt64(No_Magasin));
        }

        /// <summary>
        /// Returns the currency parities of a store. It checks _MagMonnaies first; otherwise it
        /// reads the store's currency number from magasin and loads that currency's parities valued
        /// at the current moment. The cast to long fails when the store has no currency number.
        /// </summary>
        protected MetierMonnaiesParites RetourMonnaiesMagasin(ContexteMetier ContexteMetier, long No_Magasin)
        {
            if (_MagMonnaies.ContainsKey(No_Magasin))
            {
                return _MagMonnaies[No_Magasin];
            }
            long No_Monnaies = (long)ContexteMetier.SQLReader(string.Format("SELECT m.no_monnaies FROM magasin AS m WHERE m.no_magasin = '{0}'", No_Magasin));
            return MetierMonnaiesParites.LoadFromParite(ContexteMetier, No_Monnaies, DateTime.Now);
        }

        #endregion

        #region modele/RFS/..

        /// <summary>
        /// For every name in dejaTaiter containing ".ZIP" in any case, it extracts the archive
        /// found in the working folder into that same folder, then clears its read-only flag and
        /// deletes it. Matching uses IndexOf, so a name such as "x.zip.bak" also counts. Extracted
        /// names are added to ListeExtraction when one is given; only the dictionary keys are used.
        /// </summary>
        public static void DecompressionLocal(string chemindetravail, Dictionary<string, string> dejaTaiter, List<string> ListeExtraction = null)
        {
            foreach (string UneL in dejaTaiter.Keys)
            {
                if (UneL.ToUpper().IndexOf(".ZIP") >= 0)
                {
                    // The path is built by trimming any trailing separator and adding exactly one,
                    // so "work" and "work" with a trailing separator both give "work" + separator
                    // + name.
                    FileInfo Fz = new FileInfo((chemindetravail.TrimEnd(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar + UneL);
                    if (ListeExtraction != null) ListeExtraction.Add(UneL);
                    using (FileStream fs = new FileStream((chemindetravail.TrimEnd(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar + UneL, FileMode.Open))
                    {
                        using (ZipSecurizedArchiveReader zip = new ZipSecurizedArchiveReader(fs))
                        {
                            zip.SansDossier = true;
                            zip.Password = null;
                            // Files from the archive land directly in chemindetravail, with
                            // SansDossier set and no password.
                            zip.ExpandTo(chemindetravail);
                        }
                    }
                    // Deletion happens only after both using blocks have closed the archive
                    // stream, because an open FileStream would keep the file locked.
                    Fz.IsReadOnly = false;
                    Fz.Delete();
                }
            }
        }
        #endregion

        #region RFS
        /// <summary>
        /// Joins the active group fields 0 to 3 with the SepRFS separator and adds one to actif for
        /// each active group. A separator goes before groups 1 to 3 whenever actif is already above
        /// 0, including a value passed in by the caller. For example, with groups 0 and 2 active
        /// holding "A" and "C", separator "-" and actif 0, the result is "A-C" and actif ends at 2.
        /// </summary>
        protected internal string GroupeRFS(ref int actif, decimal taille)
        {
            string Maga = "";
            InfoChamp Groupe0 = _InfoImportation[ChampDImportation.Groupe0];
            InfoChamp Groupe1 = _InfoImportation[ChampDImportation.Groupe1];
            InfoChamp Groupe2 = _InfoImportation[ChampDImportation.Groupe2];
            InfoChamp Groupe3 = _InfoImportation[ChampDImportation.Groupe3];
            string SepGroup = _InfoImportation[OptionImportion.SepRFS].String;
            if (Groupe0.Actif)
            {
                Maga += Groupe0.Champ;
                actif++;
            }
            if (Groupe1.Actif)
            {
                if (actif > 0)
                {
                    Maga += SepGroup;
                }
                Maga += Groupe1.Champ;
                actif++;
            }
            if (Groupe2.Actif)
            {
                if (actif > 0)
                {
                    Maga += SepGroup;
                }
                Maga += Groupe2.Champ;
                actif++;
            }
            if (Groupe3.Actif)
            {
                if (actif > 0)
                {
                    Maga += SepGroup;
                }
                Maga += Groupe3.Champ;
                actif++;
            }
            // A result longer than taille characters throws instead of being cut, so the caller
            // learns the groups do not fit.
            if (Maga.Length > taille)
            {
                throw new UEG_Exception(16777331);
            }
            return Maga;

        }

        #region tarif

        /// <summary>
        /// Computes a selling price as pv times facteurpv plus montanpvplus, rounded by Arrondi to
        /// the user's number of decimals. A factor of 0 is treated as 1, so unset options leave the
        /// price as it is. For example, pv 10 with factor 1.2 and extra 0.5 gives 12.5 before
        /// rounding.
        /// </summary>
        public decimal GetPV(decimal pv, Arrondi Arrondi)
        {
            decimal montanpvplus = Convert.ToDecimal(_InfoImportation[OptionImportion.montanpvplus].Donnee);
            decimal facteurpv = Convert.ToDecimal(_InfoImportation[OptionImportion.facteurpv].Donnee);
            if (facteurpv == 0)
            {
                facteurpv = 1;
            }
            decimal pvTest = Arrondi.Round(pv * facteurpv + montanpvplus, _UserParams.LocalComportement.TailleDecimal);
            return pvTest;
        }

        /// <summary>
        /// Uses the rounding stored in option TypeArrondi and falls back to OptionImp's default
        /// when that option holds null.
        /// </summary>
        public Arrondi GetArrondi()
        {
            Arrondi Arrondi = (Arrondi)_InfoImportation[OptionImportion.TypeArrondi].Donnee;
            if (Arrondi == null)
            {
                Arrondi = OptionImp.DefDefautArrondi();
            }
            return Arrondi;
        }

        #endregion
        #endregion
        #endregion
    }
}
