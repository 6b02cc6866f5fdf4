/*
 * Builds and manages stock entry documents (orders and movements) through MetierEntrer, with
 * static entry points for the replicator and web-service sessions. CalculTLRKey gives pending
 * entcde, entmvt and mvtmagasin rows a shared increasing key and replicates the updates.
 * ScanCommandes and ScanCloture keep one draft movement per scan command in the session, fill it
 * from barcode scans and later close it. AjustementDefectueux turns defective customer returns
 * into stock-defect or supplier-return movements inside one transaction, and closes them when the
 * transaction ends. ChangmentDeX, Annulation and AnnulationReliquats load an order or movement by
 * number, then cancel it, clone it, or cancel its remaining quantities.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepMetier;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TypeParametre = TemplateObjet.ParamsControl.TypeParametre;
using RepCommon;
using System.Data;
using System.Globalization;
using RepGestionSQL;
using TemplateObjet.SystemCaches;
using LoadResources;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        public const int MaxEntrance = 2;

        private long? _No_Collection;

        private long? _No_Double_Monnaie = null;
        private long? _No_Fournisseur = null;
        private bool _Multi = false;
        private decimal _Frais = 0;
        private long? _No_Entech =null;
        private int _flag = 0;
        internal bool NotGenerationPrix = false;
        private long? _No_Lien = null;
        private DateTime? _DatePre = null;

        private MetierModele _MetierModele = null;
        private MetierDisponibilite _MetierDisponibilite = null;
        private List<MetierModele.Taille> _Tailles = null;

        private TClassTables _Entete = null;

        /// <summary>
        /// Starts as Aucun. ChangmentDeX reads it to apply two rules that hold only for receptions:
        /// dropping the purchase coefficient, and cancelling before a draft clone.
        /// </summary>
        private TypeEntrer _TypeEntrer = TypeEntrer.Aucun;

        private IParamsValues _UserParams = null;
        public bool ForceCreatePrix = false;

        private TypeParametre.Arrondi _Arrondi;

        /// <summary>
        /// Holds the lock for the whole run, so two callers never hand out the same key. Returns
        /// how many rows got a key, not the key itself. The last key given stays in the static
        /// counter for the next call.
        /// </summary>
        public static long CalculTLRKey(ContexteMetier ContexteMetier)
        {
            lock (_lockobjet)
            {
                // The counter is seeded once per process from the highest key already in the three
                // tables or saved in maxtable under keytlrmvt. Later calls reuse the in-memory
                // value instead of reading it again.
                if(!_keytlr.HasValue)
                    _keytlr = Convert.ToInt32(ContexteMetier.SQLReader($"SELECT max(keytlr) FROM (\r\nSELECT max(COALESCE(keytlr, 0)) as  keytlr FROM entcde \r\nUNION SELECT max(COALESCE(keytlr, 0)) as  keytlr FROM entmvt\r\nUNION SELECT max(COALESCE(keytlr, 0)) as  keytlr FROM mvtmagasin\r\nUNION SELECT max_no_interne::integer as keytlr FROM maxtable WHERE nomtable = 'keytlrmvt') as r"));
                int count = 0;
                Instructions ins = new Instructions();
                // Picks at most 1000 committed rows that still have no key. Rows are ordered
                // entcde first, then entmvt, then mvtmagasin, oldest change first within each. For
                // mvtmagasin the maj threshold is 2 when the customer code contains "meta",
                // otherwise 1.
                ContexteMetier.SQLReader($"SELECT type, no FROM (\r\nSELECT 0 as type, no_entcde as no, t_lastmodif FROM entcde WHERE keytlr is null and maj = 2\r\nUNION SELECT 1 as type, no_entmvt as no, t_lastmodif  FROM entmvt  WHERE keytlr is null and maj = 2 \r\nUNION SELECT 2 as type, no_mvtmagasin as no, t_lastmodif FROM mvtmagasin  WHERE keytlr is null and maj >= {(ContexteMetier.IOLicence.CustomerCode.ToLower().IndexOf("meta") >= 0 ? 2 : 1)}\r\n) as r\r\nORDER BY type, t_lastmodif limit 1000", (data) =>
                {
                    count++;
                    // Each row takes the next value: with the counter at 41 and three pending
                    // rows, the rows get 42, 43 and 44.
                    _keytlr = _keytlr + 1;
                    string table = "";
                    // The type column chosen in the query maps back to the table to update.
                    switch (data.DataReader.GetInt32(0))
                    {
                        case 0: table = "entcde"; break;
                        case 1: table = "entmvt"; break;
                        case 2: table = "mvtmagasin"; break;
                    }
                    ins.Add(new InsUpdateMagic(table
                        , new Field("keytlr", _keytlr)
                        , data.DataReader.GetInt64(1)));
                });
                // The high-water mark is upserted into maxtable only when something was numbered.
                // It goes in the same instruction batch as the row updates, so later seeding also
                // sees the last key issued once the batch is applied.
                if (count > 0)
                {
                    ins.Add(new InstSQL($"INSERT INTO maxtable (max_no_interne, nomtable) VALUES ({_keytlr}, 'keytlrmvt') ON CONFLICT (nomtable) DO  UPDATE SET max_no_interne = {_keytlr}"));
                    ContexteMetier.SendToReplicateur(100, ins, Constantes.RepPriorities.Admin, Constantes.JobTypes.UserJob);
                }
                return count;
            }

        }

        public void ImpressionEtiquette(ContexteReplicateur ctx)
        {

        }

        /// <summary>
        /// Closes the draft movement that a scan session built for one command. The key is
        /// normalised as in ScanCommandes (trimmed, quotes stripped, lower case), so both find the
        /// same session entry. Returns the numbers of the closed headers, or an empty list when the
        /// session holds nothing or only an unsaved document.
        /// </summary>
        public static List<long> ScanCloture(ContexteReplicateur ctx, IWebServiceSession session, string commande, string options = "")
        {
            List<long> nomd = new List<long>(); 
            commande = commande.Trim().Trim('"').Trim().ToLower();
            var key = $"{commande}";
            var metierEntrer = session.GetData<MetierEntrer>(key, null);
            // A document still in creation was never saved, so it is left in the session
            // untouched.
            if (metierEntrer != null && !metierEntrer.IsCreation())
            {
                // The session entry is cleared before Cloture, so a later scan starts a new
                // document.
                session.SetData<string>(key, null);

                nomd.AddRange(metierEntrer.GetNoEntetes());
                metierEntrer.Cloture(ctx, false, false);
            }
            // The display label set by SetLibelleSession is cleared in every case.
            key = $"session:{commande}:nombon";
            session.SetData<string>(key, null);
            return nomd;
        }

        /// <summary>
        /// Handles one scan message from a web-service session. commandes holds the command at 0,
        /// the barcode at 1, the price at 2, the store number at 3, and optional article numbers
        /// from 4 on. The static lock o serializes scans, so two messages never build the same
        /// session document at once. Only the chgpv command is handled; any other is ignored.
        /// </summary>
        public static void ScanCommandes(ContexteReplicateur ctx, IWebServiceSession session, string[] commandes)
        {
            lock (o)
            {
                using (ctx.UseLog("Scan"))
                {
                    var commande = commandes[0].Trim().Trim('\"').Trim().ToLower();
                    var no_magasin = Convert.ToInt64(commandes[3].Trim('\"'));
                    DateTime date = DateTime.Now.Date;
                    // Leading zeros are stripped, so "0012345" and "12345" are looked up as the
                    // same barcode.
                    var code = commandes[1].Trim().Trim('\"').Trim().ToLower().TrimStart('0');
                    switch (commande)
                    {
                        case "chgpv":
                            {
                                var metierEntrer = GetMetier(ctx, session, commande, date, no_magasin, "Saisie par Rayonnage", TypeMvt.INVENTAIRE_EDS);
                                var lignes = metierEntrer.LoadLigneCritmod(ctx, code);
                                // An unknown barcode, or one whose model would have to be created,
                                // is logged as a warning. The message is then dropped with nothing
                                // saved.
                                if (lignes.Count == 0 || metierEntrer.MetierModele.IsCreation())
                                {
                                    ctx.Logs.Warning("Le code barres {0} est inconnu", code);
                                    return;
                                }

                                // Parsed with the invariant culture, so the price must use a dot:
                                // "12.50" gives 12.50m. The value is written as the sale price PV
                                // of each detail below.
                                decimal PA = Convert.ToDecimal(commandes[2].Trim('\"'), CultureInfo.InvariantCulture);
                                List<long> no_artl = new List<long>();
                                bool multiligne = false;
                                var critmod = metierEntrer.MetierModele.GetCritMod();
                                // When Pm is set, only the articles listed in the message are
                                // taken, and only those that exist in this crit/model.
                                if (critmod.Pm)
                                {
                                    for (int art = 4; art < commandes.Length; art++)
                                    {
                                        var no_libtaille = Convert.ToInt64(commandes[art].Trim().Trim('"').Trim());
                                        if (critmod.isArticleExiste(no_libtaille))
                                        {
                                            no_artl.Add(no_libtaille);
                                        }
                                    }
                                    // If none of the listed articles match, the store's articles
                                    // with the same pva and the same no_critmod as the scanned
                                    // barcode are used instead. Single quotes are doubled because
                                    // the barcode is inlined in the SQL.
                                    if (no_artl.Count == 0)
                                    {
                                        var codeSql = code.Replace("'", "''");
                                        no_artl = ctx.SqlList<long>($"SELECT no_libtaille FROM article as d WHERE pva = (SELECT pva FROM article as d1 LEFT JOIN critcode as cc USING(no_dispotaille) LEFT JOIN code as co USING(no_code)  WHERE code = '{codeSql}' and (type <= 2 or type >= 14) and d1.no_magasin = {no_magasin}) and no_critmod = (SELECT no_critmod FROM critcode as cc LEFT JOIN code as co USING(no_code) WHERE code = '{codeSql}' and (type <= 2 or type >= 14)) and d.no_magasin = {no_magasin}");
                                    }
                                }
                                else
                                {
                                    // Without Pm, every current size of the model that has an
                                    // article in this crit/model is taken.
                                    foreach (var taille in metierEntrer.MetierModele.GetTaillesEncours())
                                    {
                                        if (taille.No_LibTaille.HasValue && critmod.isArticleExiste(taille.No_LibTaille.Value))
                                        {
                                            no_artl.Add(taille.No_LibTaille.Value);
                                        }
                                    }
                                }


                                // All details go on the first loaded line. Each quantity is set to
                                // the article's current stock, so the counted quantity equals the
                                // stock already recorded.
                                foreach (var no_art in no_artl)
                                {
                                    multiligne = true;
                                    var detail = lignes[0].AddDetail(ctx, null, no_art);
                                    detail.PV = PA;
                                    detail.Qte = detail.AStock;
                                }
                                // Saving happens only when at least one article was added. The
                                // document's current creation state is passed to Sauvegarde.
                                if (multiligne)
                                {
                                    metierEntrer.Sauvegarde(ctx, metierEntrer.IsCreation());
                                    metierEntrer.SetLibelleSession(ctx, session, commande);

                                }
                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the draft movement for a scan command in three steps. It reuses the one in the
        /// session if it covers this store and date, else reloads the newest matching draft from
        /// entmvt, else creates a new one. The result is always put back in the session under the
        /// command key.
        /// </summary>
        private static MetierEntrer GetMetier(ContexteReplicateur ctx, IWebServiceSession session, string commande, DateTime date, long nomagasin, string libelle, TypeMvt typeMvt)
        {
            var key = $"{commande}";
            var metierEntrer = session.GetData<MetierEntrer>(key);
            if (metierEntrer != null)
            {
                // A session document from another store or another day is dropped, so a new day
                // starts a new document.
                if (!metierEntrer.Magasins().Contains(nomagasin) || metierEntrer.GetAllDateEnt() != date)
                    metierEntrer = null;
            };
            if (metierEntrer == null)
            {
                var tag = key.Replace("'", "''");
                // Matches drafts (maj = -1) tagged with the command, for this date, store and
                // movement type, whose number has low 14 bits (& 16383) equal to this context's
                // NUR. The highest number wins.
                var nom = ctx.SqlList<long>($"SELECT no_entmvt FROM entmvt WHERE tag = '{tag}' and maj = -1 and date_ent = '{StringSQL.FormatSQLDate(date)}' and no_magasin = {nomagasin} and no_entmvt & 16383 = {ctx.NUR} and  flag_type = {(int)typeMvt} ORDER BY no_entmvt DESC");
                if (nom.Count > 0)
                {
                    metierEntrer = LoadReception(ctx, nom[0]);
                    metierEntrer.SetLibelleSession(ctx, session, commande);
                }

            }
            if (metierEntrer == null)
            {
                // A new document gets one header for the store and is marked as a draft. It is
                // tagged with the command so the lookup above finds it again if the session is
                // lost.
                metierEntrer = CreateReception(ctx);
                metierEntrer.AddEntete(Convert.ToInt64(nomagasin));
                metierEntrer.SetAllTag(commande);
                metierEntrer.SetAllDateEnt(date);
                metierEntrer.SetAllLibelle(libelle);
                metierEntrer.SetAllFlagType(typeMvt);
                metierEntrer.SetAllFlagMaj(OpMaj.Brouillon);
            }
            session.SetData<MetierEntrer>(key, metierEntrer);
            return metierEntrer;
        }

        /// <summary>
        /// Stores an upper-case label in the session under session:{type}:nombon. The label is the
        /// formatted code of the first header followed by its collection's name. It needs at least
        /// one code and a collection number; GetAllNoCollection().Value throws when the collection
        /// is null.
        /// </summary>
        private void SetLibelleSession(ContexteReplicateur ctx, IWebServiceSession session, string type)
        {
            var key = $"session:{type}:nombon";
            session.SetData<string>(key, $"{ProcedureFormatage.PCode(GetCodeEnts()[0])} {(ctx.UserParams.SystemCache.Collections as CacheItemList<Collection>).GetByNo(GetAllNoCollection().Value).Libelle}".ToUpper());
        }
        /// <summary>
        /// Turns defective customer returns into stock movements and reports what was created in
        /// msg. Each detvte row found is flagged gdefectueux through the replicator. Depending on
        /// the supplier's gdefectueux mode, rows are then grouped per store into a STOCK_DEFECTUEUX
        /// movement, or per supplier and store into a RETOUR_VERS_FOURNISSEUR_DEFECTUEUX movement.
        /// </summary>
        public static void AjustementDefectueux(ContexteReplicateur ctx, StringBuilder msg)
        {

            StringBuilder query = new StringBuilder();
            query.Append("SELECT f.gdefectueux, d.no_detvte, a.no_magasin, f.no_fournisseur, c.no_critmod, d.no_article, a.pamp, a.pva, d.qt_vte, a.pa_hc, a.pvaht ");
            query.Append("FROM detvte AS d ");
            query.Append("LEFT JOIN ligvte AS l USING(no_ligvte) ");
            query.Append("LEFT JOIN article AS a USING(no_article) ");
            query.Append("LEFT JOIN critmod AS c on(c.no_critmod = a.no_critmod) ");
            query.Append("LEFT JOIN modele AS m USING(no_modele) ");
            query.Append("LEFT JOIN lienfourmarque AS lf USING(no_marque) ");
            query.Append("LEFT JOIN fournisseur AS f on(f.no_fournisseur = lf.no_fournisseur) ");
            // Keeps only live, committed (maj = 2) sale details of an article that have a negative
            // quantity, are marked defective and are not yet handled. The brand must have exactly
            // one non-quarantined supplier whose defect mode is not Aucune.
            query.AppendFormat("WHERE l.annulation = false and d.quarantaine = 0 AND d.no_article is not null AND d.defectueux AND not d.gdefectueux AND d.qt_vte < 0 AND d.maj = 2 AND " +
                                    "(SELECT count(*) " +
                                    "FROM lienfourmarque LEFT JOIN fournisseur on(fournisseur.no_fournisseur = lienfourmarque.no_fournisseur) " +
                                    "WHERE lienfourmarque.no_marque = m.no_marque AND fournisseur.quarantaine = 0 and gdefectueux != {0}) = 1 AND f.quarantaine = 0",
                                (int)norteRo.Metier.BaseSetup.MetierFournisseur.GDefectueux.Aucune);



            // listdetvte holds the detvte numbers to flag, per store. dicAjustement is keyed
            // store, then crit/model, then article. dicreturn adds the supplier number as the
            // outer key.
            Dictionary<long, List<long>> listdetvte = new Dictionary<long, List<long>>();
            Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>> dicAjustement = new Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>>();
            Dictionary<long, Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>>> dicreturn = new Dictionary<long, Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>>>();
            ctx.SQLReader(query.ToString(), (data) =>
            {
                var gDefectueux = (norteRo.Metier.BaseSetup.MetierFournisseur.GDefectueux)data.DataReader.GetInt32(0);
                var no_magasin = data.DataReader.GetInt64(2);
                // Every row is flagged, whatever the supplier's mode; only Ajutement and
                // RetourFour rows also produce a movement.
                if (!listdetvte.ContainsKey(no_magasin))
                    listdetvte.Add(no_magasin, new List<long>());
                listdetvte[no_magasin].Add(data.DataReader.GetInt64(1));

                Ajustement ajustement = new Ajustement();
                ajustement.No_Magasin = no_magasin;
                ajustement.No_Fournisseur = data.DataReader.GetInt64(3);
                ajustement.No_CritMod = data.DataReader.GetInt64(4);
                ajustement.No_Article = data.DataReader.GetInt64(5);
                ajustement.Pamp = data.DataReader.GetDecimal(6);
                ajustement.PVA = data.DataReader.GetDecimal(7);
                ajustement.Qt_Vte = data.DataReader.GetInt32(8);
                ajustement.PCF = data.DataReader.GetDecimal(9);
                ajustement.PVAHT = data.DataReader.GetDecimal(10);
                switch (gDefectueux)
                {
                    case norteRo.Metier.BaseSetup.MetierFournisseur.GDefectueux.Ajutement:
                        ADD(dicAjustement, ajustement);
                        break;
                    case norteRo.Metier.BaseSetup.MetierFournisseur.GDefectueux.RetourFour:
                        if (!dicreturn.ContainsKey(ajustement.No_Fournisseur))
                            dicreturn.Add(ajustement.No_Fournisseur, new Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>>());

                        ADD(dicreturn[ajustement.No_Fournisseur], ajustement);
                        break;
                }


            });

            // The movements created below are collected in mets and closed only from the EvCloture
            // handler, when the transaction ends.
            ContexteMetier.ContexteTransaction ct = ctx.Transaction(true);
            List<MetierEntrer> mets = new List<MetierEntrer>();
            ct.EvCloture += (sender, e) =>
            {//Si t'es dans une transaction il vaut mieux fonctionner avec un evernement pour les sauvegardes
                List<long> nomvt = new List<long>();
                foreach (var met in mets)
                {
                    nomvt.AddRange(met.GetNoEntetes());
                    met.Cloture(ctx, false, false);
                }
                // Reads back each closed header's code and collection name and writes one line per
                // document into msg. With no document, the message says there was nothing to
                // process.
                if (nomvt.Count > 0)
                {
                    query = new StringBuilder();
                    query.Append("SELECT e.code_ent, c.libelle ");
                    query.Append("FROM entmvt AS e ");
                    query.Append("LEFT JOIN collection AS c USING(no_collection) ");
                    query.AppendFormat("WHERE no_entmvt IN({0}) ", StringSQL.GenerationIN(nomvt));
                    ctx.SQLReader(query.ToString(), (data) =>
                    {
                        msg.AppendFormat("Création du bon {0} de la collection {1}\n".StringFormat(
                                            ProcedureFormatage.PCode(null, code_ent: data.DataReader.GetInt64(0)),
                                            data.DataReader.GetString(1).ToUpper()));
                    });
                }
                else
                    msg.Append("Aucun défectueux à traiter".Translate());
            };
            try
            {
                // Flag updates are sent per store, with that store number as target, before the
                // movements are built.
                foreach (var plm in listdetvte)
                {
                    Instructions ins = new Instructions();
                    foreach (var no_depvte in plm.Value)
                        ins.Add(new InsUpdateMagic("detvte", new Field("gdefectueux", true), no_depvte.ToString()));
                    ctx.SendToReplicateur(100, ins, Constantes.RepPriorities.Groupe, Constantes.JobTypes.UserJob, new string[] { plm.Key.ToString() });
                }
                if (dicAjustement.Count > 0)
                    Reception(ctx, dicAjustement, TypeMvt.STOCK_DEFECTUEUX, null, mets);
                if (dicreturn.Count > 0)
                    foreach (var no_fou in dicreturn.Keys)
                        Reception(ctx, dicreturn[no_fou], TypeMvt.RETOUR_VERS_FOURNISSEUR_DEFECTUEUX, no_fou, mets);
                // A CancelException rolls back without rethrowing, so the caller sees a normal
                // return. Any other error rolls back and is rethrown.
                ctx.Commit();
            }
            catch (CancelException)
            {
                ctx.RollBack();
            }
            catch
            {
                ctx.RollBack();
                throw;
            }
        }
        /// <summary>
        /// Adds one return to a store, crit/model, article tree. A second return of the same
        /// article only adds its quantity to the first entry and keeps the first entry's prices:
        /// returns of -1 and -2 give one entry with -3.
        /// </summary>
        private static void ADD(Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>> dic, Ajustement Ajustement)
        {
            if (!dic.ContainsKey(Ajustement.No_Magasin))
                dic.Add(Ajustement.No_Magasin, new Dictionary<long, Dictionary<long, Ajustement>>());
            if (!dic[Ajustement.No_Magasin].ContainsKey(Ajustement.No_CritMod))
                dic[Ajustement.No_Magasin].Add(Ajustement.No_CritMod, new Dictionary<long, Ajustement>());
            if (!dic[Ajustement.No_Magasin][Ajustement.No_CritMod].ContainsKey(Ajustement.No_Article))
                dic[Ajustement.No_Magasin][Ajustement.No_CritMod].Add(Ajustement.No_Article, Ajustement);
            else
                dic[Ajustement.No_Magasin][Ajustement.No_CritMod][Ajustement.No_Article].Qt_Vte += Ajustement.Qt_Vte;

        }
        /// <summary>
        /// Creates one movement per store in dic, with the default collection, the current date and
        /// time, the given movement type and the given supplier (null for stock adjustments). Each
        /// document is added to mets before any line, so the transaction handler closes it even if
        /// no line was added.
        /// </summary>
        private static void Reception(ContexteReplicateur ctx, Dictionary<long, Dictionary<long, Dictionary<long, Ajustement>>> dic, TypeMvt TypeMvt, long? No_Fournisseur, List<MetierEntrer> mets)
        {
            foreach (var no_mag in dic.Keys)
            {
                var rec = CreateReception(ctx);
                mets.Add(rec);
                rec.AddEntete(no_mag);
                rec.SetAllNoCollection(Convert.ToInt64(ctx.UserParams.LocalComportement.CollectionDefaut));
                rec.SetAllDateEnt(DateTime.Now);
                rec.SetAllFlagType(TypeMvt);
                rec.SetAllNoFournisseur(No_Fournisseur);
                foreach (var critmod in dic[no_mag].Keys)
                {
                    // AddLigne may return no line for a crit/model; that crit/model is then
                    // skipped without saving.
                    var cm = rec.AddLigne(ctx, No_Critmod: critmod);
                    if (cm.Count > 0)
                    {
                        var lv = cm[0];
                        foreach (var article in dic[no_mag][critmod].Keys)
                        {
                            var l = dic[no_mag][critmod][article];
                            // PA takes pamp and PCF takes pa_hc. The quantity stays negative, as
                            // read from the sale.
                            var det = lv.AddDetail(ctx, article, PCF: l.PCF, PA: l.Pamp);
                            det.SetPV(l.PVA, l.PVAHT);
                            det.Qte = l.Qt_Vte;
                        }
                        // Saved after each crit/model's details, so a document is written several
                        // times when a store has several crit/models.
                        rec.Sauvegarde(ctx, true);
                    }
                }
            }
        }

        /// <summary>
        /// Loads an order (cde) or movement (mvt) and cancels or clones it according to CloneType.
        /// A single number in No_Ent wins over a multi group in Entmulti; the group form is used
        /// only when No_Magasin is not given. Returns false for an unknown type, for nothing
        /// loaded, or for a document that cannot be cloned. Otherwise it returns true, even when a
        /// CancelException rolled the work back.
        /// </summary>
        public static bool ChangmentDeX(ContexteMetier ContexteMetier, string type, CloneType CloneType, long? No_Ent = null, long? Entmulti = null, List<long> No_Ents = null, long? No_Collection = null, long? No_Magasin = null, decimal? PaCoef = null, bool AutoCloture = true, List<long> noEntRetours = null, bool ChangeProcess = true)
        {
            using (ContexteMetier.UseLog("Clone", ChangeProcess: ChangeProcess))
            {
                MetierEntrer metierEntrer = null;
                switch (type.ToLower().Trim())
                {
                    case "cde":
                        if (No_Ent.HasValue)
                            metierEntrer = LoadCommand(ContexteMetier, No_Ent.Value);
                        else if (Entmulti.HasValue && !No_Magasin.HasValue)
                            metierEntrer = LoadCommandMulti(ContexteMetier, Entmulti.Value, No_Ents);
                        break;
                    case "mvt":
                        if (No_Ent.HasValue)
                            metierEntrer = LoadReception(ContexteMetier, No_Ent.Value);
                        else if (Entmulti.HasValue && !No_Magasin.HasValue)
                            metierEntrer = LoadReceptionMulti(ContexteMetier, Entmulti.Value, No_Ents);
                        break;
                    default:
                        return false;
                }
                if (metierEntrer == null)
                    return false;

                if (metierEntrer._TypeEntrer == TypeEntrer.Reception)
                {
                    var flagType = metierEntrer.GetAllMvtFlagType();
                    // Drops PaCoef so it is not applied to the clone. This covers receptions with
                    // a flag type at or above CUMUL_OR_MENS_VENTES, except the three inventory
                    // types listed, and depreciation cumulations.
                    if ((flagType >= TypeMvt.CUMUL_OR_MENS_VENTES && flagType != TypeMvt.INV_DEP_PDT_VENU && flagType != TypeMvt.INVENTAIRE_EDS && flagType != TypeMvt.INV_DEP_VENTE) || flagType == TypeMvt.CUMUL_MVT_DEPRECIATION)
                        PaCoef = null;
                }
                switch (CloneType)
                {
                    // Annule runs the cancellation directly, without opening a transaction here.
                    case CloneType.Annule:
                        Annulation(ContexteMetier, type, No_Ent, Entmulti, No_Ents);
                        break;
                    case CloneType.Brouillon:
                        if (!metierEntrer.IsClonableBouillons())
                            return false;
                        ContexteMetier.Transaction(true);
                        try
                        {
                            // For validation and control receptions, the original is cancelled
                            // before its draft copy is made; other documents are left as they are.
                            if (metierEntrer._TypeEntrer == TypeEntrer.Reception)
                            {
                                switch (metierEntrer.GetAllMvtFlagType())
                                {
                                    case TypeMvt.VALIDATION:
                                    case TypeMvt.CONTROLE_CEA:
                                    case TypeMvt.CONTROLE_CEA_OR_VALID:
                                    case TypeMvt.CONTROLE_CADEAU:
                                        Annulation(ContexteMetier, type, No_Ent, Entmulti, No_Ents);
                                        break;
                                }
                            }
                            metierEntrer.SetClone(ContexteMetier, type, CloneType.Brouillon, false, No_Collection, No_Magasin, PaCoef);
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
                        break;
                    // Moving to another collection or store always cancels the original first. It
                    // then clones it with AutoCloture and the optional return headers, all in one
                    // transaction.
                    case CloneType.CollectionMagasin:
                        if (!metierEntrer.IsClonable())
                            return false;
                        ContexteMetier.Transaction(true);
                        try
                        {
                            Annulation(ContexteMetier, type, No_Ent, Entmulti, No_Ents);
                            metierEntrer.SetClone(ContexteMetier, type, CloneType.CollectionMagasin, AutoCloture, No_Collection, No_Magasin, PaCoef, null, noEntRetours);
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
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Cancels an order or movement that is not yet cancelled. A document whose flag is
        /// Reliquat is cancelled by cloning it as an Annule copy, with ForceTag passed on; any
        /// other document is cancelled directly as a draft. An unknown type, nothing loaded, or an
        /// already cancelled document returns without doing anything.
        /// </summary>
        public static void Annulation(ContexteMetier ContexteMetier, string type, long? No_Ent = null, long? Entmulti = null, List<long> No_Ents = null, string ForceTag = null)
        {
            type = type.ToLower().Trim();
            MetierEntrer metierEntrer = null;
            string Libelle_Bon = "";
            switch (type)
            {
                case "cde":
                    if (No_Ent.HasValue)
                        metierEntrer = LoadCommand(ContexteMetier, No_Ent.Value);
                    else if (Entmulti.HasValue)
                        metierEntrer = LoadCommandMulti(ContexteMetier, Entmulti.Value, No_Ents);
                    Libelle_Bon = "commande(s)";
                    break;
                case "mvt":
                    if (No_Ent.HasValue)
                        metierEntrer = LoadReception(ContexteMetier, No_Ent.Value);
                    else if (Entmulti.HasValue)
                        metierEntrer = LoadReceptionMulti(ContexteMetier, Entmulti.Value, No_Ents);
                    Libelle_Bon = "réception(s)";
                    break;
                default:
                    return;
            }
            if (metierEntrer == null || metierEntrer.GetAllAnnulation())
                return;
            var stringNom = metierEntrer.GetNomCodeEnts();
            // The collection name is used only in the log lines below.
            var collection = (string)ContexteMetier.SQLReader($"SELECT libelle FROM collection WHERE no_collection = {metierEntrer.GetAllNoCollection()}");
            if (metierEntrer.GetAllFlagMaj() != OpMaj.Reliquat && type == "mvt" && (metierEntrer.GetNoEntcdeLien() ?? metierEntrer.GetNoEntcde()) != null)
            { //force la maj sur reliquat si c'est une réceptions suite à une commande
                // After Cloture, the document is reloaded from the database so the checks below
                // see its new flag.
                metierEntrer.Cloture(ContexteMetier, false, false);
                if (No_Ent.HasValue)
                    metierEntrer = LoadReception(ContexteMetier, No_Ent.Value);
                else if (Entmulti.HasValue)
                    metierEntrer = LoadReceptionMulti(ContexteMetier, Entmulti.Value, No_Ents);
            }
            if (metierEntrer.GetAllFlagMaj() == OpMaj.Reliquat)
            {//on fait le clone
                ContexteMetier.Logs.Info("Annulation par clonage du(es) bon(s) de {0} : {1} de la collection {2}".Translate(), Libelle_Bon, stringNom, collection);
                metierEntrer.SetClone(ContexteMetier, type, CloneType.Annule, true, null, null, null, ForceTag);
            }
            else
            {
                ContexteMetier.Logs.Info("Annulation (\"directe\") du(es) bon(s) de {0} : {1} de la collection {2}".Translate(), Libelle_Bon, stringNom, collection);
                metierEntrer.AnnulationBrouillions(ContexteMetier);
            }
        }

        /// <summary>
        /// Cancels the remaining quantities of an order. Only type cde is handled; any other type
        /// does nothing.
        /// </summary>
        public static void AnnulationReliquats(ContexteMetier ContexteMetier, string type, long No_Ent)
        {
            switch (type.ToLower().Trim())
            {
                case "cde":
                    LoadCommand(ContexteMetier, No_Ent).SetAnnuleReliquat(ContexteMetier);
                    break;
            }
        }

    }
}
