/*
 * Turns scanned barcode quantities, or the open quantities of movement lines, into transfer data
 * grouped by model and shop pair, then imports that data as stock movements inside a transaction.
 * MiseTransfertBarre merges the barcodes, resolves them against one movement through
 * CalculInfoTra, regroups the result into LigneTra per model-emitter-receiver key and size order,
 * picks an import path, then commits. The commit fires a close event whose handler calls
 * EcritureJournal with flags set during the import. ControlMvtMagasins and ControlEntTraBar check
 * that the selected movements share one type and one update state before a control import.
 * MiseTransfert builds the same DicTra shape from outstanding order quantities and passes it to
 * another overload.
 */
using LoadResources;
using logger;
using RepCommon;
using norteRo.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using static TemplateObjet.ProgressTraitment;
using static RepMetier.CMetier;
using TemplateObjet.API;
using System.Net.Http;
using Newtonsoft.Json;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        #region Mise a jour transfert Universal
        /// <summary>
        /// Fonction permettant la mise à jour de transfert par réception ou emission
        /// CodeBarres : liste des CB a importer
        /// Reliquat : true si on traite les réilquats
        /// typeuniversalmvt : permet de savoir si on importe des entrées de stock ou sortie de stock depuis universal
        /// InsExterieur : ces instructions doivent être à true si on souhaite mettre à jour des informations sur un autre site 
        /// </summary>
        public static Tuple<bool, List<MAJCBErreur>> MiseTransfertBarre(ContexteMetier ContexteMetier, List<CodeQte> CodeBarres, long NoMvtMagasin, ref ULog ULog, DateTime DateValeur, bool Reliquat = true, TypeUniversalMvt typeuniversalmvt = TypeUniversalMvt.ControleTraCI, string libelle = "", decimal CoefPA = 1, Instructions InsExterieur = null)
        {
            //Fonctionnement de la maj sur une base docuniversal
            //facture fournisseur/client -> pas de commande (pas de reliquat) -> on importe le code barre comme une entrée depot/boutique
            //entrée de stock -> on décode les codes barre pour avoir les quantités -> on passe sur l'immportation en entrée depot/boutique
            //sortie de stock -> on décode les codes barre pour avoir les quantités -> on importe le code barre comme une commande interne
            // puis -> on importe le code barre comme une sortie depot/boutique

            List<MAJCBErreur> errorlist = new List<MAJCBErreur>();
            //on calcule la qte importé depuis universal 
            Dictionary<string, CodeQte> decodebarres = new Dictionary<string, CodeQte>();
            // Each code is trimmed and stripped of leading zeros before it becomes a key, so
            // variants of one code are merged and their quantities added. For example, "00123 "
            // with 2 and "123" with 3 give one entry "123" with 5.
            foreach (CodeQte bc in CodeBarres)
            {
                string code = bc.Code.Trim().TrimStart('0');
                // A new CodeQte is stored rather than bc itself, so adding quantities later does
                // not change the objects the caller passed in.
                if (decodebarres.ContainsKey(code))
                    decodebarres[code].Qte += bc.Qte;
                else
                    decodebarres.Add(code, new CodeQte(code, bc.Qte));
            }

            //on vérifie que les bons existent, on remplit les liste
            Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra = new Dictionary<string, Dictionary<int, List<InfoTra>>>();
            // DicCodeErreur collects the summed quantity of each code that could not be tied to a
            // model and size.
            Dictionary<string, int> DicCodeErreur = new Dictionary<string, int>();
            // Both counters start at zero because CalculInfoTra continues counting from the values
            // it receives.
            int Cpt = 0, Cpt2 = 0;
            // This overload queries the normalised codes against the target movement and files
            // each identified row in DicTra by model-emitter-receiver key, then by size order. Cpt
            // counts every row returned and Cpt2 counts only identified rows. It also removes
            // found codes from decodebarres.
            CalculInfoTra(ContexteMetier, DicTra, DicCodeErreur, ref Cpt, ref Cpt2, decodebarres, NoMvtMagasin);

            // If no row came back for any barcode, every code is reported as given by the caller,
            // not normalised. The method then returns false before any log or transaction is
            // opened.
            if (Cpt == 0)
            {
                foreach (CodeQte bcerreur in CodeBarres)
                    errorlist.Add(new MAJCBErreur(bcerreur.Code, "référence non trouvée dans le transfert indiqué", null));//votre code barre appartient-il au bon bon
                return new Tuple<bool, List<MAJCBErreur>>(false, errorlist);
            }            

            //test pour travail sur une betc déjà ouverte
            LogSwitch LS = null;
            try
            {
                // When no log is supplied, a "Transfert" log switch is opened here and the
                // caller's ref variable is pointed at ContexteMetier.Logs. A non-null LS later
                // tells the finally block to close that log.
                if ( ULog == null)
                {
                    LS = ContexteMetier.UseLog("Transfert", true, true);
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("Mise à jour de transfert"));
                }
                // A local copy is needed because a ref parameter cannot be used inside the
                // anonymous method that is registered on the transaction below.
                ULog ulog = ULog;

                ulog.Info(LoadPack.StringFormat("Mise à jour de transfert :  {0}",libelle));

                //On enregistre les codes en erreur, on ajoute les codes barres en erreur
                foreach (KeyValuePair<string, int> bcerreur in DicCodeErreur)
                {
                    // Each unmatched code is logged with its quantity and added to the returned
                    // errors, while the identified codes still go on. When none were identified
                    // (Cpt2 is zero), the method returns false with these errors only.
                    ulog.Warning(LoadPack.StringFormat("Quantité(s) demandé(s) {0} pour le code barres inconnu {1}", bcerreur.Value, bcerreur.Key));
                    errorlist.Add(new MAJCBErreur(bcerreur.Key, "référence non trouvée dans le transfert indiqué", null));//votre code barre appartient-il au bon bon
                }
                //il n'y a rien à déplacer
                if (Cpt2 == 0)
                    return new Tuple<bool, List<MAJCBErreur>>(false, errorlist);

                //On individualise les modes de regroupement
                Dictionary<string, LigneTra> DicLT = new Dictionary<string, LigneTra>();
                // DicMetierMvt starts empty and is filled by the import call chosen below. The
                // commit handler reads this same instance.
                Dictionary<string, MetierMvt> DicMetierMvt = new Dictionary<string, MetierMvt>();
                // Regrouping: every model-emitter-receiver key gets one LigneTra, and every size
                // order becomes one CTailles entry keyed by the order's string form. The entry's
                // Qte is the sum of ite.Qte() over all matching lines. For example, two lines
                // under "10-1-2" with size order 3 and quantities 2 and 4 give size "3" with Qte
                // 6.
                foreach (KeyValuePair<string, Dictionary<int, List<InfoTra>>> kvp in DicTra)
                    foreach (KeyValuePair<int, List<InfoTra>> kvp2 in kvp.Value)
                    {
                        string sss = kvp2.Key.ToString();
                        foreach (InfoTra ite in kvp2.Value)
                        {
                            string cle = string.Format("{0}-{1}-{2}", ite.No_Critmod, ite.No_MagasinE, ite.No_MagasinR);
                            if (!DicLT.ContainsKey(cle))
                            {
                                // The header values come from the first InfoTra seen for the key.
                                // The date is DateValeur, not a value read from the row.
                                LigneTra lt = new LigneTra();
                                lt.No_MagasinE = ite.No_MagasinE;
                                lt.No_MagasinR = ite.No_MagasinR;
                                lt.No_CritMod = ite.No_Critmod;
                                lt.DateTra = DateValeur;
                                lt.No_Collection = ite.No_Collection;
                                lt.Coef_Pa = ite.Coef_Pa;
                                DicLT.Add(cle, lt);
                            }
                            if (!DicLT[cle].Tailles.ContainsKey(sss))
                            {
                                // Ordre and No_LibTaille are taken from the first line of that
                                // size; later lines only add quantity.
                                LigneTra.CTailles ct = new LigneTra.CTailles(ite.Ordre);
                                ct.Qte = 0;
                                ct.No_LibTaille = ite.No_LibTaille;
                                DicLT[cle].Tailles.Add(sss, ct);
                            }
                            DicLT[cle].Tailles[sss].Qte += ite.Qte();
                        }
                    }

                //Replication
                if (InsExterieur == null)
                    InsExterieur = new Instructions();
                //importation des bon dans docuniversal
                //on va importer les transferts sous forme de reception ou émission
                //l'action lors du commit permettra de créer la berp si besoin 
                //et d'importer les lignes de bons liées au transfert
                Dictionary<string, RefErreur> dicModeleErreur = new Dictionary<string, RefErreur>();
                // mvtmagasins starts with just the target movement. ControlMvtMagasins may replace
                // its content with the ids it actually found, and the close handler reads whatever
                // the list holds when it runs.
                List<long> mvtmagasins = new List<long> {NoMvtMagasin };
                bool Cde = false;
                bool negatif = false;
                // Cde and negatif are captured as variables, not as values. The assignments made
                // in the branches below are therefore what EcritureJournal receives when the close
                // event fires during Commit.
                ContexteMetier.Transaction(true).EvCloture += delegate(object sender, ContexteMetier.ContextEventCommitArgs e)
                {
                    // add is rebuilt on every event call and holds only the target movement.
                    List<long> add = new List<long> {NoMvtMagasin};
                    EcritureJournal(ContexteMetier, DicMetierMvt, ulog, mvtmagasins, negatif, Cde, dicModeleErreur, add);                    
                };
                try
                {

                    // For the control types, the stored movement decides the path. Reception-type
                    // movements are imported against the transfer only when their update state is
                    // Reception, and internal orders are imported as orders. Any other type
                    // imports nothing, leaves both flags false and still commits.
                    if(typeuniversalmvt == TypeUniversalMvt.ControleTraCI || typeuniversalmvt == TypeUniversalMvt.ControleTraRE)
                    {
                        int TypeEnt = -2, Maj = -2;
                        // -2 is the "no row read" value for both out arguments. If the check
                        // fails, the result carries null instead of the error list gathered so
                        // far.
                        bool dialogresult = ControlMvtMagasins(ContexteMetier, ulog, mvtmagasins, ref TypeEnt, ref Maj);
                        if (!dialogresult)
                            return new Tuple<bool, List<MAJCBErreur>>(false, null);

                        // Both reception types set negatif, whatever the update state. The import
                        // itself only runs for OpMaj.Reception.
                        if ((TypeRealMvt)TypeEnt == TypeRealMvt.ReceptionFournisseur || (TypeRealMvt)TypeEnt == TypeRealMvt.ReceptionStock)
                        {
                            if ((OpMaj)Maj == OpMaj.Reception)
                            {
                                ImportationTransfertAJourTransfert(ContexteMetier, DicLT, DicMetierMvt, libelle, mvtmagasins, Reliquat, DateValeur, dicModeleErreur, InsExterieur, ulog);
                            }
                            Cde = false;
                            negatif = true;
                        }
                        else if ((TypeRealMvt)TypeEnt == TypeRealMvt.CommandeInterne)
                        {
                            // The order import gets the same dictionaries, the validated movement
                            // list and the Reliquat flag, and sets both Cde and negatif.
                            ImportationTransfertAJourCommande(ContexteMetier, DicLT, DicMetierMvt, libelle, -1, mvtmagasins, Reliquat, false, DateValeur, dicModeleErreur, InsExterieur, ulog);
                            Cde = true;
                            negatif = true;
                        }
                    }
                    else
                    {
                        // Every other TypeUniversalMvt creates a new transfer import using CoefPA,
                        // no entry policy and automatic closing.
                        ImportationTransfert(ContexteMetier, DicLT, DicMetierMvt, libelle, CoefPA, typeuniversalmvt ,PolitiqueDeSaisie.Aucune, InsExterieur, ulog, ClotureAuto: true);
                        // The upper 16 bits of the TypeUniversalMvt value hold a TypeRealMvt. For
                        // example, a value of 0x00050002 shifted right by 16 gives 5, which the
                        // switch then compares with the TypeRealMvt members.
                        TypeRealMvt trm = (TypeRealMvt)((int)typeuniversalmvt >> 16);
                        switch (trm)
                        {
                            // Sales, stock adjustments, emissions and both reception kinds set
                            // negatif. Every type in this branch sets Cde.
                            case TypeRealMvt.VenteClient:
                            case TypeRealMvt.AjustementStock:
                            case TypeRealMvt.EmissionStock:
                            case TypeRealMvt.ReceptionStock:
                            case TypeRealMvt.ReceptionFournisseur:
                                negatif = true;
                                break;
                            default:
                                break;
                        }
                        Cde = true;
                    }                    

                    // Commit fires the EvCloture handler registered above, which writes the
                    // journal with the final flags and movement list.
                    ContexteMetier.Commit();                    
                }
                catch(CancelException)
                {
                    // A CancelException is rolled back and not rethrown. Execution continues, so
                    // the method still returns true with the errors gathered so far.
                    ContexteMetier.RollBack();                    
                }
                catch
                {
                    // Any other exception rolls back and propagates. The finally block still
                    // closes a log that this method opened.
                    ContexteMetier.RollBack();
                    throw;
                }

                //On enregistre les lignes qui ont eu des erreurs au moment de l'importation
                if (dicModeleErreur.Count > 0)
                {
                    // Import errors are keyed by model and size, not by barcode. The submitted
                    // codes are normalised the same way as at entry and looked up again so that
                    // each pair can be mapped back to a barcode.
                    List<string> liste = new List<string>();
                    foreach(CodeQte cq in CodeBarres)
                        liste.Add(cq.Code.Trim().TrimStart('0'));
                    Dictionary<long?, Dictionary<long?, string>> convert = new Dictionary<long?, Dictionary<long?, string>>();
                    ContexteMetier.SQLReader(string.Format("SELECT code, no_critmod, no_libtaille FROM critcode LEFT JOIN code ON (code.no_code = critcode.no_code) WHERE code IN ({0})", StringSQL.GenerationINCote(liste)), delegate (SQLReaderResult row)
                    {
                        string code = row.DataReader.GetString(0);
                        long nocritmode = row.DataReader.GetInt64(1);
                        long nolibtaille = row.DataReader.GetInt64(2);
                        // The first code read for a model and size pair is kept; later codes for
                        // the same pair are ignored.
                        if (!convert.ContainsKey(nocritmode))
                            convert.Add(nocritmode, new Dictionary<long?, string>());
                        if (!convert[nocritmode].ContainsKey(nolibtaille))
                            convert[nocritmode].Add(nolibtaille, code);
                    });
                    foreach(KeyValuePair<string,RefErreur> kvp in dicModeleErreur)
                    {
                        // An error whose model and size match none of the submitted codes is not
                        // added to the returned list.
                        if(convert.ContainsKey(kvp.Value.No_Critmod))
                            if (convert[kvp.Value.No_Critmod].ContainsKey(kvp.Value.No_LibTaille))
                                errorlist.Add(new MAJCBErreur(convert[kvp.Value.No_Critmod][kvp.Value.No_LibTaille], "erreur de mise à jour",kvp.Value));
                    }
                }
            }
            finally
            {
                // Only a log opened by this method is ended and disposed here; a log supplied by
                // the caller stays open.
                if (LS != null)
                {
                    ULog.Info(LoadPack.Translate("Traitement terminé"));
                    LS.Dispose();
                }
            }
            // true is returned even when errors were recorded, so callers must also inspect the
            // list.
            return new Tuple<bool, List<MAJCBErreur>>(true, errorlist);
        }

        /// <summary>
        /// Finds the movements linked to a barcode transfer header through tralienbar and checks
        /// that they share one type and one update state. A non-numeric No_EntTraBar becomes 0
        /// because the TryParse result is ignored. Ids are appended to mvtmagasins without clearing
        /// it. Problems are logged and, when list is given, also added as MetierDiff lines.
        /// </summary>
        private static bool ControlEntTraBar(ContexteMetier ContexteMetier,string No_EntTraBar, ULog ulog, List<long> mvtmagasins, ref int TypeEnt, ref int Maj, List<MetierDiff> list = null)
        {
            //recherche des mvtmagasin concernés si différent de -1
            long noEntTraBar;
            long.TryParse(No_EntTraBar, out noEntTraBar);
            StringBuilder sqlselect = new StringBuilder();
            sqlselect.Append("SELECT DISTINCT t.no_mvtmagasin, mm.typeent, mm.maj, e.libelle ");
            sqlselect.Append("FROM tralienbar AS t ");
            sqlselect.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = t.no_mvtmagasin) ");
            sqlselect.Append("LEFT JOIN enttrabar AS e ON(e.no_enttrabar = t.no_enttrabar) ");
            sqlselect.AppendFormat("WHERE t.no_enttrabar = {0}",noEntTraBar);

            int typeent = -2;
            int maj = -2;
            bool testerreur = false;
            string libelle = "";

            // The delegate runs once per row. A mismatch sets testerreur and skips that row, but
            // later rows are still compared with the values kept from earlier rows. libelle ends
            // up as the label of the last row read.
            ContexteMetier.SQLReader(sqlselect.ToString(), delegate (SQLReaderResult SqlDataResult)
            {
                libelle = SqlDataResult.DataReader.GetString(3);
                if (typeent != -2 && typeent != SqlDataResult.DataReader.GetInt32(1))
                {
                    MetierDiffErreur(list, ulog, LoadPack.StringFormat("{0} : Tous les bons doivent être du même type", libelle));
                    testerreur = true;
                    return;
                }
                if (maj != -2 && maj != SqlDataResult.DataReader.GetInt32(2))
                {
                    MetierDiffErreur(list, ulog, LoadPack.StringFormat("{0} : Tous les bons doivent dans le même état de mise à jour",libelle));
                    testerreur = true;
                    return;
                }
                typeent = SqlDataResult.DataReader.GetInt32(1);
                maj = SqlDataResult.DataReader.GetInt32(2);
                mvtmagasins.Add(SqlDataResult.DataReader.GetInt64(0));
            });

            // The out values are written even when the check fails; -2 means no row matched.
            TypeEnt = typeent;
            Maj = maj;

            if(testerreur)
                return false;

            if(mvtmagasins.Count == 0)
            {
                MetierDiffWarning(list, ulog, LoadPack.StringFormat("{0} : Aucun bon sélectionne ne peut être contrôlé ou validé", libelle));
                return false;
            }

            // A set whose update state is below 1 is refused. With no rows, maj stays -2, but the
            // empty-list check above has already returned by then.
            if(maj < 1)
            {
                MetierDiffWarning(list, ulog, LoadPack.StringFormat("{0} : Les bons en brouillons ou en erreur ne peuvent être contrôlés ou validés", libelle));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the text as a warning and, when a list is supplied, adds a MetierDiff of error
        /// type. It differs from MetierDiffWarning only in the Typeligne used.
        /// </summary>
        private static void MetierDiffErreur(List<MetierDiff> list, ULog ulog,string donne)
        {
            ulog.Warning(donne);
            if(list != null)
                list.Add(new MetierDiff(new object[] { LoadPack.Translate("Erreur de validation"),"","","",""}, new object[] {0,""}, "", donne, Typeligne.Erreur, 0, "", 0));
        }

        /// <summary>
        /// Same as MetierDiffErreur, except that the added line has warning type.
        /// </summary>
        private static void MetierDiffWarning(List<MetierDiff> list, ULog ulog, string donne)
        {
            ulog.Warning(donne);
            if (list != null)
                list.Add(new MetierDiff(new object[] { LoadPack.Translate("Erreur de validation"), "", "", "", "" }, new object[] { 0, "" }, "", donne, Typeligne.Avertissement, 0, "", 0));
        }

        /// <summary>
        /// Runs the same type and update-state checks as ControlEntTraBar, but takes movement ids
        /// directly and only logs. The list is both input and output: ids that are absent from
        /// mvtmagasin drop out.
        /// </summary>
        private static bool ControlMvtMagasins(ContexteMetier ContexteMetier, ULog ulog, List<long> mvtmagasins, ref int TypeEnt, ref int Maj)
        {
            //recherche des mvtmagasin concernés si différent de -1
            StringBuilder sqlselect = new StringBuilder();
            sqlselect.Append("SELECT DISTINCT mm.no_mvtmagasin, mm.typeent, mm.maj, e.libelle ");
            sqlselect.Append("FROM mvtmagasin AS mm ");
            sqlselect.Append("LEFT JOIN mvtent AS e USING(no_mvtent) ");
            sqlselect.AppendFormat("WHERE mm.no_mvtmagasin IN({0})",StringSQL.GenerationIN(mvtmagasins));
            // The IN clause has already been built from the incoming ids, so clearing the list now
            // only affects what is returned. Clearing it before building the query would lose the
            // ids.
            mvtmagasins.Clear();
            int typeent = -2;
            int maj = -2;
            bool testerreur = false;
            string libelle = "";

            ContexteMetier.SQLReader(sqlselect.ToString(), delegate (SQLReaderResult SqlDataResult)
            {
                libelle = SqlDataResult.DataReader.GetString(3);
                if (typeent != -2 && typeent != SqlDataResult.DataReader.GetInt32(1))
                {
                    ulog.Warning(LoadPack.StringFormat("{0} : Tous les bons doivent être du même type", libelle));
                    testerreur = true;
                    return;
                }
                if (maj != -2 && maj != SqlDataResult.DataReader.GetInt32(2))
                {
                    ulog.Warning(LoadPack.StringFormat("{0} : Tous les bons doivent dans le même état de mise à jour", libelle));
                    testerreur = true;
                    return;
                }
                typeent = SqlDataResult.DataReader.GetInt32(1);
                maj = SqlDataResult.DataReader.GetInt32(2);
                mvtmagasins.Add(SqlDataResult.DataReader.GetInt64(0));
            });

            TypeEnt = typeent;
            Maj = maj;

            if (testerreur)
                return false;

            if (mvtmagasins.Count == 0)
            {
                ulog.Warning(LoadPack.StringFormat("{0} : Aucun bon sélectionne ne peut être contrôlé ou validé", libelle));
                return false;
            }

            if (maj < 1)
            {
                ulog.Warning(LoadPack.StringFormat("{0} : Les bons en brouillons ou en erreur ne peuvent être contrôlés ou validés", libelle));
                return false;
            }
            return true;
        }

        //permet de recuperer les infos traitement par rapport à un No_EntTraBar
        private static void CalculInfoTra(ContexteMetier ContexteMetier,Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra, Dictionary<string, int> DicCodeErreur, ref int Cpt, ref int Cpt2, string No_EntTraBar)
        {
            // The local counters start from the caller's Cpt and Cpt2, so repeated calls
            // accumulate. Both are written back once the reader has finished.
            int cptok = Cpt, cptok2 = Cpt2;
            long noEntTraBar;
            long.TryParse(No_EntTraBar, out noEntTraBar);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT c.no_critmod, t.no_magasinlien, t.no_magasin, lt.ordre, t.qte_d, t.qte_m, t.no_tracode, t.code, lt.no_libtaille, e.coef_pa ");
            sb.Append("FROM enttrabar AS e ");
            sb.Append("LEFT JOIN tracode AS t ON(e.no_enttrabar = t.no_enttrabar) ");
            // A scanned code matches a code exactly under the article condition. Depending on user
            // parameters, it can also match a type-2 code equal to the scan without its last
            // character (Partiel) or equal to calcodage of the scan (PrologBase).
            sb.AppendFormat("LEFT JOIN code AS co ON((co.code = t.code AND {0}){1}{2}) ",ConditionCode.RetourWhereArticle("co"),
                ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel?" or (co.type = 2 and co.code = substr(t.code ,1 , length(btrim(t.code)) - 1))":"",
                ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase?" or (co.type = 2 and co.code = calcodage(t.code))":"");
            sb.Append("LEFT JOIN critcode AS cc ON(co.no_code = cc.no_code) ");
            sb.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
            sb.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) ");
            // Only lines with a positive qte_d and quarantaine = 0 are read.
            sb.AppendFormat("WHERE e.no_enttrabar = {0} AND t.qte_d > 0 and t.quarantaine = 0", noEntTraBar);
            ContexteMetier.SQLReader(sb.ToString(), delegate (SQLReaderResult SqlDataResult)
            {
                // A row with a null model is a barcode that matched no code. Its qte_d is added to
                // DicCodeErreur under the trimmed code.
                if (SqlDataResult.DataReader.IsDBNull(0))
                {
                    //si index est null, le code barres n'a pas pu être identifié
                    string code = SqlDataResult.DataReader.GetString(7).Trim();
                    if (!DicCodeErreur.ContainsKey(code))
                        DicCodeErreur.Add(code, 0);
                    DicCodeErreur[code] += SqlDataResult.DataReader.GetInt32(4);
                }
                else
                {
                    // On this path the emitter is the line's no_magasinlien and the receiver its
                    // no_magasin. The row is filed under the same key and size order layout that
                    // the other overload uses.
                    InfoTra i = new InfoTra(SqlDataResult.DataReader.GetInt64(0),
                                SqlDataResult.DataReader.GetInt64(1),
                                SqlDataResult.DataReader.GetInt64(2),
                                SqlDataResult.DataReader.GetInt32(3),
                                SqlDataResult.DataReader.GetInt32(4),
                                SqlDataResult.DataReader.GetInt32(5),
                                SqlDataResult.DataReader.GetInt64(6),
                                SqlDataResult.DataReader.GetInt64(8),
                                0, SqlDataResult.DataReader.GetInt64(1),
                                SqlDataResult.DataReader.GetDecimal(9));
                    string cle = string.Format("{0}-{1}-{2}", i.No_Critmod, i.No_MagasinE, i.No_MagasinR);
                    if (!DicTra.ContainsKey(cle))
                        DicTra.Add(cle, new Dictionary<int, List<InfoTra>>());
                    if (!DicTra[cle].ContainsKey(i.Ordre))
                        DicTra[cle].Add(i.Ordre, new List<InfoTra>());
                    DicTra[cle][i.Ordre].Add(i);
                    cptok2++;
                }
                // cptok counts every row, matched or not, so Cpt can be positive while Cpt2 is
                // zero.
                cptok++;
            });
            Cpt = cptok;
            Cpt2 = cptok2;
        }

        //permet de recuperer les infos traitement par rapport à une liste de code barres
        private static void CalculInfoTra(ContexteMetier ContexteMetier, Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra, Dictionary<string, int> DicCodeErreur, ref int Cpt, ref int Cpt2, Dictionary<string, CodeQte> dicbarres, long No_MvtMagasin)
        {
            // The codes sent to SQL are the normalised keys built by the caller.
            List<string> liste = new List<string>();
            foreach (CodeQte cq in dicbarres.Values)
                liste.Add(cq.Code);
            int cptok = Cpt, cptok2 = Cpt2;
            StringBuilder sb = new StringBuilder();
            // Columns 4 to 6 are constant zeros. The join on mvtmagasin uses a fixed id, so every
            // code row carries the target movement's shops, coefficient, collection and type.
            sb.Append("SELECT c.no_critmod, mm.no_magasinlien, mm.no_magasin, lt.ordre, 0, 0, 0, co.code, lt.no_libtaille, mm.coef_pa, mm.no_collection, mm.typeent ");
            sb.Append("FROM code AS co ");
            sb.Append("LEFT JOIN critcode AS cc ON(co.no_code = cc.no_code) ");
            sb.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
            sb.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) ");
            sb.AppendFormat("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = {0}) ",No_MvtMagasin);
            sb.Append("LEFT JOIN mvtent AS e USING(no_mvtent) ");
            sb.AppendFormat("WHERE co.code IN({0})", StringSQL.GenerationINCote(liste));
            ContexteMetier.SQLReader(sb.ToString(), delegate (SQLReaderResult SqlDataResult)
            {
                string code = SqlDataResult.DataReader.GetString(7).Trim();
                int nbrbarre = 0;
                // The code's quantity is taken and its entry removed. If a code returns several
                // rows, only the first row carries the quantity and the rest get 0. Removal also
                // marks the code as found for the loop after the reader.
                if (dicbarres.ContainsKey(code))
                {
                    nbrbarre = dicbarres[code].Qte;               
                    dicbarres.Remove(code);
                }
                if (SqlDataResult.DataReader.IsDBNull(0))
                {
                    //si index est null, le code barres n'a pas pu être identifié                    
                    if (!DicCodeErreur.ContainsKey(code))
                        DicCodeErreur.Add(code, 0);
                    DicCodeErreur[code] += nbrbarre;
                }
                else
                {
                    // Emitter and receiver depend on the target movement's type. For
                    // ReceptionStock the emitter is no_magasinlien and the receiver no_magasin;
                    // otherwise they are swapped.
                    TypeRealMvt trm = (TypeRealMvt)SqlDataResult.DataReader.GetInt32(11);
                    InfoTra i = new InfoTra(SqlDataResult.DataReader.GetInt64(0),
                                (trm == TypeRealMvt.ReceptionStock) ? SqlDataResult.DataReader.GetInt64(1) : SqlDataResult.DataReader.GetInt64(2),
                                (trm == TypeRealMvt.ReceptionStock) ? SqlDataResult.DataReader.GetInt64(2) : SqlDataResult.DataReader.GetInt64(1),
                                SqlDataResult.DataReader.GetInt32(3),
                                nbrbarre,
                                0,
                                0,
                                SqlDataResult.DataReader.GetInt64(8),
                                0, SqlDataResult.DataReader.GetInt64(1),
                                SqlDataResult.DataReader.GetDecimal(9),
                                SqlDataResult.DataReader.GetInt64(10));
                    string cle = string.Format("{0}-{1}-{2}", i.No_Critmod, i.No_MagasinE, i.No_MagasinR);
                    if (!DicTra.ContainsKey(cle))
                        DicTra.Add(cle, new Dictionary<int, List<InfoTra>>());
                    if (!DicTra[cle].ContainsKey(i.Ordre))
                        DicTra[cle].Add(i.Ordre, new List<InfoTra>());
                    DicTra[cle][i.Ordre].Add(i);
                    cptok2++;
                }
                cptok++;
            });
            // Codes still left in dicbarres were not returned by the query at all. Their full
            // quantity goes to DicCodeErreur, and they are not counted in Cpt.
            foreach(CodeQte cq in dicbarres.Values)
            {
                if (!DicCodeErreur.ContainsKey(cq.Code))
                    DicCodeErreur.Add(cq.Code, 0);
                DicCodeErreur[cq.Code] += cq.Qte;
            }
            Cpt = cptok;
            Cpt2 = cptok2;
        }
        #endregion

        #region gestion des liens
        /// <summary>
        /// Fonction permettant l'enregistrement des quantités réceptionnées dans Universal
        /// No_MvtMagasins : permet de réceptionner les quantités dans le grand univers
        /// </summary>
        public static ULogInfo MiseTransfert(ContexteMetier ContexteMetier, List<long> No_MvtMagasins, DateTime? Date,long No_Collection, string Libelle, decimal Coef, bool Preparation, List<long> NoMvtEnts, ULog ULog = null)
        {
            //on récupère les informations traffic des bons
            StringBuilder sqlselect = new StringBuilder();
            // For each detail line, the open quantity is qt_cde - qt_mvtcde - qt_a. For example,
            // 10 ordered, 6 moved and 1 in qt_a leaves 3. The emitter and receiver columns are
            // swapped when typeent equals x'80'.
            sqlselect.Append("SELECT c.no_critmod, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasinlien ELSE  mm.no_magasin END, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE  mm.no_magasinlien END, lt.ordre, d.qt_cde - d.qt_mvtcde - d.qt_a, lt.no_libtaille, l.no_mvtlig, mm.no_magasin, mm.coef_pa, mm.datevaleur ");
            sqlselect.Append("FROM mvtdet AS d ");
            sqlselect.Append("LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) ");
            sqlselect.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
            sqlselect.Append("LEFT JOIN mvtent AS e ON(mm.no_mvtent = e.no_mvtent) ");
            sqlselect.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
            sqlselect.Append("LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) ");
            sqlselect.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = a.no_libtaille) ");
            // Only lines with a positive open quantity are read. Ordering by code_ligne keeps each
            // size list in DicTra in line order.
            sqlselect.AppendFormat("WHERE mm.no_mvtmagasin IN({0}) AND d.qt_cde - d.qt_mvtcde - d.qt_a > 0 ORDER BY l.code_ligne", StringSQL.GenerationIN(No_MvtMagasins));
            int Cpt = 0;
            Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra = new Dictionary<string, Dictionary<int, List<InfoTra>>>();
            ContexteMetier.SQLReader(sqlselect.ToString(), delegate (SQLReaderResult SqlDataResult)
            {
                // Besides the model, shops, size and quantity, each InfoTra keeps the line id, the
                // movement's own shop, coef_pa and datevaleur.
                InfoTra i = new InfoTra(SqlDataResult.DataReader.GetInt64(0),
                            SqlDataResult.DataReader.GetInt64(1),
                            SqlDataResult.DataReader.GetInt64(2),
                            SqlDataResult.DataReader.GetInt32(3),
                            SqlDataResult.DataReader.GetInt32(4),
                            0,
                            0,
                            SqlDataResult.DataReader.GetInt64(5),
                            SqlDataResult.DataReader.GetInt64(6),
                            SqlDataResult.DataReader.GetInt64(7),
                            SqlDataResult.DataReader.GetDecimal(8),
                            0,
                            SqlDataResult.DataReader.GetDateTime(9));
                string cle = string.Format("{0}-{1}-{2}", i.No_Critmod, i.No_MagasinE, i.No_MagasinR);
                if (!DicTra.ContainsKey(cle))
                    DicTra.Add(cle, new Dictionary<int, List<InfoTra>>());
                if (!DicTra[cle].ContainsKey(i.Ordre))
                    DicTra[cle].Add(i.Ordre, new List<InfoTra>());
                DicTra[cle][i.Ordre].Add(i);
                Cpt++;
            });
            //il n'y a rien à déplacer
            if (Cpt == 0)
            {
                // With no supplied log, the message goes to a temporary log that is disposed at
                // once, and execution falls through to the overload call with an empty DicTra.
                // Only with a supplied log does the method return early, giving that log's
                // ULogInfo.
                if (ULog == null)
                {
                    using (ContexteMetier.UseLog("Transfert", true, true))
                        ContexteMetier.Logs.Info(LoadPack.Translate("Aucune quantité a mettre à jour"));
                }
                else
                {
                    ULog.Info(LoadPack.Translate("Aucune quantité a mettre à jour"));
                    return SUlogInfo.GetUlogInfo(ULog);
                }
            }
            // The collected DicTra and the original arguments are passed to the overload that
            // takes the dictionary.
            return MiseTransfert(ContexteMetier, No_MvtMagasins, Date, No_Collection, Libelle, Coef, true, Preparation, DicTra, NoMvtEnts,ULog);
        }
        #endregion

        #region Annulation reliquat
        /// <summary>
        /// Wraps the single movement id in a list and delegates to the overload that takes a list
        /// of ids.
        /// </summary>
        public static ULogInfo AnnulationReliquat(ContexteMetier ContexteMetier, long No_MvtMagasins)
        {
            List<long> liste = new List<long>();
            liste.Add(No_MvtMagasins);
            return AnnulationReliquat(ContexteMetier, liste);
        }
        #endregion
    }
}
