/*
 * Turns requested receipt quantities into stock receptions drawn against open purchase orders.
 * Callers first choose order headers with AddEntCde and record wanted quantities with Add or
 * AddPaMonnaies. These are grouped by store, then No_CritMod, then No_LibTaille, in _ListMaj. The
 * SetAll* options are also set before Sauvegarde runs. Sauvegarde walks that tree and queries
 * matching order detail lines in widening passes. CalCommande hands out each quantity to one
 * MetierEntrer per order header, kept in _DicReception, and any leftover goes to a reception
 * already touched or to a default one. After saving, GetNoEntetes and Cloture work on the same
 * cached receptions.
 */
using System.Collections.Generic;
using System;
using RepGestionBase;
using RepCommon;
using logger;
using TemplateObjet.API;
using RepGestionSQL;
using LoadResources;
using norteRo.Metier.BaseSetup;

namespace norteRo.Metier.Mouvement
{
    public class MetierRecCde
    {
        /// <summary>
        /// Store forced onto every reception header created in CalCommande when non-null and
        /// non-zero. It is also required, along with no_fournisseur, before the default reception
        /// under key 0 can be built.
        /// </summary>
        private long? _No_Magasin = null;
        /// <summary>
        /// Collection given to receptions created later. It is set by both SetDefautNoCollection
        /// and SetAllNoCollection; when null, a value taken from the query row or from user
        /// parameters is used instead.
        /// </summary>
        private long? _DefautCollection = null;
        private long? _No_Collection = null;
        private decimal _Frais = 0;
        private MetierMonnaiesParites _MetierMonnaiesParites;
        /// <summary>
        /// Builds a WHERE fragment that uses alias e for entcde and l for ligcde, and always
        /// excludes cancelled headers. Option 0 filters on a multi-order id or else on one header.
        /// Option 1 does the same, then appends an optional store and a code_ligne range. Option 2
        /// filters on order line numbers. An unknown option, or option 0 or 2 with its inputs null,
        /// returns "". Example: option 1, No_EntCde 5, ligdeb 10 gives "e.annulation = false and
        /// e.no_entcde = '5' AND l.code_ligne &gt;= '10'".
        /// </summary>
        public static string ReceptionAutoWhere(int option, long? EntMultiCde = null, long? No_EntCde = null, List<long> noLigcdes = null, long? no_magasincde = null, long? ligdeb = null, long? ligfin = null)
        {
            string wheresql = "";
            switch (option)
            {
                case 0:
                    {
                        // When both ids are given, EntMultiCde wins and No_EntCde is ignored.
                        if (EntMultiCde != null)
                        {
                            wheresql = string.Format("e.annulation = false and e.entmulti = '{0}'", EntMultiCde.Value);
                        }
                        else if (No_EntCde != null)
                        {
                            wheresql = string.Format("e.annulation = false and e.no_entcde = '{0}'", No_EntCde.Value);
                        }
                    }
                    break;
                case 1:
                    {
                        if (EntMultiCde != null)
                        {
                            wheresql = string.Format("e.annulation = false and e.entmulti = '{0}'", EntMultiCde.Value);
                        }
                        else if (No_EntCde != null)
                        {
                            wheresql = string.Format("e.annulation = false and e.no_entcde = '{0}'", No_EntCde.Value);
                        }
                        // These three filters are appended with a leading " AND", so they are
                        // joined onto whichever header filter was chosen above.
                        if (no_magasincde != null)
                        {
                            wheresql += string.Format(" AND e.no_magasin = '{0}'", no_magasincde);
                        }
                        if (ligdeb != null)
                        {
                            wheresql += string.Format(" AND l.code_ligne >= '{0}'", ligdeb);
                        }
                        if (ligfin != null)
                        {
                            wheresql += string.Format(" AND l.code_ligne <= '{0}'", ligfin);
                        }
                        break;
                    }
                case 2:
                    {
                        if (noLigcdes != null)
                        {
                            wheresql = string.Format("e.annulation = false and l.no_ligcde IN({0})", StringSQL.GenerationIN(noLigcdes));
                        }
                    }
                    break;
            }
            return wheresql;
        }

        /// <summary>
        /// One requested receipt for a store, model criterion and size. Qte is the total asked for
        /// and UseQTE the amount already placed on reception details. Every allocation step works
        /// only on the remainder Qte - UseQTE and stops once it reaches zero. The fields ending in
        /// 2 hold second-currency prices filled by AddPaMonnaies.
        /// </summary>
        class infodetail
        {
            public int Qte = 0;
            public int UseQTE = 0;
            public long? No_Magasin = null;

            public decimal? PCF = null;
            public decimal? PA = null;
            public decimal? PVTTC = null;
            public decimal? PVHT = null;

            public long? No_Monnaie = null;
            public decimal? PCF2 = null;
            public decimal? PA2 = null;
            public decimal? PVTTC2 = null;
            public decimal? PVHT2 = null;
        }

