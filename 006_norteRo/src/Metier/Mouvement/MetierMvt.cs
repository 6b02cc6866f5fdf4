/*
 * Compares barcode transfer slips with the store movements they are meant to update, and builds
 * MetierDiff lines for the gaps: outstanding order quantities, received surpluses, unknown
 * barcodes and references that belong to no slip. There are two GetMetierDiffs overloads. One
 * starts from enttrabar ids and reconciles quantities through CalculInfoTra, ControlEntTraBar,
 * LectureBonMaj, CleTaille and CalculMiseAJour. The other starts from a MajCde and compares its
 * scanned quantities with the mvtdet detail rows of its movements. Both key a line as
 * "critmod-sendingStore-receivingStore" and then by size, and they fetch model, level, size and
 * collection labels by SQL only when a diff has to be reported. GetNoCollection picks the
 * collection that applies on a date.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RepGestionSQL;
using RepCommon;
using TemplateObjet.ParamsControl;
using logger;
using RepGestionBase;

using norteRo.Metier;

using Dictionary = System.Collections.Generic.Dictionary<string, object>;

using norteRo.Metier.BaseSetup;
using System.Linq;
using System.Text;
using System.Drawing;
using LoadResources;
using RepClient;




using System.Collections.Concurrent;


using LienSGBDM;
using LoadResources;
using PlugIns;
using RepClient;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using norteRo.Metier.BaseSetup;

using WebServiceCore;
using Newtonsoft.Json;
using System.Runtime;
using System.Text;
using System.Net.Http;
using RepGestionBase.Utilitaire;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        /*Classe principale. C'est la classe qui contient toute la gestion des mouvements*/
        private TClassTable _MvtEnt;
        private TClassTable _ModeleEnCours;
        private TArticles _Articles;
        /// <summary>
        /// Readonly, so it can be assigned only in a constructor or initialiser.
        /// </summary>
        private readonly TemplateObjet.ParamsControl.IParamsValues _ParamsValues;

        private TypeUniversalMvt _SousType;
        /// <summary>
        /// Starts false; nothing in this code sets it.
        /// </summary>
        private bool _ForceSauveEntete          = false;
        /// <summary>
        /// Public field that starts true, so callers can switch it directly, with no property in
        /// between.
        /// </summary>
        public bool ControlMagasin              = true;
        private object _TarifcationEncours;
        private object _SaisiePrix;

        #region tarif
        private TypeRealMvt _TypeRealMvtConfiguration;
        #endregion

        private bool _IsSaisie;

        #region monnaies
        /// <summary>
        /// Monetary parities keyed by a long id; it has no initialiser, so it stays null until
        /// something assigns it.
        /// </summary>
        Dictionary<long, MetierMonnaiesParites> _DicMonnaies;
        private int _NLigne;
        private List<MvtTaille> _Listaille;
        #endregion

        // Rech magasin reception valable pour le mvt
        private long? _no_magasinreception;
        private decimal _no_coefpaception;

        /// <summary>
        /// Returns the number of the collection that applies on the given date. Only collections
        /// with quarantaine = 0 are considered. The date is inlined into the SQL through
        /// StringSQL.FormatSQLDate.
        /// </summary>
        static long GetNoCollection(ContexteMetier ctx, DateTime? date = null)
        {
            // With no argument, today's date at midnight is used; a supplied date is used as
            // given, including any time part.
            DateTime dateDef = date ?? DateTime.Now.Date;
            // The first subquery takes the latest non-quarantined collection starting on or before
            // the date. COALESCE falls back to the latest non-quarantined collection overall,
            // which can start after the date. Example: with one collection starting in spring and
            // one in autumn, a summer date gives the spring one, and a date before both gives the
            // autumn one.
            long? v = (long?)ctx.SQLReader($"SELECT COALESCE((SELECT no_collection FROM collection WHERE date_debut <= '{StringSQL.FormatSQLDate(dateDef)}' and quarantaine = 0 ORDER BY date_debut DESC LIMIT 1), (SELECT no_collection FROM collection WHERE quarantaine = 0 ORDER BY date_debut DESC LIMIT 1))");
            // A null result means no collection outside quarantine exists at all, so the fixed
            // default number is returned.
            if (!v.HasValue)
                v = 16384;                          // par defaut '1'
            return (v.Value);
        }

        /// <summary>
        /// Reconciles each given slip with the store-side lines it should update and returns every
        /// discrepancy found, for all slips, in one list. Ids whose soustype fails the filter are
        /// dropped silently. The result is an empty list when none qualifies, though
        /// ControlEntTraBar and the checks below can still add lines for the ones that do.
        /// </summary>
        public static List<MetierMvt.MetierDiff> GetMetierDiffs(ContexteMetier ContexteMetier, List<string> No_EntTraBars)
        {
            // The using block opens the "Ctrl-Diff" log for this run, and Logs is then handed to
            // ControlEntTraBar.
            using (ContexteMetier.UseLog("Ctrl-Diff"))
            {
                var Logs            = ContexteMetier.Logs;
                List<MetierDiff> MetierDiffs            = new List<MetierDiff>();
                List<long> ListNoEntTraBar              = new List<long>();

                StringBuilder sb1                       = new StringBuilder();
                sb1.Append("SELECT no_enttrabar ");
                sb1.Append("FROM enttrabar ");
                // Keeps only slips whose soustype is one of the two listed codes; the ids are
                // inlined into the IN list by StringSQL.GenerationIN.
                sb1.AppendFormat("WHERE no_enttrabar IN({0}) AND (soustype = {1} OR soustype = {2})", StringSQL.GenerationIN(No_EntTraBars), 15728641, 15728642);

                ListNoEntTraBar = ContexteMetier.SqlList<long>(sb1.ToString());

                if (ListNoEntTraBar.Count > 0)
                {
                    // Each slip is processed with its own fresh dictionaries; only MetierDiffs is
                    // shared from one iteration to the next.
                    foreach (long No_EntTraBar in ListNoEntTraBar)
                    {
                        Dictionary<string, Dictionary<int, List<MetierMvt.InfoTra>>> dicTra = new Dictionary<string, Dictionary<int, List<MetierMvt.InfoTra>>>();
                        Dictionary<string, int> dicInconnu = new Dictionary<string, int>();
                        int start           = 0;
                        int end             = 0;

                        // CalculInfoTra fills dicTra with the slip's scanned quantities, grouped
                        // by line key and then by an int size key. It fills dicInconnu with the
                        // barcodes it could not resolve, each with its count.
                        CalculInfoTra(ContexteMetier, dicTra, dicInconnu, ref start, ref end, No_EntTraBar.ToString());

                        // cumul des tailles du Bon pour une ref + magasin
                        Dictionary<string, MetierMvt.LigneTra> dicByLig = new Dictionary<string, MetierMvt.LigneTra>();
                        // Merges all scans of the slip into one LigneTra per reference and store
                        // pair. Each size becomes a CTailles keyed by the size number as a string,
                        // and repeated scans add up. Example: scans of 3 and 2 for the same
                        // reference, stores and size give one CTailles with Qte 5.
                        foreach (KeyValuePair<string, Dictionary<int, List<MetierMvt.InfoTra>>> i in dicTra)
                        {
                            foreach (KeyValuePair<int, List<MetierMvt.InfoTra>> j in i.Value)
                            {
                                int no_libtaille                    = j.Key;
                                string no_libtaille_string          = no_libtaille.ToString();

                                foreach (MetierMvt.InfoTra infoTra in j.Value)
                                {
                                    // This key format is rebuilt in the matching loop below and
                                    // has to match the keys of dicAModifier; otherwise no slip
                                    // line finds its store-side lines.
                                    string cle                      = $"{infoTra.No_Critmod}-{infoTra.No_MagasinE}-{infoTra.No_MagasinR}";
                                    if (!dicByLig.ContainsKey(cle))
                                    {
                                        MetierMvt.LigneTra ligneTra = new MetierMvt.LigneTra();
                                        ligneTra.No_MagasinE        = infoTra.No_MagasinE;
                                        ligneTra.No_MagasinR        = infoTra.No_MagasinR;
                                        ligneTra.No_CritMod         = infoTra.No_Critmod;

                                        dicByLig.Add(cle, ligneTra);
                                    }
                                    if (!dicByLig[cle].Tailles.ContainsKey(no_libtaille_string))
                                    {
                                        // Each size entry is created with the scan's order value
                                        // and a zero quantity, so the addition below is the only
                                        // place its quantity grows.
                                        var dicTaille               = new MetierMvt.LigneTra.CTailles(infoTra.Ordre);
                                        dicTaille.Qte               = 0;
                                        dicTaille.No_LibTaille      = infoTra.No_LibTaille;
                                        dicByLig[cle].Tailles.Add(no_libtaille_string, dicTaille);
                                    }
                                    // Qte() is a method of InfoTra, so each scan contributes
                                    // whatever quantity it computes.
                                    dicByLig[cle].Tailles[no_libtaille_string].Qte += infoTra.Qte();
                                }
                            }
                        }

                        // ControlEntTraBar fills ListNoMagasin with the stores that LectureBonMaj
                        // is then restricted to, and it can add its own lines to MetierDiffs.
                        // No_Magasin and No_MagasinLien start at -2 and come back by ref.
                        List<long> ListNoMagasin            = new List<long>();
                        int No_Magasin                      = -2;
                        int No_MagasinLien                  = -2;

                        ControlEntTraBar(ContexteMetier, No_EntTraBar.ToString(), Logs, ListNoMagasin, ref No_Magasin, ref No_MagasinLien, MetierDiffs);

                        // on récupere les lignes à MAJ qui ont ete traitees dans le bon
                        Dictionary<string, Dictionary<long, MetierMvt.LigneTra>> dicAModifier  = new Dictionary<string, Dictionary<long, MetierMvt.LigneTra>>();
                        Dictionary<long, HashSet<long>> dicMapping                          = new Dictionary<long, HashSet<long>>();
                        // LectureBonMaj loads into dicAModifier the store-side lines this slip is
                        // compared with, as of now and for the stores in ListNoMagasin. They are
                        // grouped by the same line key and then by a long id, and dicMapping is
                        // filled alongside.
                        LectureBonMaj(ContexteMetier, dicAModifier, dicMapping, DateTime.Now, ListNoMagasin);

                        // Collects slip quantities that find no store-side size at all; they are
                        // reported at the end as belonging to no slip.
                        Dictionary<string, RefErreur> dicErreurs            = new Dictionary<string, RefErreur>();

                        // Each slip line is matched size by size against every store-side line
                        // under its key. If the key has no store-side lines, every size of the
                        // slip line goes to dicErreurs instead.
                        foreach (MetierMvt.LigneTra ligneTra in dicByLig.Values) // la liste des lignes du Bon
                        {
                            string cle = $"{ligneTra.No_CritMod}-{ligneTra.No_MagasinE}-{ligneTra.No_MagasinR}";
                            if (dicAModifier.ContainsKey(cle))
                            {
                                // cleTaille holds a counter per size order, built by CleTaille
                                // from all store-side lines of the key. It is decremented before
                                // each CalculMiseAJour call, and the call receives the counter's
                                // new value.
                                Dictionary<int, int> cleTaille              = CleTaille(dicAModifier[cle]);
                                foreach (KeyValuePair<long, MetierMvt.LigneTra> ligneMagSrv in dicAModifier[cle])
                                {
                                    foreach (MetierMvt.LigneTra.CTailles tailleBon in ligneTra.Tailles.Values)
                                    {
                                        // Store-side sizes are looked up by the slip size's order
                                        // as a string, while the slip's own Tailles dictionary is
                                        // keyed by size number.
                                        if (ligneMagSrv.Value.Tailles.ContainsKey(tailleBon.Ordre.ToString()))
                                        {
                                            cleTaille[tailleBon.Ordre]--;
                                            MetierMvt.LigneTra.CTailles tailleMag  = ligneMagSrv.Value.Tailles[tailleBon.Ordre.ToString()];
                                            int mvt                     = 0;
                                            int mvtcde                  = 0;
                                            int ecartCde                = 0;
                                            // tailleBon.Qte is passed by ref, so whatever
                                            // CalculMiseAJour leaves in it is what the next
                                            // store-side line of the same key works with. mvt,
                                            // mvtcde and ecartCde start at zero and receive the
                                            // call's results.
                                            CalculMiseAJour(false, ligneMagSrv.Value.Tailles[tailleBon.Ordre.ToString()], cleTaille[tailleBon.Ordre], ref tailleBon.Qte, ref mvt, ref mvtcde, ref ecartCde);
                                            // Zeroing the store-side quantity marks this size as
                                            // handled, so the residual pass further down does not
                                            // report it a second time.
                                            ligneMagSrv.Value.Tailles[tailleBon.Ordre.ToString()].Qte = 0;

                                            // Labels are fetched only when there is something to
                                            // report. A positive ecartCde gives an
                                            // outstanding-order line and mvt above mvtcde gives a
                                            // surplus line; both can be produced for the same
                                            // size.
                                            if (ecartCde > 0 || mvt > mvtcde)
                                            {
                                                StringBuilder sb2 = new StringBuilder();
                                                sb2.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, lt.ordre, co.libelle, mm.code_ent, coderef(m.coderef, c.coderef) ");
                                                sb2.Append("FROM critcode AS cc ");
                                                sb2.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
                                                sb2.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                                                sb2.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
                                                sb2.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                                                sb2.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
                                                sb2.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                                                sb2.Append("LEFT JOIN libtaille AS lt ON(cc.no_libtaille = lt.no_libtaille) ");
                                                // The movement header is joined on its id only to
                                                // read the collection label and code_ent for the
                                                // report. The WHERE clause picks the reference and
                                                // size number.
                                                sb2.AppendFormat("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = {0}) ", ligneMagSrv.Value.No_MvtMagasin);
                                                sb2.Append("LEFT JOIN collection AS co ON(co.no_collection = mm.no_collection) ");
                                                sb2.AppendFormat("WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} ", ligneTra.No_CritMod, tailleBon.No_LibTaille);

                                                // Columns are read by position: 0 to 4 are the model
                                                // and level labels, 5 the size label, 6 the size
                                                // order, 7 the collection label, 8 code_ent and 9
                                                // the coderef result. Reordering the SELECT list
                                                // would break these reads.
                                                ContexteMetier.SQLReader(sb2.ToString(), (SQLReaderResult SqlDataResult) =>
                                                {
                                                    string coderef = SqlDataResult.DataReader.GetString(9);

                                                    if (ecartCde > 0)
                                                    {
                                                        MetierDiffs.Add(new MetierDiff(new object[]
                                                        {
                                                            SqlDataResult.DataReader.GetString(0), // code modele
                                                            SqlDataResult.DataReader.GetString(1), // niveau1
                                                            SqlDataResult.DataReader.GetString(2), // niveau2
                                                            SqlDataResult.DataReader.GetString(3), // niveau3
                                                            SqlDataResult.DataReader.GetString(4), // niveau4
                                                        }, new object[]
                                                        {
                                                            SqlDataResult.DataReader.GetInt32(6),
                                                            SqlDataResult.DataReader.GetString(5) // lt.libelle
                                                        }, coderef,
                                                        LoadPack.Translate("Reliquat de commande"),
                                                        Utilitaire.Typeligne.Erreur,
                                                        ecartCde,
                                                        SqlDataResult.DataReader.GetString(7),
                                                        SqlDataResult.DataReader.GetInt64(8)  // mvtmag.code_ent
                                                        ));
                                                    }
                                                    // The surplus quantity is the excess of mvt over
                                                    // mvtcde. Example: 7 moved against 5 ordered gives
                                                    // 2.
                                                    if (mvt > mvtcde)
                                                    {
                                                        MetierDiffs.Add(new MetierDiff(new object[]
                                                        {
                                                            SqlDataResult.DataReader.GetString(0), // code modele
                                                            SqlDataResult.DataReader.GetString(1), // niveau1
                                                            SqlDataResult.DataReader.GetString(2), // niveau2
                                                            SqlDataResult.DataReader.GetString(3), // niveau3
                                                            SqlDataResult.DataReader.GetString(4), // niveau4
                                                        }, new object[]
                                                        {
                                                                SqlDataResult.DataReader.GetInt32(6),
                                                                SqlDataResult.DataReader.GetString(5) // lt.libelle
                                                        }, coderef,
                                                        LoadPack.Translate("En surplus de réception"),
                                                        Utilitaire.Typeligne.Erreur,
                                                        mvt - mvtcde,
                                                        SqlDataResult.DataReader.GetString(7),
                                                        SqlDataResult.DataReader.GetInt64(8) // mvtmag.code_ent
                                                        ));
                                                    }
                                                });
                                            }
                                        }
                                        else
                                        {
                                            // A size missing from this store-side line counts as
                                            // an error only when no store-side line of the key has
                                            // that order. If another line has it, the size is
                                            // matched during that line's iteration.
                                            if (!cleTaille.ContainsKey(tailleBon.Ordre))
                                            {
                                                RefErreur.Add(dicErreurs, new RefErreur(ligneTra.No_CritMod, tailleBon.No_LibTaille, ligneTra.No_MagasinR, ligneTra.No_MagasinE, tailleBon.Qte));
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (MetierMvt.LigneTra.CTailles tailleBon in ligneTra.Tailles.Values)
                                {
                                    // The key has no store-side lines, so every size scanned for
                                    // it is set aside with its full quantity.
                                    RefErreur.Add(dicErreurs, new RefErreur(ligneTra.No_CritMod, tailleBon.No_LibTaille, ligneTra.No_MagasinR, ligneTra.No_MagasinE, tailleBon.Qte));
                                }
                            }
                        }
                        // Unknown barcodes become Information lines. Each carries the barcode in
                        // the model column and its scan count as the quantity, with blank labels
                        // and a zero code.
                        foreach (KeyValuePair<string, int> kv in dicInconnu)
                        {
                            MetierDiffs.Add(new MetierDiff(new object[] { kv.Key, "", "", "", "" }, new object[] { 0, "" }, "", LoadPack.Translate("Code barres inconnu"), Utilitaire.Typeligne.Information, kv.Value, "", 0));
                        }

                        // on traite les ref du magasin où il n'y a dans autant de modele que de ligne du magasin
                        foreach (Dictionary<long, MetierMvt.LigneTra> dicMag in dicAModifier.Values)
                        {
                            foreach (MetierMvt.LigneTra ligneTra in dicMag.Values)
                            {
                                foreach (MetierMvt.LigneTra.CTailles taille in ligneTra.Tailles.Values)
                                {
                                    // Any store-side size that no match above zeroed is still
                                    // owed, so it is reported as an outstanding order with its
                                    // whole remaining quantity.
                                    if (taille.Qte != 0)
                                    {
                                        StringBuilder sb3                   = new StringBuilder();
                                        sb3.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, lt.ordre, co.libelle, mm.code_ent, coderef(m.coderef, c.coderef)  ");
                                        sb3.Append("FROM critcode AS cc ");
                                        sb3.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
                                        sb3.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                                        sb3.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
                                        sb3.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                                        sb3.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
                                        sb3.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                                        sb3.Append("LEFT JOIN libtaille AS lt ON(cc.no_libtaille = lt.no_libtaille) ");
                                        // Same label query as for matched sizes, but the header
                                        // and reference come from the store-side line itself,
                                        // because no slip line exists for it.
                                        sb3.AppendFormat("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = {0}) ", ligneTra.No_MvtMagasin);
                                        sb3.Append("LEFT JOIN collection AS co ON(co.no_collection = mm.no_collection) ");
                                        sb3.AppendFormat("WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} ", ligneTra.No_CritMod, taille.No_LibTaille);

                                        ContexteMetier.SQLReader(sb3.ToString(), (SQLReaderResult SqlDataResult) =>
                                        {
                                            string coderef = SqlDataResult.DataReader.GetString(9);

                                            MetierDiffs.Add(new MetierDiff(new object[]
                                            {
                                                    SqlDataResult.DataReader.GetString(0), // code modele
                                                    SqlDataResult.DataReader.GetString(1), // niveau1
                                                    SqlDataResult.DataReader.GetString(2), // niveau2
                                                    SqlDataResult.DataReader.GetString(3), // niveau3
                                                    SqlDataResult.DataReader.GetString(4), // niveau4
                                            }, new object[]
                                            {
                                                    SqlDataResult.DataReader.GetInt32(6),
                                                    SqlDataResult.DataReader.GetString(5) // lt.libelle
                                            }, coderef,
                                            LoadPack.Translate("Reliquat de commande"),
                                            Utilitaire.Typeligne.Erreur,
                                            taille.Qte,
                                            SqlDataResult.DataReader.GetString(7),
                                            SqlDataResult.DataReader.GetInt64(8) // mvtmag.code_ent
                                            ));
                                        });
                                    }
                                }
                            }
                        }

                        // Quantities set aside in dicErreurs become Information lines. Each names
                        // the sending and receiving stores in its message and has no collection or
                        // code.
                        if (dicErreurs.Count > 0)
                        {
                            foreach (RefErreur re in dicErreurs.Values)
                            {
                                // les réféences qui n'ont pas ete traité dans le bon
                                StringBuilder sb4 = new StringBuilder();
                                sb4.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, me.code_magasin, mr.code_magasin, lt.ordre, coderef(m.coderef, c.coderef) ");
                                sb4.Append("FROM critcode AS cc ");
                                sb4.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
                                sb4.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                                sb4.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
                                sb4.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                                sb4.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
                                sb4.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                                sb4.Append("LEFT JOIN libtaille AS lt ON(cc.no_libtaille = lt.no_libtaille) ");
                                // Both store joins use constants from the RefErreur, so every row
                                // carries the sending and receiving store codes.
                                sb4.AppendFormat("LEFT JOIN magasin AS me ON(me.no_magasin = {0}) ", re.No_MagasinE);
                                sb4.AppendFormat("LEFT JOIN magasin AS mr ON(mr.no_magasin = {0}) ", re.No_MagasinR);
                                sb4.AppendFormat("WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} ", re.No_Critmod, re.No_LibTaille);

                                // In this query the store codes are at positions 6 and 7, read as
                                // Int32, and the size order is at 8; this differs from the two
                                // label queries above.
                                ContexteMetier.SQLReader(sb4.ToString(), (SQLReaderResult SqlDataResult) =>
                                {
                                    string coderef = SqlDataResult.DataReader.GetString(9);
                                    MetierDiffs.Add(new MetierDiff(new object[]
                                    {
                                                SqlDataResult.DataReader.GetString(0), // code modele
                                                SqlDataResult.DataReader.GetString(1), // niveau1
                                                SqlDataResult.DataReader.GetString(2), // niveau2
                                                SqlDataResult.DataReader.GetString(3), // niveau3
                                                SqlDataResult.DataReader.GetString(4), // niveau4
                                    }, new object[]
                                    {
                                                SqlDataResult.DataReader.GetInt32(8),
                                                SqlDataResult.DataReader.GetString(5) // lt.libelle
                                    }, coderef,
                                    LoadPack.StringFormat("Appartenant à aucun bon : Mag {0} -> Mag {1}", SqlDataResult.DataReader.GetInt32(6), SqlDataResult.DataReader.GetInt32(7) ),
                                    Utilitaire.Typeligne.Information,
                                    re.Qte,
                                    "", // mag e
                                    0  // mvtmag.code_ent
                                    ));
                                });
                            }
                        }
                    }
                }
                // Holds the lines from every qualifying slip in processing order, including any
                // ControlEntTraBar added.
                return (MetierDiffs);
            }
        }

        /// <summary>
        /// Controle des données du bon et des données de maj
        /// </summary>
        public static List<MetierDiff> GetMetierDiffs(ContexteMetier ContexteMetier, MajCde MajCde)
        {
            // Compares the quantities gathered by MajCde with the detail rows of its movements.
            // Each detail row is matched to the scan with the same movement line, and scans left
            // unmatched are reported as surplus afterwards. dicTra is keyed by
            // "critmod-sendingStore-receivingStore", then by size order, and holds lists of
            // InfoTra.
            Dictionary<string, Dictionary<int, List<InfoTra>>> dicTra = new Dictionary<string, Dictionary<int, List<InfoTra>>>();
            List<MetierDiff> response = new List<MetierDiff>();
            MajCde.CalculInfoTra(ContexteMetier, dicTra);

            StringBuilder str = new StringBuilder();
            // The CASE expressions orient the stores. When typeent equals x'80', the linked store
            // is the sender and the movement's store the receiver; otherwise it is the reverse.
            // This lets the key built below line up with dicTra's keys.
            str.Append("SELECT l.no_critmod, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasinlien ELSE  mm.no_magasin END, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE  mm.no_magasinlien END, d.qt_cde, d.qt_mvt, d.qt_a, lt.no_libtaille, mm.code_ent, d.no_article, m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre, lt.libelle, d.qt_mvtcde, co.libelle, l.no_mvtlig, coderef(m.coderef, c.coderef) ");
            str.Append("FROM mvtdet AS d ");
            str.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
            str.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
            str.Append("LEFT JOIN collection AS co ON(mm.no_collection = co.no_collection) ");
            str.Append("LEFT JOIN article AS a ON(d.no_article = a.no_article) ");
            str.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = a.no_libtaille) ");
            str.Append("LEFT JOIN critmod AS c ON(c.no_critmod = l.no_critmod) ");
            str.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
            // Joins niveau1 to niveau4 in one loop; their labels are read at columns 10 to 13.
            for (int i = 1; i <= 4; i++)
            {
                str.AppendFormat("LEFT JOIN niveau{0} AS n{0} ON(n{0}.no_niveau{0} = c.no_niveau{0}) ", i);
            }
            // Only details of the movements returned by MajCde.GetMvtMagasins are read, with the
            // ids inlined into the IN list.
            str.AppendFormat("WHERE mm.no_mvtmagasin IN({0})", StringSQL.GenerationIN(MajCde.GetMvtMagasins()));

            ContexteMetier.SQLReader(str.ToString(), (SqlDataResult) =>
            {
                var No_CritMod = SqlDataResult.DataReader.GetInt64(0);
                var No_MagasinE = SqlDataResult.DataReader.GetInt64(1);
                var No_MagasinR = SqlDataResult.DataReader.GetInt64(2);


                var qte_cde = SqlDataResult.DataReader.GetInt32(3);
                // The size key is read from column 14, which is lt.ordre, not column 6. Both the
                // dicTra lookup and the reported size therefore use the order value.
                var no_libtaille = SqlDataResult.DataReader.GetInt32(14);
                var qte_a = SqlDataResult.DataReader.GetInt32(5); // Article manquant
                var no_mvtmagentite = SqlDataResult.DataReader.GetInt64(7);
                var no_article = SqlDataResult.DataReader.GetInt64(8);
                var collection = SqlDataResult.DataReader.GetString(17);
                var key = $"{No_CritMod}-{No_MagasinE}-{No_MagasinR}";
                // Quantity still to handle is ordered minus already moved against the order minus
                // missing. Example: qt_cde 10, qt_mvtcde 3 and qt_a 1 give 6.
                var qte_a_traite = qte_cde - SqlDataResult.DataReader.GetInt32(16) - qte_a;
                var no_mvtlig = SqlDataResult.DataReader.GetInt64(18);
                string coderef = SqlDataResult.DataReader.GetString(19);


                // A detail row can fail to match in three ways: the key is missing, the size is
                // missing, or no InfoTra has the same movement line. Each of these reports the
                // whole qte_a_traite as an outstanding order, provided it is non-zero.
                if (dicTra.ContainsKey(key))
                {
                    if (dicTra[key].ContainsKey(no_libtaille))
                    {
                        bool trouve = false;
                        // Only the first InfoTra with this movement line is compared; the break
                        // stops the search there.
                        foreach (var x in dicTra[key][no_libtaille])
                        {
                            if (x.No_MvtLig == no_mvtlig)
                            {
                                // Example with qte_a_traite 6: Qte_d 4 gives an outstanding-order
                                // line of 2, Qte_d 8 a surplus line of 2, and Qte_d 6 no line.
                                if (x.Qte_d < qte_a_traite)
                                {
                                    response.Add(new MetierDiff(new object[]
                                    {
                                            SqlDataResult.DataReader.GetString(9),  // code modele
                                            SqlDataResult.DataReader.GetString(10), // niveau1
                                            SqlDataResult.DataReader.GetString(11), // niveau2
                                            SqlDataResult.DataReader.GetString(12), // niveau3
                                            SqlDataResult.DataReader.GetString(13), // niveau4
                                    }, new object[]
                                    {
                                            no_libtaille,
                                            SqlDataResult.DataReader.GetString(15) // lt.libelle
                                    }, coderef,
                                    LoadPack.Translate("Reliquat de commande"),
                                    Utilitaire.Typeligne.Erreur,
                                    qte_a_traite - x.Qte_d,
                                    collection,
                                    no_mvtmagentite// mvtmag.code_ent
                            ));
                                }
                                else if (x.Qte_d > qte_a_traite)
                                {
                                    response.Add(new MetierDiff(new object[]
                                    {
                                                SqlDataResult.DataReader.GetString(9),  // code modele
                                                SqlDataResult.DataReader.GetString(10), // niveau1
                                                SqlDataResult.DataReader.GetString(11), // niveau2
                                                SqlDataResult.DataReader.GetString(12), // niveau3
                                                SqlDataResult.DataReader.GetString(13), // niveau4
                                    }, new object[]
                                    {
                                                no_libtaille,
                                                SqlDataResult.DataReader.GetString(15) // lt.libelle
                                    }, coderef,
                                        LoadPack.Translate("En surplus de réception"),
                                        Utilitaire.Typeligne.Erreur,
                                        x.Qte_d - qte_a_traite,
                                        collection,
                                        no_mvtmagentite// mvtmag.code_ent
                                    ));
                                }
                                // flag = 1 marks the scan as consumed by a detail row even when
                                // the quantities agree, so the final pass skips it.
                                x.flag = 1;
                                trouve = true;
                                break;
                            }
                        }

                        // The size exists under the key, but none of its scans belongs to this
                        // movement line.
                        if (!trouve)
                        {
                            if (qte_a_traite != 0)
                            {
                                response.Add(new MetierDiff(new object[]
                                {
                                   SqlDataResult.DataReader.GetString(9), // code modele
                                   SqlDataResult.DataReader.GetString(10), // niveau1
                                   SqlDataResult.DataReader.GetString(11), // niveau2
                                   SqlDataResult.DataReader.GetString(12), // niveau3
                                   SqlDataResult.DataReader.GetString(13), // niveau4
                                }, new object[]
                                {
                                   no_libtaille,
                                   SqlDataResult.DataReader.GetString(15) // lt.libelle
                                }, coderef,
                                LoadPack.Translate("Reliquat de commande"),
                                Utilitaire.Typeligne.Erreur,
                                qte_a_traite,
                                collection,
                                no_mvtmagentite// mvtmag.code_ent
                                ));
                            }
                        }
                    }
                    else
                    {
                        // The size has no scans under this key, so the full quantity still to
                        // handle is outstanding.
                        if (qte_a_traite != 0)
                        {
                            response.Add(new MetierDiff(new object[]
                            {
                                SqlDataResult.DataReader.GetString(9), // code modele
                                SqlDataResult.DataReader.GetString(10), // niveau1
                                SqlDataResult.DataReader.GetString(11), // niveau2
                                SqlDataResult.DataReader.GetString(12), // niveau3
                                SqlDataResult.DataReader.GetString(13), // niveau4
                            }, new object[]
                            {
                                no_libtaille,
                                SqlDataResult.DataReader.GetString(15) // lt.libelle
                            }, coderef,
                                        LoadPack.Translate("Reliquat de commande"),
                                        Utilitaire.Typeligne.Erreur,
                                        qte_a_traite,
                                        collection,
                                        no_mvtmagentite// mvtmag.code_ent
                            ));
                        }
                    }
                }
                else
                {
                    // No scan exists for this reference and store pair at all.
                    if (qte_a_traite != 0)
                    {
                        response.Add(new MetierDiff(new object[]
                        {
                            SqlDataResult.DataReader.GetString(9), // code modele
                            SqlDataResult.DataReader.GetString(10), // niveau1
                            SqlDataResult.DataReader.GetString(11), // niveau2
                            SqlDataResult.DataReader.GetString(12), // niveau3
                            SqlDataResult.DataReader.GetString(13), // niveau4
                        }, new object[]
                        {
                            no_libtaille,
                            SqlDataResult.DataReader.GetString(15) // lt.libelle
                        }, coderef,
                                        LoadPack.Translate("Reliquat de commande"),
                                        Utilitaire.Typeligne.Erreur,
                                        qte_a_traite,
                                        collection,
                                        no_mvtmagentite// mvtmag.code_ent
                        ));
                    }
                }
            });
            // Second pass: every scan that no detail row consumed and whose Qte_d is non-zero is
            // reported as a surplus of Qte_d, since no detail row asked for it.
            foreach (var x in dicTra.Values)
            {
                foreach (var y in x.Values)
                {
                    foreach (var trouve in y)
                    {
                        if (trouve.flag != 1 && trouve.Qte_d != 0)
                        {
                            // str is rebuilt for each query. The size label is joined on the
                            // scan's own No_LibTaille rather than through an article, and LIMIT 1
                            // keeps a single row for the movement line.
                            str = new StringBuilder();
                            str.Append("SELECT distinct l.no_critmod, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasinlien ELSE  mm.no_magasin END, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE  mm.no_magasinlien END, d.qt_cde, d.qt_mvt, d.qt_a, lt.no_libtaille, mm.code_ent, d.no_article, m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre, lt.libelle, d.qt_mvtcde, co.libelle, l.no_mvtlig, coderef(m.coderef, c.coderef) ");
                            str.Append("FROM mvtdet AS d ");
                            str.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
                            str.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
                            str.Append("LEFT JOIN collection AS co ON(mm.no_collection = co.no_collection) ");
                            str.AppendFormat("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = {0}) ", trouve.No_LibTaille);
                            str.Append("LEFT JOIN critmod AS c ON(c.no_critmod = l.no_critmod) ");
                            str.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                            for (int i = 1; i <= 4; i++)
                            {
                                str.AppendFormat("LEFT JOIN niveau{0} AS n{0} ON(n{0}.no_niveau{0} = c.no_niveau{0}) ", i);
                            }
                            str.AppendFormat("WHERE l.no_mvtlig IN({0}) LIMIT 1", trouve.No_MvtLig);

                            ContexteMetier.SQLReader(str.ToString(), (SqlDataResult) =>
                            {
                                var No_CritMod      = SqlDataResult.DataReader.GetInt64(0);
                                var No_MagasinE     = SqlDataResult.DataReader.GetInt64(1);
                                var No_MagasinR     = SqlDataResult.DataReader.GetInt64(2);

                                object[] article = new object[]
                                {
                                    SqlDataResult.DataReader.GetString(9),// code modele
                                    SqlDataResult.DataReader.GetString(10),// niveau1
                                    SqlDataResult.DataReader.GetString(11),// niveau2
                                    SqlDataResult.DataReader.GetString(12),// niveau3
                                    SqlDataResult.DataReader.GetString(13)// niveau4
                                };

                                // The size is reported by its lt.ordre from column 14, the same as
                                // in the main loop.
                                var no_libtaille        = SqlDataResult.DataReader.GetInt32(14);
                                object[] libelle        = new object[]
                                {
                                    no_libtaille,
					                SqlDataResult.DataReader.GetString(15) // lt.libelle
				                };

                                // The line takes CodeRef from column 19 (coderef), Collection from
                                // column 17 (co.libelle) and Code_Bon from column 7 (mm.code_ent),
                                // the same sources the other lines use.
                                var Key                 = SqlDataResult.DataReader.GetString(19);
                                var qte_cde             = SqlDataResult.DataReader.GetInt32(3);
                                var qte_mvtcde          = SqlDataResult.DataReader.GetInt32(16);
                                var qte_a               = SqlDataResult.DataReader.GetInt32(5);
                                var No_MvtMagEnt        = SqlDataResult.DataReader.GetInt64(8);
                                var No_MagasinSourceDef = SqlDataResult.DataReader.GetInt64(7);
                                var creerSurMagasin     = SqlDataResult.DataReader.GetString(17);
                                var No_MvtLig           = SqlDataResult.DataReader.GetInt64(18);

                                response.Add(new MetierDiff(
                                    ModCrit: article,
                                    Taille: libelle,
                                    CodeRef: Key,
                                    Erreur: LoadPack.Translate("En surplus de réception"),
                                    Typeligne: Utilitaire.Typeligne.Erreur,
                                    Qte: trouve.Qte_d,
                                    Collection: creerSurMagasin,
                                    Code_Bon: No_MagasinSourceDef
                                    ));
                            });
                        }
                    }
                }
            }
            // Holds the detail-row lines first, in query order, followed by the surpluses of
            // unmatched scans.
            return response;
        }
    }
}
