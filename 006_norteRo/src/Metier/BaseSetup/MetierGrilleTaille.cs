/*
 * Manages one size grid row ("grille_taille") and its child size rows ("libtaille") through the
 * CMetier base. Field accessors, loaders and checks all work on _GrilleTaille, which is assigned
 * only in NewClass. The nested GrilleTaille class reads grids changed since a date with one SQL
 * query, and Importation writes them back as protected grids matched by tagmeta. Size labels are
 * stored trimmed and lower-cased, and they are ordered by a natural comparer that ranks, in turn,
 * letter sizes from chaine, child ages, numbers and plain text. CompleteGrille fills free slots
 * with new labels, renumbers them and saves. IndiceCompatibilite scores how well a list of labels
 * fits the grid, returning -1000 when the grid is rejected.
 */
using LoadResources;
using logger;
using ralrifen_Systeme;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using TemplateObjet.ParamsControl;
using static LoadResources.LoadPack;
using static norteRo.Metier.BaseSetup.MetierGrilleTaille;

namespace norteRo.Metier.BaseSetup
{
    public class MetierGrilleTaille : CMetier
    {
        /// <summary>
        /// Supplies LocalComportement.NombreMaxTaille, which bounds every ordre value and sets how
        /// many slots GetLibTailles returns.
        /// </summary>
        private readonly IParamsValues _ParamsValues;

        /// <summary>
        /// Root row of this business object; its "libtaille" child list holds the sizes. Every
        /// accessor dereferences it, so it must not be used before NewClass has run.
        /// </summary>
        private TClassTable _GrilleTaille;
        /// <summary>
        /// Captures the leading digits of a label whose remainder is empty or starts with a
        /// non-digit. For example "38" gives 38, "38s" gives 38 and "12 ans" gives 12. A label that
        /// does not start with a digit does not match.
        /// </summary>
        private static readonly Regex regexExtration = new Regex(@"^(?<num>[0-9]+)([^0-9].*|)$");
        /// <summary>
        /// Matches one or two digits, optional spaces, then a single a/m letter or "ans"/"mois" in
        /// any case. For example "3 ans", "18m" and "6A" match, while "123m" does not.
        /// </summary>
        private static readonly Regex regexIsEnfant = new Regex(@"^(?<num>[0-9]{1,2}) *([aAmM]|[aA][nN][sS]|[mM][oO][iI][sS])$");
        /// <summary>
        /// Same shape as regexIsEnfant but only for the month forms, for example "18m" or "6 mois".
        /// </summary>
        private static readonly Regex regexEnfantMois = new Regex(@"^(?<num>[0-9]{1,2}) *([mM]|[mM][oO][iI][sS])$");

        /// <summary>
        /// Ranked list of letter sizes, each entry written as "§" + label + "\r\n" so a lookup
        /// matches a whole entry only. For example "§s\r\n" is not found inside "§xs/s\r\n". Labels
        /// must already have gone through FiltreXMLXL ("xxl" becomes "2xl"). An entry's character
        /// offset is its rank, and IndexOf returns the first occurrence, so an entry listed twice
        /// ranks at its earlier place.
        /// </summary>
        private const string chaine =

                "§6xs\r\n" +
                "§5xs\r\n" +
                "§5xs/4xs\r\n" +
                "§5xs-4xs\r\n" +
                "§5xs4xs\r\n" +
                "§4xs\r\n" +
                "§4xs/3xs\r\n" +
                "§4xs-3xs\r\n" +
                "§4xs3xs\r\n" +
                "§3xs\r\n" +
                "§3xs/2xs\r\n" +
                "§3xs-2xs\r\n" +
                "§3xs2xs\r\n" +
                "§2xs\r\n" +
                "§2xs/xs\r\n" +
                "§2xs-xs\r\n" +
                "§2xsxs\r\n" +
                "§xs\r\n" +
                "§x/s\r\n" +
                "§xs/s\r\n" +
                "§xs-s\r\n" +
                "§xss\r\n" +
                "§s\r\n" +
                "§s/m\r\n" +
                "§s-m\r\n" +
                "§sm\r\n" +
                "§m\r\n" +
                "§ml\r\n" +
                "§m-l\r\n" +
                "§m/l\r\n" +
                "§l\r\n" +
                "§lxl\r\n" +
                "§l-xl\r\n" +
                "§l/xl\r\n" +
                "§xl\r\n" +
                "§xl2xl\r\n" +
                "§xl-2xl\r\n" +
                "§xl/2xl\r\n" +
                "§2xl\r\n" +
                "§xl2xl\r\n" +
                "§xl-2xl\r\n" +
                "§xl/2xl\r\n" +
                "§23xl\r\n" +
                "§3xl\r\n" +
                "§3xl4xl\r\n" +
                "§3xl-4xl\r\n" +
                "§3xl/4xl\r\n" +
                "§4xl\r\n" +
                "§4xs3xs\r\n" +
                "§4xs-3xs\r\n" +
                "§4xs/3xs\r\n" +
                "§45xl\r\n" +
                "§5xl\r\n" +
                "§5xs6xs\r\n" +
                "§5xs-6xs\r\n" +
                "§5xs/6xs\r\n" +
                "§6xl\r\n" +
                "§6xs7xs\r\n" +
                "§6xs-7xs\r\n" +
                "§6xs/7xs\r\n" +
                "§7xl";

        /// <summary>
        /// Set by Importation so that ListCheckData does not report code 7 for a grid it has just
        /// marked protected.
        /// </summary>
        protected bool _Importation;

        /// <summary>
        /// Size rows that ListCheckData deleted for having an empty label. The set is compared by
        /// row reference, so a row that regains a label is restored on the next check.
        /// </summary>
        private readonly HashSet<TClassTable> _SupprimeParControle = new HashSet<TClassTable>();

        public const int minTaille = 5;

        /// <summary>
        /// Sets the base-class transaction and replication settings, then registers a before-save
        /// handler that works together with TLibTaille.ConstructionWrite.
        /// </summary>
        public MetierGrilleTaille(IParamsValues ParamsValues)
        {
            TransactionClient = false;
            RepPriorities = RepCommon.Constantes.RepPriorities.NbJour_05;

            _ParamsValues = ParamsValues;

            // If any existing (not newly created) size row has a changed ordre and the grid has a
            // number, every existing row is marked as having a modified ordre. ConstructionWrite
            // then places a grid-wide update writing "%nil%" into ordre, and each existing row
            // writes its own ordre again after it. Unchanged rows therefore also get their value
            // written back.
            EvAvantSauvegardeBlock += (sender, e) =>
            {
                bool has = false;
                foreach (TClassTable lt in _GrilleTaille.GetTables("libtaille"))
                    if (lt.GetIsModifDonnee("ordre") == true && !lt.IsCreation)
                    { has = true; break; }

                if (has)
                    if (NoGrilleTaille != null)
                        foreach (TClassTable lt in _GrilleTaille.GetTables("libtaille"))
                            if (!lt.IsCreation)
                                lt.SetModifDonnee("ordre");
            };
        }