        /// <summary>
        /// Three-level request tree: store, then No_CritMod, then No_LibTaille. The outer key is
        /// nullable, but Add and AddPaMonnaies always turn a null store into 0 before using it.
        /// </summary>
        private Dictionary<long?, Dictionary<long, Dictionary<long, infodetail>>> _ListMaj = new Dictionary<long?, Dictionary<long, Dictionary<long, infodetail>>>();
        /// <summary>
        /// Receptions keyed by order header number, with key 0 kept for the default reception that
        /// has no order. The dictionary lives as long as the instance, so repeated Sauvegarde calls
        /// reuse and extend the same receptions.
        /// </summary>
        private Dictionary<long, MetierEntrer> _DicReception = new Dictionary<long, MetierEntrer>();
        internal Dictionary<long, MetierEntrer> DicReception { get { return this._DicReception; } }
        /// <summary>
        /// Distinct order header numbers; every order query in Sauvegarde restricts itself to these
        /// through an IN list.
        /// </summary>
        private List<long> _ListNoEntCde = new List<long>();
        private TypeMvt _TypeMvt = TypeMvt.Commande;
        private decimal _CoefPa = 1;
        private DateTime _DateEnt = DateTime.Now;
        private string _Libelle = "";
        private string _Memo = "";
        private string _Tag = "";
        private string _TagMeta = "";

        public MetierRecCde() { }

