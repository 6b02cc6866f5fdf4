/*
 * Builds, finds and reloads the article lines of an entry document for each store header, keyed by
 * model criterion, and links them to order lines (ligcde). New lines come from AddNewLigne, which
 * walks every header in _Entete and every criterion of the current model. It creates one line row
 * per store and criterion and caches it in _DicLigneMagCrit, so a second call reuses the row
 * rather than adding another. The Load methods read stored lines through SQL filters, load the
 * matching criterion and rebuild that cache with _CalCulDicLigneMagCrit. Outside Cde-type entries
 * they also call _SymcCommand, which adds details copied from the linked order line. The
 * generation methods hand the line list to AllTaille.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Entrée 
    /// </summary>
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Entry point for adding lines: the first non-null key wins, so a model number takes
        /// precedence over a criterion, and a criterion over an order line. Example: No_Modele=10
        /// with No_Critmod=20 loads model 10 and ignores 20. The model and criterion branches only
        /// load state; the lines themselves come from AddNewLigne. An order line is only honoured
        /// when the entry is not of type Cde. Otherwise, with no model or criterion given, the call
        /// falls through to AddNewLigne on whatever model is already set.
        /// </summary>
        public List<Ligne> AddLigne(ContexteMetier ContexteMetier, long? No_Modele = null, long? No_Critmod = null, long? No_LigCde = null, bool autoCde = true)
        {
            // ResetLigne runs before every branch, the order-line branch included, so each branch
            // builds from the reset line state and not from the previous call's.
            ResetLigne();
            if (No_Modele != null)
            {
                LoadModele(ContexteMetier, No_Modele.Value);
            }
            else if (No_Critmod != null)
            {
                LoadCritmod(ContexteMetier, No_Critmod.Value);
            }
            else if (No_LigCde != null && _TypeEntrer != TypeEntrer.Cde)
            {
                // The order-line path returns its own result directly and skips the AddNewLigne
                // below, because it must also copy the order details after building the lines.
                return AddLigneCde(ContexteMetier, No_LigCde, autoCde);
            }
            return AddNewLigne();
        }


        /// <summary>
        /// qui va chercher la ligcde
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="No_LigCde"></param>
        /// <param name="autoCde">Si la commande est modifier, modifier toutes les lignes articles</param>
        /// <returns></returns>
        List<Ligne> AddLigneCde(ContexteMetier ContexteMetier, long? No_LigCde = null, bool autoCde = true)
        {
            // Repeats the caller's guard, so it returns null for a missing order line or a
            // Cde-type entry. Otherwise it reads the criterion of the order line and loads it as
            // the current criterion. It then builds one line per store and criterion, and only
            // after that syncs the order details, since _SymcCommand works on the line rows held
            // under each store header.
            if (No_LigCde != null && _TypeEntrer != TypeEntrer.Cde)
            {
                // SQLReader called with only a query yields a single value, cast straight to long
                // here; the order line number is formatted into the SQL text.
                long no_critmod = (long)ContexteMetier.SQLReader(string.Format("SELECT no_critmod " +
                    " FROM ligcde WHERE no_ligcde = {0}", No_LigCde));

                LoadCritmod(ContexteMetier, no_critmod);

                List<Ligne> newsLigne = AddNewLigne();

                // Runs after AddNewLigne so the details land on the rows created just above;
                // autoCde decides whether sibling order lines of the same ligmulti group are
                // synced as well.
                _SymcCommand(ContexteMetier, No_LigCde.Value, autoCde);

                return newsLigne;
            }
            return null;
        }


        /// <summary>
        /// Adds details to in-memory line rows from an order line (ligcde) and its details
        /// (detcde). The query returns, for each order detail, the order's store, the article, the
        /// prices, the criterion and a sibling count. Each result row is then applied to the
        /// matching line rows of every header in _DicEntMagasin.
        /// </summary>
        void _SymcCommand(ContexteMetier ContexteMetier, long No_LigCde, bool autoCde = true)
        {
            string sSql = "";

            // With more than one header and autoCde on, every order line sharing the ligmulti
            // group of the given one is read, and column 9 counts the ligcde rows of that group.
            // Example: a group of three order lines gives nbLigne = 3 on every row, so each row
            // only feeds the header of its own store. The & evaluates both operands but gives the
            // same result as && for two bools.
            if (_Entete.Count > 1 & autoCde)
            {
                sSql = string.Format(@"SELECT l.no_ligcde, e.no_magasin, d.no_detcde, d.no_article, d.pa_hc, d.pa, d.pv, COALESCE(d.pvht, 0), l.no_critmod, (SELECT count(*) FROM ligcde WHERE ligmulti in(SELECT ligmulti FROM ligcde WHERE no_ligcde = {0})), a.no_libtaille 
                                                            FROM ligcde as l LEFT JOIN entcde as e USING(no_entcde)
                                                            LEFT JOIN detcde as d USING(no_ligcde)
                                                            LEFT JOIN article as a USING(no_article)
                                                            WHERE ligmulti in(SELECT ligmulti FROM ligcde WHERE no_ligcde = {0})",
         No_LigCde);
            }
            else
            {
                // Single order line only: column 9 is the constant 1, which makes nbLigne <= 1
                // true below, so this one order line's details are copied to the lines of every
                // store header, not only its own store.
                sSql = string.Format(@"SELECT l.no_ligcde, e.no_magasin, d.no_detcde, d.no_article, d.pa_hc, d.pa, d.pv, COALESCE(d.pvht, 0), l.no_critmod, 1, a.no_libtaille
                                                            FROM ligcde as l LEFT JOIN entcde as e USING(no_entcde)
                                                            LEFT JOIN detcde as d USING(no_ligcde)
                                                            LEFT JOIN article as a USING(no_article)
                                                            WHERE no_ligcde = {0}",
                           No_LigCde);
            }

            // Columns are read by position, so both select lists must keep this order: 0 order
            // line, 1 store, 2 order detail, 3 article, 4 pa_hc, 5 pa, 6 pv, 7 pvht with null
            // turned into 0, 8 criterion, 9 group count, 10 no_libtaille (read into tag).
            ContexteMetier.SQLReader(sSql, data =>
            {
                long no_magasin = data.DataReader.GetInt64(1);
                long no_ligcde = data.DataReader.GetInt64(0);
                long no_detcde = data.DataReader.GetInt64(2);
                long no_article = data.DataReader.GetInt64(3);

                long no_critmod = data.DataReader.GetInt64(8);

                long nbLigne = data.DataReader.GetInt64(9);

                long tag = data.DataReader.GetInt64(10);

                foreach (TClassTable entMag in _DicEntMagasin.Values)
                {
                    // A header takes this row when the order line is alone in its group or belongs
                    // to the header's store; in a multi-store group each store keeps only its own
                    // order line.
                    if (nbLigne <= 1 || (long)entMag["no_magasin"] == no_magasin)
                    {
                        foreach (TClassTable row in entMag.GetTables("ligmvt"))
                        {
                            // Only rows with the same criterion and not flagged IsPrimaryKey are
                            // updated.
                            if ((long)row["no_critmod"] == no_critmod && !row.IsPrimaryKey)
                            {
                                Ligne ligne = new Ligne(row, this);
                                long? v = ligne.No_LigCde;
                                // A line already tied to another order line is left alone; an
                                // untied line is claimed by this order line. Rows for further
                                // details of the same order line still pass, so each detcde row
                                // adds its own detail to that line.
                                if (v == null || v == no_ligcde)
                                {
                                    ligne.No_LigCde = no_ligcde;
                                    // AddDetail gets a separate connection from GetNewConnexion,
                                    // which is disposed as soon as the detail is set.
                                    using (ContexteMetier cnxAutre = ContexteMetier.GetNewConnexion())
                                    {
                                        Detail det = null;
                                        // When the header's store differs from the order's store,
                                        // which is only reachable when nbLigne <= 1, the detail is
                                        // chosen by the size label from column 10 with no article.
                                        // In the order's own store the ordered article is passed
                                        // instead. Both branches pass columns 4 and 5 (pa_hc, pa).
                                        if ((long)entMag["no_magasin"] != no_magasin)
                                        {
                                            det = ligne.AddDetail(cnxAutre, null, tag, null,
                                                data.DataReader.GetDecimal(4),
                                                data.DataReader.GetDecimal(5), null);
                                        }
                                        else
                                        {
                                            det = ligne.AddDetail(cnxAutre, no_article, null, null,
                                                data.DataReader.GetDecimal(4),
                                                data.DataReader.GetDecimal(5), null);
                                        }
                                        // Sale prices pv and pvht are set once the detail exists,
                                        // then No_DetCde records the source order detail.
                                        det.SetPV(data.DataReader.GetDecimal(6), data.DataReader.GetDecimal(7));
                                        det.No_DetCde = no_detcde;
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Installs the given model through SetMetierModele, then builds one line per store header
        /// and criterion for it. Unlike the other AddLigne overload, this one does not call
        /// ResetLigne itself.
        /// </summary>
        public List<Ligne> AddLigne(ContexteMetier ContexteMetier, MetierModele MetierModele)
        {
            SetMetierModele(ContexteMetier, MetierModele);
            return AddNewLigne();
        }

        /// <summary>
        /// Returns one Ligne per store header and model criterion, creating a line row only when
        /// _DicLigneMagCrit has none for that store and MagicCritMod. With no model set, the list
        /// comes back empty. Example: two headers and three criteria give six Lignes, and a second
        /// call returns the same six rows without adding any.
        /// </summary>
        List<Ligne> AddNewLigne()
        {
            List<Ligne> newLignes = new List<Ligne>();
            if (_MetierModele != null)
            {
                // The first loop only looks at the first line of the first header, since every
                // level breaks. From it, it takes the AutoMulti and the ligmulti value so that new
                // rows join the same multi group as the existing lines.
                AutoMulti autoMulti = null;
                long? no_multi = null;

                foreach (TClassTable ent in _Entete)
                {
                    foreach (TClassTable lig in ent.GetTables("lig" + TypeText))
                    {
                        foreach (AutoCalcul autocalcul in lig.AutoCalCuls)
                        {
                            if (autocalcul is AutoMulti)
                            {
                                autoMulti = autocalcul as AutoMulti;
                                break;
                            }
                        }
                        // ligmulti is read as long?; a null here is kept and copied as null onto
                        // each new row.
                        no_multi = (long?)lig["ligmulti"];
                        break;
                    }
                    break;
                }

                // With no existing line carrying an AutoMulti, a fresh one is made; every row
                // created in this call then shares this single instance.
                if (autoMulti == null)
                {
                    autoMulti = new AutoMulti("ligmulti");
                }


                foreach (TClassTable ent in _Entete)
                {

                    long no_magasin = (long)ent["no_magasin"];
                    // Each store gets its own criterion cache the first time it is seen.
                    if (!_DicLigneMagCrit.ContainsKey(no_magasin))
                    {
                        _DicLigneMagCrit.Add(no_magasin, new Dictionary<MagicNumber, TClassTable>());
                    }

                    TClassTables LigMag = ent.GetTables("lig" + TypeText);

                    foreach (MetierModele.CritMod critMod in _MetierModele.GetCritMods())
                    {
                        MagicNumber magicComb = critMod.MagicCritMod;

                        TClassTable LigCritmod = null;
                        // New row: it gets the shared AutoMulti and the ligmulti value, and
                        // SetPointeurMemoire links its no_critmod to critMod._CritMod. The CritMod
                        // object is also kept on the row under metiermodele.critmod, the same key
                        // _CalCulDicLigneMagCrit fills for loaded rows.
                        if (!_DicLigneMagCrit[no_magasin].ContainsKey(magicComb))
                        {

                            LigCritmod = LigMag.AddNewClassTable();
                            LigCritmod.AddAutoCalcul(autoMulti);
                            LigCritmod["ligmulti"] = no_multi;
                            LigCritmod.SetPointeurMemoire(critMod._CritMod, "no_critmod");
                            LigCritmod["metiermodele.critmod"] = critMod;


                            _DicLigneMagCrit[no_magasin].Add(magicComb, LigCritmod);
                        }
                        else
                        {
                            // Existing row, built by an earlier call or registered from the
                            // database by _CalCulDicLigneMagCrit; it is wrapped again rather than
                            // duplicated.
                            LigCritmod = _DicLigneMagCrit[no_magasin][magicComb];
                        }


                        Ligne newLigne = new Ligne(LigCritmod, this);

                        // DatePrev is only assigned when _DatePre is set; with null this code
                        // leaves each Ligne's DatePrev as it is.
                        if (_DatePre != null)
                        {
                            newLigne.DatePrev = _DatePre;

                        }
                        newLignes.Add(newLigne);
                    }
                }
            }
            return newLignes;
        }

        /// <summary>
        /// Registers loaded line rows in the criterion cache so AddNewLigne reuses them instead of
        /// adding new rows. Each row whose no_critmod equals a model criterion gets that CritMod
        /// attached. Only the first such row per store and MagicCritMod enters the cache; later
        /// ones keep their attachment but are not cached. It reads _MetierModele, so callers load
        /// the criterion first.
        /// </summary>
        private void _CalCulDicLigneMagCrit(long no_magasin, IEnumerable<TClassTable> lignes)
        {
            if (!_DicLigneMagCrit.ContainsKey(no_magasin))
            {
                _DicLigneMagCrit.Add(no_magasin, new Dictionary<MagicNumber, TClassTable>());
            }



            foreach (MetierModele.CritMod critMod in _MetierModele.GetCritMods())
            {
                foreach (TClassTable LigCritmod in lignes)
                {
                    if (LigCritmod["no_critmod"].Equals(critMod.No_CritMod))
                    {

                        MagicNumber magicComb = critMod.MagicCritMod;
                        LigCritmod["metiermodele.critmod"] = critMod;
                        if (!_DicLigneMagCrit[no_magasin].ContainsKey(magicComb))
                        {
                            _DicLigneMagCrit[no_magasin].Add(magicComb, LigCritmod);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Charge une ligne par son Tag
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="TagLigne"></param>
        /// <returns></returns>
        public Ligne LoadLigneTag(ContexteMetier ContexteMetier, string TagLigne)
        {
            // Works only on a single header that is already saved; otherwise it returns null. The
            // first header flagged IsPrimaryKey is searched, and its result is returned whether
            // null or not, so later headers are never read.
            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                foreach (TClassTable ent in _Entete)
                {
                    if (ent.IsPrimaryKey)
                    {
                        TClassTables ligs = ent.GetTables("lig" + TypeText);
                        ligs.TypeRW = TypeRW.KeepClassTables;
                        // The tag goes into the SQL text with single quotes doubled, and the read
                        // is limited to this header's lines through the no_ent + TypeText column.
                        ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".tag = '" + TagLigne.Replace("'", "''") + @"' and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText]));
                        Ligne ligne = null;
                        foreach (TClassTable lig in ligs)
                        {
                            ligne = new Ligne(lig, this);
                            break;
                        }

                        if (ligne != null)
                        {
                            // A line without a criterion is returned without loading a criterion,
                            // filling the cache or syncing order details.
                            if (ligne.No_CritMod != null)
                            {
                                LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);


                                long no_magasin = (long)ent["no_magasin"];
                                // Every row read, not only the returned one, goes into the cache,
                                // so a later AddNewLigne reuses these rows for this header's
                                // store.
                                _CalCulDicLigneMagCrit(no_magasin, ligs);

                                // The sync only runs for entries not of type Cde whose line is
                                // linked to an order line, and it uses the default autoCde of
                                // true.
                                if (_TypeEntrer != TypeEntrer.Cde)
                                {
                                    if (ligne.No_LigCde != null)
                                    {
                                        _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                    }
                                }
                            }
                        }
                        return ligne;

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Charge une ligne par son Tag
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="TagMeta"></param>
        /// <returns></returns>
        public Ligne LoadLigneTagMeta(ContexteMetier ContexteMetier, string TagMeta)
        {
            // Same flow as LoadLigneTag, but matched on tagmeta instead of tag; only the first
            // matching row is wrapped and returned.
            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                foreach (TClassTable ent in _Entete)
                {
                    if (ent.IsPrimaryKey)
                    {
                        TClassTables ligs = ent.GetTables("lig" + TypeText);
                        ligs.TypeRW = TypeRW.KeepClassTables;
                        ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".tagmeta = '" + TagMeta.Replace("'", "''") + @"' and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText]));
                        Ligne ligne = null;
                        foreach (TClassTable lig in ligs)
                        {
                            ligne = new Ligne(lig, this);
                            break;
                        }

                        if (ligne != null)
                        {
                            if (ligne.No_CritMod != null)
                            {
                                LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);


                                long no_magasin = (long)ent["no_magasin"];
                                _CalCulDicLigneMagCrit(no_magasin, ligs);

                                if (_TypeEntrer != TypeEntrer.Cde)
                                {
                                    if (ligne.No_LigCde != null)
                                    {
                                        _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                    }
                                }
                            }
                        }
                        return ligne;

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Charge une ligne par son codebarre
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="code_ligne"></param>
        /// <returns></returns>
        public Ligne LoadLigneCodeligneSimple(ContexteMetier ContexteMetier, long code_ligne)
        {
            // Single-header loader that matches on the stored code_ligne shifted right by 14 bits,
            // so stored codes that differ only in their low 14 bits all match the same input.
            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                foreach (TClassTable ent in _Entete)
                {
                    if (ent.IsPrimaryKey)
                    {
                        TClassTables ligs = ent.GetTables("lig" + TypeText);

                        ligs.TypeRW = TypeRW.KeepClassTables;
                        // Example: a stored code_ligne of 81927 (5 × 16384 + 7) shifts to 5, so it
                        // is found with code_ligne 5.
                        ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".code_ligne >> 14 = " + code_ligne + " and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText]));

                        Ligne ligne = null;
                        // No break here: when several rows match, the last one read becomes the
                        // returned line, while all of them enter the cache.
                        foreach (TClassTable lig in ligs)
                        {
                            ligne = new Ligne(lig, this);
                        }

                        if (ligne != null)
                        {
                            if (ligne.No_CritMod != null)
                            {
                                LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);

                                long no_magasin = (long)ent["no_magasin"];
                                _CalCulDicLigneMagCrit(no_magasin, ligs);

                                if (_TypeEntrer != TypeEntrer.Cde)
                                {
                                    if (ligne.No_LigCde != null)
                                    {
                                        _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                    }
                                }


                            }
                        }
                        return ligne;
                    }
                }
            }
            return null;
        }




        /// <summary>
        /// Charge une ligne par son codebarre et TAG
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="no_critmod"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public Ligne LoadLigneCodeligneSimpleTag(ContexteMetier ContexteMetier, string no_critmod, string tag)
        {
            // Same single-header flow, filtered by tag and criterion together; a null tag is
            // searched as an empty string.
            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                foreach (TClassTable ent in _Entete)
                {
                    if (ent.IsPrimaryKey)
                    {
                        TClassTables ligs = ent.GetTables("lig" + TypeText);
                        ligs.TypeRW = TypeRW.KeepClassTables;
                        // A no_critmod that does not parse as a long becomes NULL, and no_critmod
                        // = NULL is never true in SQL, so nothing matches and null is returned.
                        // Only the parsed number's own text, not the input string, reaches the
                        // query.
                        string critmodSql = long.TryParse(no_critmod, out long critmodValue) ? critmodValue.ToString() : "NULL";
                        ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".tag = '" + (tag ?? "").Replace("'", "''") + @"' and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText] + " and lig" + TypeText + ".no_critmod = " + critmodSql));



                        Ligne ligne = null;
                        foreach (TClassTable lig in ligs)
                        {
                            ligne = new Ligne(lig, this);
                        }

                        if (ligne != null)
                        {
                            if (ligne.No_CritMod != null)
                            {
                                LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);

                                long no_magasin = (long)ent["no_magasin"];
                                _CalCulDicLigneMagCrit(no_magasin, ligs);

                                if (_TypeEntrer != TypeEntrer.Cde)
                                {
                                    if (ligne.No_LigCde != null)
                                    {
                                        _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                    }
                                }
                            }
                        }
                        return ligne;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Charge une ligne par son codebarre
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="code_ligne"></param>
        /// <returns></returns>
        public Ligne LoadLigneCodeligne(ContexteMetier ContexteMetier, long code_ligne)
        {
            // Exact code_ligne match, unlike LoadLigneCodeligneSimple which compares only the bits
            // above the low 14; the last matching row wins.
            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                foreach (TClassTable ent in _Entete)
                {
                    if (ent.IsPrimaryKey)
                    {
                        TClassTables ligs = ent.GetTables("lig" + TypeText);

                        ligs.TypeRW = TypeRW.KeepClassTables;
                        ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".code_ligne = " + code_ligne + " and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText]));

                        Ligne ligne = null;
                        foreach (TClassTable lig in ligs)
                        {
                            ligne = new Ligne(lig, this);
                        }

                        if (ligne != null)
                        {
                            if (ligne.No_CritMod != null)
                            {
                                LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);

                                long no_magasin = (long)ent["no_magasin"];
                                _CalCulDicLigneMagCrit(no_magasin, ligs);

                                if (_TypeEntrer != TypeEntrer.Cde)
                                {
                                    if (ligne.No_LigCde != null)
                                    {
                                        _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                    }
                                }
                            }
                        }
                        return ligne;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Charge une ligne par son numéro
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="No_Ligne"></param>
        /// <returns></returns>
        public Ligne LoadLigneNoLigne(ContexteMetier ContexteMetier, long No_Ligne)
        {
            // Looks the line up by its own number within the saved header, then does the same
            // criterion loading, caching and order sync as the other single-line loaders.
            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                foreach (TClassTable ent in _Entete)
                {
                    if (ent.IsPrimaryKey)
                    {
                        TClassTables ligs = ent.GetTables("lig" + TypeText);

                        ligs.TypeRW = TypeRW.KeepClassTables;
                        ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".no_lig" + TypeText + " = " + No_Ligne + " and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText]));



                        Ligne ligne = null;
                        foreach (TClassTable lig in ligs)
                        {
                            ligne = new Ligne(lig, this);
                        }

                        if (ligne != null)
                        {
                            if (ligne.No_CritMod != null)
                            {
                                LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);

                                long no_magasin = (long)ent["no_magasin"];
                                _CalCulDicLigneMagCrit(no_magasin, ligs);

                                if (_TypeEntrer != TypeEntrer.Cde)
                                {
                                    if (ligne.No_LigCde != null)
                                    {
                                        _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                    }
                                }
                            }
                        }
                        return ligne;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// detruit toutes les lignes avec multi different de la premiere
        /// </summary>
        /// <param name="lignes"></param>
        void _RemoveAutreMulti(TClassTables lignes)
        {
            // The reference is the first row with a non-null ligmulti, because a null value leaves
            // no_multi null and the next row becomes the reference again. Rows before it with null
            // ligmulti are kept; after it, any row with another value, null included, is deleted.
            // Example: ligmulti 7, 7, 9 deletes only the third row.
            long? no_multi = null;
            // Rows to delete are gathered first and deleted after the loop, so Delete is never
            // called while lignes is being enumerated.
            List<TClassTable> rems = new List<TClassTable>();
            foreach (TClassTable lig in lignes)
            {
                if (no_multi == null)
                {
                    no_multi = (long?)lig["ligmulti"];
                    continue;
                }

                if (no_multi != (long?)lig["ligmulti"])
                {
                    rems.Add(lig);
                }
            }

            foreach (TClassTable rem in rems)
            {
                rem.Delete();
            }
        }

        /// <summary>
        /// Charge toutes les lignes pour le critmod et le DatePrev suivant le type d'entrée
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="No_Critmod"></param>
        /// <returns></returns>
        public Ligne LoadOneLigneCritmod(ContexteMetier ContexteMetier, long No_Critmod, ref int cptligne, DateTime? DatePrev = null)
        {
            // cptligne is zeroed first so callers see 0 whenever the method returns null without
            // reading.
            cptligne = 0;

            if (IsOneEntete && !_Entete.IsCreation)
            {
                ResetLigne();
                // Unlike the other single-line loaders, the header is not checked with
                // IsPrimaryKey, and the method returns from the first header in every case.
                foreach (TClassTable ent in _Entete)
                {
                    TClassTables ligs = ent.GetTables("lig" + TypeText);

                    ligs.TypeRW = TypeRW.KeepClassTables;

                    string sDate = "";
                    // The delivery-date filter only applies to Cde-type entries; for other types
                    // DatePrev is ignored.
                    if (DatePrev.HasValue && _TypeEntrer == TypeEntrer.Cde)
                    {
                        sDate = " and lig" + TypeText + ".date_liv = '" + StringSQL.FormatSQLDate(DatePrev.Value) + "'";
                    }

                    ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".no_critmod = " + No_Critmod + " and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText] + sDate));


                    // Rows of other multi groups are deleted before the last remaining row is
                    // wrapped and returned.
                    _RemoveAutreMulti(ligs);

                    Ligne ligne = null;
                    foreach (TClassTable lig in ligs)
                    {
                        ligne = new Ligne(lig, this);
                    }

                    if (ligne != null)
                    {
                        if (ligne.No_CritMod != null)
                        {
                            LoadCritmod(ContexteMetier, ligne.No_CritMod.Value);

                            long no_magasin = (long)ent["no_magasin"];
                            _CalCulDicLigneMagCrit(no_magasin, ligs);

                            if (_TypeEntrer != TypeEntrer.Cde)
                            {
                                if (ligne.No_LigCde != null)
                                {
                                    _SymcCommand(ContexteMetier, ligne.No_LigCde.Value);
                                }
                            }
                        }
                    }

                    // cptligne reports ligs.Count taken after _RemoveAutreMulti ran.
                    cptligne = ligs.Count;

                    return ligne;
                }
            }
            return null;
        }

        /// <summary>
        /// Charge toutes les lignes pour le critmod et le DatePrev suivant le type d'entrée
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="codeBarre"></param>
        /// <param name="DatePrev"></param>
        /// <returns></returns>
        public List<Ligne> LoadLigneCritmod(ContexteMetier ContexteMetier, string codeBarre, DateTime? DatePrev = null, bool ForceALL = false)
        {
            // Looks up the criterion from a barcode, then returns every stored line of that
            // criterion across all saved headers. If LoadCritmod leaves no model, or a model still
            // being created, the list comes back empty. Unlike the single-line loaders, no
            // IsOneEntete check is made.
            List<Ligne> data = new List<Ligne>();

            ResetLigne();

            LoadCritmod(ContexteMetier, codeBarre);

            if (MetierModele == null || MetierModele.IsCreation())
            {
                return data;
            }


            foreach (TClassTable ent in _Entete)
            {
                if (ent.IsPrimaryKey)
                {
                    TClassTables ligs = ent.GetTables("lig" + TypeText);

                    ligs.TypeRW = TypeRW.KeepClassTables;

                    string sDate = "";
                    if (DatePrev != null && _TypeEntrer == TypeEntrer.Cde)
                    {
                        sDate = " and lig" + TypeText + ".date_liv = '" + StringSQL.FormatSQLDate(DatePrev.Value) + "'";
                    }

                    // The criterion number comes from the model just loaded, since the input is a
                    // barcode.
                    ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".no_critmod = " + MetierModele.GetCritMod().No_CritMod + " and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText] + sDate));

                    _RemoveAutreMulti(ligs);

                    foreach (TClassTable lig in ligs)
                    {
                        data.Add(new Ligne(lig, this));
                    }

                    // The sync uses data[0], the first line collected so far across headers, and
                    // runs once for each header that has rows.
                    if (ligs.Count > 0)
                    {
                        long no_magasin = (long)ent["no_magasin"];
                        _CalCulDicLigneMagCrit(no_magasin, ligs);

                        if (_TypeEntrer != TypeEntrer.Cde)
                        {
                            if (data[0].No_LigCde != null)
                            {
                                _SymcCommand(ContexteMetier, data[0].No_LigCde.Value);
                            }
                        }
                    }
                }
            }

            // ForceALL drops the list read above and returns AddNewLigne's result instead: one
            // line per store and criterion of the model. It reuses the rows just cached, adds rows
            // for criteria that have none, and passes the list to AllTaille with false.
            if (ForceALL)
            {
                data = AddNewLigne();
                AllTaille(ContexteMetier, data, false);
            }


            return data;
        }

        /// <summary>
        /// Charge toutes les lignes pour le critmod et le DatePrev suivant le type d'entrée
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="No_Critmod"></param>
        /// <param name="DatePrev"></param>
        /// <returns></returns>
        public List<Ligne> LoadLigneCritmod(ContexteMetier ContexteMetier, long No_Critmod, DateTime? DatePrev = null, bool ForceALL = false)
        {
            // Same flow as the barcode overload, with the criterion number given directly; the
            // model comes from LoadCritmod on that same number.
            List<Ligne> data = new List<Ligne>();

            ResetLigne();

            LoadCritmod(ContexteMetier, No_Critmod);

            if (MetierModele == null || MetierModele.IsCreation())
            {
                return data;
            }

            foreach (TClassTable ent in _Entete)
            {
                if (ent.IsPrimaryKey)
                {
                    TClassTables ligs = ent.GetTables("lig" + TypeText);

                    ligs.TypeRW = TypeRW.KeepClassTables;

                    string sDate = "";
                    if (DatePrev != null && _TypeEntrer == TypeEntrer.Cde)
                    {
                        sDate = " and lig" + TypeText + ".date_liv = '" + StringSQL.FormatSQLDate(DatePrev.Value) + "'";
                    }

                    ligs.Read(ContexteMetier, new ChampWhere("lig" + TypeText, "lig" + TypeText + ".no_critmod = " + No_Critmod + " and lig" + TypeText + ".no_ent" + TypeText + " = " + ent["no_ent" + TypeText] + sDate));

                    _RemoveAutreMulti(ligs);

                    foreach (TClassTable lig in ligs)
                    {
                        data.Add(new Ligne(lig, this));
                    }

                    if (ligs.Count > 0)
                    {
                        long no_magasin = (long)ent["no_magasin"];
                        _CalCulDicLigneMagCrit(no_magasin, ligs);

                        if (_TypeEntrer != TypeEntrer.Cde)
                        {
                            if (data[0].No_LigCde != null)
                            {
                                _SymcCommand(ContexteMetier, data[0].No_LigCde.Value);
                            }
                        }
                    }
                }
            }


            if (ForceALL)
            {
                data = AddNewLigne();
                AllTaille(ContexteMetier, data, false);
            }


            return data;
        }


        /// <summary>
        /// OK magique
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="no_grilletaille"></param>
        public void SetModeleGrilleTaille(ContexteMetier ContexteMetier, long? no_grilletaille)
        {
            // Acts only while the model is still being created and a grid is given; otherwise
            // nothing happens. Locking on this serialises the grid change and rebuild with any
            // other code locking this instance. _Tailles is cleared and the model's sizes fetched
            // again before the lines for every store and criterion are rebuilt and passed to
            // AllTaille with true.
            if (_MetierModele != null && _MetierModele.IsCreation() && no_grilletaille != null)
            {
                lock (this)
                {
                    _MetierModele.SetModeleGrilleTaille(no_grilletaille);
                    _Tailles = null;
                    _MetierModele.GetTailles(ContexteMetier, true, false, true, null);

                    AllTaille(ContexteMetier, AddNewLigne(), true);
                }
            }

        }


        /// <summary>
        /// Génération de toutes les lignes suivant le critmod et les tailles
        /// En prennant en compte les couleurs et les tissus
        /// </summary>
        /// <param name="ContexteMetier"></param>
        public void GenerationAllLigne(ContexteMetier ContexteMetier)
        {
            // Builds or reuses the line for each store and criterion of the current model and
            // passes the whole list to AllTaille with false.
            AllTaille(ContexteMetier, AddNewLigne(), false);
        }

        /// <summary>
        /// Sauvegarde puis recharge le modele et regenere toutes les lignes
        /// </summary>
        /// <param name="ContexteMetier"></param>
        public void ForceSauveNewAllLigne(ContexteMetier ContexteMetier)
        {
            // Saving comes before the model number is read, and .Value throws
            // InvalidOperationException if GetModeleNoModele still returns null. ResetLigne then
            // runs before LoadModele, after which sizes are fetched and lines rebuilt for every
            // store and criterion.
            base.Sauvegarde(ContexteMetier, true);
            long no_modele = MetierModele.GetModeleNoModele().Value;
            ResetLigne();
            LoadModele(ContexteMetier, no_modele);
            MetierModele.GetTailles(ContexteMetier, true, false, false, null);
            AllTaille(ContexteMetier, AddNewLigne(), false);
        }
    }
}