        /// <summary>
        /// Builds the root row bound to Ref_GrilleTaille, whose construction event attaches the
        /// libtaille child list, and returns it as the only table of this object.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _GrilleTaille = new TClassTable(Parent, new Ref_GrilleTaille(), ContexteCMetier);
            return new TClassTable[] { _GrilleTaille };
        }


        /// <summary>
        /// Stored as 1 or 0. The getter unboxes to int, so a null value throws.
        /// </summary>
        public bool Use { get { return (int)_GrilleTaille["use"] == 1; } set { _GrilleTaille["use"] = value ? 1 : 0; } }

        /// <summary>
        /// Unboxes to long and throws while the grid has no number yet. NoGrilleTaille returns null
        /// in that case instead.
        /// </summary>
        public long GetGrilleTailleNoGrilleTaille() { return (long)_GrilleTaille["no_grille_taille"]; }
        public long? NoGrilleTaille { get { return (long?)_GrilleTaille["no_grille_taille"]; } }

        public string GetGrilleTailleGroupeClassification() { return (string)_GrilleTaille["groupeclassification"]; }

        /// <summary>
        /// Returns "" for a null label, so callers never receive null.
        /// </summary>
        public string GetGrilleTailleLibelle() { object Libelle = _GrilleTaille["libelle"]; if (Libelle == null) return ""; return (string)Libelle; }

        /// <summary>
        /// The row is looked up by its MagicNumber in the libtaille list. Here and in the next two
        /// getters, a null field gives "" or 0.
        /// </summary>
        public string GetLibTailleLibelle(MagicNumber MagicLibtaille) { object Libelle = _GrilleTaille.GetTables("libtaille")[MagicLibtaille]["libelle"]; if (Libelle == null) return ""; return (string)Libelle; }

        public int GetLibTailleOrdre(MagicNumber MagicLibtaille) { object Ordre = _GrilleTaille.GetTables("libtaille")[MagicLibtaille]["ordre"]; if (Ordre == null) return 0; return (int)Ordre; }

        public long GetLibTailleNoLibTaille(MagicNumber MagicLibtaille) { object No_libtaille = _GrilleTaille.GetTables("libtaille")[MagicLibtaille]["no_libtaille"]; if (No_libtaille == null) return 0; return (long)No_libtaille; }

        public string GetGrilleTailleTagMeta() { return (string)_GrilleTaille["tagmeta"]; }

        public string GetGrilleTailleTag() { return (string)_GrilleTaille["tag"]; }

        /// <summary>
        /// A null protected field reads as false.
        /// </summary>
        public bool GettGrilleTailleProtected() { return _GrilleTaille["protected"] != null && (bool)_GrilleTaille["protected"]; }
        public void SetGrilleTailleProtected(bool proteger) { _GrilleTaille["protected"] = proteger; }

        /// <summary>
        /// Stored trimmed and lower-cased. A null Tag throws; the same applies to
        /// SetGrilleTailleTagMeta.
        /// </summary>
        public void SetGrilleTailleTag(String Tag) { _GrilleTaille["tag"] = Tag.ToLower().Trim(); }

        public void SetGrilleTailleTagMeta(String tagmeta) { _GrilleTaille["tagmeta"] = tagmeta.ToLower().Trim(); }

        /// <summary>
        /// Unlike the other setters, this one accepts null and stores it as is.
        /// </summary>
        public void SetGrilleTailleGroupeClassification(String GroupeClassification)
        {
            if (GroupeClassification != null)
                _GrilleTaille["groupeclassification"] = GroupeClassification.ToLower().Trim();
            else
                _GrilleTaille["groupeclassification"] = null;
        }

        public void SetGrilleTailleLibelle(String Libelle) { _GrilleTaille["libelle"] = Libelle.Trim().ToLower(); }

        public void SetLibTailleLibelle(MagicNumber MagicLibtaille, string Libelle) { _GrilleTaille.GetTables("libtaille")[MagicLibtaille]["libelle"] = Libelle.Trim().ToLower(); }

        /// <summary>
        /// Only accepts values from 1 to NombreMaxTaille. With a maximum of 30, both 0 and 31 throw
        /// a UEG_Exception of type metierexception, and the row keeps its previous ordre.
        /// </summary>
        public void SetLibTailleOrdre(MagicNumber MagicLibtaille, int Ordre) { if (Ordre > 0 && Ordre <= _ParamsValues.LocalComportement.NombreMaxTaille) _GrilleTaille.GetTables("libtaille")[MagicLibtaille]["ordre"] = Ordre; else throw new UEG_Exception((int)InternalException.metierexception, StringFormat("L'ordre doit être comprise entre 1 et {0}", _ParamsValues.LocalComportement.NombreMaxTaille)); }

        /// <summary>
        /// Flat transfer form of a grid and its sizes. Load fills it from the database, and
        /// Importation applies a list of them to local grids.
        /// </summary>
        [Description("Grille de tailles des produits")]
        public class GrilleTaille
        {
            [Description("Nom de la grille")]
            public string Libelle;
            [Description("Groupe de classifcation")]
            public string GroupeClassification;
            [Description("Clé primaire de la grille")]
            public long? NoGrilleTaille;
            [Description("Etat de quarantaine")]
            public bool? Quarantaine;
            [Description("Date en UTC de la dernière modification")]
            public DateTime? LastModif;
            [Description("Liste des taille")]
            public List<Taille> Tailles = new List<Taille>();


            public class Taille
            {
                [Description("Libellé de la taille")]
                public string Libelle;
                [Description("Ordre dans la grille")]
                public int Ordre;
                [Description("Clé primaire de la taille")]
                public long? NoLibTaille;
                [Description("Etat de quarantaine")]
                public bool? Quarantaine;
                [Description("Date en UTC de la dernière modification")]
                public DateTime? LastModif;
            }