        /// <summary>
        /// Ignores a null number and does not add a header twice.
        /// </summary>
        public void AddEntCde(ContexteMetier ContexteMetier, long? No_EntCde)
        {
            if (No_EntCde == null) return;
            if (!this._ListNoEntCde.Contains(No_EntCde.Value))
            {
                this._ListNoEntCde.Add(No_EntCde.Value);
            }
        }
        /// <summary>
        /// The list itself must not be null, since the foreach would throw; duplicates, including
        /// ones already stored, are skipped.
        /// </summary>
        public void AddEntCde(ContexteMetier ContexteMetier, List<long> No_EntCdes)
        {
            foreach (long No_EntCde in No_EntCdes)
            {
                if (!this._ListNoEntCde.Contains(No_EntCde))
                {
                    this._ListNoEntCde.Add(No_EntCde);
                }
            }
        }
        /// <summary>
        /// Adds every order header whose tag column equals Tag. Single quotes are doubled so the
        /// value stays inside the SQL literal. A null or empty Tag adds nothing.
        /// </summary>
        public void AddEntCde(ContexteMetier ContexteMetier, string Tag)
        {
            if (Tag != null && Tag != "")
            {
                this.AddEntCde(ContexteMetier, ContexteMetier.SqlList<long>(string.Format("SELECT no_entcde FROM entcde WHERE tag = '{0}'", Tag.Replace("'", "''"))));
            }
        }
        /// <summary>
        /// Adds to the request for one store, model criterion and size, creating the branches of
        /// the tree as needed. Quantities add up, while each price replaces the stored one only
        /// when it is non-null. Example: Add(7,3,2) then Add(7,3,5,null,10m) leaves Qte 7 and PCF
        /// 10 under store 0.
        /// </summary>
        public void Add(long No_CritMod, long No_LibTaille, Int32 Qte, long? No_Magasin = null, decimal? PCF = null, decimal? PA = null, decimal? PVTTC = null, decimal? PVHT = null)
        {
            if (No_Magasin == null) No_Magasin = 0;
            if (!this._ListMaj.ContainsKey(No_Magasin))
            {
                this._ListMaj.Add(No_Magasin, new Dictionary<long, Dictionary<long, infodetail>>());
            }
            if (!this._ListMaj[No_Magasin].ContainsKey(No_CritMod))
            {
                this._ListMaj[No_Magasin].Add(No_CritMod, new Dictionary<long, infodetail>());
            }
            if (!this._ListMaj[No_Magasin][No_CritMod].ContainsKey(No_LibTaille))
            {
                this._ListMaj[No_Magasin][No_CritMod].Add(No_LibTaille, new infodetail());
                // The store is copied onto the entry because the first query in Sauvegarde filters
                // headers on it. Store 0 therefore only matches headers whose no_magasin is 0 in
                // that pass.
                this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].No_Magasin = No_Magasin;
            }
            if (PCF != null)
            {
                this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PCF = PCF;
            }
            if (PA != null)
            {
                this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PA = PA;
            }
            if (PVTTC != null)
            {
                this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PVTTC = PVTTC;
            }
            if (PVHT != null)
            {
                this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PVHT = PVHT;
            }
            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].Qte += Qte;
        }

        /// <summary>
        /// Sets the second-currency prices and currency of a request without changing its quantity.
        /// Unlike Add, every price is overwritten, even with null. A new entry created here starts
        /// at Qte 0 and so receives nothing unless Add is also called for it.
        /// </summary>
        public void AddPaMonnaies(long No_CritMod, long No_LibTaille, long No_Monnaie, long? No_Magasin = null, decimal? PCF = null, decimal? PA = null, decimal? PVTTC = null, decimal? PVHT = null)
        {
            if (No_Magasin == null) No_Magasin = 0;
            if (!this._ListMaj.ContainsKey(No_Magasin))
            {
                this._ListMaj.Add(No_Magasin, new Dictionary<long, Dictionary<long, infodetail>>());
            }
            if (!this._ListMaj[No_Magasin].ContainsKey(No_CritMod))
            {
                this._ListMaj[No_Magasin].Add(No_CritMod, new Dictionary<long, infodetail>());
            }
            if (!this._ListMaj[No_Magasin][No_CritMod].ContainsKey(No_LibTaille))
            {
                this._ListMaj[No_Magasin][No_CritMod].Add(No_LibTaille, new infodetail());
            }

            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].No_Monnaie = No_Monnaie;
            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].No_Magasin = No_Magasin;
            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PCF2 = PCF;
            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PA2 = PA;
            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PVTTC2 = PVTTC;
            this._ListMaj[No_Magasin][No_CritMod][No_LibTaille].PVHT2 = PVHT;
        }

        /// <summary>
        /// Concatenates the header numbers of every cached reception in dictionary order, without
        /// removing duplicates.
        /// </summary>
        public List<long> GetNoEntetes()
        {
            List<long> Nos = new List<long>();
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                Nos.AddRange(me.GetNoEntetes());
            }
            return Nos;
        }
        /// <summary>
        /// Closes every cached reception with both flags false. Non-empty messages are joined with
        /// newlines, and "" is returned when none of them has a message.
        /// </summary>
        public string Cloture(ContexteMetier contexteMetier)
        {
            string retour = "";
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                string tmp = me.Cloture(contexteMetier, false, false);
                if (tmp != null && tmp != "")
                {
                    if (retour.Length > 0)
                    {
                        retour += "\n" + tmp;
                    }
                    else
                    {
                        retour = tmp;
                    }
                }
            }
            return retour;
        }
        /// <summary>
        /// Like the other SetAll* methods, stores the value for receptions created later and also
        /// pushes it to every reception already cached.
        /// </summary>
        public void SetAllFlagType(TypeMvt lBD)
        {
            this._TypeMvt = lBD;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllFlagType(lBD);
            }
        }
        /// <summary>
        /// Only stored; receptions already created keep their store, because it is read only when a
        /// header is created.
        /// </summary>
        public void SetMagasinReception(long? No_Magasin)
        {
            this._No_Magasin = No_Magasin;
        }
        public void SetAllCoefPa(decimal CoefPa)
        {
            this._CoefPa = CoefPa;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllCoefPa(this._CoefPa);
            }
        }
        public void SetAllDateEnt(DateTime DateEnt)
        {
            this._DateEnt = DateEnt;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllDateEnt(this._DateEnt);
            }
        }
        /// <summary>
        /// Changes only the default for future receptions. SetAllNoCollection also rewrites the
        /// receptions already cached.
        /// </summary>
        public void SetDefautNoCollection(long No_Collection)
        {
            this._DefautCollection = No_Collection;
        }
        public void SetAllNoCollection(long No_Collection)
        {
            this._DefautCollection = No_Collection;
            this._No_Collection = No_Collection;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllNoCollection(this._No_Collection.Value);
            }
        }
        public void SetAllFrais(decimal Frais)
        {
            this._Frais = Frais;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllFrais(this._Frais);
            }
        }
        public void SetAllLibelle(string Libelle)
        {
            this._Libelle = Libelle;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllLibelle(this._Libelle);
            }
        }
        public void SetAllMemo(string memo)
        {
            this._Memo = memo;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllMemo(this._Memo);
            }
        }
        public void SetAllTag(string Tag)
        {
            this._Tag = Tag;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllTag(this._Tag);
            }
        }
        public void SetAllTagMeta(string TagMeta)
        {
            this._TagMeta = TagMeta;
            foreach (MetierEntrer me in this._DicReception.Values)
            {
                me.SetAllTagMeta(this._TagMeta);
            }
        }


        public void SetDoubleMonnaie(MetierMonnaiesParites MetierMonnaiesParites)
        {
            this._MetierMonnaiesParites = MetierMonnaiesParites;
        }
        /// <summary>
        /// Allocates every request in _ListMaj to order detail lines and saves the resulting
        /// receptions. dicqteCde maps No_DetCde to the quantity already taken in this run, so two
        /// requests cannot use up the same open order quantity twice. A caller may pass its own
        /// dictionary to carry those totals across calls. For each model criterion, the receptions
        /// it touched are saved once, and each reception saved anywhere is saved again at the end.
        /// </summary>
        public void Sauvegarde(ContexteMetier contexteMetier, Dictionary<long, Int32> dicqteCde = null)
        {
            if (dicqteCde == null) dicqteCde = new Dictionary<long, int>();
            List<MetierEntrer> save = new List<MetierEntrer>();
            // maj stays 2 unless some selected header has maj below 2. cptcde counts the selected
            // headers found.
            int maj = 2;
            int cptcde = 0;
            List<long[]> entcdemaj = new List<long[]>();
            contexteMetier.SQLReader(string.Format(@"SELECT e.maj, no_entcde, no_magasin
                                   FROM entcde as e                                    
                                   WHERE no_entcde IN({0}) ", StringSQL.GenerationIN(this._ListNoEntCde)),
                new Action<SQLReaderResult>((data) =>
                {
                    if (data.DataReader.GetInt32(0) < 2)
                    {
                        maj = 0;
                        // Keeps the header number and its store, so the forced update can be sent
                        // to that store through the replicator.
                        entcdemaj.Add(new long[] { data.DataReader.GetInt64(1), data.DataReader.GetInt64(2) });
                    }
                    cptcde++;
                }));
            if (maj == 0)
            {
                contexteMetier.Logs.Warning("Tous les bons de commande ne sont pas clôturés");
                contexteMetier.Logs.Warning("Le programme force la clôture des bons de commande");
                // Each header that is not yet closed gets maj set to 2 through a replicated
                // update; this runs before any reception is built.
                foreach (var item in entcdemaj)
                {
                    contexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic("entcde", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("maj", 2) }, item[0]), Constantes.RepPriorities.Standard, Constantes.JobTypes.Saisie, new string[] { item[1].ToString() });
                }
            }
            if (cptcde == 0)
            {
                // Allocation still goes on without orders; only the default reception or nothing
                // can then receive the quantities.
                contexteMetier.Logs.Warning("Aucune commande de trouvée");
            }
            foreach (var magKV in this._ListMaj)
            {
                foreach (var critKV in magKV.Value)
                {
                    // Receptions touched for this model criterion across all its sizes; the list
                    // starts empty for each criterion.
                    List<MetierEntrer> listm = new List<MetierEntrer>();
                    foreach (var tailKV in critKV.Value)
                    {
                        // A separate connection for each size runs up to six successive passes.
                        // Each pass runs only while part of the quantity is still unplaced, and
                        // CalCommande also returns early once the request is met.
                        using (ContexteMetier In = contexteMetier.GetNewConnexion())
                        {
                            // Pass 1: open detail lines (ordered minus delivered minus cancelled
                            // above zero) for this criterion and size, on headers of the requested
                            // store, earliest delivery date first.
                            In.SQLReader(string.Format(@"SELECT e.no_magasin, e.no_entcde, d.no_detcde, d.qt_cde - d.qt_liv - d.qt_ann, d.pa_hc, d.pa, d.pv, d.pvht, l.no_ligcde, e.no_fournisseur, a.no_libtaille, e.no_collection, no_double_monnaie, multi, parite, d.pa_hc2, d.pa2, d.pv2, d.pvht2
                                   FROM entcde as e 
                                   LEFT JOIN ligcde as l USING(no_entcde)
                                   LEFT JOIN detcde as d USING(no_ligcde)
                                   LEFT JOIN article as a USING(no_article)
                                   WHERE no_entcde IN({0}) and l.no_critmod = {1} and a.no_libtaille = {2} AND (d.qt_cde - d.qt_liv - d.qt_ann > 0) and e.no_magasin = {3}
                                   ORDER BY date_liv asc", StringSQL.GenerationIN(this._ListNoEntCde), critKV.Key, tailKV.Key, tailKV.Value.No_Magasin), new Action<SQLReaderResult>((data) =>
                                   {
                                       CalCommande(contexteMetier, tailKV, critKV, magKV, listm, data, dicqteCde);
                                   }));

                            if (tailKV.Value.Qte - tailKV.Value.UseQTE > 0)
                            {
                                // Pass 2: the same open detail lines on any selected header,
                                // whatever its store.
                                In.SQLReader(string.Format(@"SELECT e.no_magasin, e.no_entcde, d.no_detcde, d.qt_cde - d.qt_liv - d.qt_ann, d.pa_hc, d.pa, d.pv, d.pvht, l.no_ligcde, e.no_fournisseur, a.no_libtaille, e.no_collection, no_double_monnaie, multi, parite, d.pa_hc2, d.pa2, d.pv2, d.pvht2
                                   FROM entcde as e 
                                   LEFT JOIN ligcde as l USING(no_entcde)
                                   LEFT JOIN detcde as d USING(no_ligcde)
                                   LEFT JOIN article as a USING(no_article)
                                   WHERE no_entcde IN({0}) and l.no_critmod = {1} and a.no_libtaille = {2} AND (d.qt_cde - d.qt_liv - d.qt_ann > 0)
                                   ORDER BY date_liv asc", StringSQL.GenerationIN(this._ListNoEntCde), critKV.Key, tailKV.Key), new Action<SQLReaderResult>((data) =>
                                   {
                                       CalCommande(contexteMetier, tailKV, critKV, magKV, listm, data, dicqteCde);
                                   }));
                            }
                            if (tailKV.Value.Qte - tailKV.Value.UseQTE > 0)
                            {
                                // Pass 3: any detail line of this criterion and size, even if
                                // fully delivered. The quantity column is null and dicqteCde is
                                // not passed, so nothing caps the amount. Example: 4 still wanted
                                // and all lines delivered puts all 4 on the first row.
                                In.SQLReader(string.Format(@"SELECT e.no_magasin, e.no_entcde, d.no_detcde, null, d.pa_hc, d.pa, d.pv, d.pvht, l.no_ligcde, e.no_fournisseur, a.no_libtaille, e.no_collection, no_double_monnaie, multi, parite, d.pa_hc2, d.pa2, d.pv2, d.pvht2
                                   FROM entcde as e 
                                   LEFT JOIN ligcde as l USING(no_entcde)
                                   LEFT JOIN detcde as d USING(no_ligcde)
                                   LEFT JOIN article as a USING(no_article)
                                   WHERE no_entcde IN({0}) and l.no_critmod = {1} and a.no_libtaille = {2}
                                   ORDER BY date_liv asc", StringSQL.GenerationIN(this._ListNoEntCde), critKV.Key, tailKV.Key), new Action<SQLReaderResult>((data) =>
                                   {
                                       CalCommande(contexteMetier, tailKV, critKV, magKV, listm, data, null);
                                   }));
                            }
                            if (tailKV.Value.Qte - tailKV.Value.UseQTE > 0)
                            {
                                // Pass 4: order lines of this criterion with no detail or size
                                // columns and zero second-currency prices. CalCommande then adds a
                                // fresh detail on the order line, using the request's prices if it
                                // has any.
                                In.SQLReader(string.Format(@"SELECT e.no_magasin, e.no_entcde, null, null, null, null, null, null, l.no_ligcde, e.no_fournisseur, null, e.no_collection, no_double_monnaie, multi, parite, 0 as pa_hc2, 0 as pa2, 0 as pv2, 0 as pvht2
                                   FROM entcde as e 
                                   LEFT JOIN ligcde as l USING(no_entcde)                                  
                                   WHERE no_entcde IN({0}) and l.no_critmod = {1}
                                   ORDER BY date_liv asc", StringSQL.GenerationIN(this._ListNoEntCde), critKV.Key, tailKV.Key), new Action<SQLReaderResult>((data) =>
                                   {
                                       CalCommande(contexteMetier, tailKV, critKV, magKV, listm, data, null);
                                   }));
                            }

                            if (tailKV.Value.Qte - tailKV.Value.UseQTE > 0)
                            {
                                // Pass 5: no order line at all. The criterion is reached through
                                // the header supplier's brands, and prices come from the article
                                // of the header's store and this size; No_LigCde stays null.
                                In.SQLReader(string.Format(@"SELECT e.no_magasin, e.no_entcde, null, null, a.pa_hc, a.pa, a.pva, a.pvaht, null, e.no_fournisseur, null, e.no_collection, no_double_monnaie, multi, parite, 0 as pa_hc2, 0 as pa2, 0 as pv2, 0 as pvht2
                                   FROM entcde as e 
                                   LEFT JOIN lienfourmarque as f USING(no_fournisseur)
                                   LEFT JOIN modele as m USING(no_marque)
                                   LEFT JOIN critmod as c USING(no_modele)
                                   LEFT JOIN article as a on(c.no_critmod = a.no_critmod and a.no_magasin = e.no_magasin and a.no_libtaille = {2})
                                   WHERE no_entcde IN({0}) and c.no_critmod = {1}
                                   ORDER BY e.date_ent asc", StringSQL.GenerationIN(this._ListNoEntCde), critKV.Key, tailKV.Key), new Action<SQLReaderResult>((data) =>
                                   {
                                       CalCommande(contexteMetier, tailKV, critKV, magKV, listm, data, null);
                                   }));
                            }

                            // Still unplaced with orders present: one warning per matching model
                            // row. Quarantine 0 gives the supplier-mismatch message and any other
                            // value the quarantine message. The quantity stays unplaced unless the
                            // steps below pick it up.
                            if (tailKV.Value.Qte - tailKV.Value.UseQTE > 0 && cptcde > 0)
                            {
                                In.SQLReader(string.Format(@"SELECT code_modele, n1.libelle as niv1, n2.libelle as niv2, n3.libelle as niv3, n4.libelle as niv4, lt.libelle as taille, c.quarantaine
                                   FROM modele as m 
                                   LEFT JOIN critmod as c USING(no_modele)
                                   LEFT JOIN niveau1 as n1 USING(no_niveau1)
                                   LEFT JOIN niveau2 as n2 USING(no_niveau2)
                                   LEFT JOIN niveau3 as n3 USING(no_niveau3)
                                   LEFT JOIN niveau4 as n4 USING(no_niveau4)
                                   LEFT JOIN libtaille as lt ON(lt.no_libtaille = {2})
                                   WHERE c.no_critmod = {1}
                                   ", StringSQL.GenerationIN(this._ListNoEntCde), critKV.Key, tailKV.Key), new Action<SQLReaderResult>((data) =>
                                {
                                    if (data.DataReader.GetInt32(data.DataReader.GetOrdinal("quarantaine")) == 0)
                                    {
                                        contexteMetier.Logs.Warning(LoadPack.StringFormat("Le modèle [{0} {1} {2}] ne peut être réceptionné dans l'une des commandes sélectionnées car les fournisseurs ne sont pas compatibles",
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(),
                                            FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
                                    }
                                    else
                                    {
                                        contexteMetier.Logs.Warning(LoadPack.StringFormat("Le modèle [{0} {1} {2}] ne peut être réceptionné, car il est en quarantaine",
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(),
                                            FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))),
                                            data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
                                    }
                                }));
                            }
                        }
                    }

                    // Nothing matched this criterion, yet a store and a default supplier are set.
                    // A reception of type Avoir with a header for no order is created once under
                    // key 0 and reused for the following criteria.
                    if (listm.Count == 0 && this._No_Magasin != null && this.no_fournisseur != null)
                    {
                        if (!this._DicReception.ContainsKey(0))
                        {
                            MetierEntrer me = null;
                            me = MetierEntrer.CreateReception(contexteMetier);

                            me.SetAllNoFournisseur(this.no_fournisseur);
                            me.SetAllDateEnt(this._DateEnt);
                            me.SetAllCoefPa(this._CoefPa);

                            me.SetAllFlagType(TypeMvt.Avoir);

                            if (this._DefautCollection == null)
                            {
                                // Without a default collection, the user parameters' default
                                // collection is converted to a number and used.
                                me.SetAllNoCollection(Convert.ToInt64(contexteMetier.UserParams.LocalComportement.CollectionDefaut));
                            }
                            else
                            {
                                me.SetAllNoCollection(this._DefautCollection.Value);
                            }
                            me.SetAllFrais(this._Frais);
                            me.SetAllTag(this._Tag);
                            me.SetAllTagMeta(this._TagMeta);
                            me.SetAllLibelle(this._Libelle);
                            me.SetAllMemo(this._Memo);
                            me.SetAllFlagMaj(OpMaj._Initial);
                            me.AddEntete(this._No_Magasin.Value, null);
                            this._DicReception.Add(0, me);
                        }
                        if (!listm.Contains(this._DicReception[0]))
                        {
                            listm.Add(this._DicReception[0]);
                        }
                    }

                    // Sizes still not fully placed are forced onto one of the touched receptions,
                    // so none of the requested quantity is lost once some reception exists.
                    if (listm.Count > 0)
                    {
                        foreach (var tailKV in critKV.Value)
                        {
                            using (contexteMetier.GetNewConnexion())
                            {
                                if (tailKV.Value.Qte - tailKV.Value.UseQTE > 0)
                                {
                                    // The last reception added is the default choice. When the
                                    // request names a store other than 0, the last reception whose
                                    // header store matches it is used instead.
                                    MetierEntrer me = listm[listm.Count - 1];
                                    if (magKV.Key != null && magKV.Key != 0)
                                    {
                                        for (var i = listm.Count - 1; i >= 0; i--)
                                        {
                                            MetierEntrer me2 = listm[i];
                                            if (me2.GetOneNoMagasin() == magKV.Key)
                                            {
                                                me = me2;
                                                break;
                                            }
                                        }
                                    }
                                    // Asks the reception for its line list for this criterion with
                                    // no order line given; the extra quantity is put on the first
                                    // line found.
                                    List<MetierEntrer.Ligne> lignes = me.GetAddLignes(contexteMetier, critKV.Key, null, null);
                                    if (lignes.Count > 0)
                                    {
                                        MetierEntrer.Ligne premiereligne = lignes[0];
                                        MetierEntrer.Detail detail = premiereligne.AddDetail(contexteMetier, null, tailKV.Key, null);
                                        detail.Qte += tailKV.Value.Qte - tailKV.Value.UseQTE;
                                        tailKV.Value.UseQTE += detail.Qte;
                                        // Purchase price order: the explicit PA, then the
                                        // request's PCF times the coefficient, then the detail's
                                        // own PCF times the coefficient when the coefficient is
                                        // positive and not 1. Otherwise the detail price is left
                                        // as it is.
                                        if (tailKV.Value.PA != null)
                                        {
                                            detail.PA = tailKV.Value.PA.Value;
                                        }
                                        else if (tailKV.Value.PCF != null)
                                        {
                                            detail.PA = tailKV.Value.PCF.Value * me.GetAllCoefPa();
                                        }
                                        else if (me.GetAllCoefPa() != 1 && me.GetAllCoefPa() > 0)
                                        {
                                            detail.PA = detail.PCF * me.GetAllCoefPa();
                                        }
                                    }
                                }

                            }
                        }
                        // Only receptions that ended up with lines are saved, and each is recorded
                        // once for the final pass.
                        foreach (MetierEntrer item in listm)
                        {
                            if (item.GetLignes().Count != 0)
                            {
                                item.Sauvegarde(contexteMetier, true);
                                if (!save.Contains(item))
                                {
                                    save.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            // After all criteria, each saved reception has its update flag set to 0 and is saved
            // once more.
            foreach (MetierEntrer item in save)
            {
                item.SetAllFlagMaj(0);
                item.Sauvegarde(contexteMetier, true);
            }
        }
        /// <summary>
        /// Handles one order row for one request. It picks or creates the reception for the row's
        /// header, then adds min(still wanted, still open) to a detail on that header's line, and
        /// also updates the prices, dicqteCde and the request's UseQTE.
        /// </summary>
        private void CalCommande(ContexteMetier contexteMetier, KeyValuePair<long, infodetail> tailKV, KeyValuePair<long, Dictionary<long, infodetail>> critKV, KeyValuePair<long?, Dictionary<long, Dictionary<long, infodetail>>> magKV, List<MetierEntrer> listm, SQLReaderResult data, Dictionary<long, Int32> dicqteCde = null)
        {
            if (tailKV.Value.Qte - tailKV.Value.UseQTE <= 0)
            {
                return;
            }
            // Store precedence: the row's header store, then the request's store key if non-zero,
            // then _No_Magasin if non-zero. Example: row 3, key 5, _No_Magasin null gives 5; with
            // _No_Magasin 8 it gives 8.
            long nomagasin = data.DataReader.GetInt64(0);
            if (magKV.Key != null && magKV.Key != 0)
            {
                nomagasin = magKV.Key.Value;
            }
            if (this._No_Magasin != null && this._No_Magasin != 0)
            {
                nomagasin = this._No_Magasin.Value;
            }
            long No_EntCde = data.DataReader.GetInt64(1);

            long? No_LigCde = null;
            if (!data.DataReader.IsDBNull(8))
            {
                No_LigCde = data.DataReader.GetInt64(8);
            }
            MetierEntrer me = null;
            // The first row seen for a header creates its reception with the supplier, the current
            // options, the parity, the multi flag and the second currency when that is not null.
            // Later rows for the same header reuse it, so the store chosen here stays fixed.
            if (!this._DicReception.ContainsKey(No_EntCde))
            {
                me = MetierEntrer.CreateReception(contexteMetier);

                me.SetAllNoFournisseur(data.DataReader.GetInt64(9));
                me.SetAllDateEnt(this._DateEnt);
                me.SetAllCoefPa(this._CoefPa);
                me.SetAllFlagType(this._TypeMvt);
                me.SetAllFrais(this._Frais);
                me.SetAllTag(this._Tag);
                me.SetAllTagMeta(this._TagMeta);
                me.SetAllLibelle(this._Libelle);
                me.SetAllMemo(this._Memo);
                me.SetAllFlagMaj(OpMaj._Initial);
                me.SetAllParite(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("parite")));
                me.SetAllMulti(data.DataReader.GetBoolean(data.DataReader.GetOrdinal("multi")));
                if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("no_double_monnaie")) == false)
                {
                    me.SetAllNoDoubleMonnaie(data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_double_monnaie")));
                }
                // Collection is set first from _DefautCollection or from a row column, then
                // replaced by the row's no_collection whenever GetValue returns non-null.
                if (this._DefautCollection == null)
                {
                    me.SetAllNoCollection(data.DataReader.GetInt64(9));
                }
                else
                {
                    me.SetAllNoCollection(this._DefautCollection.Value);
                }
                if (data.DataReader.GetValue("no_collection") != null)
                {
                    me.SetAllNoCollection(data.DataReader.GetInt64("no_collection"));
                }
                me.AddEntete(nomagasin, No_EntCde);
                this._DicReception.Add(No_EntCde, me);
            }
            else
            {
                me = this._DicReception[No_EntCde];
            }
            // The reception is recorded for this criterion even if the row is skipped below. This
            // lets the leftover step in Sauvegarde fall back to it.
            if (!listm.Contains(me))
            {
                listm.Add(me);
            }

            // Int32.MaxValue means no cap, which is what happens when the quantity column is null,
            // as in passes 3 to 5.
            long? No_DetCde = null; int Qte_Cde = Int32.MaxValue;
            if (!data.DataReader.IsDBNull(2))
            {
                No_DetCde = data.DataReader.GetInt64(2);
            }
            if (!data.DataReader.IsDBNull(3))
            {
                Qte_Cde = data.DataReader.GetInt32(3);
                // Takes away what earlier rows or requests already drew from this detail line.
                // Example: 10 open with 6 recorded leaves 4; 0 or less skips the row.
                if (dicqteCde != null && No_DetCde != null)
                {
                    if (dicqteCde.ContainsKey(No_DetCde.Value))
                    {
                        Qte_Cde -= dicqteCde[No_DetCde.Value];
                    }
                }
                if (Qte_Cde <= 0)
                {
                    return;
                }
            }
            List<MetierEntrer.Ligne> lignes = me.GetAddLignes(contexteMetier, critKV.Key, null, No_LigCde);
            if (lignes.Count == 0)
            {
                return;
            }
            MetierEntrer.Ligne premiereligne = lignes[0];
            // The first line found binds to the row's order line. A line already bound to a
            // different order line stops the allocation with an exception.
            if (premiereligne.No_LigCde == null)
            {
                premiereligne.No_LigCde = No_LigCde;
            }
            else if (premiereligne.No_LigCde != No_LigCde)
            {
                throw new UEG_Exception(16777219, "Les lignes de commandes ne sont pas identique");
            }

            MetierEntrer.Detail detail = premiereligne.AddDetail(contexteMetier, null, tailKV.Key, null);
            // Example: 7 still wanted and 4 available gives 4, and the next row is asked for the
            // remaining 3.
            int cqte = Math.Min(Qte_Cde, tailKV.Value.Qte - tailKV.Value.UseQTE);
            // Records what was drawn from this detail line, so later passes and requests see less
            // open quantity.
            if (dicqteCde != null && No_DetCde != null)
            {
                if (!dicqteCde.ContainsKey(No_DetCde.Value))
                {
                    dicqteCde.Add(No_DetCde.Value, 0);
                }
                dicqteCde[No_DetCde.Value] += cqte;
            }
            detail.Qte += cqte;

            // PCF comes from the request if given. Otherwise it is read from the row, together
            // with the second-currency PCF, only when the quantity column is not null (passes 1
            // and 2).
            if (tailKV.Value.PCF != null)
            {
                detail.PCF = tailKV.Value.PCF.Value;
            }
            else if (!data.DataReader.IsDBNull(3))
            {
                detail.PCF = data.DataReader.GetDecimal(4);
                detail.PCF2 = data.DataReader.GetDecimal(15);
            }

            // PA precedence: request PA; request PCF times the coefficient; detail PCF times a
            // coefficient that is positive and not 1; the row's PA; and finally the PCF itself.
            // Example: coefficient 2, no request prices, PCF 10 gives PA 20.
            if (tailKV.Value.PA != null)
            {
                detail.PA = tailKV.Value.PA.Value;
            }
            else if (tailKV.Value.PCF != null)
            {
                detail.PA = tailKV.Value.PCF.Value * me.GetAllCoefPa();
            }
            else if (me.GetAllCoefPa() != 1 && me.GetAllCoefPa() > 0)
            {
                detail.PA = detail.PCF * me.GetAllCoefPa();
                detail.PA2 = detail.PCF2 * me.GetAllCoefPa();
            }
            else if (!data.DataReader.IsDBNull(5))
            {
                detail.PA = data.DataReader.GetDecimal(5);
                if (!data.DataReader.IsDBNull(16))
                {
                    detail.PA2 = data.DataReader.GetDecimal(16);
                }
            }
            else
            {
                detail.PA = detail.PCF;
            }

            // Selling prices from the request are applied together when either one is set.
            // Otherwise the row's prices and its second-currency prices are used when either main
            // column is not null.
            if (tailKV.Value.PVTTC != null || tailKV.Value.PVHT != null)
            {
                detail.SetPV(tailKV.Value.PVTTC, tailKV.Value.PVHT);
            }
            else if (!data.DataReader.IsDBNull(6) || !data.DataReader.IsDBNull(7))
            {
                detail.SetPV(data.DataReader.GetDecimal(6), data.DataReader.GetDecimal(7));
                detail.SetPV2(data.DataReader.GetDecimal(17), data.DataReader.GetDecimal(18));
            }

            // Links the detail to the order detail line; it is null for rows from passes 4 and 5.
            detail.No_DetCde = No_DetCde;
            tailKV.Value.UseQTE += detail.Qte;
        }
        /// <summary>
        /// Default supplier for the reception under key 0. SetFourniseurDefaut turns 0 into null,
        /// which stops that reception from being created.
        /// </summary>
        long? no_fournisseur = null;
        public void SetFourniseurDefaut(long no_fournisseur)
        {
            if (no_fournisseur == 0)
            {
                this.no_fournisseur = null;
            }
            else
            {
                this.no_fournisseur = no_fournisseur;
            }
        }
    }
}
