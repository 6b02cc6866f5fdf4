/*
 * Holds a movement's per-store header rows in _Entete, indexed by store in _DicEntMagasin, and
 * their lines indexed by store in _DicLigneMagCrit. It keeps that index in step with the headers,
 * adds up header amounts, and reloads lines from SQL conditions. Cloture closes the saved headers
 * by queuing one update job per store to the replicator inside a transaction. For receptions,
 * Cloture can first build, save and close a separate price-adjustment reception, covering articles
 * whose article price differs from the price found for them among the received details.
 */
using norteRo.Metier.BaseSetup;
using RepCommon;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using TemplateObjet;
using TemplateObjet.SystemCaches;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Under a lock on this instance, makes the headers match No_Magasins. Each missing store
        /// gets a header and, when a model is set, one line per model criteria. Headers for
        /// unlisted stores are removed only if they are not yet saved (IsPrimaryKey false); saved
        /// ones stay. Example: unsaved header for store 1, saved header for store 2, list [3].
        /// Store 3 is added, store 2 is kept and store 1 is dropped. No_Entcde is passed only to
        /// headers created here.
        /// </summary>
        public void SetAllMagasin(ContexteMetier ContexteMetier, List<long> No_Magasins, long? No_Entcde = null)
        {
            lock (this)
            {
                foreach (long No_Magasin in No_Magasins)
                {
                    if (!_DicEntMagasin.ContainsKey(No_Magasin))
                    {
                        this.AddEntete(No_Magasin, No_Entcde);

                        if (this.MetierModele != null)
                        {
                            foreach (MetierModele.CritMod CM in this.MetierModele.GetCritMods())
                            {
                                this.GetAddLignes(ContexteMetier, CM.No_CritMod, No_Magasin);
                            }
                        }
                    }
                }
                // Keys are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws.
                List<long> ASuppr = new List<long>();
                foreach (KeyValuePair<long, TClassTable> MagEnt in _DicEntMagasin)
                {
                    if (No_Magasins.Contains(MagEnt.Key) == false && MagEnt.Value.IsPrimaryKey == false)
                    {
                        this._Entete.Remove(MagEnt.Value);
                        ASuppr.Add(MagEnt.Key);
                    }
                }

                foreach (long No in ASuppr)
                {
                    _DicEntMagasin.Remove(No);
                    // The store's line index is dropped together with its header, so GetLignes
                    // stops returning those lines.
                    _DicLigneMagCrit.Remove(No);
                }
            }
        }

        /// <summary>
        /// Re-keys an existing header under the new store number and writes that number into its
        /// no_magasin field. It does nothing when the old store has no header. Add throws if the
        /// new store already has a header.
        /// </summary>
        private void ChangeMagasin(long no_oldmagasin, long no_newmagasin)
        {
            if (_DicEntMagasin.ContainsKey(no_oldmagasin))
            {
                TClassTable TCE = _DicEntMagasin[no_oldmagasin];
                _DicEntMagasin.Remove(no_oldmagasin);
                TCE["no_magasin"] = no_newmagasin;
                _DicEntMagasin.Add(no_newmagasin, TCE);
            }
        }

        /// <summary>
        /// Header numbers, used by Cloture both as the SQL IN list and as the source of the
        /// generated price-change query.
        /// </summary>
        public List<long> GetNoEntetes()
        {
            return _Entete.PrimaryKeys;
        }

        /// <summary>
        /// Distinct store numbers in header order, skipping headers whose no_magasin is null.
        /// </summary>
        public List<long> Magasins()
        {
            List<long> Magasins = new List<long>();
            foreach (TClassTable TCE in _Entete)
            {
                long? No_Magasin = (long?)TCE["no_magasin"];
                if (No_Magasin.HasValue && Magasins.Contains(No_Magasin.Value) == false)
                {
                    Magasins.Add(No_Magasin.Value);
                }
            }
            return Magasins;
        }

        /// <summary>
        /// For orders, each header contributes pa minus patheo_ann; for other types, only pa. The
        /// casts throw if a field holds null.
        /// </summary>
        public decimal GetFullPaHT()
        {
            decimal Valeur = 0;
            foreach (TClassTable TCE in _Entete)
            {
                if (_TypeEntrer == TypeEntrer.Cde)
                {
                    Valeur = Valeur + ((decimal)TCE["pa"]) - ((decimal)TCE["patheo_ann"]);
                }
                else
                {
                    Valeur = Valeur + ((decimal)TCE["pa"]);
                }
            }
            return Valeur;
        }

        /// <summary>
        /// Sum of pvht over all headers; 0 when there are none.
        /// </summary>
        public decimal GetFullPvHT()
        {
            decimal Valeur = 0;
            foreach (TClassTable TCE in _Entete)
            {
                Valeur = Valeur + ((decimal)TCE["pvht"]);
            }
            return Valeur;
        }

        /// <summary>
        /// Sum of pv over all headers; 0 when there are none.
        /// </summary>
        public decimal GetFullPv()
        {
            decimal Valeur = 0;
            foreach (TClassTable TCE in _Entete)
            {
                Valeur = Valeur + ((decimal)TCE["pv"]);
            }
            return Valeur;
        }

        /// <summary>
        /// Returns null and changes nothing when reference-code generation is on and a model or
        /// criteria of the lines has no coderef. Otherwise it returns the price-change message, or
        /// an empty string when no adjustment was generated. Without force or ClotureSurLeBonNUR,
        /// only headers whose key matches the context NUR are closed.
        /// </summary>
        public string Cloture(ContexteMetier ContexteMetier, bool force = false, bool ClotureSurLeBonNUR = false)
        {
            if (ContexteMetier.UserParams.LocalComportement.GenerationRefCode == true)
            {
                List<long> Nos = GetNoEntetes();
                // Counts models and criteria reached from this movement's lines (through
                // lig{TypeText}) where either coderef is null; any count above zero blocks the
                // closing.
                if (Convert.ToInt64(ContexteMetier.SQLReader(string.Format(@"SELECT count(*) 
                                                                                   FROM modele as m
                                                                                   LEFT JOIN critmod as c USING(no_modele)
                                                                                   LEFT JOIN lig{0} USING(no_critmod)
                                                                                   WHERE no_ent{0} IN({1}) and (m.coderef is null or c.coderef is null)", TypeText, StringSQL.GenerationIN(Nos)))) > 0)
                {
                    return null;
                }
            }

            string stockerenv = "";

            // One Instructions list per store number, so each store's header updates are sent as a
            // single replicator job for that store.
            Dictionary<long, Instructions> Ins = new Dictionary<long, Instructions>();
            Constantes.RepPriorities Priority = GetRepPriorities();
            // Closing on the NUR sends the jobs with Sauvegarde priority instead of the movement's
            // own priority.
            if (ClotureSurLeBonNUR == true)
            {
                Priority = Constantes.RepPriorities.Sauvegarde;
            }

            // When the user has no profile number, profile 16384 is queried; its no_rev_user is
            // written into every closed header as no_rev_profil.
            long No_repprofil = Convert.ToInt64(ContexteMetier.SQLReader(string.Format("SELECT no_rev_user FROM profil WHERE no_profil = {0}", ContexteMetier.UserParams.No_Profil != "" ? ContexteMetier.UserParams.No_Profil : "16384")));

            bool Temporaire = false;

            // Only receptions compute Temporaire and may generate price changes; the thresholds on
            // the combined flag type are compared as plain integers.
            if (_TypeEntrer == TypeEntrer.Reception)
            {
                TypeMvt flagtype = GetAllMvtFlagType();
                if (((int)flagtype) < 127 && ((int)flagtype) != 63 && GetAllAnnulation() == false)
                {
                    Temporaire = true;
                }

                // The generated adjustment has NotGenerationPrix set to true, so its own Cloture
                // call below skips this block instead of generating another adjustment.
                if (((int)flagtype) < 63 || ((int)flagtype) == 256)
                {
                    if (GetAllAnnulation() == false  && NotGenerationPrix == false)
                    {
                        List<long> ListMag = new List<long>();
                        bool chkPrixSociete = ContexteMetier.UserParams.GetBool("ParamAllPrixSociete");

                        long? DepotNo = null;

                        // Stores searched for prices: every store in the cache, or every
                        // non-quarantined store of the companies owning the header stores, or just
                        // the header stores. DepotNo keeps the last non-zero depot seen in the
                        // first two cases.
                        if (ContexteMetier.UserParams.GetBool("ParamAllPrixMagasin") == true)
                        {
                            foreach (Magasin mag in ContexteMetier.UserParams.SystemCache.Magasins)
                            {
                                ListMag.Add(mag.No);
                                if (mag.NoDepot != 0)
                                {
                                    DepotNo = mag.NoDepot;
                                }
                            }
                        }
                        else if (chkPrixSociete == true)
                        {
                            List<long> Sociétés = new List<long>();
                            foreach (long No_Magasin in Magasins())
                            {
                                Magasin mag = ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(No_Magasin, true);
                                if (!Sociétés.Contains(mag.NoSociete)) //Ajout société
                                {
                                    Sociétés.Add(mag.NoSociete);
                                }
                                if (mag.NoDepot != 0)
                                {
                                    DepotNo = mag.NoDepot; //On prend le dernier depot
                                }
                            }
                            ListMag = ContexteMetier.SqlList<long>($"SELECT no_magasin FROM magasin WHERE quarantaine = 0 and no_societe IN({StringSQL.GenerationIN(Sociétés)})");
                        }
                        else
                        {
                            foreach (long No_Magasin in Magasins())
                            {
                                ListMag.Add(No_Magasin);
                            }
                        }

                        // Unless ParamAllPrixDepot is on, no depot is used; the query then gets 0
                        // in place of the depot number.
                        if (ContexteMetier.UserParams.GetBool("ParamAllPrixDepot") == false)
                        {
                            DepotNo = null;
                        }


                        // Part one (type 1) gives in-stock articles on this movement whose pva
                        // differs from their detail pv. Part two (type 2) gives articles of the
                        // searched stores that are not on the movement but share a criteria with
                        // its lines. Their price comes, in priority order, from the same store,
                        // then the depot in the same currency, then any store in that currency.
                        // With company pricing, that last source is limited to the same company.
                        // Ties go by ordermagasin. Size must match when c1.pm. Rows are sorted by
                        // store, then criteria, which the reader loop depends on.
                        string Sql = string.Format(@"SELECT a.pva, a.stock, d.pv, a.no_article, a.no_magasin, a.no_critmod, 1 as type 
FROM detmvt as d 
    LEFT JOIN article as a USING(no_article) 
    LEFT JOIN ligmvt USING(no_ligmvt) 
    LEFT JOIN entmvt as e USING(no_entmvt) 
    WHERE e.no_entmvt IN({0}) and a.stock > 0 and a.pva != d.pv
UNION 
    SELECT a.pva, a.stock, (SELECT pv FROM (SELECT d1.pv, 1 as priority, m1.ordermagasin, m1.no_monnaies 
        FROM detmvt as d1 
        LEFT JOIN article as a1 USING(no_article) 
        LEFT JOIN critmod as c1 USING(no_critmod) 
        LEFT JOIN magasin as m1 USING(no_magasin) 
        LEFT JOIN ligmvt as l1 USING(no_ligmvt) 
        WHERE l1.no_entmvt IN({0}) and l1.no_critmod = a.no_critmod and a1.no_magasin = a.no_magasin and ((c1.pm and a1.no_libtaille = a.no_libtaille) or not c1.pm) 
    UNION 
        SELECT d1.pv, 2 as priority, m1.ordermagasin, m1.no_monnaies 
        FROM detmvt as d1 
        LEFT JOIN article as a1 USING(no_article) 
        LEFT JOIN critmod as c1 USING(no_critmod) 
        LEFT JOIN magasin as m1 USING(no_magasin) 
        LEFT JOIN ligmvt as l1 USING(no_ligmvt)
        WHERE  l1.no_entmvt IN({0}) and l1.no_critmod = a.no_critmod  and a1.no_magasin = {2} and m1.no_monnaies = ma.no_monnaies and ((c1.pm and a.no_libtaille = a1.no_libtaille) or not c1.pm) 
    UNION 
        SELECT d1.pv, 3 as priority, m1.ordermagasin, m1.no_monnaies   
        FROM detmvt as d1 
        LEFT JOIN article as a1 USING(no_article) 
        LEFT JOIN critmod as c1 USING(no_critmod) 
        LEFT JOIN magasin as m1 USING(no_magasin) 
        LEFT JOIN ligmvt as l1 USING(no_ligmvt)
        WHERE  l1.no_entmvt IN({0}) and l1.no_critmod = a.no_critmod and m1.no_monnaies = ma.no_monnaies and ((c1.pm and a1.no_libtaille = a.no_libtaille) or not c1.pm){3}
    ) as prix ORDER BY priority, ordermagasin LIMIT 1), a.no_article, a.no_magasin, a.no_critmod, 2 as type  
    FROM article as a 
    LEFT JOIN magasin as ma USING(no_magasin)
    WHERE a.no_magasin IN({1}) and a.no_article NOT IN(SELECT no_article 
    FROM detmvt 
    LEFT JOIN article as a USING(no_article) 
    LEFT JOIN ligmvt USING(no_ligmvt) 
    LEFT JOIN entmvt as e1 USING(no_entmvt) 
    WHERE e1.no_entmvt IN({0}) 
    ) and a.no_critmod IN(SELECT no_critmod 
    FROM ligmvt 
    LEFT JOIN entmvt as e1 USING(no_entmvt) 
    WHERE e1.no_entmvt IN({0})
    ) ORDER BY no_magasin, no_critmod", StringSQL.GenerationIN(GetNoEntetes()), StringSQL.GenerationIN(ListMag), (DepotNo != null ? DepotNo.Value : 0), chkPrixSociete ? " and m1.no_societe = ma.no_societe " : "");

                        // A new reception flagged as a price adjustment, carrying this movement's
                        // collection and date and a label naming its headers.
                        // GetAllNoCollection().Value throws when the collection is null.
                        MetierEntrer MetierChgmtPx = new MetierEntrer(ContexteMetier, TypeEntrer.Reception, ContexteMetier.UserParams);
                        MetierChgmtPx.NotGenerationPrix = true;
                        MetierChgmtPx.SetAllFlagType(TypeMvt.AjustementPrix);
                        MetierChgmtPx.SetAllLibelle(LoadPack.StringFormat("Changement de prix sur : {0}", GetNomCodeEnts()));
                        MetierChgmtPx.SetAllNoCollection(this.GetAllNoCollection().Value);
                        MetierChgmtPx.SetAllDateEnt(this.GetAllDateEnt());

                        // Previous row's criteria and store. A change of store opens a new header,
                        // and any change opens a new line. A value of 0 means no line has been
                        // started yet.
                        long oldcritmod = 0;
                        long oldmagasin = 0;
                        Ligne Ligne = null;
                        // The rows are streamed on a second connection while the adjustment is
                        // saved through the original ContexteMetier.
                        using (ContexteMetier ContexteMetier2 = ContexteMetier.GetNewConnexion())
                        {
                            ContexteMetier2.SQLReader(Sql, data =>
                            {
                                int i = 0;
                                decimal OldPv = data.DataReader.GetDecimal(i++);
                                int Qte = data.DataReader.GetInt32(i++);
                                decimal NewPv = data.DataReader.GetDecimal(i++);
                                // Rows with a new price of 0 are dropped before the remaining
                                // columns are read.
                                if (NewPv == 0)
                                {
                                    return;
                                }
                                long No_Article = data.DataReader.GetInt64(i++);
                                long No_Magasin = data.DataReader.GetInt64(i++);
                                long No_Critmod = data.DataReader.GetInt64(i++);
                                int type = data.DataReader.GetInt32(i++);

                                // With flag type 256, only type 2 rows (articles not on this
                                // movement) produce adjustments.
                                if(((int)flagtype) == 256 && type == 1)
                                {
                                    return;
                                }

                                // Type 1 rows always differ by the query's own filter; type 2 rows
                                // may carry an unchanged price and are skipped here.
                                if (OldPv != NewPv)
                                {
                                    if (oldmagasin != No_Magasin)
                                    {
                                        MetierChgmtPx.AddEntete(No_Magasin);
                                    }

                                    // The pending line is saved before a new one starts. Example
                                    // rows (store, criteria): (5,10), (5,10), (5,11), (6,11). This
                                    // gives header 5 with a line for 10 holding two details, a
                                    // save, a line for 11, a save, then header 6 with a line for
                                    // 11, saved after the loop.
                                    if (oldcritmod != No_Critmod || oldmagasin != No_Magasin)
                                    {
                                        if (oldcritmod != 0)
                                        {
                                            MetierChgmtPx.Sauvegarde(ContexteMetier, true);
                                        }
                                        Ligne = MetierChgmtPx.GetAddLignes(ContexteMetier, No_Critmod, No_Magasin)[0];
                                    }
                                    // The detail carries the new price, and its quantity is set to
                                    // the article's current stock read from a.stock.
                                    Ligne.AddDetail(ContexteMetier, No_Article, null, null, null, null, NewPv).Qte = Qte;

                                    oldmagasin = No_Magasin;
                                    oldcritmod = No_Critmod;
                                }
                            });

                            // If any row was used, the last line is saved and the adjustment is
                            // closed without force. The message is logged and becomes the return
                            // value. Otherwise the adjustment is discarded and the message stays
                            // empty.
                            if (oldcritmod != 0)
                            {
                                MetierChgmtPx.Sauvegarde(ContexteMetier, true);
                                stockerenv = string.Format("Le(s) changement(s) (s) de prix {0} ont été généré(s) en réponse au changement des prix de(s) bon(s) {1}", MetierChgmtPx.GetNomCodeEnts(), GetNomCodeEnts());
                                MetierChgmtPx.Cloture(ContexteMetier, false);
                                ContexteMetier.Logs.Info(stockerenv);
                            }
                            else
                            {
                                MetierChgmtPx = null;
                            }
                        }
                    }
                }
            }

            // Only saved headers whose maj is not already 2 are closed. Unless closing on the NUR
            // or forced, a header is skipped when the low 14 bits of its key differ from
            // ContexteMetier.NUR.
            foreach (TClassTable TCE in _Entete)
            {
                if (((int)TCE["maj"]) != 2 && TCE.IsPrimaryKey == true)
                {
                    if (ClotureSurLeBonNUR == false && force == false && (TCE.PrimaryKey & 0x3FFF) != ContexteMetier.NUR)
                    {
                        continue;
                    }

                    // maj starts as SousSociété and majattend as false. A temporary reception with
                    // ParamsClotureTemp on and no force gives Temporaire with majattend true. A
                    // header dated after today without force also gives Temporaire, but majattend
                    // keeps its previous value. Example: not forced, date tomorrow, Temporaire
                    // false gives maj Temporaire and majattend false.
                    int maj = (int)Constantes.MagicMajType.SousSociété;

                    TCE["majattend"] = false;
                    if (Temporaire == true && ContexteMetier.UserParams.GetBool("ParamsClotureTemp") == true && force == false)
                    {
                        maj = (int)Constantes.MagicMajType.Temporaire;
                        TCE["majattend"] = true;
                    }

                    DateTime Now = DateTime.Now;
                    if (((DateTime)TCE["date_ent"]).Date > Now.Date && force == false)
                    {
                        maj = (int)Constantes.MagicMajType.Temporaire;
                    }

                    if (Ins.ContainsKey((long)TCE["no_magasin"]) == false)
                    {
                        Ins.Add((long)TCE["no_magasin"], new Instructions());
                    }

                    Instruction InsProcess = null;

                    // Both instruction types write the same four fields, keyed by the header's
                    // magic number field. ClotureSurLeBonNUR only chooses InsUpdateSurLeNUR over
                    // InsUpdateMagic.
                    if (ClotureSurLeBonNUR == true)
                    {
                        InsProcess = new InsUpdateSurLeNUR("ent" + TypeText, new Field[]
                        {
                            new Field("maj", maj), new Field("majattend", (bool)TCE["majattend"]), new Field("no_rev_profil", No_repprofil), new Field("heureutc", StringSQL.FormatSQLDateTime(DateTime.UtcNow)),
                        }, TCE.GetMagicField("no_ent" + TypeText));
                    }
                    else
                    {
                        InsProcess = new InsUpdateMagic("ent" + TypeText, new Field[]
                        {
                            new Field("maj", maj), new Field("majattend", (bool)TCE["majattend"]), new Field("no_rev_profil", No_repprofil), new Field("heureutc", StringSQL.FormatSQLDateTime(DateTime.UtcNow)),
                        }, TCE.GetMagicField("no_ent" + TypeText));
                    }
                    // ErreurStop is set on every closing instruction.
                    InsProcess.ErreurStop = true;
                    Ins[(long)TCE["no_magasin"]].Add(InsProcess);
                }
            }

            // All store jobs are sent in one transaction. A CancelException rolls back and still
            // returns the message. Any other exception rolls back and is rethrown. The price
            // adjustment above was saved and closed before this transaction started.
            ContexteMetier.Transaction(true);
            try
            {
                foreach (KeyValuePair<long, Instructions> Injob in Ins)
                {
                    if (Injob.Value.Count > 0)
                    {
                        // Each job is addressed to its store, whose number is passed as a string.
                        ContexteMetier.SendToReplicateur(Injob.Value, Priority, Constantes.JobTypes.Entreprise, new string[] { Injob.Key.ToString() });
                    }
                }
                ContexteMetier.Commit();
            }
            catch (CancelException)
            {
                ContexteMetier.RollBack();
            }
            catch
            {
                ContexteMetier.RollBack();
                throw;
            }

            return stockerenv;
        }

        /// <summary>
        /// Converts with Convert.ToInt64, which throws FormatException on text that is not a
        /// number.
        /// </summary>
        protected MetierMonnaiesParites RetourMonnaiesMagasin(ContexteMetier ContexteMetier, string No_Magasin)
        {
            return RetourMonnaiesMagasin(ContexteMetier, Convert.ToInt64(No_Magasin));
        }

        /// <summary>
        /// Returns the entry already in _MagMonnaies for the store. Otherwise it reads the store's
        /// currency and loads that currency's parities as of the current time. The cast requires
        /// the query to return a long.
        /// </summary>
        protected MetierMonnaiesParites RetourMonnaiesMagasin(ContexteMetier ContexteMetier, long No_Magasin)
        {
            if (_MagMonnaies.ContainsKey(No_Magasin))
            {
                return _MagMonnaies[No_Magasin];
            }

            long NoMonnaies = (long)ContexteMetier.SQLReader(String.Format("SELECT m.no_monnaies FROM magasin AS m WHERE m.no_magasin = '{0}'", No_Magasin));

            return MetierMonnaiesParites.LoadFromParite(ContexteMetier, NoMonnaies, DateTime.Now);
        }

        /// <summary>
        /// Stores the given parities' currency number and the multi flag on all headers. Each
        /// header's parite then becomes ToConvert of 1 from its store's parities against the given
        /// ones, with LocalComportement.TailleDecimal as the decimal size.
        /// </summary>
        public void SetDoubleMonnaie(ContexteMetier ContexteMetier, MetierMonnaiesParites MetierMonnaiesParites)
        {
            SetAllNoDoubleMonnaie(MetierMonnaiesParites.GetPariteNoMonnaies());
            SetAllMulti(true);

            foreach (TClassTable TCE in _Entete)
            {
                MetierMonnaiesParites MetierMonnaiesParitesMagasin = this.RetourMonnaiesMagasin(ContexteMetier, (long)TCE["no_magasin"]);

                TCE["parite"] = MetierMonnaiesParitesMagasin.ToConvert(1, MetierMonnaiesParites, ContexteMetier.UserParams.LocalComportement.TailleDecimal);
            }
        }

        /// <summary>
        /// Writes the same action flag onto every header.
        /// </summary>
        public void SetAction(bool Action)
        {
            foreach (TClassTable TCE in _Entete)
            {
                TCE["action"] = Action;
            }
        }

        /// <summary>
        /// Returns the first header's no_entcdelien, since the loop exits on its first pass;
        /// _No_Lien is returned only when there are no headers.
        /// </summary>
        public long? GetNoEntcdeLien()
        {
            foreach (TClassTable TCE in _Entete)
            {
                return (long?)TCE["no_entcdelien"];
            }
            return _No_Lien;
        }

        /// <summary>
        /// Returns the first header's no_entcde; _No_Lien is returned only when there are no
        /// headers.
        /// </summary>
        public long? GetNoEntcde()
        {
            foreach (TClassTable TCE in _Entete)
            {
                return (long?)TCE["no_entcde"];
            }
            return _No_Lien;
        }

        /// <summary>
        /// Only orders are linked, and nothing happens when the tag equals the current one. An
        /// empty tag clears the link. If no order has the tag, the link becomes null. If several
        /// orders have it, the last row read wins, and its collection is copied onto the headers.
        /// </summary>
        public void SetNoEntcdeLien(ContexteMetier ContexteMetier, string TagLien)
        {
            if (_TypeEntrer != TypeEntrer.Cde || GetAllTag() == TagLien)
            {
                return;
            }

            long? no_lien = null;
            if (TagLien != "")
            {
                // The tag goes through StringSQL.AddSlash before being placed inside the quoted
                // literal.
                ContexteMetier.SQLReader(String.Format("SELECT no_entcde, no_collection FROM entcde WHERE tag = '{0}'", StringSQL.AddSlash(TagLien)), data => {
                    no_lien = data.DataReader.GetInt64(0);
                    SetAllNoCollection(data.DataReader.GetInt64(1));
                });
            }
            // The link is kept in _No_Lien as well as on each header, so GetNoEntcdeLien still
            // answers when there are no headers.
            _No_Lien = no_lien;

            _SetNoEntcdeLien(no_lien);

            // A linked order becomes an Annexe order. Clearing the link leaves the flag type as it
            // was.
            if (_No_Lien != null)
            {
                this.SetAllFlagType(TypeCde.Annexe);
            }

        }

        /// <summary>
        /// Writes the same linked-order number, or null, onto every header.
        /// </summary>
        private void _SetNoEntcdeLien(long? NoEntCdeLien)
        {
            foreach (TClassTable TCE in _Entete)
            {
                TCE["no_entcdelien"] = NoEntCdeLien;
            }
        }


        /// <summary>
        /// Same gate as SetNoEntcdeLien, but the tag is resolved through MetaCentral with the given
        /// not-found message. A linked order is flagged Temporaire instead of Annexe.
        /// </summary>
        public void SetNoEntcdeLienMeta(ContexteMetier ContexteMetier, string TagMeta)
        {
            if (_TypeEntrer != TypeEntrer.Cde || GetAllTagMeta() == TagMeta)
            {
                return;
            }

            long? no_lien = null;
            if (TagMeta != "")
            {
                no_lien = ralrifen_Systeme.MetaCentral.GetNoInterneKeytlr(ContexteMetier, TagMeta, "entcde", "Impossible de trouver la commande : {0}");
            }
            _No_Lien = no_lien;

            foreach (TClassTable TCE in _Entete)
            {
                TCE["no_entcdelien"] = no_lien;
            }

            if (_No_Lien != null)
            {
                this.SetAllFlagType(TypeCde.Temporaire);
            }
        }

        /// <summary>
        /// When No_LigCde is given it is the only filter and No_Critmod is ignored. Without a
        /// store, the line index of each header's store is walked in header order. Each match is
        /// wrapped in a new Ligne over the same table row. An unknown store gives an empty list.
        /// </summary>
        public List<Ligne> GetLignes(long? No_Magasin = null, long? No_Critmod = null, long? No_LigCde = null)
        {
            List<Ligne> Résultats = new List<Ligne>();

            if (No_Magasin != null)
            {
                if (_DicLigneMagCrit.ContainsKey(No_Magasin.Value))
                {
                    foreach (TClassTable TCL in _DicLigneMagCrit[No_Magasin.Value].Values)
                    {
                        if (No_LigCde != null)
                        {
                            if (No_LigCde == (long?)TCL["no_ligcde"])
                            {
                                Résultats.Add(new Ligne(TCL, this));
                            }
                        }
                        else
                        {
                            if (No_Critmod != null)
                            {
                                if (No_Critmod != (long?)TCL["no_critmod"])
                                {
                                    continue;
                                }
                            }
                            Résultats.Add(new Ligne(TCL, this));
                        }
                    }
                }
            }
            else
            {
                foreach (TClassTable TCE in _Entete)
                {
                    long NoMagasin = (long)TCE["no_magasin"];
                    if (_DicLigneMagCrit.ContainsKey(NoMagasin))
                    {
                        foreach (TClassTable TCL in _DicLigneMagCrit[NoMagasin].Values)
                        {
                            if (No_LigCde != null)
                            {
                                if (No_LigCde == (long?)TCL["no_ligcde"])
                                {
                                    Résultats.Add(new Ligne(TCL, this));
                                }
                            }
                            else
                            {
                                if (No_Critmod != null)
                                {
                                    if (No_Critmod != (long?)TCL["no_critmod"])
                                    {
                                        continue;
                                    }
                                }
                                Résultats.Add(new Ligne(TCL, this));
                            }
                        }
                    }
                }
            }
            return Résultats;
        }

        /// <summary>
        /// When the filter finds nothing, one order line or one criteria line is created. The same
        /// query then runs again, so the result reflects what that creation added to the line
        /// index.
        /// </summary>
        public List<Ligne> GetAddLignes(ContexteMetier ContexteMetier, long? No_Critmod, long? No_Magasin = null, long? No_LigCde = null)
        {
            List<Ligne> Lignes = GetLignes(No_Magasin, No_Critmod, No_LigCde);
            if (Lignes.Count == 0)
            {
                if (No_LigCde != null)
                {
                    AddLigneCde(ContexteMetier, No_LigCde, true);
                }
                else
                {
                    AddLigne(ContexteMetier, null, No_Critmod, null, true);
                }
                Lignes = GetLignes(No_Magasin, No_Critmod, No_LigCde);
            }
            return Lignes;
        }


        /// <summary>
        /// chaineWhere keeps a {0} that is filled with each saved header's number before reading
        /// its lines. The line index is rebuilt per store. The first line's criteria decides the
        /// criteria load: all for mode 0, one for mode 1. Non-order movements are also synced with
        /// the first line's order line. With no lines, the model is reset. ForceALL replaces the
        /// result with AddNewLigne and applies AllTaille to it.
        /// </summary>
        private List<Ligne> LoadGenerique(ContexteMetier ContexteMetier, string chaineWhere, bool ForceALL, int ModeLecture)
        {
            // Existing lines are cleared first, so the index holds only what this read returns.
            ResetLigne();
            List<Ligne> Lignes = new List<Ligne>();

            Dictionary<long, List<TClassTable>> DicOrdering = new Dictionary<long, List<TClassTable>>();
            foreach (TClassTable CTE in _Entete)
            {
                if (CTE.IsPrimaryKey)
                {
                    long No_Magasin = (long)CTE["no_magasin"];
                    if (!DicOrdering.ContainsKey(No_Magasin))
                    {
                        DicOrdering.Add(No_Magasin, new List<TClassTable>());
                    }

                    TClassTables TCLs = CTE.GetTables("lig" + TypeText);
                    TCLs.TypeRW = TypeRW.ForceALLEcrituresFalse; //Evite le déclenchement d'un changement auto
                    TCLs.Read(ContexteMetier, new ChampWhere[] { 
                        new ChampWhere("lig" + TypeText, String.Format(chaineWhere, CTE["no_ent" + TypeText]), "", "") 
                    });

                    foreach (TClassTable CTL in TCLs)
                    {
                        Lignes.Add(new Ligne(CTL, this));
                        DicOrdering[No_Magasin].Add(CTL);
                    }
                }
            }

            if (Lignes.Count > 0)
            {
                // Only the first line's criteria is loaded, even when later lines carry other
                // criteria.
                if (Lignes[0].No_CritMod != null)
                {
                    switch (ModeLecture)
                    {
                        case 0/*LoadLigMultiModele*/:
                            LoadCritmodAll(ContexteMetier, (long)Lignes[0].No_CritMod);
                            break;

                        case 1/*LoadNoLigne*/:
                            LoadCritmod(ContexteMetier, (long)Lignes[0].No_CritMod);
                            break;

                    }
                }


                foreach (KeyValuePair<long, List<TClassTable>> KVP in DicOrdering)
                {
                    _CalCulDicLigneMagCrit(KVP.Key, KVP.Value);
                }



                if (_TypeEntrer != TypeEntrer.Cde)
                {
                    if (Lignes[0].No_LigCde != null)
                    {
                        _SymcCommand(ContexteMetier, Lignes[0].No_LigCde.Value, true);
                    }
                }
            }
            else
            {
                RazModele();
            }

            if (ForceALL == true)
            {
                Lignes = AddNewLigne();
                AllTaille(ContexteMetier, Lignes);
            }

            return Lignes;
        }

        public List<Ligne> LoadLigMultiModele(ContexteMetier ContexteMetier, long LigMulti, bool ForceALL = true, MetierModele.ModeleSuivi? ModeleSuivi = null, DateTime? DateRef = null)
        {
            // The literal "{0}" is kept for LoadGenerique. Example: TypeText mvt and LigMulti 12
            // give "ligmvt.ligmulti = '12' and ligmvt.no_entmvt = {0}", which becomes "= 40" for
            // header 40.
            string Condition = string.Format("lig{0}.ligmulti = '{1}' and lig{0}.no_ent{0} = {2}", TypeText, LigMulti, "{0}");
            List<Ligne> Lignes = LoadGenerique(ContexteMetier, Condition, ForceALL, 0);
            // Product-life data is reloaded only after the lines and criteria are in place.
            if (ModeleSuivi != null)
            {
                ReLoadVieProduit(ContexteMetier, ModeleSuivi.Value, DateRef);
            }
            return Lignes;
        }

        /// <summary>
        /// Same condition as LoadLigMultiModele, without the product-life reload.
        /// </summary>
        public List<Ligne> LoadLigMulti(ContexteMetier ContexteMetier, long LigMulti, bool ForceALL = true)
        {
            string Condition = string.Format("lig{0}.ligmulti = '{1}' and lig{0}.no_ent{0} = {2}", TypeText, LigMulti, "{0}");
            return LoadGenerique(ContexteMetier, Condition, ForceALL, 0);
        }

        /// <summary>
        /// Loads every line sharing the given line's ligmulti within each header; mode 0 loads all
        /// criteria and no new lines are added.
        /// </summary>
        public List<Ligne> LoadAllNoLigne(ContexteMetier ContexteMetier, long No_Ligne)
        {
            string Condition = string.Format("lig{0}.ligmulti IN(SELECT ligmulti FROM lig{0} WHERE no_lig{0} = {1}) and lig{0}.no_ent{0} = {2}", TypeText, No_Ligne, "{0}");
            return LoadGenerique(ContexteMetier, Condition, false, 0);
        }

        /// <summary>
        /// Loads just the given line; mode 1 loads only that line's criteria.
        /// </summary>
        public List<Ligne> LoadNoLigne(ContexteMetier ContexteMetier, long No_Ligne)
        {
            string Condition = string.Format("lig{0}.no_lig{0} = {1} and lig{0}.no_ent{0} = {2}", TypeText, No_Ligne, "{0}");
            return LoadGenerique(ContexteMetier, Condition, false, 1);
        }

        /// <summary>
        /// Lines sharing both the given line's ligmulti and its criteria, loading that single
        /// criteria.
        /// </summary>
        public List<Ligne> LoadAllNoLigneOnCritmod(ContexteMetier ContexteMetier, long No_Ligne)
        {
            string Condition = string.Format("lig{0}.ligmulti IN(SELECT ligmulti FROM lig{0} WHERE no_lig{0} = {1}) and lig{0}.no_critmod IN(SELECT no_critmod FROM lig{0} WHERE no_lig{0} = {1}) and lig{0}.no_ent{0} = {2}", TypeText, No_Ligne, "{0}");
            return LoadGenerique(ContexteMetier, Condition, false, 1);
        }
    }
}