            /// <summary>
            /// Returns grids whose grid row or any size row has t_lastmodif, truncated to the
            /// second, at or after DateModif. A null date becomes 1900-01-01, which in practice
            /// means all grids. The rows come from libtaille, so a grid with no size row is never
            /// returned.
            /// </summary>
            public static List<GrilleTaille> Load(ContexteMetier ContexteMetier, DateTime? DateModif = null)
            {
                if (DateModif == null)
                    DateModif = new DateTime(1900, 1, 1);

                List<GrilleTaille> grilles = new List<GrilleTaille>();
                // Starts with a NoGrilleTaille of null, so the lifted != comparison is true for
                // the first data row and it always opens a new grid.
                GrilleTaille grille = new GrilleTaille();

                ContexteMetier.SQLReader(string.Format(
                    "SELECT gt.libelle, gt.groupeclassification,  gt.no_grille_taille, gt.quarantaine != 0, gt.t_lastmodif, lt.libelle, lt.no_libtaille, lt.ordre, lt.quarantaine != 0, lt.t_lastmodif\r\n" +
                    "FROM libtaille as lt \r\n" +
                    "LEFT JOIN grille_taille as gt USING(no_grille_taille) \r\n" +
                    "WHERE no_grille_taille IN(SELECT no_grille_taille  \r\n" +
                    "FROM libtaille as lt1 \r\n" +
                    "LEFT JOIN grille_taille as gt1 USING(no_grille_taille) WHERE date_trunc('seconds', gt1.t_lastmodif) >= '{0}' or date_trunc('seconds', lt1.t_lastmodif) >= '{0}')\r\n" +
                    "ORDER BY gt.no_grille_taille, lt.ordre", StringSQL.FormatSQLDateTime(DateModif.Value)),

                (SQLReaderResult data) =>
                {
                    // Columns 0 to 4 are grid fields and 5 to 9 are size fields. Rows are ordered
                    // by grid number, so consecutive rows of the same grid skip the five grid
                    // columns and only add a Taille. A NULL in any column read here makes the
                    // matching Get call throw.
                    int cpt = 0;
                    if (grille.NoGrilleTaille != data.DataReader.GetInt64(2))
                    {
                        grille = new GrilleTaille();
                        grille.Libelle = data.DataReader.GetString(cpt++);
                        grille.GroupeClassification = data.DataReader.GetString(cpt++);
                        grille.NoGrilleTaille = data.DataReader.GetInt64(cpt++);
                        grille.Quarantaine = data.DataReader.GetBoolean(cpt++);
                        grille.LastModif = data.DataReader.GetDateTime(cpt++);
                        grilles.Add(grille);
                    }
                    else cpt += 5;
                    Taille t = new Taille();
                    t.Libelle = data.DataReader.GetString(cpt++);
                    t.NoLibTaille = data.DataReader.GetInt64(cpt++);
                    t.Ordre = data.DataReader.GetInt32(cpt++);
                    t.Quarantaine = data.DataReader.GetBoolean(cpt++);
                    t.LastModif = data.DataReader.GetDateTime(cpt++);
                    grille.Tailles.Add(t);
                });

                return grilles;
            }

            /// <summary>
            /// Returns true if saving any grid failed. Failures are logged and the loop moves on to
            /// the next grid. Each grid is matched locally by a tagmeta built from its central
            /// number and the server licence ID, or created with that tagmeta. It is then
            /// relabelled with the MetaComportement prefix, marked protected and flagged as an
            /// import so ListCheckData accepts it.
            /// </summary>
            public static bool Importation(ContexteMetier ContexteMetier, List<GrilleTaille> grilles, MetaCentral.EtatServeur EtatServeur)
            {
                bool err = false;
                ContexteMetier.Logs.Info("Importation des grilles : " + grilles.Count.ToString());
                foreach (GrilleTaille g in grilles)
                {
                    MetierGrilleTaille mgt = LoadFromTagMeta(ContexteMetier, MetaCentral.GetTag(g.NoGrilleTaille, EtatServeur.ServeurLicenceID));
                    if (mgt == null)
                    {
                        mgt = new MetierGrilleTaille(ContexteMetier.UserParams);
                        mgt.SetGrilleTailleTagMeta(MetaCentral.GetTag(g.NoGrilleTaille, EtatServeur.ServeurLicenceID));
                    }
                    mgt.SetGrilleTailleLibelle(EtatServeur.MetaComportement.Prefix + g.Libelle);
                    mgt.SetGrilleTailleGroupeClassification(g.GroupeClassification);
                    mgt.SetGrilleTailleProtected(true);
                    mgt._Importation = true;
                    Dictionary<string, LibTaille> dict = new Dictionary<string, LibTaille>();
                    // GetLibTailles deletes rows that share an ordre and pads the grid with blank
                    // rows up to NombreMaxTaille. The blank rows have no NoLibTaille, so they are
                    // skipped here. Rows whose tagmeta fails TagExiste, or repeats an earlier one,
                    // are logged and left out, so an incoming size cannot match them and is added
                    // as a new row instead.
                    foreach (LibTaille lt in mgt.GetLibTailles())
                        if (lt.NoLibTaille != null)
                        {
                            if (MetaCentral.TagExiste(lt.TagMeta) == false)
                                ContexteMetier.Logs.Warning("TagMeta vide pour la taille  : " + lt.NoLibTaille);
                            else if (dict.ContainsKey(lt.TagMeta))
                                ContexteMetier.Logs.Warning("Doublon de TagMeta pour la taille : " + lt.NoLibTaille);
                            else
                                dict.Add(lt.TagMeta, lt);
                        }

                    // A size already known by its tagmeta has its label and ordre overwritten, and
                    // the Ordre setter does no range check. An unknown size goes through
                    // AddTaille, whose ordre check runs before the try block below. An
                    // out-of-range ordre there therefore ends the whole import instead of being
                    // logged.
                    foreach (Taille t in g.Tailles)
                    {
                        string TagMetaTaille = MetaCentral.GetTag(t.NoLibTaille, EtatServeur.ServeurLicenceID);
                        if (dict.ContainsKey(TagMetaTaille) == true)
                        {
                            dict[TagMetaTaille].Libelle = t.Libelle;
                            dict[TagMetaTaille].Ordre = t.Ordre;
                        }
                        else
                            dict.Add(TagMetaTaille, mgt.AddTaille(t.Libelle, t.Ordre));
                        dict[TagMetaTaille].TagMeta = TagMetaTaille;
                    }

                    try
                    {
                        ContexteMetier.Logs.Info("Importation de grille : " + g.NoGrilleTaille);
                        mgt.Sauvegarde(ContexteMetier, false);
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                        err = true;
                    }
                }
                return err;
            }
        }


        /// <summary>
        /// Binds the root row to table grille_taille. Its construction event creates the
        /// TLibTailles child list that GetTables("libtaille") returns everywhere in this class. It
        /// also sets the quarantaine, protected and use fields through Force and SetLecture.
        /// </summary>
        private class Ref_GrilleTaille : TRefTable
        {
            public Ref_GrilleTaille() : base("grille_taille")
            {
                EvConstruction += (sender, e) =>
                {
                    new TLibTailles(e.Parent);

                    e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
                    e.Parent.SetLecture("protected", false);
                    e.Parent.SetLecture("use", 1);
                };
            }
        }

