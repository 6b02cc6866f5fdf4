/*
 * Builds stock-movement updates for a movement entity and turns enttrabar entries into transfer
 * movements. The two _LectureMvtMagasin readers scan one movement's detail rows and queue
 * per-store Instructions that add each row's outstanding quantity to qt_a; the cancellation
 * variant also queues article counter updates for a linked store. CloneNew writes each mvtmagasin
 * row's own number into its clone link before the base clone runs, then clears print.
 * MiseTransfertBarre gets quantities from CalculInfoTra and reads the entry header. It groups the
 * quantities by model and store pair, routing some pairs through a depot, and imports them as
 * movements inside one transaction. Logging goes to one shared ULog, which EcritureJournal
 * receives when the transaction closes.
 */
using System;
using System.Text;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using System.Collections.Generic;
using Field = RepGestionBase.Replication.Field;
using logger;
using Filters;
using LoadResources;
using RepClient;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {

        /// <summary>
        /// Queues the updates for cancelling movement No_MvtMagasin. Instructions for the
        /// movement's own details go under No_Magasin, and article counter changes for a linked
        /// store go under No_MagasinLien. No_MagasinLien is an object that may be null, and it is
        /// cast to long only after the null check. Nothing is executed here; the caller owns
        /// DicOperation and runs it.
        /// </summary>
        private void _LectureMvtMagasinAnnulation(ContexteMetier ContexteMetier, long No_MvtMagasin, long No_Magasin, object No_MagasinLien, Dictionary<long, Instructions> DicOperation, OpMaj OpMaj)
        {
            // Column order matters to the reader below: 0 detail id, 1 qt_cde, 2 no_libtaille, 3
            // no_critmod, 4 qt_mvtcde, 5 t_typeent, 6 qt_a. The LEFT JOINs give one row per detail
            // of the movement.
            var Lecteur = new SQLDirectReader(ContexteMetier.Pool, string.Format("SELECT d.no_mvtdet, d.qt_cde, a.no_libtaille, a.no_critmod, d.qt_mvtcde, d.t_typeent, d.qt_a FROM mvtdet AS d LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) LEFT JOIN article AS a On(a.no_article = d.no_article) WHERE l.no_mvtmagasin = {0}", No_MvtMagasin));
            Lecteur.DatasTraitment += (Reader, SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    // Lets a pending cancellation stop the scan between rows.
                    Reader.CancelCheck();
                    string iNo_MvtDet = SqlDataResult.DataReader.GetString(0);
                    int iQteCde = SqlDataResult.DataReader.GetInt32(1);
                    int iQteMvtCde = SqlDataResult.DataReader.GetInt32(4);
                    int iQte_A = SqlDataResult.DataReader.GetInt32(6);
                    // The remainder is ordered minus moved minus already recorded in qt_a. For
                    // example, qt_cde 10, qt_mvtcde 6 and qt_a 1 give 3. A remainder of 0 queues
                    // nothing, and a negative remainder is still queued.
                    if (iQteCde - iQteMvtCde - iQte_A != 0)
                    {
                        // One Instructions bucket per store number, created on first use so that
                        // several details share it.
                        if (!DicOperation.ContainsKey(No_Magasin))
                            DicOperation.Add(No_Magasin, new Instructions());
                        // Passes the remainder with the "+" operator, so in the example qt_a goes
                        // from 1 to 4 and the remainder becomes 0.
                        DicOperation[No_Magasin].Add(new InsUpdateMagic("mvtdet", new UField("qt_a", iQteCde - iQteMvtCde - iQte_A, "+"), iNo_MvtDet));

                        if (No_MagasinLien != null)
                        {
                            // Entry type 32 touches qcip on the linked store's article, and only
                            // when OpMaj asks for an action; any other type except 128 queues
                            // nothing for the linked store.
                            if (SqlDataResult.DataReader.GetInt32(5) == 32)
                            {
                                if (OpMaj != OpMaj.AucuneAction)
                                {
                                    if (!DicOperation.ContainsKey((long)No_MagasinLien))
                                        DicOperation.Add((long)No_MagasinLien, new Instructions());
                                    // The article is matched by store, no_libtaille and
                                    // no_critmod, not by article id, so the linked store's own
                                    // article row is the one updated. The remainder is negated,
                                    // which lowers qcip by 3 in the example.
                                    var InsMAJArtInd = new InsUpdateConditionMagic("article", new UField("qcip", -(iQteCde - iQteMvtCde - iQte_A), "+"), "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}", new Field("no_magasin", (long)No_MagasinLien), new Field("no_libtaille", SqlDataResult.DataReader.GetString(2)), new Field("no_critmod", SqlDataResult.DataReader.GetString(3)));
                                    InsMAJArtInd.Erreur = false;
                                    InsMAJArtInd.MAJUpdate = false;
                                    DicOperation[(long)No_MagasinLien].Add(InsMAJArtInd);
                                }
                            }
                            else if (SqlDataResult.DataReader.GetInt32(5) == 128)
                            {
                                // For type 128 the linked store's bucket is created whatever OpMaj
                                // is, because both branches below add to it.
                                if (!DicOperation.ContainsKey((long)No_MagasinLien))
                                    DicOperation.Add((long)No_MagasinLien, new Instructions());
                                if (OpMaj != OpMaj.AucuneAction)
                                {
                                    // With an active OpMaj the remainder is removed from qtraem on
                                    // the linked store's article.
                                    var InsMAJArtInd = new InsUpdateConditionMagic("article", new UField("qtraem", -(iQteCde - iQteMvtCde - iQte_A), "+"), "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}", new Field("no_magasin", (long)No_MagasinLien), new Field("no_libtaille", SqlDataResult.DataReader.GetString(2)), new Field("no_critmod", SqlDataResult.DataReader.GetString(3)));
                                    InsMAJArtInd.Erreur = false;
                                    InsMAJArtInd.MAJUpdate = false;
                                    DicOperation[(long)No_MagasinLien].Add(InsMAJArtInd);
                                }
                                else if (OpMaj == OpMaj.AucuneAction)
                                {
                                    // With no action, qtrarep is raised by the remainder on the
                                    // article of No_Magasin, not of the linked store. The
                                    // instruction is still filed in the linked store's bucket.
                                    var InsMAJArtInd = new InsUpdateConditionMagic("article", new UField("qtrarep", iQteCde - iQteMvtCde - iQte_A, "+"), "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}", new Field("no_magasin", No_Magasin), new Field("no_libtaille", SqlDataResult.DataReader.GetString(2)), new Field("no_critmod", SqlDataResult.DataReader.GetString(3)));
                                    InsMAJArtInd.Erreur = false;
                                    InsMAJArtInd.MAJUpdate = false;
                                    DicOperation[(long)No_MagasinLien].Add(InsMAJArtInd);
                                }
                            }
                        }
                    }
                }
            };
            // The handler above runs inside Execute, so DicOperation is complete once this call
            // returns.
            Lecteur.Execute(ContexteMetier.ProgressTraitment);
        }
        /// <summary>
        /// Same remainder scan as the cancellation reader, but without the linked-store or
        /// entry-type logic. Here qt_a sits at column 5, and the detail id is read as an int and
        /// converted back to text for the instruction key.
        /// </summary>
        private void _LectureMvtMagasinClone(ContexteMetier ContexteMetier, long No_MvtMagasin, long No_Magasin, Dictionary<long, Instructions> DicOperation)
        {
            var Lecteur = new SQLDirectReader(ContexteMetier.Pool, string.Format("SELECT d.no_mvtdet, d.qt_cde, a.no_libtaille, a.no_critmod, d.qt_mvtcde, d.qt_a FROM mvtdet AS d LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) LEFT JOIN article AS a On(a.no_article = d.no_article) WHERE l.no_mvtmagasin = {0}", No_MvtMagasin));
            Lecteur.DatasTraitment += (Reader, SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    int iNo_MvtDet = SqlDataResult.DataReader.GetInt32(0);
                    int iQteCde = SqlDataResult.DataReader.GetInt32(1);
                    int iQteMvtCde = SqlDataResult.DataReader.GetInt32(4);
                    int iQte_A = SqlDataResult.DataReader.GetInt32(5);
                    if (iQteCde - iQteMvtCde - iQte_A != 0)
                    {
                        if (!DicOperation.ContainsKey(No_Magasin))
                            DicOperation.Add(No_Magasin, new Instructions());
                        DicOperation[No_Magasin].Add(new InsUpdateMagic("mvtdet", new UField("qt_a", iQteCde - iQteMvtCde - iQte_A, "+"), iNo_MvtDet.ToString()));
                    }
                }
            };
            Lecteur.Execute(ContexteMetier.ProgressTraitment);
        }
        /// <summary>
        /// Copies each mvtmagasin table's no_mvtmagasin into no_mvtmagasinclone on _MvtEnt.
        /// </summary>
        void SetNoLien()
        {
            foreach (TClassTable Item in _MvtEnt.GetTables("mvtmagasin"))
                Item["no_mvtmagasinclone"] = Item["no_mvtmagasin"];


        }
        /// <summary>
        /// SetNoLien runs before base.CloneNew, so the link records the value held before the base
        /// clone. print is set to 0 afterwards, on every mvtmagasin table of the cloned entity.
        /// </summary>
        public override void CloneNew()
        {
            SetNoLien();
            base.CloneNew();
            foreach (TClassTable Item in _MvtEnt.GetTables("mvtmagasin"))
                Item["print"] = 0;

        }
        


        /// <summary>
        /// Processes each entry number in order with one shared ULog. The first call opens the log,
        /// and later calls find it non-null and append to it. A null ULog is passed to GetUlogInfo
        /// when the list is empty.
        /// </summary>
        public static ULogInfo MiseTransfertBarre(ContexteMetier ContexteMetier, List<string> No_EntTraBars, bool Reliquat, List<long> NoMvtMagasins)
        {
            ULog ULog = null;
            foreach (var employee in No_EntTraBars)
            {
                MiseTransfertBarre(ContexteMetier, employee, Reliquat, ref ULog, NoMvtMagasins);
            }
            return SUlogInfo.GetUlogInfo(ULog);
        }
        /// <summary>
        /// Single-entry form with its own log, which the inner call opens when needed.
        /// </summary>
        public static ULogInfo MiseTransfertBarre(ContexteMetier ContexteMetier, string No_EntTraBar, bool Reliquat, List<long> NoMvtMagasins)
        {
            ULog ULog = null;
            MiseTransfertBarre(ContexteMetier, No_EntTraBar, Reliquat, ref ULog, NoMvtMagasins);
            return SUlogInfo.GetUlogInfo(ULog);
        }
        /// <summary>
        /// Applies one enttrabar entry. If ULog comes in null, this call opens the "Transfert" log
        /// switch and closes it in the finally block. The caller gets the ULog reference back
        /// through ref either way.
        /// </summary>
        static void MiseTransfertBarre(ContexteMetier ContexteMetier, string No_EntTraBar, bool Reliquat, ref ULog ULog, List<long> NoMvtMagasins)
        {

            // Filled by CalculInfoTra. The inner int key becomes the size key (No_Livtaille) of
            // each line built below.
            Dictionary<string, Dictionary<int, List<InfoTra>>> TagMagasins = new Dictionary<string, Dictionary<int, List<InfoTra>>>();

            // Unknown barcode mapped to the quantity requested for it, reported as warnings below.
            Dictionary<string, int> Tra_Erreur = new Dictionary<string, int>();

            int nbLignes = 0;
            int nbQtes = 0;

            CalculInfoTra(ContexteMetier, TagMagasins, Tra_Erreur, ref nbLignes, ref nbQtes, No_EntTraBar);

            // With no lines, the "nothing to update" message goes to the existing log. Without
            // one, a log is opened only for this message and then closed; ULog keeps the reference
            // afterwards.
            if (nbLignes == 0)
            {
                if (ULog != null)
                {
                    ULog.Info(LoadPack.Translate("Rien a mettre à jour"));
                    return;
                }
                using (ContexteMetier.UseLog("Transfert"))
                {
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("Rien a mettre à jour"));
                }
                return;
            }

            var sqlTag = new StringBuilder();
            sqlTag.Append("SELECT e.soustype, e.date, e.maj, e.libelle, e.no_collection, e.coef_pa  ");
            sqlTag.Append("FROM enttrabar AS e ");
            // The entry number is embedded as a quoted literal, with single quotes doubled and
            // null treated as empty.
            sqlTag.AppendFormat("WHERE e.no_enttrabar = '{0}'", (No_EntTraBar ?? "").Replace("'", "''"));

            // These defaults stay in place if the header query returns no row.
            TypeUniversalMvt TypeUniversalMvt = TypeUniversalMvt.Aucun;
            DateTime Date = DateTime.MinValue;
            OpMaj Maj = OpMaj.AucuneAction;
            string Libelle = "";
            long? No_Collection = null;
            decimal CoefPA = decimal.One;

            // The lambda assigns the captured locals, so the header values are available after the
            // call.
            ContexteMetier.SQLReader(sqlTag.ToString(), (SqlDataResult) =>
            {
                TypeUniversalMvt = (TypeUniversalMvt)SqlDataResult.DataReader.GetInt32(0);
                Date = SqlDataResult.DataReader.GetDateTime(1);
                Maj = (OpMaj)SqlDataResult.DataReader.GetInt32(2);
                Libelle = SqlDataResult.DataReader.GetString(3);
                No_Collection = SqlDataResult.DataReader.GetInt64(4);
                CoefPA = SqlDataResult.DataReader.GetDecimal(5);
            });

            ProgressTraitment.LogSwitch LogSwitch = null;
            try
            {
                // Only the call that opens the log writes the opening message and later closes it,
                // so nested use under the list overload logs just one start and one end.
                if (ULog == null)
                {
                    LogSwitch = ContexteMetier.UseLog("Transfert");
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("Mise à jour de transfert"));
                }
                // A copy of the ref parameter, because the closure given to EvCloture below cannot
                // capture a ref parameter.
                var ulog = ULog;
                ULog.Info(LoadPack.StringFormat("Mise à jour de transfert :  {0}", Libelle));

                foreach (var item in Tra_Erreur)
                    ULog.Warning(LoadPack.StringFormat("Quantité(s) demandé(s) {0} pour le code barres inconnu {1}", item.Value, item.Key));
                // The return still passes through finally, so an opened log is closed.
                if (nbQtes == 0)
                    return;
                var insMagics = new Instructions();
                // Direct lines go straight from sender to receiver. When the depot rule below
                // applies, each sender-receiver pair is instead split into a counter line (sender
                // to depot) and an inverse line (depot to receiver).
                var LignesTransfert = new Dictionary<string, LigneTra>();
                var LignesContreTransfert = new Dictionary<string, LigneTra>();
                var LignesInverseTransfert = new Dictionary<string, LigneTra>();

                var dicMetierMvt = new Dictionary<string, MetierMvt>();
                var dicSociete = new Dictionary<string, long?>();

                foreach (var itemMagasin in TagMagasins)
                {
                    foreach (var itemCritmod in itemMagasin.Value)
                    {
                        string No_Livtaille = itemCritmod.Key.ToString();
                        foreach (var item in itemCritmod.Value)
                        {
                            // The depot lookup is cached per "sender-receiver" pair, so the query
                            // runs once per pair.
                            string clemagasin = string.Format("{0}-{1}", item.No_MagasinE, item.No_MagasinR);
                            if (!dicSociete.ContainsKey(clemagasin))
                            {

                                if (ContexteMetier.UserParams.LocalComportement.OptionsRRTParDepot)
                                {
                                    // {0} is the sender and {1} the receiver. The first column is
                                    // true when the sender's company equals the receiver's and the
                                    // sender's code_depot is not the receiver's number. A receiver
                                    // whose code_depot equals the sender's number counts as same
                                    // company.
                                    ContexteMetier.SQLReader(string.Format(@"SELECT (no_societe = COALESCE((SELECT no_societe FROM magasin WHERE no_magasin = {1} AND code_depot <> {0}), no_societe)) and code_depot <> {1}, code_depot FROM magasin WHERE no_magasin = {0}", item.No_MagasinE, item.No_MagasinR), data =>
                                    {
                                        // The sender's code_depot is stored only when that test is
                                        // false and a depot is set; otherwise null, meaning a
                                        // direct transfer.
                                        dicSociete.Add(clemagasin, (!data.DataReader.GetBoolean(0) && !data.DataReader.IsDBNull(1)) ? (long?)data.DataReader.GetInt64(1) : null);
                                    });
                                }
                                else
                                {
                                    dicSociete.Add(clemagasin, null);
                                }
                            }
                            // Lines are grouped per model and store pair. For example, model 5
                            // from store 1 to store 2 gives key "5-1-2".
                            var dicMetier = string.Format("{0}-{1}-{2}", item.No_Critmod, item.No_MagasinE, item.No_MagasinR);
                            // A direct line is used for control entries, for pairs without a
                            // depot, or when either store already is the depot.
                            if (TypeUniversalMvt == TypeUniversalMvt.ControleTraCI || TypeUniversalMvt == TypeUniversalMvt.ControleTraRE || dicSociete[clemagasin] == null || item.No_MagasinE == dicSociete[clemagasin] || item.No_MagasinR == dicSociete[clemagasin])
                            {
                                if (!LignesTransfert.ContainsKey(dicMetier))

                                    LignesTransfert.Add(dicMetier, new LigneTra { No_MagasinE = item.No_MagasinE, No_MagasinR = item.No_MagasinR, No_CritMod = item.No_Critmod, DateTra = Date, No_Collection = No_Collection, Coef_Pa = item.Coef_Pa });
                                if (!LignesTransfert[dicMetier].Tailles.ContainsKey(No_Livtaille))
                                    LignesTransfert[dicMetier].Tailles.Add(No_Livtaille, new LigneTra.CTailles(item.Ordre) { Qte = 0, No_LibTaille = item.No_LibTaille });
                                // Quantities with the same size key add up. Two scans of 2 and 3
                                // for "5-1-2" at one size give 5.
                                LignesTransfert[dicMetier].Tailles[No_Livtaille].Qte += item.Qte();
                            }
                            else
                            {
                                if (!LignesContreTransfert.ContainsKey(dicMetier))
                                    LignesContreTransfert.Add(dicMetier, new LigneTra { No_MagasinE = item.No_MagasinE, No_MagasinR = (long)dicSociete[clemagasin], No_CritMod = item.No_Critmod, DateTra = Date, No_Collection = No_Collection, Coef_Pa = decimal.One });
                                if (!LignesContreTransfert[dicMetier].Tailles.ContainsKey(No_Livtaille))
                                    LignesContreTransfert[dicMetier].Tailles.Add(No_Livtaille, new LigneTra.CTailles(item.Ordre) { Qte = 0, No_LibTaille = item.No_LibTaille });
                                LignesContreTransfert[dicMetier].Tailles[No_Livtaille].Qte += item.Qte();

                                if (!LignesInverseTransfert.ContainsKey(dicMetier))
                                    LignesInverseTransfert.Add(dicMetier, LignesContreTransfert[dicMetier].LienLigneTra = new LigneTra { No_MagasinE = (long)dicSociete[clemagasin], No_MagasinR = item.No_MagasinR, No_CritMod = item.No_Critmod, DateTra = Date, No_Collection = No_Collection, Coef_Pa = item.Coef_Pa });
                                if (!LignesInverseTransfert[dicMetier].Tailles.ContainsKey(No_Livtaille))
                                    LignesInverseTransfert[dicMetier].Tailles.Add(No_Livtaille, new LigneTra.CTailles(item.Ordre) { Qte = 0, No_LibTaille = item.No_LibTaille });
                                LignesInverseTransfert[dicMetier].Tailles[No_Livtaille].Qte += item.Qte();
                            }
                            // Queues, for the same transaction, an update that sets the barcode
                            // row's qte_m to qte_d and marks it maj 2 when the two differ.
                            if (item.Qte_d != item.Qte_m)
                            {
                                insMagics.Add(new InsUpdateMagic("tracode", new Field("qte_m", item.Qte_d), new Field("maj", 2), item.No_Tracode.ToString()));
                            }
                        }
                    }
                }

                // Marks the entry itself as maj 2 and in quarantine within the same instruction
                // set.
                insMagics.Add(new InsUpdateMagic("enttrabar", new Field("maj", 2), new Field("quarantaine", 1), No_EntTraBar));

                var dicModeleErreur = new Dictionary<string, RefErreur>();

                var mvtmagasins = new List<long>();

                bool Cde = false;
                bool negatif = false;

                // The lambda captures the variables, not their values. EcritureJournal therefore
                // sees the final negatif, Cde and mvtmagasins contents set later in this method,
                // when the transaction closes.
                ContexteMetier.Transaction(true).EvCloture += (sender, e) => EcritureJournal(ContexteMetier, dicMetierMvt, ulog, mvtmagasins, negatif, Cde, dicModeleErreur, NoMvtMagasins);

                try
                {
                    // Control entries are checked against their movements by ControlEntTraBar,
                    // which also returns the movement type and subtype. When it returns false, the
                    // method leaves with nothing committed.
                    if (TypeUniversalMvt == TypeUniversalMvt.ControleTraCI || TypeUniversalMvt == TypeUniversalMvt.ControleTraRE)
                    {
                        int no_typemvt = -2;
                        int no_sousTypemvt = -2;
                        if (!ControlEntTraBar(ContexteMetier, No_EntTraBar, ULog, mvtmagasins, ref no_typemvt, ref no_sousTypemvt))
                            return;
                        switch ((TypeRealMvt)no_typemvt)
                        {
                            // For both reception types, only the AjourTransfert subtype imports
                            // lines, but negatif is set whatever the subtype.
                            case TypeRealMvt.ReceptionFournisseur:
                            case TypeRealMvt.ReceptionStock:
                                switch ((OpMaj)no_sousTypemvt)
                                {
                                    case OpMaj.AjourTransfert:
                                        ImportationTransfertAJourTransfert(ContexteMetier, LignesTransfert, dicMetierMvt, Libelle, mvtmagasins, Reliquat, Date, dicModeleErreur, insMagics, ULog);
                                        break;
                                }
                                Cde = false;
                                negatif = true;
                                break;
                            // Any other movement type imports nothing and leaves both flags false.
                            case TypeRealMvt.CommandeInterne:
                                ImportationTransfertAJourCommande(ContexteMetier, LignesTransfert, dicMetierMvt, Libelle, -1, mvtmagasins, Reliquat, false, Date, dicModeleErreur, insMagics, ULog);
                                Cde = true; negatif = true;
                                break;
                        }
                    }
                    else
                    {
                        bool arrondi = false;
                        // Rounding is asked for only when the header coefficient is exactly 1.
                        if (CoefPA == decimal.One)
                        {
                            arrondi = true;
                        }
                        if (LignesTransfert.Count > 0)
                            ImportationTransfert(ContexteMetier, LignesTransfert, dicMetierMvt, Libelle, CoefPA, TypeUniversalMvt, PolitiqueDeSaisie.Defaut, insMagics, ULog, true, arrondi);
                        if (LignesContreTransfert.Count > 0)
                        {
                            var tempdicMetierMvt = new Dictionary<string, MetierMvt>();
                            // Counter lines always use coefficient 1, the RessourcesReceptionStock
                            // type, the EnregistrePreparation policy and no rounding.
                            ImportationTransfert(ContexteMetier, LignesContreTransfert, tempdicMetierMvt, Libelle, decimal.One, TypeUniversalMvt.RessourcesReceptionStock, PolitiqueDeSaisie.EnregistrePreparation, insMagics, ULog, true, false);
                            foreach (var Item in tempdicMetierMvt)
                                dicMetierMvt.Add(Item.Key + "-1", Item.Value);
                        }
                        if (LignesInverseTransfert.Count > 0)
                        {
                            if (CoefPA == decimal.One)
                            {
                                // The coefficient 1 becomes -1 only for the inverse import.
                                // arrondi was computed earlier and keeps the value it got from the
                                // original coefficient.
                                CoefPA = -1;
                            }
                            var tempdicMetierMvt = new Dictionary<string, MetierMvt>();
                            ImportationTransfert(ContexteMetier, LignesInverseTransfert, tempdicMetierMvt, Libelle, CoefPA, TypeUniversalMvt.AssImpVenteReception, PolitiqueDeSaisie.Defaut, insMagics, ULog, true, arrondi);
                            foreach (var Item in tempdicMetierMvt)
                                dicMetierMvt.Add(Item.Key + "-2", Item.Value);
                        }

                        // The real movement type is taken from the upper 16 bits of the universal
                        // type's value.
                        switch ((TypeRealMvt)((int)TypeUniversalMvt >> 16))
                        {
                            case TypeRealMvt.ReceptionFournisseur:
                            case TypeRealMvt.AjustementStock:
                            case TypeRealMvt.EmissionStock:
                            case TypeRealMvt.ReceptionStock:
                            case TypeRealMvt.VenteClient:
                                negatif = true;
                                break;
                        }
                        // Outside control entries Cde is always true.
                        Cde = true;
                    }

                    // Commit is reached only after all imports succeed. A CancelException rolls
                    // back and ends quietly, while any other exception rolls back and is rethrown.
                    ContexteMetier.Commit();
                }
                catch (CancelException) { ContexteMetier.RollBack(); }
                catch { ContexteMetier.RollBack(); throw; }
            }
            finally
            {
                // Runs also on the early returns, so a log opened by this call is always ended and
                // its switch disposed.
                if (LogSwitch != null)
                {
                    ULog.Info(LoadPack.Translate("Traitement terminé"));
                    LogSwitch.Dispose();
                }

            }
        }
    }
}
