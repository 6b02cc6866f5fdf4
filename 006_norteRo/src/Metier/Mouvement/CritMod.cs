/*
 * Models (the modele table) and their criteria (the critmod table) are laid out here, with a
 * CritMod wrapper over one critmod row. Each Ref_ class names a table, and its EvConstruction
 * handler hangs child references onto e.Parent and sets per-column access modes and read values,
 * so building a Ref_Modele reaches criteria, levels, collection, season, articles, themes,
 * categories, size grids and brand. CritMod reads its row and related tables through the
 * TClassTable given to its constructor. It sends each change to a SetCritMod... method of the
 * owning MetierModele, passing MagicCritMod to identify the row. AddArticle and DeleteArticle work
 * on the article rows under the criterion, using cached lists of store currencies and of stores
 * priced without tax.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierModele : RepMetier.CMetier
    {
        #region Définition des tables
        /// <summary>
        /// Reference for the modele table. Its construction handler attaches critmod and
        /// thememodele through TClassTables, and categories 1 to 4, the size grid and the brand
        /// through TClassTable, then sets access modes and read values for a model row.
        /// </summary>
        private class Ref_Modele : RepMetier.TRefTable
        {
            public Ref_Modele()
                : base("modele")
            {
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_CritMod());
                    new TClassTables(e.Parent, new Ref_ThemeModele());
                    // Four separate references are needed, since Ref_Categorie(n) names table
                    // categorieN and each number is its own table.
                    new TClassTable(e.Parent, new Ref_Categorie(1));
                    new TClassTable(e.Parent, new Ref_Categorie(2));
                    new TClassTable(e.Parent, new Ref_Categorie(3));
                    new TClassTable(e.Parent, new Ref_Categorie(4));
                    new TClassTable(e.Parent, new Ref_GrilleTaille());
                    new TClassTable(e.Parent, new Ref_Marque());
                    // decalage is forced to R and coderef to W, the same W mode Ref_CritMod gives
                    // its own coderef column.
                    e.Parent.Comportement.Force(TypeRW.R, "decalage");
                    e.Parent.Comportement.Force(TypeRW.W, "coderef");
                    // Read values for a new model row; the four category numbers all take 16384,
                    // the value Ref_Categorie also sets on its own number column.
                    e.Parent.SetLecture("flag", 0);
                    e.Parent.SetLecture("no_categorie1", 16384L);
                    e.Parent.SetLecture("no_categorie2", 16384L);
                    e.Parent.SetLecture("no_categorie3", 16384L);
                    e.Parent.SetLecture("no_categorie4", 16384L);
                    e.Parent.SetLecture("libelle", "");
                    e.Parent.SetLecture("quarantaine", 0);
                    // ecotaxeht is assigned through the indexer as a decimal zero, unlike the
                    // neighbouring columns, which are set with SetLecture.
                    e.Parent["ecotaxeht"] = decimal.Zero;
                    e.Parent.SetLecture("unite", 0);
                    e.Parent.SetLecture("tailleenvente", 1);
                    e.Parent.SetLecture("tailleenachat", 1);
                    e.Parent.SetLecture("poids", 0);
                    e.Parent.SetLecture("encombrement", 0);
                };
            }
        }

        /// <summary>
        /// Brand reference, with the type-level mode set to W after the base call.
        /// </summary>
        private class Ref_Marque : RepMetier.TRefTable
        {
            public Ref_Marque()
                : base("marque")
            {
                TypeRW = TypeRW.W;
                EvConstruction += (sender, e) =>
                {
                    // ForceAll gives every column R first, then Force names the three columns that
                    // get W; the broad call comes before the narrow one.
                    e.Parent.Comportement.ForceAll(TypeRW.R);
                    e.Parent.Comportement.Force(TypeRW.W, "no_marque", "protected", "nom");
                };
            }
        }

        private class Ref_Categorie : RepMetier.TRefTable
        {
            /// <summary>
            /// The table name is built from the number, so no 3 gives "categorie3". The byte is not
            /// range-checked here; Ref_Modele passes 1 to 4.
            /// </summary>
            public Ref_Categorie(byte no)
                : base("categorie" + no)
            {
                TypeInsWrite = TypeInsWrite.Change;
                EvConstruction += (sender, e) =>
                {
                    // Sets the read value on whatever column the behaviour reports as
                    // NomNo_Interne, so one class fits all four category tables.
                    e.Parent.SetLecture(e.Parent.Comportement.NomNo_Interne, 16384L);
                    e.Parent.SetLecture("libelle", "");
                    e.Parent.Comportement.Force(TypeRW.R, "quarantaine");
                };
            }
        }

        /// <summary>
        /// Les fils des modèles
        /// </summary>
        private class Ref_ThemeModele : RepMetier.TRefTable
        {
            /// <summary>
            /// Link table between models and themes. It uses TypeInsWrite.Delete, where the
            /// category and level references use Change.
            /// </summary>
            public Ref_ThemeModele()
                : base("thememodele")
            {
                TypeInsWrite = TypeInsWrite.Delete;
                EvConstruction += (sender, e) =>
                {
                    // Uses the Ref_Theme constructor that takes a mode. That constructor registers
                    // no EvConstruction handler, so the quarantaine read value from the other
                    // constructor is not set on this path.
                    new TClassTable(e.Parent, new Ref_Theme(TypeRW.W));
                };
            }
        }

        private class Ref_Theme : RepMetier.TRefTable
        {
            /// <summary>
            /// Passes the mode to the base class and adds no construction handler.
            /// </summary>
            public Ref_Theme(TypeRW TypeRW)
                : base("theme", TypeRW)
            {
            }

            /// <summary>
            /// Default mode; on construction it sets the quarantaine read value to 0.
            /// </summary>
            public Ref_Theme()
                : base("theme")
            {
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture("quarantaine", 0);
                };
            }
        }

        /// <summary>
        /// Les critères modèles
        /// </summary>
        private class Ref_CritMod : RepMetier.TRefTable
        {
            /// <summary>
            /// Criterion reference under a model, with its levels, collection, season and articles
            /// attached on construction.
            /// </summary>
            public Ref_CritMod()
                : base("critmod")
            {
                EvConstruction += (sender, e) =>
                {
                    // Levels 1 to 4 each get their own reference, since Ref_Niveau(n) names table
                    // niveauN; collection and saison are single references, and articles go
                    // through TClassTables.
                    new TClassTable(e.Parent, new Ref_Niveau(1));
                    new TClassTable(e.Parent, new Ref_Niveau(2));
                    new TClassTable(e.Parent, new Ref_Niveau(3));
                    new TClassTable(e.Parent, new Ref_Niveau(4));
                    new TClassTable(e.Parent, new Ref_Collection());
                    new TClassTable(e.Parent, new Ref_Saison());
                    new TClassTables(e.Parent, new Ref_Article());

                    // The t_ columns are forced to R, while coderef is forced to W at the end of
                    // the handler.
                    e.Parent.Comportement.Force(TypeRW.R,
                        "t_n_artenstock",
                        "t_n_artencde",
                        "t_n_artenalerte",
                        "t_n_artavecstockmin",
                        "t_updaterecherche");

                    // Read values for a new criterion: empty label, pm false, vrac true, t_dispo
                    // false, quarantaine 0, and 16384 for the four level numbers, matching the
                    // default No_Interne of CritMod.SetNiveau.
                    e.Parent.SetLecture("libelle", "");
                    e.Parent.SetLecture("pm", false);
                    e.Parent.SetLecture("quarantaine", 0);
                    e.Parent.SetLecture("no_niveau1", 16384L);
                    e.Parent.SetLecture("no_niveau2", 16384L);
                    e.Parent.SetLecture("no_niveau3", 16384L);
                    e.Parent.SetLecture("no_niveau4", 16384L);
                    e.Parent.SetLecture("vrac", true);
                    e.Parent.SetLecture("t_dispo", false);
                    e.Parent.Comportement.Force(TypeRW.W, "coderef");
                };
            }
        }

        private class Ref_Niveau : RepMetier.TRefTable
        {
            /// <summary>
            /// Same pattern as Ref_Categorie: no 2 gives table "niveau2", and the NomNo_Interne
            /// column gets 16384.
            /// </summary>
            public Ref_Niveau(byte no)
                : base("niveau" + no)
            {
                TypeInsWrite = TypeInsWrite.Change;
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture(e.Parent.Comportement.NomNo_Interne, 16384L);
                    e.Parent.SetLecture("libelle", "");
                    e.Parent.Comportement.Force(TypeRW.R, "quarantaine");
                };
            }
        }

        private class Ref_Collection : RepMetier.TRefTable
        {
            /// <summary>
            /// Mode W is passed to the base; the handler then makes every column R except
            /// no_collection and libelle, which are forced to W.
            /// </summary>
            public Ref_Collection()
                : base("collection", TypeRW.W)
            {
                EvConstruction += (sender, e) =>
                {
                    e.Parent.Comportement.ForceAll(TypeRW.R);
                    e.Parent.Comportement.Force(TypeRW.W, "no_collection", "libelle");
                };
            }
        }

        private class Ref_Saison : RepMetier.TRefTable
        {
            /// <summary>
            /// Same layout as Ref_Collection, for saison, with no_saison and libelle forced to W.
            /// </summary>
            public Ref_Saison()
                : base("saison", TypeRW.W)
            {
                EvConstruction += (sender, e) =>
                {
                    e.Parent.Comportement.ForceAll(TypeRW.R);
                    e.Parent.Comportement.Force(TypeRW.W, "no_saison", "libelle");
                };
            }
        }

        private class Ref_LibTaille : RepMetier.TRefTable
        {
            /// <summary>
            /// Size-label reference with mode W and an empty construction handler.
            /// </summary>
            public Ref_LibTaille()
                : base("libtaille", TypeRW.W)
            {
                EvConstruction += (sender, e) =>
                {
                };
            }
        }

        private class Ref_GrilleTaille : RepMetier.TRefTable
        {
            /// <summary>
            /// Size grid reference; its handler attaches the size labels through TClassTables.
            /// </summary>
            public Ref_GrilleTaille()
                : base("grille_taille", TypeRW.W)
            {
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_LibTaille());
                };
            }
        }

        /// <summary>
        /// Public article reference, attached from Ref_CritMod. The base call passes W, but the
        /// constructor body then sets TypeRW to RW, so RW is the mode in force.
        /// </summary>
        public class Ref_Article : RepMetier.TRefTable
        {
            public Ref_Article()
                : base("article", TypeRW.W)
            {
                TypeRW = TypeRW.RW;
                TypeInsWrite = TypeInsWrite.All;
                EvConstruction += (sender, e) =>
                {
                    // Three layers are applied in order: every column R, then keys and price
                    // columns RW, then stock quantities and sale dates W.
                    e.Parent.Comportement.ForceAll(TypeRW.R);
                    e.Parent.Comportement.Force(TypeRW.RW,
                        "no_article",
                        "no_critmod",
                        "no_libtaille",
                        "no_magasin",
                        "pa",
                        "pa_hc",
                        "pva",
                        "pvb",
                        "pvc",
                        "pvd",
                        "pve",
                        "pvf",
                        "pamp",
                        "pvaht",
                        "no_dispotaille"
                    );
                    e.Parent.Comportement.Force(TypeRW.W,
                        "stock",
                        "cde",
                        "qlv",
                        "qrc",
                        "qrd",
                        "qtraem",
                        "qtrarep",
                        "qvt",
                        "qcim",
                        "qcip",
                        "qrev",
                        "premiere_date_vte",
                        "derniere_date_vte");
                    // Prices start at decimal zero through the indexer, and the quantity columns
                    // get read value 0; AddArticle later writes the price columns it computes or
                    // receives.
                    e.Parent["pa"] = Decimal.Zero;
                    e.Parent["pa_hc"] = Decimal.Zero;
                    e.Parent["pva"] = Decimal.Zero;
                    e.Parent["pvb"] = Decimal.Zero;
                    e.Parent["pvc"] = Decimal.Zero;
                    e.Parent["pvd"] = Decimal.Zero;
                    e.Parent["pve"] = Decimal.Zero;
                    e.Parent["pvf"] = Decimal.Zero;
                    e.Parent["pamp"] = Decimal.Zero;
                    e.Parent["pvaht"] = Decimal.Zero;
                    e.Parent.SetLecture("stock", 0);
                    e.Parent.SetLecture("cde", 0);
                    e.Parent.SetLecture("qlv", 0);
                    e.Parent.SetLecture("qrc", 0);
                    e.Parent.SetLecture("qrd", 0);
                    e.Parent.SetLecture("qtraem", 0);
                    e.Parent.SetLecture("qtrarep", 0);
                    e.Parent.SetLecture("qvt", 0);
                    e.Parent.SetLecture("qcim", 0);
                    e.Parent.SetLecture("qcip", 0);
                    e.Parent.SetLecture("qrev", 0);
                };
            }

            /// <summary>
            /// Manual instructions for article rows are built as InstArticle from the given fields;
            /// obj and table are not used.
            /// </summary>
            public override Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
            {
                return new InstArticle(fields);
            }
        }
        #endregion Définition des tables



        #region Métier
        // Metier
        public class Theme
        {
            /// <summary>
            /// Link row whose theme sub-table supplies the number and label.
            /// </summary>
            private TClassTable _Lien;

            /// <summary>
            /// Each read goes through GetTable("theme") on the link; a null no_theme makes the cast
            /// to long throw.
            /// </summary>
            public long NoTheme => (long)_Lien.GetTable("theme")["no_theme"];
            public string Libelle => (string)_Lien.GetTable("theme")["libelle"];
            public MagicNumber MagicLien => _Lien.MagicNumber;

            /// <summary>
            /// Internal constructor, so Theme instances are created from code in the same assembly.
            /// </summary>
            internal Theme(TClassTable Lien)
            {
                _Lien = Lien;
            }

        }

        /// <summary>
        /// Business view of one critmod row. Getters read columns or related tables straight from
        /// _CritMod, and setters forward to MetierModele with MagicCritMod as the row key.
        /// </summary>
        public class CritMod : MetierData
        {
            /// <summary>
            /// The wrapped critmod row, also passed to the MetierData constructor.
            /// </summary>
            internal TClassTable _CritMod;
            private MetierModele _MetierModele;
            /// <summary>
            /// Stores whose enpvht is true. The set is loaded once per CritMod, on the first
            /// AddArticle call that gets past the existing-row check.
            /// </summary>
            private HashSet<long> _MagHt;

            // Les colonnes
            public string Libelle => (string)_CritMod["libelle"];
            public string Zonage => (string)_CritMod["zonage"];
            public string Niveau1 => (string)_CritMod.GetTable("niveau1")["libelle"];
            public string Niveau2 => (string)_CritMod.GetTable("niveau2")["libelle"];
            public string Niveau3 => (string)_CritMod.GetTable("niveau3")["libelle"];
            public string Niveau4 => (string)_CritMod.GetTable("niveau4")["libelle"];
            public string Saison => (string)_CritMod.GetTable("saison")["libelle"];
            /// <summary>
            /// True when any of the four level numbers differs from the value GetOldValue returns.
            /// The comparison is on long?, so null against null counts as equal and null against a
            /// number as different.
            /// </summary>
            internal bool IsProtected =>
                (long?)_CritMod["no_niveau1"] != (long?)_CritMod.GetOldValue("no_niveau1")
                || (long?)_CritMod["no_niveau2"] != (long?)_CritMod.GetOldValue("no_niveau2")
                || (long?)_CritMod["no_niveau3"] != (long?)_CritMod.GetOldValue("no_niveau3")
                || (long?)_CritMod["no_niveau4"] != (long?)_CritMod.GetOldValue("no_niveau4");
            public long? No_Niveau1 => (long?)_CritMod["no_niveau1"];
            public long? No_Niveau2 => (long?)_CritMod["no_niveau2"];
            public long? No_Niveau3 => (long?)_CritMod["no_niveau3"];
            public long? No_Niveau4 => (long?)_CritMod["no_niveau4"];
            public long? No_Saison => (long?)_CritMod["no_saison"];
            public long? No_Collection => (long?)_CritMod["no_collection"];
            public long? No_SequencePhoto => (long?)_CritMod["no_sequencephoto"];
            public long? No_CritMod => (long?)_CritMod["no_critmod"];
            public bool Dispo => (bool)_CritMod["t_dispo"];
            public long? No_ColisGrille => (long?)_CritMod["no_colisgrille"];

            public bool Vrac => (bool)_CritMod["vrac"];
            /// <summary>
            /// Convert.ToString turns a null tag into an empty string, whereas Libelle and Zonage
            /// return null through their direct casts.
            /// </summary>
            public string Tag => Convert.ToString(_CritMod["tag"]);
            /// <summary>
            /// Reads column proprieteN; Numero 5 reads propriete5, and no range check is made.
            /// </summary>
            public string GetCritPropriete(byte Numero)
            {
                return (string)_CritMod["propriete" + Numero];
            }
            /// <summary>
            /// Returns the pair {label, number as string}, with "" for either part when it is null.
            /// Numero 2 reads table niveau2 and its no_niveau2 column; 0 or 5 throws UEG_Exception
            /// before any table is read.
            /// </summary>
            public object[] GetNiveau(byte Numero)
            {
                if ((Numero < 1) || (Numero > 4))
                    throw new logger.UEG_Exception(16777378, new object[] { LoadResources.LoadPack.Translate("Le niveau doit être comprise entre 1 et 4") });
                var table = _CritMod.GetTable("niveau" + Numero);
                var Libelle = table["libelle"];
                if (Libelle == null)
                    Libelle = "";
                var NoInterne = table["no_niveau" + Numero];
                if (NoInterne == null)
                    NoInterne = "";
                return new object[] { Libelle, Convert.ToString(NoInterne) };
            }
            /// <summary>
            /// Same pair layout as GetNiveau, from the saison table and its no_saison column.
            /// </summary>
            public object[] GetSaison()
            {
                var table = _CritMod.GetTable("saison");
                var Libelle = table["libelle"];
                if (Libelle == null)
                    Libelle = "";
                var NoInterne = table["no_saison"];
                if (NoInterne == null)
                    NoInterne = "";
                return new object[] { Libelle, Convert.ToString(NoInterne) };
            }
            /// <summary>
            /// Same pair layout, from the collection table and its no_collection column.
            /// </summary>
            public object[] GetCollection()
            {
                var table = _CritMod.GetTable("collection");
                var Libelle = table["libelle"];
                if (Libelle == null)
                    Libelle = "";
                var NoInterne = table["no_collection"];
                if (NoInterne == null)
                    NoInterne = "";
                return new object[] { Libelle, Convert.ToString(NoInterne) };
            }
            public DateTime? Premiere_Date_Liv => (DateTime?)_CritMod["premiere_date_liv"];
            public DateTime? Derniere_Date_Liv => (DateTime?)_CritMod["derniere_date_liv"];

            /// <summary>
            /// Earliest non-null premiere_date_vte over all article rows, or null if none has one.
            /// For example, days 10, null and 7 give day 7.
            /// </summary>
            public DateTime? PerDateVte
            {
                get
                {
                    try
                    {
                        DateTime? PremDateVte = null;
                        // The first non-null date seeds the result, and later dates replace it
                        // only when they are earlier.
                        foreach (TClassTable TableArticle in _CritMod.GetTables("article"))
                        {
                            DateTime? pdv = (DateTime?)TableArticle["premiere_date_vte"];
                            if (pdv != null)
                            {
                                if (PremDateVte == null)
                                    PremDateVte = pdv;
                                else if (pdv < PremDateVte)
                                    PremDateVte = pdv;
                            }
                        }
                        return PremDateVte;
                    }
                    catch
                    {
                        // If the first scan throws, the same scan runs once more, and null is
                        // returned if it throws again.
                        try
                        {
                            DateTime? PremDateVte = null;
                            foreach (TClassTable TableArticle in _CritMod.GetTables("article"))
                            {
                                DateTime? pdv = (DateTime?)TableArticle["premiere_date_vte"];
                                if (pdv != null)
                                {
                                    if (PremDateVte == null)
                                        PremDateVte = pdv;
                                    else if (pdv < PremDateVte)
                                        PremDateVte = pdv;
                                }
                            }
                            return PremDateVte;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
            }

            /// <summary>
            /// Latest non-null derniere_date_vte among the articles, mirroring PerDateVte with &gt;
            /// instead of &lt;: days 4, 9 and null give day 9. On a failure a second scan runs,
            /// then null is returned.
            /// </summary>
            public DateTime? DerDateVte
            {
                get
                {
                    try
                    {
                        DateTime? DertDateVte = null;
                        foreach (TClassTable TableArticle in _CritMod.GetTables("article"))
                        {
                            DateTime? ddv = (DateTime?)TableArticle["derniere_date_vte"];
                            if (ddv != null)
                            {
                                if (DertDateVte == null)
                                    DertDateVte = ddv;
                                else if (ddv > DertDateVte)
                                    DertDateVte = ddv;
                            }
                        }
                        return DertDateVte;
                    }
                    catch
                    {
                        try
                        {
                            DateTime? DertDateVte = null;
                            foreach (TClassTable TableArticle in _CritMod.GetTables("article"))
                            {
                                DateTime? ddv = (DateTime?)TableArticle["derniere_date_vte"];
                                if (ddv != null)
                                {
                                    if (DertDateVte == null)
                                        DertDateVte = ddv;
                                    else if (ddv > DertDateVte)
                                        DertDateVte = ddv;
                                }
                            }
                            return DertDateVte;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
            }
            /// <summary>
            /// Reads coderef as int?, a column that Ref_CritMod forces to W.
            /// </summary>
            public int? CodeRef
            {
                get
                {
                    return (int?)_CritMod["coderef"];
                }

                set
                {
                }
            }
            public bool Pm
            {
                get => (bool)_CritMod["pm"];
            }
            /// <summary>
            /// Casts the quarantaine column to TypeQuarantaine; Ref_CritMod gives new rows 0.
            /// </summary>
            public TypeQuarantaine Quarantaine => (TypeQuarantaine)_CritMod["quarantaine"];
            /// <summary>
            /// Key passed to every MetierModele setter below to locate this row.
            /// </summary>
            public MagicNumber MagicCritMod { get => _CritMod.MagicNumber; }
            internal MagicField MagicField => _CritMod.GetMagicField("no_critmod");
            
            /// <summary>
            /// Removes the critmod row through its TClassTable.
            /// </summary>
            internal void Delete()
            {
                _CritMod.Delete();
            }

            /// <summary>
            /// Keeps the row for reads, and the owning MetierModele for writes and shared caches.
            /// </summary>
            internal CritMod(TClassTable CritMod, MetierModele MetierModele) : base(CritMod)
            {
                _CritMod = CritMod;
                _MetierModele = MetierModele;
            }
            /// <summary>
            /// Forwards to MetierModele with this row's MagicCritMod; Libelle defaults to empty.
            /// </summary>
            public void SetCollection(long? No_Collection, string Libelle = "")
            {
                _MetierModele.SetCritModCollection(MagicCritMod, No_Collection, Libelle);
            }
            public void SetSaison(long? No_Saison, string Libelle = "")
            {
                _MetierModele.SetCritModSaison(MagicCritMod, No_Saison, Libelle);
            }
            public void SetQuarantaine(TypeQuarantaine Quarantaine)
            {
                _MetierModele.SetCritModQuarantaine(MagicCritMod, Quarantaine);
            }
            public void SetNoSequencePhoto(long? No_SequencePhoto)
            {
                _MetierModele.SetCritModNoSequencePhoto(MagicCritMod, No_SequencePhoto);
            }
           
            public void SetPrixDif(bool PM)
            {
                _MetierModele.SetCritModPrixDif(MagicCritMod, PM);
            }
            public void SetVrac(bool Vrac)
            {
                _MetierModele.SetCritModVrac(MagicCritMod, Vrac);
            }
            public void SetNoColisGrille(long? NoColisGrille)
            {
                _MetierModele.SetCritModNoColisGrille(MagicCritMod, NoColisGrille);
            }
            /// <summary>
            /// Each numbered colis-grid setter calls its own MetierModele method with the same key
            /// and value.
            /// </summary>
            public void SetNoColisGrille1(long? NoColisGrille)
            {
                _MetierModele.SetCritModNoColisGrille1(MagicCritMod, NoColisGrille);
            }
            public void SetNoColisGrille2(long? NoColisGrille)
            {
                _MetierModele.SetCritModNoColisGrille2(MagicCritMod, NoColisGrille);
            }
            public void SetNoColisGrille3(long? NoColisGrille)
            {
                _MetierModele.SetCritModNoColisGrille3(MagicCritMod, NoColisGrille);
            }
            public void SetNoColisGrille4(long? NoColisGrille)
            {
                _MetierModele.SetCritModNoColisGrille4(MagicCritMod, NoColisGrille);
            }

            /// <summary>
            /// The label is lowercased and trimmed before it is passed on; a null label throws on
            /// ToLower.
            /// </summary>
            public void SetLibelle(string Libelle)
            {
                _MetierModele.SetCritModLibelle(MagicCritMod, Libelle.ToLower().Trim());
            }
            /// <summary>
            /// Same normalisation as SetLibelle, applied to zonage.
            /// </summary>
            public void SetZonage(string Zonage)
            {
                _MetierModele.SetCritModZonage(MagicCritMod, Zonage.ToLower().Trim());
            }

            /// <summary>
            /// Modifier le libellé pour finir la mise à jour des enfants
            /// </summary>
            public void SetNiveau(byte Numero, long? No_Interne = 16384, string Libelle = "")
            {
                // Forwards the level number and label; the default 16384 matches the read value
                // Ref_CritMod gives the level columns.
                _MetierModele.SetCritModNiveau(MagicCritMod, Numero, No_Interne, Libelle);
            }

            /// <summary>
            /// Modifier le libellé pour finir la mise à jour des enfants
            /// </summary>
            public void SetPropriete(byte Numero, String Libelle = "", bool normal = false)
            {
                // The normal flag is passed through unchanged to SetCritPropriete.
                _MetierModele.SetCritPropriete(MagicCritMod, Numero, Libelle, normal);
            }

            /// <summary>
            /// Modifier le libellé pour finir la mise à jour des enfants
            /// </summary>
            public void SetNiveau(byte Numero, string No_Interne = "16384", string Libelle = "")
            {
                // "0" and "" become null, and any other text goes through Convert.ToInt64: "12"
                // gives 12, a non-numeric string throws FormatException, and null gives 0. The
                // long? overload is then called.
                long? NoInterne = null;
                if (No_Interne != "0" && No_Interne != "")
                    NoInterne = Convert.ToInt64(No_Interne);
                SetNiveau(Numero, NoInterne, Libelle);
            }
            public void SetTag(string Tag)
            {
                // The tag is only trimmed; unlike SetLibelle, it is not lowercased.
                _MetierModele.SetCritModTag(MagicCritMod, Tag.Trim());
            }
            /// <summary>
            /// Indique si on peut supprimer le particulier
            /// </summary>
            public bool IsPrimaryKey
            {
                get
                {
                    // Passes through the row's IsPrimaryKey; DeleteArticle reads the same flag on
                    // articles to decide whether to delete them.
                    return _CritMod.IsPrimaryKey;
                }
            }
            /// <summary>
            /// True when any article under this criterion has the given no_libtaille, whatever its
            /// store. The articles are copied into a list before the scan.
            /// </summary>
            public bool isArticleExiste(long No_Libtaille)
            {
                TClassTables Articles = _CritMod.GetTables("article");

                List<TClassTable> lstArticles = new List<TClassTable>();
                lstArticles.AddRange(Articles);
                foreach (TClassTable Article in lstArticles)
                {
                    if ((long?)Article["no_libtaille"] == No_Libtaille)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Finds or adds the article for one store and size under this criterion. Logs a
            /// warning and returns null when the store is not in magasin, and returns an existing
            /// row untouched when the store and size already exist. Otherwise it fills a new row
            /// with guessed prices, then with any explicit prices given.
            /// </summary>
            public TClassTable AddArticle(ContexteMetier ContexteMetier, long No_Magasin, long No_Libtaille, decimal? PCF = null, decimal? PA = null, decimal? PVTTC = null, decimal? PVTH = null)
            {
                // Store-to-currency map, loaded on first use and kept on MetierModele, so every
                // CritMod of that model shares it.
                if (_MetierModele._DicMonnaieMagasin == null)
                    _MetierModele._DicMonnaieMagasin = ContexteMetier.SqlMap<long, long>($"SELECT no_magasin, no_monnaies FROM magasin", Array.Empty<object>());

                if (!_MetierModele._DicMonnaieMagasin.ContainsKey(No_Magasin))
                {
                    ContexteMetier.AddLogWarning($"Le magasin {No_Magasin} n'est pas connue");
                    return null;
                }

                TClassTables LstArticle = _CritMod.GetTables("article");

                // Si il existe un ancien enregistrement sur le même modèle et même taille, alors on ajoute pas
                foreach (TClassTable Article in LstArticle)
                {
                    // Matches on both store and size. A match returns at once, so PCF, PA, PVTTC
                    // and PVTH are not applied to existing rows.
                    if ((long?)Article["no_magasin"] == No_Magasin && (long?)Article["no_libtaille"] == No_Libtaille)
                    {
                        return Article;
                    }
                }
                // Loaded once per CritMod instance; later calls reuse the set.
                if (_MagHt == null)
                {
                    // The set is filled row by row from the SQL reader, reading column 0 as Int64.
                    _MagHt = new HashSet<long>();
                    ContexteMetier.SQLReader(
                        "SELECT distinct no_magasin FROM magasin WHERE enpvht = true",
                        (RepGestionSQL.SQLReaderResult data) =>
                        {
                            _MagHt.Add(data.DataReader.GetInt64(0));
                        }
                    );
                }
                // Only one retail price is kept. For a store in _MagHt, PVTTC is dropped and PVTH
                // later goes to pvaht; for any other store, PVTH is dropped and PVTTC later goes
                // to pva.
                if (_MagHt.Contains(No_Magasin))
                    PVTTC = null;
                else
                    PVTH = null;

                // The new row is created in the article collection, and its store, criterion and
                // size are set before prices are guessed.
                TClassTable Table = LstArticle.AddNewClassTable();
                Table["no_magasin"] = No_Magasin;
                Table["no_critmod"] = No_CritMod;
                Table["no_libtaille"] = No_Libtaille;
                // Prices are guessed only when this criterion has a number.
                if (No_CritMod != null)
                {
                    var ConfPrix = new InstArticle.GuessPrice();
                    // Rounding uses the user's TailleDecimal, but is set to 4 when the model unit
                    // is not PlusPetite.
                    var Arrondis = ContexteMetier.UserParams.LocalComportement.TailleDecimal;
                    if (_MetierModele.GetModeleUnite() != SystemeMetrique.PlusPetite)
                        Arrondis = 4;
                    // Arguments are passed as strings, with the store's currency taken from the
                    // map and the default currency from the user parameters.
                    ConfPrix.FindPrice(
                        ContexteMetier,
                        Pm,
                        No_CritMod.ToString(),
                        No_Magasin.ToString(),
                        No_Libtaille.ToString(),
                        _MetierModele._DicMonnaieMagasin[No_Magasin].ToString(),
                        ContexteMetier.UserParams.LocalComportement.MonnaieDefaut,
                        Arrondis
                    );
                    Table["pa_hc"] = ConfPrix.PCF;
                    Table["pa"] = ConfPrix.PA;
                    Table["pva"] = ConfPrix.PVA;
                    Table["pvb"] = ConfPrix.PVB;
                    Table["pvc"] = ConfPrix.PVC;
                    Table["pvd"] = ConfPrix.PVD;
                    Table["pve"] = ConfPrix.PVE;
                    Table["pvf"] = ConfPrix.PVF;
                    Table["pamp"] = ConfPrix.Pamp;
                }
                // Given prices are written after the guessed ones, so they override them; a null
                // argument leaves the column as it was.
                if (PCF != null)
                    Table["pa_hc"] = PCF;
                if (PA != null)
                    Table["pa"] = PA;
                if (PVTTC != null)
                    Table["pva"] = PVTTC;
                if (PVTH != null)
                    Table["pvaht"] = PVTH;

                return Table;
            }
            /// <summary>
            /// Deletes the article of this criterion that matches the given one on size, store and
            /// criterion. This happens only when the given article is not a primary key, the
            /// matching row is not one either, and MetierGencod does not report the size as
            /// entered.
            /// </summary>
            internal void DeleteArticle(TClassTable Article)
            {
                if (Article.IsPrimaryKey == false)
                {
                    TClassTables Articles = _CritMod.GetTables("article");
                    TClassTable ArticleToDelete = null;
                    foreach (TClassTable article in Articles)
                    {
                        // The values are compared with object.Equals, so boxed numbers match by value.
                        if (object.Equals(article["no_libtaille"], Article["no_libtaille"]) &&
                            object.Equals(article["no_magasin"], Article["no_magasin"]) &&
                            object.Equals(article["no_critmod"], Article["no_critmod"]))
                        {
                            // Only the first matching row is checked, since break leaves the loop
                            // whether or not that row was chosen for deletion.
                            bool IsSaisie = false;
                            // With no MetierGencod, the entry check is skipped and IsSaisie stays
                            // false. The cast to long throws if the given article's no_libtaille
                            // is null.
                            if (_MetierModele.MetierGencod != null)
                                IsSaisie = _MetierModele.MetierGencod.isSaisie(this, (long)Article["no_libtaille"]);

                            if ((article.IsPrimaryKey == false) && (IsSaisie == false))
                                ArticleToDelete = article;
                            break;
                        }
                    }
                    if (ArticleToDelete != null)
                        ArticleToDelete.Delete();
                }
            }

        }


        /// <summary>
        /// Tracking modes for a model's life; each Description attribute carries the label text.
        /// </summary>
        public enum ModeleSuivi
        {
            /// <summary>
            /// Vie totale du produit
            /// </summary>
            [Description("Vie totale du produit")]
            VieTotal,
            /// <summary>
            /// Vie depuis la collection
            /// </summary>
            [Description("Vie depuis la collection")]
            VieCollection,
            /// <summary>
            /// Vie depuis la 1ière date de réception
            /// </summary>
            [Description("Vie depuis la 1ière date de réception")]
            VieDateLivraison,
            /// <summary>
            /// Date de référence
            /// </summary>
            [Description("Date de référence")]
            VieDateRef
        }

        /// <summary>
        /// Level at which zonage applies: model, criterion or size, each labelled through its
        /// Description attribute.
        /// </summary>
        public enum NiveauZonage
        {
            /// <summary>
            /// Modèles
            /// </summary>
            [Description("Modèles")]
            modele,
            /// <summary>
            /// Critères
            /// </summary>
            [Description("Critères")]
            critere,
            /// <summary>
            /// Tailles
            /// </summary>
            [Description("Tailles")]
            taille
        }

        #endregion Métier
    }
}