        /// <summary>
        /// Binds child rows to table libtaille. Its construction handler does nothing.
        /// </summary>
        private class Ref_LibTaille : TRefTable
        {
            public Ref_LibTaille() : base("libtaille")
            {
                EvConstruction += (sender, e) =>
                {
                };
            }
        }

        /// <summary>
        /// Child list of a grid. Its rows are created as TLibTaille so that the ordre-specific
        /// write logic below applies to them.
        /// </summary>
        private class TLibTailles : TClassTables
        {
            public TLibTailles(TClassTable Parent) : base(Parent, new Ref_LibTaille())
            {
            }

            public override TClassTable NewClassTable()
            {
                return new TLibTaille(this, _Parent, _RefTable, _ContexteCMetier);
            }
        }

        private class TLibTaille : TClassTable
        {
            public TLibTaille(TClassTables ParentList, TClassTable Parent, TRefTable RefTable, ContexteCMetier ContexteCMetier) : base(ParentList, Parent, RefTable, ContexteCMetier)
            {
            }

            /// <summary>
            /// For an existing row with a changed ordre in a numbered grid, puts one update at the
            /// head of the batch that writes "%nil%" to ordre for every libtaille row of that grid.
            /// The check on EnCours[0] keeps later rows from adding it again. After the base
            /// instructions are built, a new row with an ordre in a numbered grid sets
            /// ForceUpdateMaster on its insert instructions.
            /// </summary>
            protected override void ConstructionWrite(Fields Fields, List<Instruction> EnCours, int Pos, bool ErreurStop)
            {
                if (IsCreation == false && GetIsModifDonnee("ordre") == true && this["no_grille_taille"] != null)
                {
                    if (EnCours.Count <= 0 || !(EnCours[0] is InsUpdateConditionMagic))
                    {
                        InsUpdateConditionMagic insc = new InsUpdateConditionMagic("libtaille", new Field[] { new Field("ordre", "%nil%") }, "libtaille.no_grille_taille = {0}", new Field[] { new Field("no_grille_taille", this["no_grille_taille"].ToString()) });
                        EnCours.Insert(0, insc);
                    }
                }
                base.ConstructionWrite(Fields, EnCours, Pos, ErreurStop);
                if (IsCreation == true && GetIsModifDonnee("ordre") == true && this["no_grille_taille"] != null)
                    foreach (Instruction i in EnCours)
                        if (i is InsInsertMagic)
                            ((InsInsertMagic)i).ForceUpdateMaster = true;
            }
        }


        /// <summary>
        /// Wrapper over one libtaille row. String setters trim and lower-case, so a null value
        /// throws. Ordre and Quarantaine unbox the stored value directly, and the Ordre setter
        /// skips the 1..NombreMaxTaille check.
        /// </summary>
        public class LibTaille : MetierData
        {
            private readonly TClassTable _LibTaille;

            public MagicNumber MagicRef { get { return _LibTaille.MagicNumber; } }

            internal LibTaille(TClassTable LibTaille) : base(LibTaille)
            {
                _LibTaille = LibTaille;
            }

            public long? NoLibTaille { get { return (long?)_LibTaille["no_libtaille"]; } }

            public string Tag { get { return (string)_LibTaille["tag"]; } set { _LibTaille["tag"] = value.Trim().ToLower(); } }

            public string TagMeta { get { return (string)_LibTaille["tagmeta"]; } set { _LibTaille["tagmeta"] = value.Trim().ToLower(); } }

            public string Libelle { get { return (string)_LibTaille["libelle"]; } set { _LibTaille["libelle"] = value.Trim().ToLower(); } }

            public int Ordre { get { return (int)_LibTaille["ordre"]; } set { _LibTaille["ordre"] = value; } }

            public TypeQuarantaine Quarantaine { get { return (TypeQuarantaine)_LibTaille["quarantaine"]; } set { _LibTaille["quarantaine"] = value; } }
        }

        /// <summary>
        /// The row is added before its label and ordre are set. If SetLibTailleOrdre throws, the
        /// new row stays in the list with its label and no ordre.
        /// </summary>
        public LibTaille AddTaille(string Libelle, int Ordre)
        {
            TClassTable tClassTable = _GrilleTaille.GetTables("libtaille").AddNewClassTable();
            SetLibTailleLibelle(tClassTable.MagicNumber, Libelle);
            SetLibTailleOrdre(tClassTable.MagicNumber, Ordre);
            return new LibTaille(tClassTable);
        }


        /// <summary>
        /// Returns exactly NombreMaxTaille wrappers, one per ordre from 1 to the maximum, and
        /// changes the grid to get there. It deletes any row whose ordre was already taken by an
        /// earlier row and creates blank rows for missing ordres. For example, with a maximum of 4
        /// and rows at ordre 1, 1 and 3, the second 1 is deleted and blanks are created for 2 and
        /// 4. The cast throws if a row's ordre is null.
        /// </summary>
        public List<LibTaille> GetLibTailles()
        {
            List<LibTaille> libTailles = new List<LibTaille>();
            Dictionary<int, TClassTable> dropCollison = new Dictionary<int, TClassTable>();

            foreach (TClassTable t in _GrilleTaille.GetTables("libtaille"))
                if (!dropCollison.ContainsKey((int)t["ordre"]))
                    dropCollison.Add((int)t["ordre"], t);
                else
                    t.Delete();

            TClassTables lst = _GrilleTaille.GetTables("libtaille");
            // Rows with an ordre above the maximum stay in the grid but are not part of the
            // returned list.
            for (int i = 1; i <= _ParamsValues.LocalComportement.NombreMaxTaille; i++)
            {
                if (!dropCollison.ContainsKey(i))
                {
                    TClassTable newTaille = lst.AddNewClassTable();
                    newTaille["ordre"] = i;
                    newTaille["libelle"] = "";
                    libTailles.Add(new LibTaille(newTaille));
                }
                else
                    libTailles.Add(new LibTaille(dropCollison[i]));
            }

            return libTailles;
        }

        /// <summary>
        /// Read-only counterpart of GetLibTailles. It keeps only rows already saved (with
        /// no_libtaille) and the first such row per ordre, in list order, with no deletion and no
        /// padding.
        /// </summary>
        public List<LibTaille> GetLibTaillesExiste()
        {
            List<LibTaille> libTailles = new List<LibTaille>();
            Dictionary<int, TClassTable> dropCollison = new Dictionary<int, TClassTable>();

            foreach (TClassTable t in _GrilleTaille.GetTables("libtaille"))
            {
                if (!dropCollison.ContainsKey((int)t["ordre"])
                    && t["no_libtaille"] != null)
                {
                    dropCollison.Add((int)t["ordre"], t);
                    libTailles.Add(new LibTaille(t));
                }
            }
            return libTailles;
        }

