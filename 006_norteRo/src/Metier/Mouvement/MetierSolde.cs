/*
 * Keeps one plan of staged reduced prices in memory and saves it: a soldeentete header row owns
 * one soldemagasin row per store, each owning soldeprix rows that hold up to six sale prices
 * (pvs1..pvs6) and matching reduction fractions (p1..p6), one pair per markdown. Static loaders
 * first fill the store dictionary with LoadMagasins and then read the header, so the after-load
 * handler can attach each store row to its store. LoadModele or LoadCritMod then reads a model
 * tree (modele, critmod, article with its soldeprix and libtaille, niveau1-4) and links each
 * article's price row into its store row. GetPrix groups those articles into SoldePrix lines whose
 * setters call SetSoldePrixPVSX and SetSoldePrixPX, which derive one value of each pair from the
 * other. The before-save handler drops empty price rows and stores that left the plan, and the
 * Sauvegarde overloads run batch pricing, one critmod at a time, inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TemplateObjet.ParamsControl.TypeParametre;

using logger;

using LoadResources;

using RepCommon;

using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

using RepMetier;

using Filters;

using TemplateObjet;
using System.Globalization;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// An instance keeps state between calls: both store dictionaries, the current model tree, the
    /// article index and the rounding settings. So one instance serves one plan, and ScanCommandes
    /// keeps instances in the web session, keyed by session ID.
    /// </summary>
    public class MetierSolde: CMetier, IOptionOArondi
    {
        /// <summary>
        /// Shared by every ScanCommandes call, in every session, so scanned commands run one at a
        /// time, including their load and save.
        /// </summary>
        private static object o = new object();

        /// <summary>
        /// Applies one scanned command. Field 0 is the session ID, 1 a code, 2 a price, 3 the store
        /// whose articles are priced, 4 the soldemagasin number that picks the plan, 5 the period
        /// (1 to 6), and any later fields are libtaille numbers. A command with fewer than six
        /// fields, or a non-numeric number field, throws out of this method. Only a bad price is
        /// caught and logged.
        /// </summary>
        public static void ScanCommandes(ContexteReplicateur ctx, IWebServiceSession session, string[] commandes)
        {
            lock (o)
            {
                using (ctx.UseLog("Scan", true, true))
                {
                    // Quotes and blanks are stripped and the text lowercased, so ` "ABC" ` and
                    // `abc` reach the same cached instance.
                    string sessionID = commandes[0].Trim().Trim('"').Trim().ToLower();
                    // Leading zeros are dropped after quotes and blanks are stripped, so the field
                    // "00123" is looked up as code 123.
                    string code = commandes[1].Trim().Trim('"').Trim().ToLower().TrimStart('0');
                    // Single quotes are doubled because the code is pasted into SQL string
                    // literals below.
                    string codeSql = code.Replace("'", "''");
                    // Field 4 picks the plan through one of its store rows, while field 3 picks
                    // which store's articles are priced. The two may differ.
                    long no_magasinsolde = Convert.ToInt64(commandes[4].Trim('"'));

                    long no_magasin = Convert.ToInt64(commandes[3].Trim('"'));

                    int NPeriode = Convert.ToInt32(commandes[5].Trim('"'));

                    // A null here means that no saved plan owns that store row, so the command is
                    // dropped without any log entry.
                    var metier = GetMetier(ctx, session, sessionID, no_magasinsolde);
                    if (metier == null)
                    {
                        return;
                    }

                    // The code resolves to a critmod only for code types below 3 or from 14
                    // upward. The articles query below repeats the same condition, written as type
                    // <= 2.
                    long? no_critmod = (long?)ctx.SQLReader($@"SELECT no_critmod FROM critcode LEFT JOIN code USING(no_code) WHERE (type < 3 or type >= 14) and code = '{codeSql}'");
                    if (no_critmod != null)
                    {
                        // Replaces any model held by the cached instance with the branch of this
                        // one critmod. Only articles of stores active in the plan are indexed in
                        // _DicArticle.
                        metier.LoadCritMod(ctx, no_critmod.Value);

                        decimal PV;

                        PV = 0;
                        try
                        {
                            // Blanks are removed and a comma becomes a dot before invariant
                            // parsing, so "1 234,50" gives 1234.50. Any failure is logged under
                            // the code and leaves the plan unchanged.
                            PV= Convert.ToDecimal(commandes[2].Trim('"').Replace(" ", "").Replace(",", "."),CultureInfo.InvariantCulture);
                        }
                        catch (Exception e)
                        {
                            ctx.Logs.Error("[{0}] Erreur de conversion du prix {1} : {2}", code, commandes[2].Trim('"'), e.Message);
                            return;
                        }

                        List<long> No_Libtailles = new List<long>();

                        // Every field from index 6 on is a libtaille number. With none, every size
                        // of the critmod in that store is targeted.
                        for (int i = 6; i < commandes.Length; i++)
                        {
                            long no_libtaille = Convert.ToInt64(commandes[i].Trim().Trim('"').Trim());
                            No_Libtailles.Add(no_libtaille);
                        }

                        List<long> no_articles = new List<long>();

                        if (No_Libtailles.Count == 0)
                        {
                            // No size filter: all articles of the critmod in store no_magasin.
                            no_articles = ctx.SqlList<long>($@"SELECT no_article FROM article as d WHERE d.no_critmod = (SELECT no_critmod FROM critcode as cc LEFT JOIN code as co USING(no_code) WHERE code = '{codeSql}' and (type <= 2 or type >= 14)) and d.no_magasin = {no_magasin}");
                        }
                        else
                        {
                            // Same query, limited to the listed sizes.
                            no_articles = ctx.SqlList<long>($@"SELECT no_article FROM article as d WHERE d.no_critmod = (SELECT no_critmod FROM critcode as cc LEFT JOIN code as co USING(no_code) WHERE code = '{codeSql}' and (type <= 2 or type >= 14)) and d.no_magasin = {no_magasin} and no_libtaille IN({StringSQL.GenerationIN(No_Libtailles)})");
                        }

                        // When no article matches, nothing is saved and nothing is logged.
                        if (no_articles.Count > 0)
                        {
                            // Article numbers missing from _DicArticle, that is, not loaded for an
                            // active store of this plan, are skipped inside SetSoldePrixPVSX
                            // before the price is applied and saved.
                            metier.SetSoldePrixPVSX(no_articles, NPeriode, PV, true);
                            metier.Sauvegarde(ctx, false);
                        }
                    }
                    else
                    {
                        ctx.Logs.Warning("Le code barres {0} est inconnu", code);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the session's cached instance when it still holds soldemagasin no_magasinsolde
        /// as an active, saved row with quarantaine 0 (see IsMagasinSolde). Otherwise it loads the
        /// plan owning that row and caches it. When the load finds no header, the new instance is
        /// still cached but null is returned. That instance fails IsMagasinSolde on the next call,
        /// so the plan is read again then.
        /// </summary>
        private static MetierSolde GetMetier(ContexteReplicateur ctx, IWebServiceSession session, string sessionID, long no_magasinsolde)
        {
            var metier = session.GetData<MetierSolde>(sessionID);
            if (metier != null && metier.IsMagasinSolde(no_magasinsolde) == false)
            {
                metier = null;
            }

            if (metier == null)
            {
                metier = LoadFromSoldeMagasinSolde(ctx, no_magasinsolde);
                session.SetData(sessionID, metier);

                if (metier.IsCreation())
                {
                    return null;
                }
            }

            return metier;
        }

        /// <summary>
        /// Describes the header table. On construction it attaches the soldemagasin collection,
        /// forces quarantaine to WRITE and gives SetLecture values: one markdown, empty libelle and
        /// code, promotion off, magasin, internet and alldate on, and every periode column at 0.
        /// </summary>
        private class Ref_SoldeEntete : TRefTable
        {
            public Ref_SoldeEntete() : base("soldeentete")
            {
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_SoldeMagasin());
                    e.Parent.Comportement.Force(TypeRW.WRITE, "quarantaine");
                    e.Parent.SetLecture("ndemarque", 1);
                    e.Parent.SetLecture("libelle", "");
                    e.Parent.SetLecture("code", "");
                    e.Parent.SetLecture("promotion", false);
                    e.Parent.SetLecture("magasin", true);
                    e.Parent.SetLecture("internet", true);
                    e.Parent.SetLecture("ndemarque", 1);
                    e.Parent.SetLecture("alldate", true);
                    // Runs 1 through _MaxDemarque, so periode1..periode6 are all given 0, though
                    // the period accessors accept only 1 to 5.
                    for (int i = 1; i <= _MaxDemarque; i++)
                    {
                        e.Parent.SetLecture("periode" + i, 0);
                    }
                };
            }
        }

        /// <summary>
        /// Per-store row. Its soldeprix collection is read-write, and the before-save handler
        /// deletes or keeps its rows.
        /// </summary>
        private class Ref_SoldeMagasin : TRefTable
        {
            public Ref_SoldeMagasin() : base("soldemagasin")
            {
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_SoldePrix(TypeRW.READWRITE));
                };
            }
        }

        /// <summary>
        /// The soldeprix table is described twice: read-write under a store row and read-only under
        /// an article (Ref_Article). _LoadPartiel links the two views of the same row. All twelve
        /// price columns start at 0m and quarantaine at 0.
        /// </summary>
        private class Ref_SoldePrix : TRefTable
        {
            public Ref_SoldePrix(TypeRW TypeRW) : base("soldeprix")
            {
                this.TypeRW = TypeRW;
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    e.Parent.SetLecture("p1", 0m);
                    e.Parent.SetLecture("p2", 0m);
                    e.Parent.SetLecture("p3", 0m);
                    e.Parent.SetLecture("p4", 0m);
                    e.Parent.SetLecture("p5", 0m);
                    e.Parent.SetLecture("p6", 0m);
                    e.Parent.SetLecture("pvs1", 0m);
                    e.Parent.SetLecture("pvs2", 0m);
                    e.Parent.SetLecture("pvs3", 0m);
                    e.Parent.SetLecture("pvs4", 0m);
                    e.Parent.SetLecture("pvs5", 0m);
                    e.Parent.SetLecture("pvs6", 0m);
                    e.Parent.SetLecture("quarantaine", 0);
                };
            }
        }

        /// <summary>
        /// Article node. All columns are first forced to WRITE, then the listed ones forced back to
        /// READ. Every article column used in this class (no_article, no_critmod, no_libtaille,
        /// no_magasin, pva, pvaht) is in that list. Each article carries a single soldeprix row and
        /// a single libtaille row.
        /// </summary>
        private class Ref_Article : TRefTable
        {
            public Ref_Article() : base("article")
            {
                TypeRW = TypeRW.READ;
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    new TClassTable(e.Parent, new Ref_SoldePrix(TypeRW.READ));

                    new TClassTable(e.Parent, new Ref_LibTaille());

                    e.Parent.Comportement.ForceAll(TypeRW.WRITE);
                    e.Parent.Comportement.Force(TypeRW.READ, "no_article", "no_critmod", "no_libtaille", "no_magasin", "pva", "pvaht");
                };
            }
        }

        /// <summary>
        /// Size row. SoldePrix reads libelle for the size label and ordre to sort sizes and compute
        /// Ordre.
        /// </summary>
        private class Ref_LibTaille : TRefTable
        {
            public Ref_LibTaille() : base("libtaille")
            {
                TypeRW = TypeRW.READ;
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    e.Parent.Comportement.ForceAll(TypeRW.WRITE);
                    e.Parent.Comportement.Force(TypeRW.READ, "no_libtaille", "libelle", "ordre");
                };
            }
        }

        /// <summary>
        /// Critmod node, with its articles and the four niveau rows. pm is read by GetPrix and by
        /// SoldePrix to decide whether sizes are priced separately.
        /// </summary>
        private class Ref_Critmod : TRefTable
        {
            public Ref_Critmod() : base("critmod")
            {
                TypeRW = TypeRW.READ;
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_Article());

                    new TClassTable(e.Parent, new Ref_Niveau(1));
                    new TClassTable(e.Parent, new Ref_Niveau(2));
                    new TClassTable(e.Parent, new Ref_Niveau(3));
                    new TClassTable(e.Parent, new Ref_Niveau(4));

                    e.Parent.Comportement.ForceAll(TypeRW.WRITE);
                    e.Parent.Comportement.Force(TypeRW.READ, "no_critmod", "no_modele", "pm", "no_niveau1", "no_niveau2", "no_niveau3", "no_niveau4");
                };
            }
        }

        /// <summary>
        /// One class serves niveau1 to niveau4: the table name and key column are built from x, and
        /// SoldePrix reads only libelle from it.
        /// </summary>
        private class Ref_Niveau : TRefTable
        {
            private int _X;

            public Ref_Niveau(int x) : base("niveau" + x)
            {
                _X = x;
                TypeRW = TypeRW.READ;
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    e.Parent.Comportement.ForceAll(TypeRW.WRITE);
                    e.Parent.Comportement.Force(TypeRW.READ, "no_niveau" + x, "libelle");
                };
            }
        }

        /// <summary>
        /// Root of the tree read by _LoadPartiel. unite, tailleenachat and tailleenvente feed the
        /// GetModele* methods used in metric conversion.
        /// </summary>
        private class Ref_Modele : TRefTable
        {
            public Ref_Modele() : base("modele")
            {
                TypeRW = TypeRW.READ;
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_Critmod());

                    e.Parent.Comportement.ForceAll(TypeRW.WRITE);
                    e.Parent.Comportement.Force(TypeRW.READ, "no_modele", "unite", "tailleenachat", "tailleenvente");
                };
            }
        }

        /// <summary>
        /// Six price slots (p1..p6, pvs1..pvs6) and six dates (date1..date6). There is one fewer
        /// period, because a period is the number of days between two markdowns, which is why
        /// periode accessors stop at 5.
        /// </summary>
        public const int _MaxDemarque = 6;

        /// <summary>
        /// The header node created in NewClass. Every header getter and setter indexes it, so
        /// nothing here works before NewClass has run.
        /// </summary>
        private TClassTable _SoldeEntete;
        /// <summary>
        /// Every store the user can see, keyed by no_magasin and filled by LoadMagasins, whether or
        /// not it takes part in the plan. InfoMagasin.SoldeMagasin stays null until a store row
        /// exists for it.
        /// </summary>
        Dictionary<long, InfoMagasin> _DicNomMagasins = new Dictionary<long, InfoMagasin>();
        /// <summary>
        /// The same InfoMagasin objects, keyed by the MagicNumber of their soldemagasin row. They
        /// are added by the after-load handler and by AddMagasin, so a store without a row is
        /// absent here.
        /// </summary>
        Dictionary<MagicNumber, InfoMagasin> _DicMagicMagasins = new Dictionary<MagicNumber, InfoMagasin>();
        /// <summary>
        /// no_article to article node, limited to articles of active stores in the loaded model. It
        /// is null before the first _LoadPartiel and after ClearModele, so the article-number
        /// setters need a loaded model.
        /// </summary>
        private Dictionary<long, TClassTable> _DicArticle;
        /// <summary>
        /// Loaded model tree. While it is null, GetPrix returns an empty list and the GetModele*
        /// methods return their defaults.
        /// </summary>
        private TClassTable _ModeleEnCours;
        readonly TemplateObjet.ParamsControl.IParamsValues _ParamsValues;
        /// <summary>
        /// Set by every SoldePrix setter and cleared whenever the model is reloaded or cleared, so
        /// it reports edits made to the current model only.
        /// </summary>
        bool _IsSaisie = false;
        /// <summary>
        /// True when the current model was loaded through LoadCritMod (a single critmod branch),
        /// false after LoadModele.
        /// </summary>
        bool _IsCriTMod = false;

        /// <summary>
        /// Rounding applied by SetSoldePrixPX. It is read from the typearrondi XML after load and
        /// written back before save or by SetArrondi.
        /// </summary>
        Arrondi _Arrondi = Arrondi.Empty();

        /// <summary>
        /// Base query listing every critmod of every model. CalCulQueryMassif appends the exclusion
        /// and filter conditions to it.
        /// </summary>
        public const string SQLQuerySoldeAuto = @"SELECT c.no_critmod FROM modele AS m LEFT JOIN critmod AS c ON(m.no_modele = c.no_modele)";

        #region EVENEMENTS

        /// <summary>
        /// Raised by the filter-based Sauvegarde with the filter XML, after the batch has run or
        /// been skipped.
        /// </summary>
        public EventHandler<FiltreEventArg> EvSauvegardeParFiltre;

        public event EventHandler EvChangedNDemarque;
        public event EventHandler EvChangedModele;

        #endregion

        /// <summary>
        /// Reached only through the static factories, which also load the stores. ParamsValues is
        /// null for the parameterless CreateSolde, and both SetSoldePrixPX branches and SoldePrix
        /// construction read it.
        /// </summary>
        protected internal MetierSolde(TemplateObjet.ParamsControl.IParamsValues ParamsValues)
        {
            _ParamsValues = ParamsValues;
            TransactionClient = true;
            RepPriorities = Constantes.RepPriorities.Low;
            // After the header is read, each store row is matched to its InfoMagasin by
            // no_magasin. A row whose store is not in _DicNomMagasins (filtered out, outside the
            // segmentation or quarantined) stays in the collection but has no InfoMagasin.
            EvApresLoad += delegate (object sender, ContexteMetierForLoadEventArgs e)
            {
                var tableSoldeMagasin = _SoldeEntete.GetTables("soldemagasin");

                // The store-row collection is locked while it is walked and the two dictionaries
                // are filled.
                lock (tableSoldeMagasin)
                {
                    foreach (var t in tableSoldeMagasin)
                    {
                        long no_magasin = (long)t["no_magasin"];
                        if (_DicNomMagasins.ContainsKey(no_magasin))
                        {
                            _DicNomMagasins[no_magasin].SoldeMagasin = t;
                            // A row saved with quarantaine 1 is loaded but starts outside the
                            // plan. Re-selecting it makes the third Sauvegarde overload treat that
                            // store as newly added.
                            _DicNomMagasins[no_magasin].ActifPlan = ((int)t["quarantaine"] == 0);
                            _DicMagicMagasins.Add(t.MagicNumber, _DicNomMagasins[no_magasin]);
                        }
                    }
                }

                // A missing, empty or unreadable typearrondi all fall back to Arrondi.Empty()
                // without any error.
                try
                {
                    if (_SoldeEntete["typearrondi"] != null && ((string)_SoldeEntete["typearrondi"]) != "")
                    {
                        _Arrondi = SerializableXml<Arrondi>.LoadFromXML((string)_SoldeEntete["typearrondi"]);
                    }
                    else
                    {
                        _Arrondi = Arrondi.Empty();
                    }
                }
                catch
                {
                    _Arrondi = Arrondi.Empty();
                }

                // Listeners that depend on the markdown count (periods, price columns) are
                // refreshed once the plan is loaded.
                if (EvChangedNDemarque != null)
                {
                    EvChangedNDemarque(this, EventArgs.Empty);
                }
            };

            // Runs before each save. Active stores keep their row, which is restored, and their
            // price rows are cleaned. A store outside the plan has its row deleted, and a row
            // never saved is also removed from the collection and unlinked. Every active store
            // must already have a row, which AddMagasin (called by GetMagasins) provides.
            EvAvantSauvegarde += delegate (object sender, ContexteMetierEventArgs e)
            {
                foreach (InfoMagasin im in _DicNomMagasins.Values)
                {
                    if (im.ActifPlan)
                    {
                        im.SoldeMagasin.Restore();

                        foreach (var p in im.SoldeMagasin.GetTables("soldeprix"))
                        {
                            // A new price row with every reduction p1..p6 at 0 is deleted. A new
                            // row with any non-zero reduction is left as it is.
                            if (p.IsCreation)
                            {
                                if ((decimal)p["p1"] == 0 &&
                                        (decimal)p["p2"] == 0 &&
                                        (decimal)p["p3"] == 0 &&
                                        (decimal)p["p4"] == 0 &&
                                        (decimal)p["p5"] == 0 &&
                                        (decimal)p["p6"] == 0)
                                {
                                    p.Delete();
                                }
                            }
                            else if ((decimal)p["p1"] == 0 &&
                                        (decimal)p["p2"] == 0 &&
                                        (decimal)p["p3"] == 0 &&
                                        (decimal)p["p4"] == 0 &&
                                        (decimal)p["p5"] == 0 &&
                                        (decimal)p["p6"] == 0)
                            {
                                // A saved row whose six reductions are all 0 is deleted, for
                                // example p = {0,0,0,0,0,0}. A row with p1 = 0.2 and the others at
                                // 0 falls to Restore below.
                                p.Delete();
                            }
                            else
                            {
                                p.Restore();
                            }
                        }
                    }
                    else
                    {
                        im.SoldeMagasin.Delete();
                        if (im.SoldeMagasin.IsCreation)
                        {
                            // A row that was never saved is taken out of the header's collection
                            // and unlinked, so the save has nothing to write for it. AddMagasin
                            // will create a fresh row if the store is selected again.
                            _SoldeEntete.GetTables("soldemagasin").Remove(im.SoldeMagasin);
                            im.SoldeMagasin = null;
                        }
                    }
                }
                // The rounding is written as XML into the header on every save, so changes made
                // with SetSoldeEnteteTypeArrondi are only persisted here.
                _SoldeEntete["typearrondi"] = _Arrondi.ToXml();
            };
        }

        /// <summary>
        /// The header is the only top-level node until _LoadPartiel sets ClassTables to the header
        /// plus the model.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _SoldeEntete = new TClassTable(Parent, new Ref_SoldeEntete(), ContexteCMetier);
            return new TClassTable[] { _SoldeEntete };
        }

        public Arrondi GetSoldeEnteteTypeArrondi()
        {
            return _Arrondi;
        }

        /// <summary>
        /// Returns 0 while the header has no no_soldeentete, that is, before its first save.
        /// </summary>
        public long GetSoldeEnteteNo_SoldeEntete()
        {
            if (_SoldeEntete["no_soldeentete"] != null)
            {
                return (long)_SoldeEntete["no_soldeentete"];
            }

            return 0;
        }

        public int GetSoldeEnteteNDemarque()
        {
            return (int)_SoldeEntete["ndemarque"];
        }

        public string GetSoldeEnteteLibelle()
        {
            return (string)_SoldeEntete["libelle"];
        }

        public bool GetSoldeEnteteMagasin()
        {
            return (bool)_SoldeEntete["magasin"];
        }

        public bool GetSoldeEnteteInternet()
        {
            return (bool)_SoldeEntete["internet"];
        }

        public bool GetSoldeEntetePromotion()
        {
            return (bool)_SoldeEntete["promotion"];
        }

        public string GetSoldeEnteteCode()
        {
            return (string)_SoldeEntete["code"];
        }

        /// <summary>
        /// Accepts 1 to 5 only, since there are _MaxDemarque - 1 periods. Asking for period 6
        /// throws SOLDEBADNUMBER.
        /// </summary>
        public int GetSoldeEntetePeriode(int NPeriode)
        {
            if (NPeriode >= 1 && NPeriode < _MaxDemarque)
            {
                return (int)_SoldeEntete["periode" + NPeriode];
            }
            throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("Le nombre de période doit être comprise entre 1 et {0}", _MaxDemarque - 1));
        }

        /// <summary>
        /// The row is found by MagicNumber. An unset date1 fails the DateTime cast, while
        /// SoldeMagasin.Date1 returns MinValue instead.
        /// </summary>
        public DateTime GetSoldeMagasinDateDebut(MagicNumber MagicMagasin)
        {
            return (DateTime)(((TClassTable)_SoldeEntete.GetTables("soldemagasin"))[MagicMagasin])["date1"];
        }

        public DateTime GetSoldeMagasinDateFin(MagicNumber MagicMagasin)
        {
            return (DateTime)(((TClassTable)_SoldeEntete.GetTables("soldemagasin"))[MagicMagasin])["date_fin"];
        }

        /// <summary>
        /// Throws KeyNotFoundException for a MagicNumber that AddMagasin or the after-load handler
        /// never registered.
        /// </summary>
        public bool GetMagasinCheck(MagicNumber MagicMagasin)
        {
            return _DicMagicMagasins[MagicMagasin].ActifPlan;
        }

        public bool GetMagasinCheck(long no_magasin)
        {
            return _DicNomMagasins[no_magasin].ActifPlan;
        }

        public bool GetEnteteSoldeAllDate()
        {
            return (bool)_SoldeEntete["alldate"];
        }

        /// <summary>
        /// An unset date gives today's date. Both header date getters drop the time part, so they
        /// always return midnight.
        /// </summary>
        public DateTime GetEnteteSoldeDateDebut()
        {
            var ret = _SoldeEntete["date_debut"];
            if (ret == null) { return DateTime.Now.Date; }
            return ((DateTime)ret).Date;
        }

        public DateTime GetEnteteSoldeDateFin()
        {
            var ret = _SoldeEntete["date_fin"];
            if (ret == null) { return DateTime.Now.Date; }
            return ((DateTime)ret).Date;
        }

        /// <summary>
        /// Valid periods are 1 to 6. Only the first price row in the list is read and the others
        /// are not consulted; an empty list or an unset slot gives 0.
        /// </summary>
        public decimal GetSoldePrixPVSX(List<MagicNumber> MagicSoldePrix, int NPeriode)
        {
            if (NPeriode >= 1 && NPeriode <= _MaxDemarque)
            {
                string Pvs = "pvs" + NPeriode;
                foreach (MagicNumber Magic in MagicSoldePrix)
                {
                    object value = _ContexteCMetier.GetClassTable(Magic)[Pvs];

                    if (value != null)
                    {
                        return (decimal)value;
                    }
                    else
                    {
                        return 0m;
                    }
                }
                return 0m;
            }
            throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("La période doit être comprise entre 1 et {0}", _MaxDemarque));
        }

        /// <summary>
        /// Same rules as GetSoldePrixPVSX, reading the reduction fraction pN instead of the sale
        /// price.
        /// </summary>
        public decimal GetSoldePrixPX(List<MagicNumber> MagicSoldePrix, int NPeriode)
        {
            if (NPeriode >= 1 && NPeriode <= _MaxDemarque)
            {
                string P = "p" + NPeriode;
                foreach (MagicNumber Magic in MagicSoldePrix)
                {
                    object value = _ContexteCMetier.GetClassTable(Magic)[P];

                    if (value != null)
                    {
                        return (decimal)value;
                    }
                    else
                    {
                        return 0m;
                    }
                }
                return 0m;
            }
            throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("La période doit être comprise entre 1 et {0}", _MaxDemarque));
        }

        /// <summary>
        /// Same result as GetSoldeEnteteNo_SoldeEntete. The third Sauvegarde overload puts this
        /// value in its SQL.
        /// </summary>
        public long GetSoldeEnteteNoSoldeEntete()
        {
            if (_SoldeEntete["no_soldeentete"] != null)
            {
                return (long)_SoldeEntete["no_soldeentete"];
            }

            return 0L;
        }

        /// <summary>
        /// Without a model the European system is assumed, which makes SetSoldePrixPX use its
        /// direct formula.
        /// </summary>
        public SystemeMetrique GetModeleSystemeMetrique()
        {
            if (_ModeleEnCours != null)
            {
                return (SystemeMetrique)_ModeleEnCours["unite"];
            }
            return SystemeMetrique.Europeen;
        }

        public int GetModeleTailleEnAchat()
        {
            // Takes the MutexRead lock held by _LoadPartiel and ClearModele, so it waits while the
            // model is being replaced. Without a model it returns 1.
            lock (MutexRead)
            {
                if (_ModeleEnCours != null)
                {
                    return (int)_ModeleEnCours["tailleenachat"];
                }
                return 1;
            }
        }

        public int GetModeleTailleEnVente()
        {
            lock (MutexRead)
            {
                if (_ModeleEnCours != null)
                {
                    return (int)_ModeleEnCours["tailleenvente"];
                }
                return 1;
            }
        }

        #region SET

        /// <summary>
        /// Changing the flag to true copies the header dates to every store row (see
        /// _ForceDateMagasin). Changing it to false leaves the store dates as they are.
        /// </summary>
        public void SetEnteteSoldeAllDate(bool alldate)
        {
            if (((bool)_SoldeEntete["alldate"]) != alldate)
            {
                _SoldeEntete["alldate"] = alldate;

                _ForceDateMagasin();
            }

        }

        /// <summary>
        /// Keeps start ≤ end by moving the end, not by rejecting the value. With an end of 10 Jan
        /// and a new start of 15 Jan, the end becomes 15 Jan. Store rows follow only when alldate
        /// is on.
        /// </summary>
        public void SetEnteteSoldeDateDebut(DateTime Date_Debut)
        {
            if (_SoldeEntete["date_debut"] == null || ((DateTime)_SoldeEntete["date_debut"]) != Date_Debut)
            {
                _SoldeEntete["date_debut"] = Date_Debut;

                if (_SoldeEntete["date_fin"] != null && (DateTime)_SoldeEntete["date_fin"] < Date_Debut)
                {
                    _SoldeEntete["date_fin"] = Date_Debut;
                }

                _ForceDateMagasin();
            }
        }

        /// <summary>
        /// Mirror of the start setter. A new end earlier than the start pulls the start down to the
        /// new end.
        /// </summary>
        public void SetEnteteSoldeDateFin(DateTime Date_Fin)
        {
            if (_SoldeEntete["date_fin"] == null || ((DateTime)_SoldeEntete["date_fin"]) != Date_Fin)
            {
                _SoldeEntete["date_fin"] = Date_Fin;

                if (_SoldeEntete["date_debut"] != null && (DateTime)_SoldeEntete["date_debut"] > Date_Fin)
                {
                    _SoldeEntete["date_debut"] = Date_Fin;
                }

                _ForceDateMagasin();
            }
        }
        /// <summary>
        /// Changes only the in-memory rounding. Unlike SetArrondi, the header's typearrondi is
        /// written only by the before-save handler.
        /// </summary>
        public void SetSoldeEnteteTypeArrondi(Arrondi TypeArrondi)
        {
            _Arrondi = TypeArrondi;
        }

        /// <summary>
        /// Accepts 1 to 6. Any other value throws SOLDEBADNUMBER, even when it equals the current
        /// value. A change recomputes every store's dates and raises EvChangedNDemarque.
        /// </summary>
        public void SetSoldeEnteteNDemarque(int NDemarque)
        {
            if (NDemarque >= 1 && NDemarque <= _MaxDemarque)
            {
                if ((int)_SoldeEntete["ndemarque"] != NDemarque)
                {
                    _SoldeEntete["ndemarque"] = NDemarque;
                    _ReCalCulDate();
                    if (EvChangedNDemarque != null)
                    {
                        EvChangedNDemarque(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("Le nombre de démarque doit être comprise entre 1 et {0}", _MaxDemarque));
            }
        }

        /// <summary>
        /// Stored trimmed and lowercased. A null argument throws on Trim.
        /// </summary>
        public void SetSoldeEnteteLibelle(string Libelle)
        {
            _SoldeEntete["libelle"] = Libelle.Trim().ToLower();
        }

        public void SetSoldeEnteteMagasin(bool Magasin)
        {
            _SoldeEntete["magasin"] = Magasin;
        }

        public void SetSoldeEnteteInternet(bool Internet)
        {
            _SoldeEntete["internet"] = Internet;
        }

        public void SetSoldeEntetePromotion(bool Promotion)
        {
            _SoldeEntete["promotion"] = Promotion;
        }

        /// <summary>
        /// Same normalisation as the libelle. LoadFromSoldeEntete compares codes as stored, so
        /// callers should pass a normalised code there too.
        /// </summary>
        public void SetSoldeEnteteCode(string Code)
        {
            _SoldeEntete["code"] = Code.Trim().ToLower();
        }

        /// <summary>
        /// Period NPeriode is the number of days from markdown NPeriode to markdown NPeriode + 1.
        /// It is valid for 1 to 5, and a change recomputes every store's dates.
        /// </summary>
        public void SetSoldeEntetePeriode(int NPeriode, int Periode)
        {
            if (NPeriode >= 1 && NPeriode < _MaxDemarque)
            {
                if ((int)_SoldeEntete["periode" + NPeriode] != Periode)
                {
                    _SoldeEntete["periode" + NPeriode] = Periode;
                    _ReCalCulDate();
                }
            }
            else
            {
                throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("Le nombre de période doit être comprise entre 1 et {0}", _MaxDemarque - 1));
            }
        }

        /// <summary>
        /// Sets the store's first markdown date and pushes date_fin up if it would fall before it.
        /// Dates are recomputed even when the value did not change.
        /// </summary>
        public void SetSoldeMagasinDateDebut(MagicNumber MagicMagasin, DateTime DateDebut)
        {
            TClassTable SoldeMagasin = ((TClassTable)_SoldeEntete.GetTables("soldemagasin"))[MagicMagasin];
            SoldeMagasin["date1"] = DateDebut;

            if (SoldeMagasin["date_fin"] != null && (DateTime)SoldeMagasin["date_fin"] < DateDebut)
            {
                SoldeMagasin["date_fin"] = DateDebut;
            }

            _ReCalCulDate(SoldeMagasin);
        }

        /// <summary>
        /// Mirror of the start setter. date1 is pulled down to a new end that precedes it.
        /// </summary>
        public void SetSoldeMagasinDateFin(MagicNumber MagicMagasin, DateTime DateFin)
        {
            TClassTable SoldeMagasin = ((TClassTable)_SoldeEntete.GetTables("soldemagasin"))[MagicMagasin];
            SoldeMagasin["date_fin"] = DateFin;

            if (SoldeMagasin["date1"] != null && (DateTime)SoldeMagasin["date1"] > DateFin)
            {
                SoldeMagasin["date1"] = DateFin;
            }

            _ReCalCulDate(SoldeMagasin);
        }

        /// <summary>
        /// When only one store has a row, it is forced active whatever Check says, so a
        /// single-store plan cannot be left empty this way. Counting is over _DicMagicMagasins,
        /// that is, stores that have a row.
        /// </summary>
        public void SetMagasinCheck(MagicNumber MagicMagasin, bool Check)
        {
            if (_DicMagicMagasins.Count > 1)
                _DicMagicMagasins[MagicMagasin].ActifPlan = Check;
            else _DicMagicMagasins[MagicMagasin].ActifPlan = true;
        }

        /// <summary>
        /// Same rule keyed by store number, but counted over all visible stores, rows or not.
        /// </summary>
        public void SetMagasinCheck(long no_magasin, bool Check)
        {
            if (_DicNomMagasins.Count > 1)
                _DicNomMagasins[no_magasin].ActifPlan = Check;
            else _DicNomMagasins[no_magasin].ActifPlan = true;
        }

        void _ReCalCulDate()
        {
            TClassTables Tables = _SoldeEntete.GetTables("soldemagasin");
            if (Tables != null)
            {
                foreach (TClassTable SoldeMagasin in Tables)
                {
                    _ReCalCulDate(SoldeMagasin);
                }
            }
        }

        /// <summary>
        /// Does nothing unless alldate is on. Otherwise each store row takes the header's start and
        /// end (today's date when unset) and is recomputed.
        /// </summary>
        void _ForceDateMagasin()
        {
            if (GetEnteteSoldeAllDate())
            {
                TClassTables Tables = _SoldeEntete.GetTables("soldemagasin");
                if (Tables != null)
                {
                    foreach (TClassTable SoldeMagasin in Tables)
                    {
                        SoldeMagasin["date1"] = GetEnteteSoldeDateDebut();
                        SoldeMagasin["date_fin"] = GetEnteteSoldeDateFin();
                        _ReCalCulDate(SoldeMagasin);
                    }
                }
            }
        }

        void _ReCalCulDate(TClassTable SoldeMagasin)
        {
            // Dates are built only when date1 and date_fin are set, date1 ≤ date_fin, and the
            // markdown count is set.
            if (SoldeMagasin["date1"] != null && SoldeMagasin["date_fin"] != null && ((DateTime)SoldeMagasin["date1"]) <= ((DateTime)SoldeMagasin["date_fin"]) && _SoldeEntete["ndemarque"] != null)
            {
                DateTime DateDem = (DateTime)SoldeMagasin["date1"];
                // Each markdown date is the previous one plus the period's days, capped at
                // date_fin. With date1 1 Jul, date_fin 20 Jul, ndemarque 3, periode1 7 and
                // periode2 10, date2 is 8 Jul and date3 18 Jul. With periode2 at 20, date3 would
                // be 28 Jul and is capped to 20 Jul.
                for (int i = 1; i < (int)_SoldeEntete["ndemarque"]; i++)
                {
                    int Periode = (int)_SoldeEntete["periode" + i];
                    DateDem = DateDem.AddDays(Periode);
                    if (DateDem > (DateTime)SoldeMagasin["date_fin"])
                    {
                        DateDem = (DateTime)SoldeMagasin["date_fin"];
                    }
                    SoldeMagasin["date" + (i + 1)] = DateDem;
                }

                // Dates past the markdown count are cleared. With ndemarque 3, date4..date6 become
                // null.
                for (int i = (int)_SoldeEntete["ndemarque"] + 1; i <= _MaxDemarque; i++)
                {
                    SoldeMagasin["date" + i] = null;
                }
            }
            else
            {
                // Without usable bounds, the derived dates date2 up to the markdown count are
                // cleared, and date1 and date_fin are kept.
                for (int i = 2; i <= (int)_SoldeEntete["ndemarque"]; i++)
                {
                    SoldeMagasin["date" + i] = null;
                }
            }
        }

        /// <summary>
        /// Sets the sale price of period NPeriode on every given price row and derives the
        /// reduction as round(1 - PVS / PV, 4). With PV 50 and PVS 35, p becomes 0.3. When PV is 0
        /// the reduction is 1. With Use false, only empty slots are filled, with PV and a reduction
        /// of 0. Inferieur has no effect here.
        /// </summary>
        public void SetSoldePrixPVSX(List<MagicNumber> MagicSoldePrix, int NPeriode, decimal PVS, bool Intelligent, bool Use = true, bool Inferieur = false)
        {
            if (NPeriode >= 1 && NPeriode <= _MaxDemarque)
            {
                string Pvs = "pvs" + NPeriode;
                string P = "p" + NPeriode;

                bool nouveau = false;
                foreach (MagicNumber Magic in MagicSoldePrix)
                {
                    // Despite its name, this variable holds the price row. Its Parent is the
                    // article node, which _PVMag reads for the reference price.
                    TClassTable Article = _ContexteCMetier.GetClassTable(Magic);

                    // Set when any row in the list has IsFilePrimaryKey false. It then lets the
                    // price cascade into later periods (see below).
                    nouveau |= !(Article.IsFilePrimaryKey);
                    if (Use)
                    {
                        // A sale price of 0 stores pvs 0 with a reduction of 1.
                        if (PVS == 0)
                        {
                            Article[Pvs] = 0m;
                            Article[P] = 1m;

                            if ((decimal)Article["p1"] == 0 &&
                                (decimal)Article["p2"] == 0 &&
                                (decimal)Article["p3"] == 0 &&
                                (decimal)Article["p4"] == 0 &&
                                (decimal)Article["p5"] == 0 &&
                                (decimal)Article["p6"] == 0)
                            {
                                Article.Delete();
                            }
                        }
                        else
                        {
                            decimal PVVente = _PVMag(Article.Parent);

                            object old = Article[Pvs];
                            // The pair is rewritten only when the sale price differs or was unset,
                            // so an unchanged PVS keeps its stored reduction. Restore runs in both
                            // cases.
                            if (old == null || Convert.ToDecimal(old) != PVS)
                            {
                                Article[Pvs] = PVS;
                                Article[P] = PVVente != 0 ? Math.Round((1 - (PVS / PVVente)), 4) : 1;
                            }
                            Article.Restore();
                        }
                    }
                    else
                    {
                        object old = Article[Pvs];
                        if (old == null)
                        {
                            decimal PVVente = _PVMag(Article.Parent);
                            Article[Pvs] = PVVente;
                            Article[P] = 0m;
                        }
                    }
                }

                // Cascades the same sale price into the next period, with Use and Inferieur both
                // true, while a row is flagged as new or the period is at or past the markdown
                // count. It stops after period 6. With ndemarque 2 and saved rows, setting period
                // 2 also fills periods 3 to 6, while setting period 1 stops there.
                if ((nouveau || NPeriode >= GetSoldeEnteteNDemarque()) && NPeriode + 1 <= _MaxDemarque)
                {
                    SetSoldePrixPVSX(MagicSoldePrix, NPeriode + 1, PVS, Intelligent, true, true);
                }
            }
            else
            {
                throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("La période doit être comprise entre 1 et {0}", _MaxDemarque));
            }
        }

        /// <summary>
        /// An article that is not in _DicArticle (not loaded, or in an inactive store) is ignored
        /// silently. The call fails if no model was ever loaded.
        /// </summary>
        public void SetSoldePrixPVSX(long No_Article, int NPeriode, decimal PVS, bool Intelligent)
        {
            if (_DicArticle.ContainsKey(No_Article))
            {
                var list = new List<MagicNumber>();
                list.Add(_DicArticle[No_Article].GetTable("soldeprix").MagicNumber);
                SetSoldePrixPVSX(list, NPeriode, PVS, Intelligent, true, false);
            }
        }

        /// <summary>
        /// Unknown article numbers are dropped. When none remain, nothing is changed and no cascade
        /// occurs.
        /// </summary>
        public void SetSoldePrixPVSX(List<long> No_Articles, int NPeriode, decimal PVS, bool Intelligent)
        {
            var list = new List<MagicNumber>();

            foreach (long No_Article in No_Articles)
            {
                if (_DicArticle.ContainsKey(No_Article))
                {
                    list.Add(_DicArticle[No_Article].GetTable("soldeprix").MagicNumber);
                }
            }

            if (list.Count > 0)
            {
                SetSoldePrixPVSX(list, NPeriode, PVS, Intelligent, true, false);
            }
        }

        /// <summary>
        /// Sets reduction fraction P100 for period NPeriode and derives the sale price. In the
        /// European system, PVS = Arrondi.Round(PV × (1 - P100), TailleDecimal): PV 40 with P100
        /// 0.25 gives 30 before rounding. Otherwise the price is converted from BaseVente to
        /// TailleVente units, reduced and rounded there, and converted back and rounded to 4
        /// decimals, so the rounding applies to the price in sales units.
        /// </summary>
        public void SetSoldePrixPX(List<MagicNumber> MagicSoldePrix, int NPeriode, decimal P100, bool Intelligent, bool Use = true, bool Inferieur = false)
        {
            if (NPeriode >= 1 && NPeriode <= _MaxDemarque)
            {
                int TailleVente = GetModeleTailleEnVente();
                SystemeMetrique SystMetrique = GetModeleSystemeMetrique();
                int BaseVente = ConvertionMetrique.BasePv(SystMetrique, GetModeleTailleEnVente());

                string Pvs = "pvs" + NPeriode;
                string P = "p" + NPeriode;

                foreach (MagicNumber Magic in MagicSoldePrix)
                {
                    TClassTable Article = _ContexteCMetier.GetClassTable(Magic);
                    if (Use)
                    {
                        if (P100 == 0)
                        {
                            // A reduction of 0 restores the full price PV in pvs. Once all six
                            // reductions of a row are 0, the row is deleted, so clearing every
                            // period removes the row.
                            Article[P] = 0m;
                            decimal oldpv = _PVMag(Article.Parent);
                            Article[Pvs] = oldpv;

                            if ((decimal)Article["p1"] == 0 &&
                                    (decimal)Article["p2"] == 0 &&
                                    (decimal)Article["p3"] == 0 &&
                                    (decimal)Article["p4"] == 0 &&
                                    (decimal)Article["p5"] == 0 &&
                                    (decimal)Article["p6"] == 0)
                            {
                                Article.Delete();
                            }
                        }
                        else
                        {
                            decimal PVVente = _PVMag(Article.Parent);
                            object old = Article[P];
                            decimal PVS;
                            if (SystMetrique == SystemeMetrique.Europeen)
                            {
                                PVS = _Arrondi.Round(PVVente * (1 - P100), _ParamsValues.LocalComportement.TailleDecimal);
                            }
                            else
                            {
                                PVS = ConvertionMetrique.Convert(PVVente, BaseVente, TailleVente);
                                PVS = _Arrondi.Round(PVS * (1 - P100), _ParamsValues.LocalComportement.TailleDecimal);
                                PVS = Math.Round(ConvertionMetrique.Convert(PVS, TailleVente, BaseVente), 4);
                            }


                            // The pair is written when no reduction was stored, or the reduction
                            // changed. A second test also writes it when the reduction is the same
                            // but the computed price differs (for example after PV changed) or pvs
                            // is unset or 0. When Inferieur is set, a price is written only if it
                            // is lower than the stored pvs. For example, a cascaded 0.2 on PV 100
                            // gives 80, so a next period already at 70 keeps 70.
                            if (old == null || ((decimal)old != P100 && (!Inferieur || PVS < (decimal)Article[Pvs])))
                            {
                                Article[P] = P100;
                                Article[Pvs] = PVS;
                            }
                            else if (Article[Pvs] == null || (PVS != (decimal)Article[Pvs] && (!Inferieur || PVS < ((decimal)Article[Pvs])) || (decimal)Article[Pvs] == 0m))
                            {
                                Article[P] = P100;
                                Article[Pvs] = PVS;
                            }
                            Article.Restore();
                        }
                    }
                    else
                    {
                        object old = Article[Pvs];
                        if (old == null)
                        {
                            decimal PVVente = _PVMag(Article.Parent);
                            Article[Pvs] = PVVente;
                            Article[P] = 0m;
                        }
                    }
                }

                // Cascades the same reduction into the next period, with Inferieur on, when
                // Intelligent is set or this period is the last markdown. SoldePrix setters pass
                // true, so setting P1 walks to period 6 and only ever lowers later prices. The
                // batch Sauvegarde passes true only for its last InfoCalcul.
                if ((Intelligent || NPeriode == GetSoldeEnteteNDemarque()) && NPeriode + 1 <= _MaxDemarque)
                {
                    SetSoldePrixPX(MagicSoldePrix, NPeriode + 1, P100, Intelligent, true, true);
                }
            }
            else
            {
                throw new UEG_Exception(ERR_UEG.SOLDEBADNUMBER, LoadPack.StringFormat("La période doit être comprise entre 1 et {0}", _MaxDemarque));
            }
        }

        /// <summary>
        /// The PVS parameter carries a reduction fraction here and is passed on as P100. Unloaded
        /// articles are ignored.
        /// </summary>
        public void SetSoldePrixPX(long No_Article, int NPeriode, decimal PVS, bool Intelligent)
        {
            if (_DicArticle.ContainsKey(No_Article))
            {
                var list = new List<MagicNumber>();
                list.Add(_DicArticle[No_Article].GetTable("soldeprix").MagicNumber);
                SetSoldePrixPX(list, NPeriode, PVS, Intelligent, true, false);
            }
        }

        #endregion

        #region GET

        /// <summary>
        /// Returns one entry per gap between markdowns, so ndemarque 3 gives periods 1 and 2, and
        /// ndemarque 1 gives none.
        /// </summary>
        public List<Periode> GetPeriodes()
        {
            List<Periode> Periodes = new List<Periode>();
            for (int i = 1; i < (int)_SoldeEntete["ndemarque"]; i++)
            {
                Periodes.Add(new Periode(i, this));
            }
            return Periodes;
        }

        /// <summary>
        /// Calling AddMagasin for every visible store creates a store row for each store that lacks
        /// one, so this getter changes the plan. Stores are ordered by Nom[0], which is
        /// ordermagasin, the first column read by LoadMagasins.
        /// </summary>
        public List<SoldeMagasin> GetMagasins()
        {
            List<SoldeMagasin> magasins = new List<SoldeMagasin>();

            List<long> No_Magasins = new List<long>();
            foreach (KeyValuePair<long, InfoMagasin> kv in _DicNomMagasins)
            {
                if (AddMagasin(kv.Key) != null)
                {
                    No_Magasins.Add(kv.Key);
                }
            }
            No_Magasins.Sort((x, y) => Convert.ToInt32(_DicNomMagasins[x].Nom[0]).CompareTo(Convert.ToInt32(_DicNomMagasins[y].Nom[0])));

            foreach (long No_Magasin in No_Magasins)
            {
                magasins.Add(new SoldeMagasin(_DicNomMagasins[No_Magasin], this));
            }
            return magasins;
        }

        /// <summary>
        /// Deselects through SetMagasinCheck, so when only one store has a row it stays selected.
        /// </summary>
        public void RemouveAllMagaisin()
        {
            foreach (SoldeMagasin sm in GetMagasins())
            {
                sm.SelectMagasin = false;
            }
        }

        /// <summary>
        /// Like GetMagasins, it creates missing store rows, then returns only the stores active in
        /// the plan.
        /// </summary>
        public List<long> GetMagasinNoMagasins()
        {
            List<long> No_Magasins = new List<long>();

            foreach (KeyValuePair<long, InfoMagasin> kv in _DicNomMagasins)
            {
                if (AddMagasin(kv.Key) != null && kv.Value.ActifPlan)
                {
                    No_Magasins.Add((long)kv.Value.SoldeMagasin["no_magasin"]);
                }
            }

            return No_Magasins;
        }

        public bool IsSaisie
        {
            get
            {
                return _IsSaisie;
            }
        }

        /// <summary>
        /// Reference price of an article. When its store is flagged enpvht, pvaht is used (0 when
        /// unset), otherwise pva. A store missing from the dictionary also uses pva.
        /// </summary>
        decimal _PVMag(TClassTable Article)
        {
            long no_magasin = (long)Article["no_magasin"];
            if (_DicNomMagasins.ContainsKey(no_magasin))
            {
                if (_DicNomMagasins[no_magasin].enpvht)
                {
                    if (Article["pvaht"] == null)
                    {
                        return 0m;
                    }
                    return (decimal)Article["pvaht"];
                }
                else
                {
                    return (decimal)Article["pva"];
                }
            }
            return (decimal)Article["pva"];
        }

        /// <summary>
        /// Builds the price lines shown for the loaded model under MutexRead. Without a model the
        /// list is empty.
        /// </summary>
        public List<SoldePrix> GetPrix(bool Regroupement)
        {
            lock (MutexRead)
            {
                List<SoldePrix> ListSoldePrix = new List<SoldePrix>();

                if (_ModeleEnCours == null) { return ListSoldePrix; }

                if (Regroupement)
                {
                    int NDemarque = GetSoldeEnteteNDemarque();
                    Dictionary<string, _DonneeSolde> Dico = new Dictionary<string, _DonneeSolde>();

                    foreach (TClassTable CritMod in _ModeleEnCours.GetTables("critmod"))
                    {
                        foreach (TClassTable Article in CritMod.GetTables("article"))
                        {
                            _DonneeSolde DonneeSolde = null;

                            decimal pva;
                            pva = _PVMag(Article);

                            TClassTable SoldePrix = Article.GetTable("soldeprix");
                            object pvs1 = SoldePrix["pvs1"];
                            object pvs2 = SoldePrix["pvs2"];
                            object pvs3 = SoldePrix["pvs3"];
                            object pvs4 = SoldePrix["pvs4"];
                            object pvs5 = SoldePrix["pvs5"];
                            object pvs6 = SoldePrix["pvs6"];

                            // With grouping, articles sharing PV and the sale prices of the active
                            // markdowns form one line, across critmods, sizes and stores. Slots
                            // past the markdown count count as 0, so with ndemarque 2 two articles
                            // at PV 50 with pvs 40 and 30 share the key "50-40-30-0-0-0-0"
                            // whatever pvs3..pvs6 hold.
                            string key = string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}", pva, pvs1 == null ? 0 : pvs1, pvs2 == null || NDemarque < 2 ? 0 : pvs2, pvs3 == null || NDemarque < 3 ? 0 : pvs3, pvs4 == null || NDemarque < 4 ? 0 : pvs4, pvs5 == null || NDemarque < 5 ? 0 : pvs5, pvs6 == null || NDemarque < 6 ? 0 : pvs6);

                            if (Dico.ContainsKey(key))
                            {
                                DonneeSolde = Dico[key];
                            }
                            else
                            {
                                DonneeSolde = new _DonneeSolde();
                                Dico.Add(key, DonneeSolde);
                            }
                            // Every group shares the one model node. A critmod is recorded once
                            // per group even when several of its articles fall in it.
                            DonneeSolde.Modele = _ModeleEnCours;
                            if (!DonneeSolde.HashCritmod.Contains(CritMod))
                            {
                                DonneeSolde.HashCritmod.Add(CritMod);
                            }
                            DonneeSolde.ListArticle.Add(Article);
                        }
                    }

                    foreach (_DonneeSolde DS in Dico.Values)
                    {
                        // Inside a line, articles are ordered by their store's ordermagasin.
                        DS.ListArticle.Sort((x, y) => Convert.ToInt32(_DicNomMagasins[(long)x["no_magasin"]].Nom[0]).CompareTo(Convert.ToInt32(_DicNomMagasins[(long)y["no_magasin"]].Nom[0])));
                        ListSoldePrix.Add(new SoldePrix(DS, this, _ParamsValues));
                    }
                }
                else
                {
                    Dictionary<string, _DonneeSolde> Dico = new Dictionary<string, _DonneeSolde>();

                    foreach (TClassTable CritMod in _ModeleEnCours.GetTables("critmod"))
                    {
                        foreach (TClassTable Article in CritMod.GetTables("article"))
                        {
                            _DonneeSolde DonneeSolde = null;

                            // Without grouping, a line is one critmod in one store, split by size
                            // only when the critmod's pm is true. Critmod 12 in store 3 gives key
                            // "12-3-7" for size 7 when pm is set, else "12-3-0" for all sizes.
                            string key = string.Format("{0}-{1}-{2}", CritMod["no_critmod"], Article["no_magasin"], (bool)CritMod["pm"] ? Article["no_libtaille"] : 0);

                            if (Dico.ContainsKey(key))
                            {
                                DonneeSolde = Dico[key];
                            }
                            else
                            {
                                DonneeSolde = new _DonneeSolde();
                                Dico.Add(key, DonneeSolde);
                            }
                            DonneeSolde.Modele = _ModeleEnCours;
                            if (!DonneeSolde.HashCritmod.Contains(CritMod))
                            {
                                DonneeSolde.HashCritmod.Add(CritMod);
                            }
                            DonneeSolde.ListArticle.Add(Article);
                        }
                    }

                    foreach (_DonneeSolde DS in Dico.Values)
                    {
                        DS.ListArticle.Sort((x, y) => Convert.ToInt32(_DicNomMagasins[(long)x["no_magasin"]].Nom[0]).CompareTo(Convert.ToInt32(_DicNomMagasins[(long)y["no_magasin"]].Nom[0])));
                        ListSoldePrix.Add(new SoldePrix(DS, this, _ParamsValues));
                    }
                }

                // Lines are finally ordered by OrderMagasin, the ordermagasin of the first store
                // of each line.
                ListSoldePrix.Sort((x, y) => Convert.ToInt32(x.OrderMagasin).CompareTo(Convert.ToInt32(y.OrderMagasin)));

                return ListSoldePrix;
            }
        }

        /// <summary>
        /// Collects the price-row MagicNumbers of every article in the loaded model, to apply a
        /// batch value to all of them. The model must be loaded.
        /// </summary>
        List<MagicNumber> _GetAllSolde()
        {
            List<MagicNumber> ListMagic = new List<MagicNumber>();
            foreach (TClassTable critmod in _ModeleEnCours.GetTables("critmod"))
            {
                foreach (TClassTable article in critmod.GetTables("article"))
                {
                    ListMagic.Add(article.GetTable("soldeprix").MagicNumber);
                }
            }

            return ListMagic;
        }

        #endregion

        #region ADD

        /// <summary>
        /// Idempotent for a store that already has a row: its MagicNumber is returned unchanged.
        /// Otherwise a new row is created, given the header dates when alldate is on, and
        /// registered in both dictionaries. ActifPlan is not touched. An unknown store returns
        /// null.
        /// </summary>
        public MagicNumber AddMagasin(long No_Magasin)
        {
            TClassTables Solde = _SoldeEntete.GetTables("soldemagasin");
            if (_DicNomMagasins.ContainsKey(No_Magasin))
            {
                if (_DicNomMagasins[No_Magasin].SoldeMagasin != null)
                {
                    return _DicNomMagasins[No_Magasin].SoldeMagasin.MagicNumber;
                }

                TClassTable SoldeMagasin = Solde.AddNewClassTable();

                if (GetEnteteSoldeAllDate())
                {
                    SoldeMagasin["date1"] = GetEnteteSoldeDateDebut();
                    SoldeMagasin["date_fin"] = GetEnteteSoldeDateFin();
                    _ReCalCulDate(SoldeMagasin);
                }

                SoldeMagasin["no_magasin"] = No_Magasin;
                _DicNomMagasins[No_Magasin].SoldeMagasin = SoldeMagasin;
                _DicMagicMagasins.Add(SoldeMagasin.MagicNumber, _DicNomMagasins[No_Magasin]);
                return SoldeMagasin.MagicNumber;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Stores are loaded before the header so the after-load handler can match rows. Creation
        /// false starts every store inactive, and only stores with a row of quarantaine 0 become
        /// active. No_SoldeEntete is inserted into the condition text as given.
        /// </summary>
        public static MetierSolde LoadFromSoldeEntete(ContexteMetier Contexte, string No_SoldeEntete)
        {
            MetierSolde Metier = new MetierSolde(Contexte.UserParams);
            Metier.LoadMagasins(Contexte, false);
            Metier.Load(Contexte, new ChampWhere("soldeentete", String.Format("soldeentete.no_soldeentete = {0}", No_SoldeEntete), "", ""));
            return Metier;
        }

        /// <summary>
        /// Same steps for a numeric header number.
        /// </summary>
        public static MetierSolde LoadFromSoldeEntete(ContexteMetier Contexte, long No_SoldeEntete)
        {
            MetierSolde Metier = new MetierSolde(Contexte.UserParams);
            Metier.LoadMagasins(Contexte, false);
            Metier.Load(Contexte, new ChampWhere("soldeentete", String.Format("soldeentete.no_soldeentete = {0}", No_SoldeEntete), "", ""));
            return Metier;
        }

        /// <summary>
        /// Loads the plan whose header owns soldemagasin no_magasinsolde. ScanCommandes finds plans
        /// this way.
        /// </summary>
        public static MetierSolde LoadFromSoldeMagasinSolde(ContexteMetier Contexte, long no_magasinsolde)
        {
            MetierSolde Metier = new MetierSolde(Contexte.UserParams);
            Metier.LoadMagasins(Contexte, false);
            Metier.Load(Contexte, new ChampWhere("soldeentete", String.Format("soldeentete.no_soldeentete in(select no_soldeentete FROM soldemagasin where no_soldemagasin = {0})", no_magasinsolde), "", ""));
            return Metier;
        }

        /// <summary>
        /// Finds a live plan (quarantaine 0) by exact start and end date, the three flags and the
        /// code, with single quotes in the code doubled. When none matches, the instance holds a
        /// new, unsaved header.
        /// </summary>
        public static MetierSolde LoadFromSoldeEntete(ContexteMetier Contexte, DateTime DateDebut, DateTime DateFin, bool Promo, bool Magasin, bool Internet, string Code)
        {
            MetierSolde Metier = new MetierSolde(Contexte.UserParams);
            Metier.LoadMagasins(Contexte, false);
            Metier.Load(Contexte, new ChampWhere("soldeentete", String.Format("soldeentete.date_debut = '{0}' AND soldeentete.date_fin = '{1}' AND soldeentete.promotion = '{2}' and soldeentete.magasin = '{3}' AND soldeentete.internet = '{4}' AND soldeentete.code = '{5}' AND soldeentete.quarantaine = 0", new object[] { StringSQL.FormatSQLDate(DateDebut), StringSQL.FormatSQLDate(DateFin), Promo, Magasin, Internet, Code?.Replace("'", "''") }), "", ""));
            return Metier;
        }

        /// <summary>
        /// Creation true marks every visible store as active, so a new plan includes all stores
        /// until some are deselected.
        /// </summary>
        public static MetierSolde CreateSolde(ContexteMetier Contexte)
        {
            MetierSolde Metier = new MetierSolde(Contexte.UserParams);
            Metier.LoadMagasins(Contexte, true);
            return Metier;
        }
        /// <summary>
        /// Has no stores and a null ParamsValues. SetSoldePrixPX and GetPrix need ParamsValues, so
        /// this instance cannot use them.
        /// </summary>
        public static MetierSolde CreateSolde()
        {
            MetierSolde Metier = new MetierSolde(null);
            return Metier;
        }

        public bool IsCritMod
        {
            get { return _IsCriTMod; }
        }

        /// <summary>
        /// Loads only the branch of one critmod: its model node plus that critmod and its articles.
        /// </summary>
        public void LoadCritMod(ContexteMetier Contexte, long No_CritMod)
        {
            LoadCritMod(Contexte, No_CritMod.ToString());
        }

        public void LoadCritMod(ContexteMetier Contexte, string No_CritMod)
        {
            _IsCriTMod = true;
            LoadPartiel(Contexte, null, new ChampWhere("modele", String.Format("modele.no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {0})", No_CritMod), "", ""), new ChampWhere("critmod", String.Format("critmod.no_critmod = {0}", No_CritMod), "", ""));
        }

        public void LoadModele(ContexteMetier Contexte, string No_Modele)
        {
            _IsCriTMod = false;
            LoadPartiel(Contexte, null, new ChampWhere("modele", String.Format("modele.no_modele = {0}", No_Modele), "", ""));
        }

        /// <summary>
        /// Prepares each store row before a model reload. Active known stores give their number and
        /// a now-empty soldeprix collection to refill, and inactive known stores just have theirs
        /// emptied. Rows of stores outside the dictionary keep their price rows. Every saved row's
        /// no_soldemagasin is collected, whatever its store.
        /// </summary>
        void _GetFiltreMagasin(TClassTables SoldeMagasins, List<long> No_Magasins, List<long> No_SoldeMagasin, Dictionary<long, TClassTables> DicMagasin)
        {
            foreach (TClassTable SoldeMagasin in SoldeMagasins)
            {
                long no_magasin = (long)SoldeMagasin["no_magasin"];
                if (_DicNomMagasins.ContainsKey(no_magasin))
                {
                    if (_DicNomMagasins[no_magasin].ActifPlan)
                    {
                        No_Magasins.Add(no_magasin);
                        TClassTables table = SoldeMagasin.GetTables("soldeprix");
                        table.RemoveAll();
                        DicMagasin.Add(no_magasin, table);
                    }
                    else
                    {
                        SoldeMagasin.GetTables("soldeprix").RemoveAll();
                    }
                }

                object v = SoldeMagasin["no_soldemagasin"];
                if (v != null)
                {
                    No_SoldeMagasin.Add((long)v);
                }
            }
        }

        /// <summary>
        /// Under MutexRead, empties the price collections of known stores, drops the model and the
        /// article index, and raises EvChangedModele. Price-row links made by _LoadPartiel do not
        /// outlive this call.
        /// </summary>
        public void ClearModele()
        {
            lock (MutexRead)
            {
                _IsSaisie = false;

                TClassTables SoldeMagasins = _SoldeEntete.GetTables("soldemagasin");

                foreach (TClassTable SoldeMagasin in SoldeMagasins)
                {
                    long no_magasin = (long)SoldeMagasin["no_magasin"];
                    if (_DicNomMagasins.ContainsKey(no_magasin))
                    {
                        SoldeMagasin.GetTables("soldeprix").RemoveAll();
                    }

                }

                if (_ModeleEnCours != null)
                {
                    Clear(_ModeleEnCours);
                }

                _ModeleEnCours = null;
                _DicArticle = null;

                if (EvChangedModele != null)
                {
                    EvChangedModele(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Rebuilds the model part under MutexRead. Store price collections are emptied first and
        /// the old model cleared. The tree is then read with extra conditions: articles of active
        /// stores only, and price rows of this plan's saved store rows only. Each article price row
        /// is finally linked back into its store row.
        /// </summary>
        protected override void _LoadPartiel(ContexteMetier Contexte, object Data, params ChampWhere[] ChampWheres)
        {
            lock (MutexRead)
            {
                List<long> No_Magasins = new List<long>();
                List<long> No_SoldeMagasin = new List<long>();
                TClassTables SoldeMagasins = _SoldeEntete.GetTables("soldemagasin");
                Dictionary<long, TClassTables> DicMagasin = new Dictionary<long, TClassTables>();
                _GetFiltreMagasin(SoldeMagasins, No_Magasins, No_SoldeMagasin, DicMagasin);

                if (_ModeleEnCours != null)
                {
                    Clear(_ModeleEnCours);
                }

                _IsSaisie = false;

                List<ChampWhere> LCW = new List<ChampWhere>();
                LCW.AddRange(ChampWheres);

                LCW.Add(new ChampWhere("article", String.Format(@"article.no_magasin IN({0})", StringSQL.GenerationIN(No_Magasins)), "", ""));

                if (No_SoldeMagasin.Count > 0)
                {
                    LCW.Add(new ChampWhere("soldeprix", "", "", String.Format(@"(soldeprix.no_soldemagasin IN({0}))", StringSQL.GenerationIN(No_SoldeMagasin))));
                }
                else
                {
                    // With no saved store row, a literal 0 is used, so the IN list is never empty
                    // and the clause stays valid SQL.
                    LCW.Add(new ChampWhere("soldeprix", "", "", String.Format(@"(soldeprix.no_soldemagasin IN({0}))", 0)));
                }
                ContexteDeLecture Cdl = ContexteDeLecture.ReBuildContexteDeLecture(_SoldeEntete);

                // The new root shares _ContexteCMetier, so MagicNumbers of its price rows resolve
                // through _ContexteCMetier.GetClassTable in the price setters.
                TClassTable Modele = new TClassTable(null, new Ref_Modele(), _ContexteCMetier);

                Modele.Read(Contexte, Cdl, LCW);

                _DicArticle = new Dictionary<long, TClassTable>();

                foreach (TClassTable Critmod in Modele.GetTables("critmod"))
                {
                    foreach (TClassTable Article in Critmod.GetTables("article"))
                    {
                        long no_magasin = (long)Article["no_magasin"];
                        // Articles of stores outside the plan are read but neither indexed nor
                        // linked, so the article-number setters ignore them.
                        if (DicMagasin.ContainsKey(no_magasin))
                        {
                            _DicArticle.Add((long)Article["no_article"], Article);
                            TClassTable sp = Article.GetTable("soldeprix");
                            // A new entry is added to the store's emptied soldeprix collection and
                            // linked with LienTClassTable to the price row the article holds.
                            DicMagasin[no_magasin].AddNewClassTable().LienTClassTable(sp);
                        }
                    }
                }

                _ModeleEnCours = Modele;
                if (EvChangedModele != null)
                {
                    EvChangedModele(this, EventArgs.Empty);
                }

                // From here on, the header and the model are both top-level nodes of this
                // instance.
                ClassTables = new TClassTable[] { _SoldeEntete, _ModeleEnCours };

            }
        }

        /// <summary>
        /// Fills _DicNomMagasins with stores where quarantaine = 0, limited to the segmentation
        /// stores when one applies and to the user's filter. It adds with Dictionary.Add, so it
        /// must run once per instance. Creation sets every store's initial ActifPlan.
        /// </summary>
        protected void LoadMagasins(ContexteMetier Contexte, bool Creation)
        {
            lock (MutexRead)
            {
                // Column order matters: columns 0-4 become Nom, with ordermagasin at Nom[0] used
                // for every sort, 5 is the key, 6 the currency, 7 the symbol and 8 the enpvht
                // flag.
                StringBuilder SBSQLWhere = new StringBuilder();

                // Création de la requête
                SBSQLWhere.Append("SELECT m.ordermagasin, m.code_magasin, m.nom, m.ville, m.t_nomsociete, m.no_magasin, m.no_monnaies, m.t_symbole, m.enpvht ");
                SBSQLWhere.Append("FROM magasin AS m ");
                SBSQLWhere.Append("WHERE m.quarantaine = 0");

                if (Contexte.IsSegmentation)
                {
                    SBSQLWhere.AppendFormat(" AND no_magasin IN({0})", StringSQL.GenerationIN(Contexte.MagasinsSegmentation));
                }


                // The filter is built against the query text, and its SQL is appended with AND so
                // it adds to the quarantine and segmentation conditions.
                UserFilterComponent FilterV = Contexte.CreateFilter("");

                FilterV.FilterQuery(SBSQLWhere.ToString());
                string SQLFilter = FilterV.SQLFilter;

                if (SQLFilter != "")
                {
                    SBSQLWhere.Append(" AND ");
                    SBSQLWhere.Append(SQLFilter);
                }

                SQLDirectReader SqlDirect = new SQLDirectReader(Contexte.Pool, SBSQLWhere.ToString());
                SqlDirect.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        object[] Data = new object[5];
                        for (int i = 0; i < 5; i++)
                        {
                            Data[i] = SqlDataResult.DataReader.GetValue(i);
                        }
                        InfoMagasin IM = new InfoMagasin();
                        IM.Nom = Data;
                        IM.No_Monnaies = SqlDataResult.DataReader.GetInt64(6);
                        IM.Symbole = SqlDataResult.DataReader.GetString(7);
                        IM.enpvht = SqlDataResult.DataReader.GetBoolean(8);
                        IM.ActifPlan = Creation;
                        _DicNomMagasins.Add(SqlDataResult.DataReader.GetInt64(5), IM);
                    }
                };
                SqlDirect.Execute(Contexte.ProgressTraitment);
            }
        }

        /// <summary>
        /// Returns the codes listed above, possibly several. Code 4 is reported once. Code 6 can
        /// repeat, once per selected store with bad dates. The scan stops at the first currency
        /// mismatch (7), so later stores are not checked for 6. GetMagasins runs here, so checking
        /// creates missing store rows. With ndemarque 3 and periode2 at 0, code 4 is added.
        /// </summary>
        [ErreurAttribut(@"1: Nom plan de solde non défini
        2 : Nombre de démarque non définie
        3 : Nombre de démarque hors champs
        4 : Periode non définie
        5 : Aucun magasin de sélectionné
        6 : Toutes les période ne sont pas définient pour tout les magasins
        7 : La monnaies n'est pas identique pour chaque magasin.")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> RetErr = new List<int>();

            if (GetSoldeEnteteLibelle() == "" || GetSoldeEnteteLibelle() == null)
            {
                RetErr.Add(1);
            }

            if (_SoldeEntete["ndemarque"] == null)
            {
                RetErr.Add(2);
            }
            else if ((int)_SoldeEntete["ndemarque"] < 1 || (int)_SoldeEntete["ndemarque"] > _MaxDemarque)
            {
                RetErr.Add(3);
            }
            else
            {
                for (int i = 1; i < (int)_SoldeEntete["ndemarque"]; i++)
                {
                    string Periode = "periode" + i;
                    if (_SoldeEntete[Periode] == null || ((int)_SoldeEntete[Periode]) <= 0)
                    {
                        RetErr.Add(4);
                        break;
                    }
                }
            }

            int NumberMagasin = 0;
            long No_Monnaies = 0;
            foreach (SoldeMagasin Magasin in GetMagasins())
            {
                if (Magasin.SelectMagasin)
                {
                    NumberMagasin++;

                    if (Magasin.Date1 == DateTime.MinValue || Magasin.DateFin == DateTime.MinValue || Magasin.Date1 > Magasin.DateFin)
                    {
                        RetErr.Add(6);
                    }

                    if (No_Monnaies == 0)
                    {
                        No_Monnaies = Magasin.InfoMagasin.No_Monnaies;
                    }
                    else if (No_Monnaies != Magasin.InfoMagasin.No_Monnaies)
                    {
                        RetErr.Add(7);
                        break;
                    }

                }
            }
            if (NumberMagasin == 0)
            {
                RetErr.Add(5);
            }


            return RetErr;
        }

        public Arrondi GetArrondi()
        {
            return GetSoldeEnteteTypeArrondi();
        }

        public CalCulQueryMassif GetCalCulQueryMassif(Filters.FilterComponent FilterComponent, long? No_SoldeEntete = null)
        {
            return new CalCulQueryMassif(FilterComponent, No_SoldeEntete);
        }

        /// <summary>
        /// View of one gap between markdowns. Valeur reads and writes the header periode column, so
        /// setting it recomputes every store's dates and rejects period 6.
        /// </summary>
        public class Periode : IMetierData
        {
            private int _NPeriode;
            private MetierSolde _MetierSolde;

            public int NPeriode
            {
                get
                {
                    return _NPeriode;
                }
            }

            public int Valeur
            {
                get
                {
                    return _MetierSolde.GetSoldeEntetePeriode(_NPeriode);
                }
                set
                {
                    _MetierSolde.SetSoldeEntetePeriode(_NPeriode, value);
                }
            }

            internal Periode(int NPeriode, MetierSolde MetierSolde)
            {
                _NPeriode = NPeriode;
                _MetierSolde = MetierSolde;
            }
        }

        /// <summary>
        /// Per-store data from LoadMagasins. ActifPlan says whether the store takes part in the
        /// plan, and SoldeMagasin is its row, null until AddMagasin or the load creates one.
        /// </summary>
        public class InfoMagasin : IMetierData
        {
            public object[] Nom;

            public long No_Monnaies;
            public string Symbole = "";
            public bool ActifPlan;
            public bool enpvht;

            public TClassTable SoldeMagasin;
        }

        /// <summary>
        /// View of one store row for display. Date getters return DateTime.MinValue when a date is
        /// unset, and Date1 and DateFin setters go through MetierSolde so later dates are
        /// recomputed. The store must already have a row, which GetMagasins makes sure of.
        /// </summary>
        public class SoldeMagasin : IMetierData
        {
            InfoMagasin _InfoMagasin;
            MetierSolde _MetierSolde;

            public DateTime Date1
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date1"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date1"];
                    }

                    return DateTime.MinValue;
                }
                set
                {
                    _MetierSolde.SetSoldeMagasinDateDebut(MagicMagasin, value);
                }
            }
            public DateTime Date2
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date2"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date2"];
                    }

                    return DateTime.MinValue;
                }
            }
            public DateTime Date3
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date3"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date3"];
                    }

                    return DateTime.MinValue;
                }
            }
            public DateTime Date4
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date4"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date4"];
                    }

                    return DateTime.MinValue;
                }
            }
            public DateTime Date5
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date5"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date5"];
                    }

                    return DateTime.MinValue;
                }
            }
            public DateTime Date6
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date6"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date6"];
                    }

                    return DateTime.MinValue;
                }
            }

            public DateTime DateFin
            {
                get
                {
                    if (_InfoMagasin.SoldeMagasin["date_fin"] != null)
                    {
                        return (DateTime)_InfoMagasin.SoldeMagasin["date_fin"];
                    }

                    return DateTime.MinValue;
                }
                set
                {
                    _MetierSolde.SetSoldeMagasinDateFin(MagicMagasin, value);
                }
            }

            public object[] NomMagasin
            {
                get
                {
                    return _InfoMagasin.Nom;
                }
            }

            public MagicNumber MagicMagasin
            {
                get
                {
                    return _InfoMagasin.SoldeMagasin.MagicNumber;
                }
            }

            /// <summary>
            /// Writes through SetMagasinCheck, so deselecting the only store with a row has no
            /// effect.
            /// </summary>
            public bool SelectMagasin
            {
                get
                {
                    return _InfoMagasin.ActifPlan;
                }
                set
                {
                    _MetierSolde.SetMagasinCheck(_InfoMagasin.SoldeMagasin.MagicNumber, value);
                }
            }

            public MetierSolde.InfoMagasin InfoMagasin
            {
                get
                {
                    return _InfoMagasin;
                }
            }

            internal SoldeMagasin(MetierSolde.InfoMagasin InfoMagasin, MetierSolde MetierSolde)
            {
                _InfoMagasin = InfoMagasin;
                _MetierSolde = MetierSolde;
            }
        }

        /// <summary>
        /// One line from GetPrix over a group of articles. Labels are computed once at
        /// construction, while prices are read live from the group's price rows. Every setter
        /// writes all rows of the group, cascades into later periods and marks the plan as edited.
        /// </summary>
        public class SoldePrix : IMetierData
        {
            readonly string _Niveau1;
            readonly string _Niveau2;
            readonly string _Niveau3;
            readonly string _Niveau4;
            readonly string _Symbole;
            readonly int _MinOrdre = int.MaxValue;
            readonly string _Taille;
            readonly string _Magasin;

            readonly int _OrderMagasin;

            readonly decimal _Pv;

            _DonneeSolde _DonneeSolde;
            MetierSolde _MetierSolde;

            /// <summary>
            /// Price rows of every article in the group, in the group's store order. Getters read
            /// the first only.
            /// </summary>
            List<MagicNumber> ListMagic = new List<MagicNumber>();

            public string NomMagasin
            {
                get
                {
                    return _Magasin;
                }
            }

            public int OrderMagasin
            {
                get
                {
                    return _OrderMagasin;
                }
            }

            public string Symbole
            {
                get
                {
                    return _Symbole;
                }
            }

            public string Niveau1
            {
                get
                {
                    return _Niveau1;
                }
            }

            public string Niveau2
            {
                get
                {
                    return _Niveau2;
                }
            }

            public string Niveau3
            {
                get
                {
                    return _Niveau3;
                }
            }

            public string Niveau4
            {
                get
                {
                    return _Niveau4;
                }
            }

            public string Taille
            {
                get
                {
                    return _Taille;
                }
            }

            public int Ordre
            {
                get
                {
                    return _MinOrdre;
                }
            }

            public decimal Pv
            {
                get
                {
                    return _Pv;
                }
            }

            public decimal Pvs1
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPVSX(ListMagic, 1);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPVSX(ListMagic, 1, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }

            public decimal Pvs2
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPVSX(ListMagic, 2);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPVSX(ListMagic, 2, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal Pvs3
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPVSX(ListMagic, 3);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPVSX(ListMagic, 3, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal Pvs4
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPVSX(ListMagic, 4);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPVSX(ListMagic, 4, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal Pvs5
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPVSX(ListMagic, 5);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPVSX(ListMagic, 5, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal Pvs6
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPVSX(ListMagic, 6);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPVSX(ListMagic, 6, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }

            /// <summary>
            /// Index is the period, 1 to 6. Values outside it throw SOLDEBADNUMBER.
            /// </summary>
            public decimal GetPv(int Index)
            {
                return _MetierSolde.GetSoldePrixPVSX(ListMagic, Index);
            }

            public void SetPv(int Index, decimal value)
            {
                _MetierSolde.SetSoldePrixPVSX(ListMagic, Index, value, true);
                _MetierSolde._IsSaisie = true;
            }

            public decimal GetP(int Index)
            {
                return _MetierSolde.GetSoldePrixPX(ListMagic, Index);
            }

            /// <summary>
            /// Index and value as for the P1..P6 setters: a reduction fraction that cascades into
            /// later periods.
            /// </summary>
            public void SetP(int Index, decimal value)
            {
                _MetierSolde.SetSoldePrixPX(ListMagic, Index, value, true);
                _MetierSolde._IsSaisie = true;
            }

            public decimal P1
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPX(ListMagic, 1);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPX(ListMagic, 1, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal P2
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPX(ListMagic, 2);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPX(ListMagic, 2, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal P3
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPX(ListMagic, 3);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPX(ListMagic, 3, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal P4
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPX(ListMagic, 4);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPX(ListMagic, 4, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal P5
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPX(ListMagic, 5);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPX(ListMagic, 5, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }
            public decimal P6
            {
                get
                {
                    return _MetierSolde.GetSoldePrixPX(ListMagic, 6);
                }
                set
                {
                    _MetierSolde.SetSoldePrixPX(ListMagic, 6, value, true);
                    _MetierSolde._IsSaisie = true;
                }
            }

            /// <summary>
            /// Builds the labels. Niveau labels are de-duplicated and empty ones dropped. Critmods
            /// with pm false are single-price: their articles add "Prix unique" at order 0 and
            /// force Ordre to 0. Other articles add their size label, uppercased, once per distinct
            /// ordre. Sizes S (ordre 2) and M (ordre 3) give Taille "S, M" and Ordre 2.
            /// </summary>
            internal SoldePrix(_DonneeSolde DonneeSolde, MetierSolde MetierSolde, TemplateObjet.ParamsControl.IParamsValues ParamsValues)
            {
                _DonneeSolde = DonneeSolde;
                _MetierSolde = MetierSolde;

                HashSet<string> hnom1 = new HashSet<string>();
                HashSet<string> hnom2 = new HashSet<string>();
                HashSet<string> hnom3 = new HashSet<string>();
                HashSet<string> hnom4 = new HashSet<string>();
                HashSet<long> no_critmods = new HashSet<long>();

                foreach (TClassTable critmod in _DonneeSolde.HashCritmod)
                {
                    string nom1 = FormatString.StylePrenom((string)critmod.GetTable("niveau1")["libelle"]);
                    if (!hnom1.Contains(nom1) && nom1 != "")
                    {
                        hnom1.Add(nom1);
                    }
                    string nom2 = FormatString.StylePrenom((string)critmod.GetTable("niveau2")["libelle"]);
                    if (!hnom2.Contains(nom2) && nom2 != "")
                    {
                        hnom2.Add(nom2);
                    }
                    string nom3 = FormatString.StylePrenom((string)critmod.GetTable("niveau3")["libelle"]);
                    if (!hnom3.Contains(nom3) && nom3 != "")
                    {
                        hnom3.Add(nom3);
                    }
                    string nom4 = FormatString.StylePrenom((string)critmod.GetTable("niveau4")["libelle"]);
                    if (!hnom4.Contains(nom4) && nom4 != "")
                    {
                        hnom4.Add(nom4);
                    }

                    if (!(bool)critmod["pm"])
                    {
                        no_critmods.Add((long)critmod["no_critmod"]);
                    }
                }

                _Niveau1 = _FormatHash(hnom1);
                _Niveau2 = _FormatHash(hnom2);
                _Niveau3 = _FormatHash(hnom3);
                _Niveau4 = _FormatHash(hnom4);

                var TailleDico = new Dictionary<int, string>();
                var hliste_magasin = new HashSet<long>();
                foreach (TClassTable article in _DonneeSolde.ListArticle)
                {
                    TClassTable libtaille = article.GetTable("libtaille");

                    if (no_critmods.Contains((long)article["no_critmod"]))
                    {
                        _MinOrdre = 0;
                        if (!TailleDico.ContainsKey(0))
                        {
                            TailleDico.Add(0, LoadPack.Translate("Prix unique"));
                        }
                    }
                    else
                    {
                        int ordre = (int)libtaille["ordre"];
                        if (_MinOrdre > ordre)
                        {
                            _MinOrdre = ordre;
                        }

                        if (!TailleDico.ContainsKey(ordre))
                        {
                            TailleDico.Add(ordre, ((string)libtaille["libelle"]).ToUpper());
                        }
                    }

                    long no_magasin = (long)article["no_magasin"];
                    if (!hliste_magasin.Contains(no_magasin))
                    {
                        hliste_magasin.Add(no_magasin);
                    }
                    // Overwritten for each article, so Pv ends as the reference price of the last
                    // article in the group. Under grouping every article shares it.
                    _Pv = _MetierSolde._PVMag(article);

                    ListMagic.Add(article.GetTable("soldeprix").MagicNumber);
                }

                List<int> TailleOrdre = new List<int>();
                TailleOrdre.AddRange(TailleDico.Keys);
                TailleOrdre.Sort();
                List<string> HListTaille = new List<string>();
                foreach (int t in TailleOrdre)
                {
                    HListTaille.Add(TailleDico[t]);
                }

                _Taille = _Format(HListTaille);

                HashSet<string> TMag = new HashSet<string>();
                List<long> ListMag = new List<long>();
                ListMag.AddRange(hliste_magasin);
                // Stores are sorted by ordermagasin and their labels kept in that order, not
                // alphabetically. The currency symbol ends as the last store's.
                ListMag.Sort((x, y) => Convert.ToInt32(MetierSolde._DicNomMagasins[x].Nom[0]).CompareTo(Convert.ToInt32(MetierSolde._DicNomMagasins[y].Nom[0])));

                foreach (long lm in ListMag)
                {
                    InfoMagasin im = MetierSolde._DicNomMagasins[lm];
                    _Symbole = im.Symbole;
                    string s = RepCommon.ProcedureFormatage.PMagasin(ParamsValues, null, im.Nom);
                    if (!TMag.Contains(s))
                    {
                        TMag.Add(s);
                    }
                }
                _Magasin = _FormatHash(TMag, false);
                // The group always has at least one article, since groups are created only when an
                // article is added, so ListMag[0] exists.
                _OrderMagasin = Convert.ToInt32(MetierSolde._DicNomMagasins[ListMag[0]].Nom[0]);

            }

            /// <summary>
            /// Sorts the labels with default string comparison unless sort is false, then joins
            /// them.
            /// </summary>
            string _FormatHash(HashSet<string> Hash, bool sort = true)
            {
                List<string> HList = new List<string>();
                HList.AddRange(Hash);

                if (sort)
                {
                    HList.Sort();
                }

                return _Format(HList);
            }

            /// <summary>
            /// Joins with ", ". An empty entry still gets its separator, so ["A", "", "B"] gives
            /// "A, , B".
            /// </summary>
            string _Format(List<string> List)
            {
                StringBuilder SB = new StringBuilder();
                bool first = false;
                foreach (string v in List)
                {
                    if (first)
                    {
                        SB.Append(", ");
                    }
                    if (v != "")
                    {
                        SB.Append(v);
                    }
                    first = true;
                }
                return SB.ToString();
            }
        }

        /// <summary>
        /// One GetPrix group: the model, the distinct critmods and the articles in order of
        /// addition.
        /// </summary>
        internal class _DonneeSolde
        {
            public TClassTable Modele;
            public HashSet<TClassTable> HashCritmod = new HashSet<TClassTable>();
            public List<TClassTable> ListArticle = new List<TClassTable>();
        }

        /// <summary>
        /// One batch instruction per period, in period order. With IsFixe, Valeur is a sale price
        /// applied through SetSoldePrixPVSX, otherwise a reduction fraction through SetSoldePrixPX.
        /// With Use false, only empty slots are filled with the full price.
        /// </summary>
        public class InfoCalcul
        {
            private InfoCalcul() { }
            public InfoCalcul(bool Use, bool IsFixe, decimal Valeur)
            {
                this.Use = Use;
                this.IsFixe = IsFixe;
                this.Valeur = Valeur;
            }

            public readonly bool IsFixe;
            public readonly decimal Valeur;
            public readonly bool Use;
        }

        /// <summary>
        /// Builds the list of critmods matching a filter. When a saved plan number is given,
        /// critmods that already have live price rows (quarantaine 0 on both price and store row)
        /// in that plan are excluded, and the filter is appended with AND, else with WHERE.
        /// </summary>
        public class CalCulQueryMassif
        {
            internal string _Query = "";
            internal string _XMLFilter = "";

            public CalCulQueryMassif(Filters.FilterComponent FilterComponent, long? No_SoldeEntete)
            {
                FilterComponent.FilterQuery(SQLQuerySoldeAuto);

                _Query = SQLQuerySoldeAuto;
                _XMLFilter = FilterComponent.XMLFilter;

                string SQLFilter = FilterComponent.SQLFilter;

                if (No_SoldeEntete != null && No_SoldeEntete != 0)
                {
                    _Query += $@" WHERE no_critmod NOT IN(SELECT distinct a.no_critmod FROM soldeprix AS sp LEFT JOIN article AS a ON(a.no_article = sp.no_article) LEFT JOIN soldemagasin AS sm ON(Sm.no_soldemagasin = sp.no_soldemagasin) WHERE sm.no_soldeentete = {No_SoldeEntete.Value} and sp.quarantaine = 0 and sm.quarantaine = 0)";

                    if (SQLFilter != "")
                    {
                        _Query += " AND " + SQLFilter;
                    }
                }
                else
                {
                    if (SQLFilter != "")
                    {
                        _Query += " WHERE " + SQLFilter;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the instructions to every listed critmod in one transaction: each critmod is
        /// loaded, instruction i is applied to period i + 1 on all its price rows, and the result
        /// is queued with BlockSauvegarde. Nothing happens when no instruction has Use set. More
        /// than six instructions throws at period 7. A cancellation rolls back silently, and other
        /// errors roll back and are rethrown.
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, List<long> ListCritmod, List<InfoCalcul> InfoCalculs)
        {
            lock (MutexRead)
            {
                bool Use = false;
                foreach (InfoCalcul IC in InfoCalculs)
                {
                    if (IC.Use)
                    {
                        Use = true; break;
                    }
                }

                if (!Use)
                {
                    return;
                }

                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul des montants"), LoadPack.Translate("Calcule les montants de chaque référence sélectionnée"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données du plan dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));

                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, ListCritmod.Count);

                BeginTransation(ContexteMetier, true, true);
                try
                {

                    foreach (long CritMod in ListCritmod)
                    {
                        LoadCritMod(ContexteMetier, CritMod);

                        for (int i = 0; i < InfoCalculs.Count; i++)
                        {
                            InfoCalcul IC = InfoCalculs[i];
                            if (IC.IsFixe)
                            {
                                // Only the last instruction cascades into later periods, so
                                // explicit earlier periods are not overwritten by the cascade.
                                SetSoldePrixPVSX(_GetAllSolde(), i + 1, IC.Valeur, (i + 1 == InfoCalculs.Count), IC.Use);

                            }
                            else
                            {
                                SetSoldePrixPX(_GetAllSolde(), i + 1, IC.Valeur, (i + 1 == InfoCalculs.Count), IC.Use);
                            }
                        }

                        BlockSauvegarde();
                    }

                    try
                    {
                        Commit();
                    }
                    catch (CancelException)
                    {
                        RollBack();
                    }
                    catch
                    {
                        RollBack();
                        throw;
                    }
                }
                catch (CancelException)
                {
                    RollBack();
                }
                catch
                {
                    RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the filter query, checking for cancellation on each row, and prices the critmods
        /// found. The event is raised with the filter XML even when none matched.
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, CalCulQueryMassif CalCulQueryMassif, List<InfoCalcul> InfoCalculs)
        {
            List<long> listcritmod = new List<long>();
            SQLDirectReader Reader = new SQLDirectReader(ContexteMetier.Pool, CalCulQueryMassif._Query);
            Reader.DatasTraitment += delegate (SQLDirectReader Sender, SQLReaderResult data)
            {
                while (data.DataReader.Read())
                {
                    Sender.CancelCheck();
                    listcritmod.Add(data.DataReader.GetInt64(0));
                }
            };
            Reader.Execute(ContexteMetier.ProgressTraitment);
            if (listcritmod.Count > 0)
            {
                Sauvegarde(ContexteMetier, listcritmod, InfoCalculs);
            }
            if (EvSauvegardeParFiltre != null)
            {
                EvSauvegardeParFiltre(this, new FiltreEventArg(CalCulQueryMassif._XMLFilter));
            }
        }

        /// <summary>
        /// Extends an existing plan to stores newly added or reactivated (a new row, or quarantaine
        /// 1). With no such store it performs a plain save. Otherwise, for every critmod already
        /// priced in this plan that has articles in those stores, each article of a new store takes
        /// the prices of an article at the same PV in a store already priced.
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, List<long> ListCritModErr)
        {
            lock (MutexRead)
            {
                HashSet<long> HSErr = new HashSet<long>();
                List<long> NoMagasins = new List<long>();

                foreach (InfoMagasin IM in _DicNomMagasins.Values)
                {
                    if (IM.ActifPlan)
                    {
                        if (IM.SoldeMagasin.IsCreation || (int)(IM.SoldeMagasin["quarantaine"]) == 1)
                        {
                            NoMagasins.Add((long)IM.SoldeMagasin["no_magasin"]);
                        }
                    }

                }

                if (NoMagasins.Count == 0)
                {
                    Sauvegarde(ContexteMetier, true);
                    return;
                }

                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Recherche...."), LoadPack.Translate("Recherche des références ajoutées"), false));
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);

                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul des montants"), LoadPack.Translate("Calcule les montants pour chaque magasins ajoutés"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données du plan dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));

                List<long> ListCritmod = new List<long>();
                StringBuilder SB = new StringBuilder();
                SB.Append("SELECT distinct a.no_critmod ");
                SB.Append("FROM article AS a ");
                SB.AppendFormat("WHERE a.no_magasin In({0}) ", StringSQL.GenerationIN(NoMagasins));
                SB.Append("AND a.no_critmod IN(");
                SB.Append("SELECT distinct a.no_critmod ");
                SB.Append("FROM soldeprix AS sp ");
                SB.Append("LEFT JOIN soldemagasin AS sm ON(sm.no_soldemagasin = sp.no_soldemagasin) ");
                SB.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                SB.AppendFormat("WHERE sm.no_soldeentete = {0} ", GetSoldeEnteteNoSoldeEntete());
                SB.Append(")");

                SQLDirectReader Req = new SQLDirectReader(ContexteMetier.Pool, SB.ToString());
                Req.DatasTraitment += delegate (SQLDirectReader sender, SQLReaderResult data)
                {
                    while (data.DataReader.Read())
                    {
                        sender.CancelCheck();
                        ListCritmod.Add(data.DataReader.GetInt64(0));
                    }
                };
                Req.Execute(ContexteMetier.ProgressTraitment);

                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, ListCritmod.Count);

                BeginTransation(ContexteMetier, true, true);
                try
                {
                    foreach (long CritMod in ListCritmod)
                    {
                        LoadCritMod(ContexteMetier, CritMod);

                        Dictionary<decimal, _DonneeSolde> DicoDonneeSolde = new Dictionary<decimal, _DonneeSolde>();

                        foreach (TClassTable CritMod2 in _ModeleEnCours.GetTables("critmod"))
                        {
                            foreach (TClassTable Article in CritMod2.GetTables("article"))
                            {
                                _DonneeSolde DonneeSolde = null;

                                // Groups the critmod's articles by reference price, so prices are
                                // copied only between articles whose PV is the same.
                                decimal pv = _PVMag(Article);
                                TClassTable sp = Article.GetTable("soldeprix");

                                if (DicoDonneeSolde.ContainsKey(pv))
                                {
                                    DonneeSolde = DicoDonneeSolde[pv];
                                }
                                else
                                {
                                    DonneeSolde = new _DonneeSolde();
                                    DicoDonneeSolde.Add(pv, DonneeSolde);
                                }
                                DonneeSolde.Modele = _ModeleEnCours;
                                if (!DonneeSolde.HashCritmod.Contains(CritMod2))
                                {
                                    DonneeSolde.HashCritmod.Add(CritMod2);
                                }
                                DonneeSolde.ListArticle.Add(Article);
                            }
                        }

                        foreach (_DonneeSolde DS in DicoDonneeSolde.Values)
                        {
                            bool err = false;
                            object[] pvNew = new object[6];
                            object[] pNew = new object[6];


                            List<TClassTable> ListNew = new List<TClassTable>();
                            foreach (TClassTable TC in DS.ListArticle)
                            {
                                bool Contient = false;
                                foreach (long NoMag in NoMagasins)
                                {
                                    if ((long)TC["no_magasin"] == NoMag)
                                    {
                                        // A new-store article without pvs1 marks the group as in
                                        // error, in case no source can be found for it.
                                        if (TC.GetTable("soldeprix")["pvs1"] == null)
                                        {
                                            err = true;
                                        }
                                        Contient = true;
                                        ListNew.Add(TC);
                                        break;
                                    }
                                }

                                // Only the first article of an already priced store with pvs1 set
                                // is used as the source. All six sale prices and reductions are
                                // taken from it.
                                if (!Contient && pvNew[0] == null)
                                {
                                    TClassTable sp = TC.GetTable("soldeprix");

                                    if (sp["pvs1"] != null)
                                    {
                                        for (int i = 0; i < 6; i++)
                                        {
                                            pvNew[i] = sp[$"pvs{i + 1}"];
                                        }

                                        for (int i = 0; i < 6; i++)
                                        {
                                            pNew[i] = sp[$"p{i + 1}"];
                                        }
                                    }
                                }
                            }

                            // With no source, the critmod is reported once in ListCritModErr, and
                            // only when a new-store article lacked prices. The new articles are
                            // then left untouched.
                            if (pvNew[0] == null)
                            {
                                if (!HSErr.Contains(CritMod) && err)
                                {
                                    HSErr.Add(CritMod);
                                    ListCritModErr.Add(CritMod);
                                }
                            }
                            else
                            {
                                // Every new-store article of the group receives the copied values
                                // as is, with no rounding and no recalculation. PV 50 priced at 40
                                // with p1 0.2 in store A gives the same pair in store B.
                                foreach (TClassTable TC in ListNew)
                                {
                                    TClassTable sp = TC.GetTable("soldeprix");

                                    for (int i = 0; i < 6; i++)
                                    {
                                        sp[$"pvs{i + 1}"] = pvNew[i];
                                    }

                                    for (int i = 0; i < 6; i++)
                                    {
                                        sp[$"p{i + 1}"] = pNew[i];
                                    }
                                }
                            }
                        }


                        BlockSauvegarde();
                    }

                    try
                    {
                        Commit();
                    }
                    catch (CancelException)
                    {
                        RollBack();
                    }
                    catch
                    {
                        RollBack();
                        throw;
                    }
                }
                catch (CancelException)
                {
                    RollBack();
                }
                catch
                {
                    RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the plan in one transaction, children first: price rows, then store rows in
        /// batches of 100, then the header. On any error it rolls back and rethrows. It returns
        /// without doing anything when IsDeleteMasseSQL refuses.
        /// </summary>
        public static void MasseDelete(ContexteMetier ContexteMetier, Int64 no)
        {
            if (!CMetier.IsDeleteMasseSQL(ContexteMetier, "soldeentete", no)) { return; }
            ContexteMetier.Transaction(true);

            try
            {
                DeleteMasseSQL(ContexteMetier, $"SELECT no_soldeprix  FROM soldeprix LEFT JOIN soldemagasin using (no_soldemagasin) WHERE no_soldeentete = {no}", "soldeprix", 100);
                DeleteMasseSQL(ContexteMetier, $"SELECT no_soldemagasin  FROM soldemagasin  WHERE no_soldeentete = {no}", "soldemagasin", 100);
                DeleteMasseSQL(ContexteMetier, "soldeentete", no);

                ContexteMetier.Commit();
            }
            catch (Exception e)
            {
                ContexteMetier.RollBack();

                throw e;
            }
        }

        /// <summary>
        /// Unlike SetSoldeEnteteTypeArrondi, the header's typearrondi is written immediately.
        /// </summary>
        public void SetArrondi(Arrondi Arrondi)
        {
            _Arrondi = Arrondi;
            _SoldeEntete["typearrondi"] = _Arrondi.ToXml();
        }

        public bool IsMagasinSolde(string no_magasinsolde)
        {
            return IsMagasinSolde(Convert.ToInt64(no_magasinsolde));
        }

        /// <summary>
        /// True only when an active store has a saved row with quarantaine 0 whose no_soldemagasin
        /// equals the argument. GetMetier relies on this to keep a cached instance.
        /// </summary>
        public bool IsMagasinSolde(long no_magasinsolde)
        {
            foreach (var bl in _DicNomMagasins.Values)
            {
                if (bl.ActifPlan && bl.SoldeMagasin.IsCreation == false && (int)(bl.SoldeMagasin["quarantaine"]) == 0)
                {
                    if ((long?)bl.SoldeMagasin["no_soldemagasin"] == no_magasinsolde)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Carries the filter XML of a filter-based batch to EvSauvegardeParFiltre listeners.
        /// </summary>
        public class FiltreEventArg : EventArgs
        {
            public readonly string XMLFilter = "";

            public FiltreEventArg(string XMLFilter)
            {
                this.XMLFilter = XMLFilter;
            }
        }
    }
}