        /// <summary>
        /// Maps each label to its row, keeping the first row for a repeated label. A null label
        /// makes ContainsKey throw.
        /// </summary>
        public Dictionary<string, LibTaille> keyValuePairs()
        {
            Dictionary<string, LibTaille> dict = new Dictionary<string, LibTaille>();
            foreach (TClassTable t in _GrilleTaille.GetTables("libtaille"))
                if (!dict.ContainsKey((string)t["libelle"]))
                    dict.Add((string)t["libelle"], new LibTaille(t));
            return dict;
        }

        /// <summary>
        /// Adds a bare row with no label or ordre and returns its MagicNumber for the SetLibTaille*
        /// methods.
        /// </summary>
        public MagicNumber AddLibTaille() { return _GrilleTaille.GetTables("libtaille").AddNewClassTable().MagicNumber; }

        /// <summary>
        /// Same as AddTaille but returns the MagicNumber. The row is also left in place if the
        /// ordre check throws.
        /// </summary>
        public MagicNumber AddLibTaille(string Libelle, int Ordre)
        {
            var table = _GrilleTaille.GetTables("libtaille").AddNewClassTable();
            SetLibTailleLibelle(table.MagicNumber, Libelle);
            SetLibTailleOrdre(table.MagicNumber, Ordre);

            return table.MagicNumber;
        }

        public void DeleteLibTaille(MagicNumber MagicLibTaille) { ((TClassTables)_GrilleTaille.GetTables("libtaille")).Delete(MagicLibTaille); }


        /// <summary>
        /// Rewrites runs of x as a count. Longer runs are replaced first so that "xxxl" becomes
        /// "3xl"; with "xx" handled first it would become "2xxl". The replacement applies anywhere
        /// in the string.
        /// </summary>
        private static string FiltreXMLXL(string data)
        {
            return data.
                Replace("xxxxxxx", "7x").
                Replace("xxxxxx", "6x").
                Replace("xxxxx", "5x").
                Replace("xxxx", "4x").
                Replace("xxx", "3x").
                Replace("xx", "2x");
        }
        /// <summary>
        /// Sorts the NombreMaxTaille slots from GetLibTailles with the comparer below and renumbers
        /// them 1..n. Blank slots standardise to "" and sort last. Each renumbered row gets a
        /// modified ordre, which triggers the grid-wide rewrite at save.
        /// </summary>
        public void OrdreNaturel()
        {
            List<LibTaille> lstLibTaille = GetLibTailles();
            lstLibTaille.Sort((LibTaille x, LibTaille y) =>
            {
                string libellex = StantandartisationDeLibelle(x.Libelle);
                string libelley = StantandartisationDeLibelle(y.Libelle);
                return OrdreNaturel(libellex, libelley);
            });
            int cpt = 1;
            foreach (LibTaille lt in lstLibTaille)
                lt.Ordre = cpt++;
        }
        /// <summary>
        /// Comparer on size labels: a negative result puts libellex first. Placeholders ".", "?",
        /// "-" and "_" count as empty, and empty labels sort after everything else. The remaining
        /// cases are tried in order: letter sizes from chaine, child ages, numbers, then plain text
        /// with culture-sensitive string comparison.
        /// </summary>
        public static int OrdreNaturel(string libellex, string libelley)
        {
            libellex = libellex.Trim();
            libelley = libelley.Trim();

            if (libellex == "." || libellex == "?" || libellex == "-" || libellex == "_") libellex = "";
            if (libelley == "." || libelley == "?" || libelley == "-" || libelley == "_") libelley = "";

            if (libellex == "" && libelley == "")
                return 0;
            if (libellex == "")
                return 1;
            if (libelley == "")
                return -1;

            libellex = FiltreXMLXL(libellex);
            libelley = FiltreXMLXL(libelley);

            bool xmlxlx = IsXMLXL(libellex);
            bool xmlxly = IsXMLXL(libelley);

            if (xmlxlx && xmlxly)
            {
                // Both labels are in chaine, so their offsets decide. For example "s" is found
                // before "m", so s sorts first, and "xxl" has become "2xl" and sorts after "xl".
                int libellexIndex = chaine.IndexOf("§" + libellex + "\r\n");
                int libelleyIndex = chaine.IndexOf("§" + libelley + "\r\n");

                if (libellexIndex < 0 && libellex.EndsWith("xs") == false)
                    libellexIndex = 99;
                if (libelleyIndex < 0 && libelley.EndsWith("xs") == false)
                    libellexIndex = 99;
                return libellexIndex.CompareTo(libelleyIndex);
            }
            // When only one label is a letter size, it sorts before a label starting with a digit
            // and after any other text.
            if (xmlxlx)
            {
                if (IsNombre(libelley))
                    return -1;
                else
                    return 1;
            }
            if (xmlxly)
            {
                if (IsNombre(libellex))
                    return 1;
                else
                    return -1;
            }

            bool enfantlibellex = IsEnfant(libellex);
            bool enfantlibelley = IsEnfant(libelley);

            // Both are child ages. Month forms sort before year forms, for example "18m" before "1
            // an", and within the same form the extracted number decides.
            if (enfantlibellex && enfantlibelley)
            {
                decimal enfantlx = Extration(libellex);
                decimal enfanty = Extration(libelley);

                bool enfantMoislx = IsEnfantMois(libellex);
                bool enfantMoisly = IsEnfantMois(libelley);

                if (enfantMoislx && enfantMoisly)
                    return enfantlx.CompareTo(enfanty);
                if (enfantMoislx)
                    return -1;
                if (enfantMoisly)
                    return 1;

                return enfantlx.CompareTo(enfanty);
            }
            // When only one label is a child age, it sorts before a label starting with a digit
            // and after any other text.
            if (enfantlibellex)
            {
                if (IsNombre(libelley))
                    return -1;
                return 1;
            }
            if (enfantlibelley)
            {
                if (IsNombre(libellex))
                    return 1;
                return -1;
            }


            bool isnblx = IsNombre(libellex);
            bool isnbly = IsNombre(libelley);

            // Both start with a digit. The leading number decides ("38" before "40"), and an equal
            // number falls back to string order, as with "38" and "38s".
            if (isnblx && isnbly)
            {
                decimal nblx = Extration(libellex);
                decimal nbly = Extration(libelley);

                int ret = nblx.CompareTo(nbly);
                if (ret == 0)
                    return libellex.CompareTo(libelley);
                return ret;
            }
            // A number sorts before plain text.
            if (isnblx) return -1;
            if (isnbly) return 1;
            return libellex.CompareTo(libelley);
        }
        /// <summary>
        /// Leading number of a label. Three special child labels get fixed negative values so they
        /// sort before every month number. The regex is anchored, so there is at most one match. A
        /// label without leading digits gives 0.
        /// </summary>
        private static decimal Extration(string libtaille)
        {
            if (libtaille.ToLower() == "nai") return -0.01m;
            if (libtaille.ToLower() == "n46") return -0.5m;
            if (libtaille.ToLower() == "n50") return -0.02m;

            MatchCollection mc = regexExtration.Matches(libtaille);
            foreach (Match m in mc)
                return System.Convert.ToDecimal(m.Groups["num"].Value);
            return 0;
        }
        /// <summary>
        /// True only when the filtered label equals a whole entry of chaine.
        /// </summary>
        private static bool IsXMLXL(string libTaille)
        {
            return chaine.IndexOf("§" + FiltreXMLXL(libTaille) + "\r\n") >= 0;
        }
        /// <summary>
        /// Child age: the three special labels or a regexIsEnfant match.
        /// </summary>
        private static bool IsEnfant(string libTaille)
        {
            if (libTaille.ToLower() == "nai") return true;
            if (libTaille.ToLower() == "n46") return true;
            if (libTaille.ToLower() == "n50") return true;

            return regexIsEnfant.IsMatch(libTaille);
        }
        /// <summary>
        /// Month age: the three special labels count as months too, so they are compared with month
        /// numbers.
        /// </summary>
        private static bool IsEnfantMois(string libTaille)
        {
            if (libTaille.ToLower() == "nai") return true;
            if (libTaille.ToLower() == "n46") return true;
            if (libTaille.ToLower() == "n50") return true;

            return regexEnfantMois.IsMatch(libTaille);
        }
        /// <summary>
        /// Looks only at the first character, so "3xl" and "12 ans" also count as numbers. Callers
        /// therefore test for letter sizes and child ages first.
        /// </summary>
        private static bool IsNombre(string libTaille)
        {
            if (libTaille.Length == 0) return false;
            if (libTaille[0] < '0') return false;
            if (libTaille[0] > '9') return false;
            return true;
        }
        /// <summary>
        /// Lower-cases, maps "?", "*", "." and blank labels to "", and applies FiltreXMLXL.
        /// Non-blank labels are not trimmed here; the comparer trims them.
        /// </summary>
        private string StantandartisationDeLibelle(string libTaille)
        {
            libTaille = libTaille.ToLower();
            if (libTaille == "?" || libTaille == "*" || libTaille == ".") return "";
            if (libTaille.Trim().Length == 0) return "";

            return FiltreXMLXL(libTaille);
        }

        /// <summary>
        /// Single quotes are doubled inside the quoted literal, and null becomes an empty literal.
        /// Unlike the tag loaders, this always returns an instance, even when no row matched.
        /// </summary>
        public static MetierGrilleTaille LoadFromGrilleTaille(ContexteMetier Contexte, string No_Grille_Taille)
        {
            MetierGrilleTaille MetierGrilleTaille = new MetierGrilleTaille(Contexte.UserParams);
            MetierGrilleTaille.Load(Contexte, new ChampWhere("grille_taille", string.Format("grille_taille.no_grille_taille = '{0}'", (No_Grille_Taille ?? "").Replace("'", "''")), "", ""));
            return MetierGrilleTaille;
        }
        /// <summary>
        /// Numeric variant; the value goes into the filter unquoted.
        /// </summary>
        public static MetierGrilleTaille LoadFromGrilleTaille(ContexteMetier Contexte, long No_Grille_Taille)
        {
            MetierGrilleTaille MetierGrilleTaille = new MetierGrilleTaille(Contexte.UserParams);
            MetierGrilleTaille.Load(Contexte, new ChampWhere("grille_taille", string.Format("grille_taille.no_grille_taille = {0}", No_Grille_Taille), "", ""));
            return MetierGrilleTaille;
        }

        /// <summary>
        /// Returns null when no grid has this tagmeta, detected by the object still being in
        /// creation state. A null tagmeta throws.
        /// </summary>
        public static MetierGrilleTaille LoadFromTagMeta(ContexteMetier Contexte, string tagmeta)
        {
            MetierGrilleTaille MetierGrilleTaille = new MetierGrilleTaille(Contexte.UserParams);
            MetierGrilleTaille.Load(Contexte, new ChampWhere("grille_taille", string.Format("grille_taille.tagmeta = '{0}'", tagmeta.Trim().Replace("'", "''")), "", ""));
            if (MetierGrilleTaille.IsCreation()) return null;
            return MetierGrilleTaille;
        }


        /// <summary>
        /// Same lookup as LoadFromTagMeta, on the tag column.
        /// </summary>
        public static MetierGrilleTaille LoadFromTag(ContexteMetier Contexte, string Tag)
        {
            MetierGrilleTaille MetierGrilleTaille = new MetierGrilleTaille(Contexte.UserParams);
            MetierGrilleTaille.Load(Contexte, new ChampWhere("grille_taille", string.Format("grille_taille.tag = '{0}'", Tag.Trim().Replace("'", "''")), "", ""));
            if (MetierGrilleTaille.IsCreation()) return null;
            return MetierGrilleTaille;
        }

        /// <summary>
        /// Returns the error codes found: 1 for an empty grid label, 6 when no size is displayed
        /// after the cleanup below, and 7 for a protected grid outside an import. Codes 2 to 5 are
        /// never added here.
        /// </summary>
        [ErreurAttribut("1 : Nom de la grille non défini\r\n                         2 : Groupe de grille de tailles non défini //obsolète\r\n                         3 : Grille de tailles non compatible //obsolète\r\n                         4 : Grille de teste de compatibilité non défini  //obsolète\r\n                         5 : Erreur sur le nombre de taille dans la grille  //obsolète\r\n                         6 : Aucune taille de saisie\r\n                         7 : La grille de taille est protégée")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Sizes with an empty or null label are deleted before counting, and non-empty ones
            // deleted by an earlier check are restored. The count of displayed sizes therefore
            // reflects only sizes with labels.
            List<int> Res = new List<int>();
            // Deletions are recorded in _SupprimeParControle so a later call can undo them when
            // the row has a label again.
            foreach (TClassTable L in _GrilleTaille.GetTables("libtaille"))
                if ((string)L["libelle"] == "" || (string)L["libelle"] == null)
                {
                    L.Delete();
                    _SupprimeParControle.Add(L);
                }
                else if (_SupprimeParControle.Remove(L))
                    L.Restore();


            if (GetGrilleTailleLibelle() == "" || GetGrilleTailleLibelle() == null)
                Res.Add(1);


            // Counts the rows left in A_Afficher after the deletions above.
            int cpt = 0; foreach (TClassTable lt in _GrilleTaille.GetTables("libtaille").A_Afficher) { TLibTaille LibTaille = (TLibTaille)lt; cpt++; }
            if (cpt == 0)
                Res.Add(6);

            if (GettGrilleTailleProtected() == true && _Importation == false)
                Res.Add(7);

            return Res;
        }


        /// <summary>
        /// Makes sure every label in LibelleTaille is present in the grid. Capacity is the
        /// NombreMaxTaille slots of GetLibTailles, and a full grid throws "Débordement de taille".
        /// For example, with slots "s", "" and "?" and input s, m, l: s already exists, m takes the
        /// empty slot and l replaces "?". After OrdreNaturel the order is s, m, l, then the grid is
        /// saved.
        /// </summary>
        public void CompleteGrille(ContexteMetier ContexteMetier, List<string> LibelleTaille, ULog uLog = null)
        {
            if (uLog == null) uLog = ContexteMetier.Logs;

            List<LibTaille> lstLibTaille = GetLibTailles();

            Dictionary<string, LibTaille> existant = new Dictionary<string, LibTaille>();
            List<LibTaille> remplacable = new List<LibTaille>();
            List<LibTaille> point = new List<LibTaille>();

            foreach (LibTaille lt in lstLibTaille)
            {
                lt.Libelle = lt.Libelle.Trim().ToLower();
                // A quarantined row counts as free even if it holds a label, and it is set back to
                // Actif when reused. "." or "?" rows are only used once no free slot is left.
                if (lt.Libelle == "" || lt.Quarantaine == TypeQuarantaine.Quarantaine)
                    remplacable.Add(lt);
                else if (lt.Libelle == "." || lt.Libelle == "?")
                    point.Add(lt);
                else if (!existant.ContainsKey(lt.Libelle))
                    existant.Add(lt.Libelle, lt);
            }
            //existant : les tailles non vide et hors quarantaine
            //remplacable : les tailles vide ou en quarantaine
            //point : les tailles "." ou "?"

            int cptInfo = 0;
            foreach (string s in LibelleTaille)
            {
                string libTaille = s.Trim().ToLower();
                // Input is trimmed and lower-cased to match stored labels. A label repeated in the
                // input is found in existant the second time, so it takes only one slot.
                if (!existant.ContainsKey(libTaille))
                {
                    if (cptInfo == 0)
                    {
                        if (_GrilleTaille.IsCreation)
                            uLog.Info(StringFormat("Création de la grille de taille : {0}", GetGrilleTailleLibelle()));
                        else
                            uLog.Info(StringFormat("Modification de la grille de taille : {0}", GetGrilleTailleLibelle()));

                        cptInfo++;
                    }
                    // Free slots are used in GetLibTailles order, that is by ordre.
                    if (remplacable.Count > 0)
                    {
                        remplacable[0].Libelle = libTaille;
                        remplacable[0].Quarantaine = TypeQuarantaine.Actif;
                        existant.Add(libTaille, remplacable[0]);
                        remplacable.RemoveAt(0);
                        uLog.Info(StringFormat("Ajout de la taille : {0}", libTaille));
                    }
                    else if (point.Count > 0)
                    {
                        point[0].Libelle = libTaille;
                        existant.Add(libTaille, point[0]);
                        point.RemoveAt(0);
                        uLog.Info(StringFormat("Remplacement de la taille \".\" ou \"?\" par: {0}", libTaille));

                    }
                    else
                        throw new UEG_Exception((int)InternalException.metierexception, "Débordement de taille");
                }
            }

            // Renumbering and saving happen only when at least one label was added.
            if (cptInfo > 0)
            {
                if (_GrilleTaille.IsCreation)
                    uLog.Info(StringFormat("Fin de création de la grille de taille : {0}", GetGrilleTailleLibelle()));
                else
                    uLog.Info(StringFormat("Fin de modification de la grille de taille : {0}", GetGrilleTailleLibelle()));

                OrdreNaturel();
                Sauvegarde(ContexteMetier, true);
            }
        }

        /// <summary>
        /// Scores how well listTaille fits this grid. The result is -1000 for a rejection,
        /// otherwise a product of factors. The caller's listTaille is modified: repeated labels are
        /// removed and the list is sorted.
        /// </summary>
        public decimal IndiceCompatibilite(ContexteMetier ContexteMetier, List<string> listTaille, bool jeDoisAvoirToutesLesTailles, List<long> prioritegrille, bool sansControleLimiteDeTaille)
        {
            decimal LimiteDeTaille = ContexteMetier.UserParams.LocalComportement.NombreMaxTaille;
            decimal indice = decimal.One;

            // on ne peut pas a verifier les tailles à 5 tailles
            if (listTaille.Count <= 5)
                jeDoisAvoirToutesLesTailles = true;

            // Every label that occurs more than once is removed completely, all copies included.
            // For example s, m, m becomes s.
            Dictionary<string, List<string>> Mugi = new Dictionary<string, List<string>>();
            foreach (string libelle in listTaille)
            {
                if (Mugi.ContainsKey(libelle) == false)
                    Mugi.Add(libelle, new List<string>());
                Mugi[libelle].Add(libelle);
            }
            foreach (KeyValuePair<string, List<string>> t in Mugi)
                if (t.Value.Count > 1)
                    foreach (string s in t.Value)
                        listTaille.Remove(s);


            // The grid side uses saved rows only. Repeated labels are removed there too, and the
            // rows are sorted in natural order, so positions below follow that order and not the
            // stored ordre.
            List<LibTaille> libTailles = GetLibTaillesExiste();
            Dictionary<string, List<LibTaille>> Mugi2 = new Dictionary<string, List<LibTaille>>();
            foreach (LibTaille lt in libTailles)
            {
                if (Mugi2.ContainsKey(lt.Libelle) == false)
                    Mugi2.Add(lt.Libelle, new List<LibTaille>());
                Mugi2[lt.Libelle].Add(lt);
            }
            foreach (KeyValuePair<string, List<LibTaille>> t in Mugi2)
                if (t.Value.Count > 1)
                    foreach (LibTaille s in t.Value)
                        libTailles.Remove(s);

            libTailles.Sort((LibTaille x, LibTaille y) =>
            {
                string libellex = StantandartisationDeLibelle(x.Libelle);
                string libelley = StantandartisationDeLibelle(y.Libelle);
                return OrdreNaturel(libellex, libelley);
            });
            listTaille.Sort((string libellex, string libelley) =>
            {
                return OrdreNaturel(libellex, libelley);
            });
            // An empty input, or an empty grid that is already saved, is rejected at once.
            if (listTaille.Count == 0 || (libTailles.Count == 0 && !_GrilleTaille.IsCreation))
            {
                ContexteMetier.Logs.Debug("- 1000 Grille vide");
                return -1000;
            }

            // determines les tailles
            decimal understood = 0;
            decimal unknwon = 0;
            decimal following = 1;
            int last = -1;
            // Walks the sorted input and finds each label's 1-based position in the sorted grid. A
            // label counts as following when its position is right after the previous match; the
            // first match is counted by starting at 1. For example, grid s, m, l, xl and input s,
            // m, xl give positions 1, 2, 4, so understood is 3, following is 2 and the adjacency
            // factor is 2/3.
            foreach (string libTaille in listTaille)
            {
                bool understand = false;
                int current = 0;
                foreach (LibTaille LtGrille in libTailles)
                {
                    current++;
                    // Matching is exact on the stored label, without FiltreXMLXL.
                    if (LtGrille.Libelle == libTaille)
                    {
                        understand = true;
                        understood++;
                        if (last + 1 == current)
                            following++;
                        last = current;
                        break;
                    }
                }
                if (understand == false)
                    unknwon++;
            }
            // determine s'il y a au moins une correspondance
            if (understood == 0)
            {
                ContexteMetier.Logs.Debug("- 1000 il y a aucune correspondance");
                return -1000;
            }
            // Unless the caller skips this check, rejects when the grid cannot take the unknown
            // labels within NombreMaxTaille.
            if (!sansControleLimiteDeTaille && libTailles.Count + unknwon > LimiteDeTaille)
            {
                ContexteMetier.Logs.Debug("- 1000 Grille trop petit");
                return -1000;
            }


            // compte les données
            decimal nbNumericData = 0;
            decimal nbEmailData = 0;
            decimal nbNormalData = 0;

            // Sorts input labels into three kinds: letter sizes found in chaine, labels starting
            // with a digit, and the rest. Placeholders are skipped.
            foreach (string libTaille in listTaille)
            {
                if (libTaille == "" || libTaille == "." || libTaille == "?")
                    continue;
                if (IsXMLXL(libTaille))
                    nbEmailData++;
                else if (IsNombre(libTaille))
                    nbNumericData++;
                else
                    nbNormalData++;
            }
            decimal nbNumericLibTaille = 0;
            decimal nbEmailLibTaille = 0;
            decimal nbNormalLibTaille = 0;
            decimal totalTaille = 0;
            HashSet<string> dictLibTaille = new HashSet<string>();
            // The same classification on the grid, also skipping quarantined rows and repeated
            // labels. totalTaille counts what remains.
            foreach (LibTaille libTaille in libTailles)
            {
                if (libTaille.Libelle == "" || libTaille.Libelle == "." || libTaille.Libelle == "?")
                    continue;
                if (libTaille.Quarantaine == TypeQuarantaine.Quarantaine)
                    continue;

                if (dictLibTaille.Contains(libTaille.Libelle)) continue;

                if (IsXMLXL(libTaille.Libelle))
                    nbEmailLibTaille++;
                else if (IsNombre(libTaille.Libelle))
                    nbNumericLibTaille++;
                else
                    nbNormalLibTaille++;
                totalTaille++;
                dictLibTaille.Add(libTaille.Libelle);
            }

            // Each factor is the input count divided by the grid count for one kind, inverted when
            // above 1, so it stays between 0 and 1. For example, 3 against 6 and 6 against 3 both
            // give 0.5. It is 1 when neither side has that kind, and 0 when only the input has it.
            decimal indiceMail = (nbEmailData == 0 && nbEmailLibTaille == 0) ? decimal.One : (nbEmailLibTaille != 0 ? nbEmailData / nbEmailLibTaille : 0);
            if (indiceMail > decimal.One) indiceMail = decimal.One / indiceMail;
            decimal indiceChiffre = (nbNumericData == 0 && nbNumericLibTaille == 0) ? decimal.One : (nbNumericLibTaille != 0 ? nbNumericData / nbNumericLibTaille : 0);
            if (indiceChiffre > decimal.One) indiceChiffre = decimal.One / indiceChiffre;
            decimal indiceWord = (nbNormalData == 0 && nbNormalLibTaille == 0) ? decimal.One : (nbNormalLibTaille != 0 ? nbNormalData / nbNormalLibTaille : 0);
            if (indiceWord > decimal.One) indiceWord = decimal.One / indiceWord;

            decimal indiceOLD = indiceMail * indiceChiffre * indiceWord;
            indice *= indiceOLD;
            ContexteMetier.Logs.Debug(string.Format("{0} pour la corrélation des tailles", indiceOLD));
            // Coverage factor understood/totalTaille. It applies when more than five grid sizes
            // are unmatched or when any input label is unknown. For example, 4 matches in a
            // 10-size grid give 0.4.
            if (totalTaille - understood > 5 || unknwon != 0)
            {
                indice *= understood / totalTaille;
                ContexteMetier.Logs.Debug(string.Format("{0} pour les tailles existantes", understood / totalTaille));
            }
            // The unknown-label penalty starts at two unknowns. With 2 unknowns in 10 sizes the
            // factor is 0.8.
            if (unknwon >= 2)
            {
                indice *= (decimal.One - (unknwon / totalTaille));
            }
            ContexteMetier.Logs.Debug(string.Format("{0} pour les tailles inexistantes", decimal.One - (unknwon / totalTaille)));

            indice *= (following / understood);
            ContexteMetier.Logs.Debug(string.Format("{0} pour les tailles se suivant", following / understood));

            // Bonus when at most two labels are unknown and this grid is among the first five
            // numbers of prioritegrille. Position 0 multiplies by 1.5 and position 4 by 1.1. A
            // grid with no number is looked up as 0.
            if (unknwon <= 2)
            {
                decimal position = (decimal)prioritegrille.IndexOf(this.NoGrilleTaille ?? 0);
                if (position >= 0 && position < 5)
                    indice *= 1.5m - position / 10;
            }
            // When all sizes are required, any unknown label overrides the score with -1000. This
            // always applies to inputs of five labels or fewer.
            if (jeDoisAvoirToutesLesTailles && unknwon != 0)
                indice = -1000;
            ContexteMetier.Logs.Debug("indice " + indice);
            return indice;
        }

        public const decimal indiceRef = 0.45m;
    }
}
