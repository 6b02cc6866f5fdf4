/*
 * Collects price changes and ligmvt links per critmod and optional dispotaille for one profile,
 * then writes them as valorisation rows and applies them to stock movements. AddVks, AddLigneVks
 * and RemoveLigneVks only enqueue Vk entries under a lock on the instance. Sauvegarde drains that
 * queue, groups the entries into one MetierValorisation per critmod-dispotaille key and saves each
 * one. ApplicationDePrix copies the saved prices onto movement detail rows, reprocesses the
 * affected receptions in a transaction, purges the valorisation rows and runs
 * MetierPATemporel.Calcul. The chaineControleZero fragment, rebuilt whenever OKPAZero or OKPVZero
 * is set, decides in every query which valorisation rows count as priced.
 */
using System.Collections.Generic;
using System.Linq;
using TemplateObjet.API;
using norteRo.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using RepGestionSQL;

namespace norteRo.Metier.Mouvement.Entrer
{
    public class ValorisationKilometre
    {
        /// <summary>
        /// One queued change: either a price (IsType pa, pcf, pvttc or pvht, with Prix) or a link
        /// change (IsType detail, with NoLigMvt and AddLigne). Sauvegarde tells the two apart by
        /// whether NoLigMvt has a value.
        /// </summary>
        public class Vk
        {
            public long NoCritmod { get; private set; }
            public long? NoDispotaille { get; private set; }
            public decimal? Prix { get; private set; }
            public TypeP IsType { get; private set; }
            public long? NoLigMvt { get; private set; }
            public bool AddLigne { get; private set; }
            public Vk()
            {
            }
            public Vk(long no_critmod, long? no_dispotaille, TypeP typeP, decimal? P)
            {
                NoCritmod = no_critmod;
                NoDispotaille = no_dispotaille;
                IsType = typeP;
                Prix = P;
            }
            /// <summary>
            /// Creates a link change, and Add false turns it into a removal. When no_ligmvt is
            /// null, Sauvegarde sends the entry to the price switch, where detail matches no case,
            /// so the entry only causes its valorisation to be loaded and saved.
            /// </summary>
            public Vk(long no_critmod, long? no_dispotaille, long? no_ligmvt, bool Add = true)
            {
                NoCritmod = no_critmod;
                NoDispotaille = no_dispotaille;
                IsType = TypeP.detail;
                NoLigMvt = no_ligmvt;
                AddLigne = Add;
            }
        }
        public long NoProfil { get; private set; }

        /// <summary>
        /// Pending changes in arrival order; every access to the queue goes through lock(this).
        /// </summary>
        private Queue<Vk> Vks = new Queue<Vk>();

        private bool _OkPAZero;
        private bool _OkPVZero;
        /// <summary>
        /// An SQL condition on the alias v, so any query that uses it must alias valorisation as v.
        /// The constructor replaces this initial value by setting OKPAZero and OKPVZero.
        /// </summary>
        private string chaineControleZero = "true";
        /// <summary>
        /// Movements known to carry valorisation lines; LoadMouvement replaces this list from the
        /// base.
        /// </summary>
        private List<long> _Entmvts = new List<long>();
        /// <summary>
        /// Movements added by hand through AddBon. They are kept across LoadMouvement, which
        /// appends them to the reloaded list.
        /// </summary>
        private List<long> _EntmvtsSelect = new List<long>();
        public enum TypeP
        {
            //PCF Saisie
            pcf = 0,

            //PA Produit = Pa Histo
            pa = 1,

            //PVTTC Pv ou PV Suggéré
            pvttc,

            //PVHT = PV Suggéré HT
            pvht,

            //TRAITEMENT POUR LES DETAILS
            detail
        }

        /// <summary>
        /// Setting OKPAZero and OKPVZero here runs CalculChaineZero, so chaineControleZero is the
        /// strict form that ignores zero prices from the start.
        /// </summary>
        public ValorisationKilometre(long no_profil)
        {
            NoProfil = no_profil;
            RecalculRF = true;
            ReclaculTransfertFull = true;
            OKPAZero = false;
            OKPVZero = false;
        }

        /// <summary>
        /// Ajoute une valorisationKilometrique
        /// </summary>
        /// <param name="no_critmod">Le critmod</param>
        /// <param name="no_dispotaille">La dispotaille</param>
        /// <param name="typeP">Le type de prix</param>
        /// <param name="prix">Le prix</param>
        public void AddVks(long no_critmod, long? no_dispotaille, TypeP typeP, decimal? prix)
        {
            lock (this)
            {
                Vks.Enqueue(new Vk(no_critmod, no_dispotaille, typeP, prix));
            }
        }

        /// <summary>
        /// Ajoute une ligne à la valorisation kilométrique
        /// </summary>
        /// <param name="no_critmod">Le critmod</param>
        /// <param name="no_dispotaille">La dispotaille</param>
        /// <param name="no_ligmvt">Le ligmvt</param>
        public void AddLigneVks(long no_critmod, long? no_dispotaille, long? no_ligmvt)
        {
            lock (this)
            {
                Vks.Enqueue(new Vk(no_critmod, no_dispotaille, no_ligmvt));
            }
        }

        /// <summary>
        /// Supprime la une ligne à la valorisation kilométrique
        /// </summary>
        /// <param name="no_critmod">Le critmod</param>
        /// <param name="no_dispotaille">La dispotaille</param>
        /// <param name="no_ligmvt">Le ligmvt</param>
        public void RemoveLigneVks(long no_critmod, long? no_dispotaille, long? no_ligmvt)
        {
            lock (this)
            {
                Vks.Enqueue(new Vk(no_critmod, no_dispotaille, no_ligmvt, false));
            }
        }

        /// <summary>
        /// Obtient si il faut sauvegarder la VK
        /// </summary>
        public bool IsASauvegarde
        {
            // True as soon as anything is queued, even entries with critmod 0 that Sauvegarde will
            // drop.
            get { lock (this) { if (Vks.Count == 0) return false; return true; } }
        }

        /// <summary>
        /// Recalcule les rotations fixe
        /// </summary>
        public bool RecalculRF { set; get; }

        /// <summary>
        /// Recalcul totalement les transferts
        /// </summary>
        public bool ReclaculTransfertFull { set; get; }

        /// <summary>
        /// Indique si il faut accepter les prix à 0 si le prix existe en PA ou en PCF
        /// </summary>
        public bool OKPAZero
        {
            set { _OkPAZero = value; CalculChaineZero(); }
            get { return _OkPAZero; }
        }

        /// <summary>
        /// Indique si il faut accepter les prix à 0 si le prix existe en PVHT ou en PVTTC
        /// </summary>
        public bool OKPVZero
        {
            set { _OkPVZero = value; CalculChaineZero(); }
            get { return _OkPVZero; }
        }
        /// <summary>
        /// With both flags false, the fragment is (NULLIF(v.pa, 0) is not null or … NULLIF(v.pvttc,
        /// 0) is not null), so a row whose prices are all 0 or null fails. With OKPAZero true, a pa
        /// of 0 alone is enough to pass. The surrounding parentheses keep the or-chain intact when
        /// the fragment is and-ed into a WHERE clause.
        /// </summary>
        private void CalculChaineZero()
        {
            if (_OkPAZero) chaineControleZero = "(v.pa is not null or v.pcf is not null"; else chaineControleZero = "(NULLIF(v.pa, 0) is not null or NULLIF(v.pcf, 0) is not null";
            if (_OkPVZero)
                chaineControleZero += " or v.pvht is not null or v.pvttc is not null)";
            else
                chaineControleZero += " or NULLIF(v.pvht, 0) is not null or NULLIF(v.pvttc, 0) is not null)";
        }

        public long CptValorisation(ContexteMetier ContexteMetier)
        {
            // Counts distinct valorisation rows of this profile that pass the zero rule. COALESCE
            // makes a row with no link, whose left-joined quarantaine is null, count as not
            // quarantined.
            return (long)ContexteMetier.SQLReader(string.Format("SELECT count(distinct no_valorisation) FROM valorisation as v LEFT JOIN valorisationlien as vl USING(no_valorisation) WHERE no_profil = {0} and {1} and COALESCE(vl.quarantaine, 0) = 0", NoProfil, chaineControleZero));
        }

        /// <summary>
        /// Sauvegarde toutes les valorislation kilométrique
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier)
        {
            List<Vk> lVkTemp = new List<Vk>();
            // Only the copy happens under the lock; loading and saving run outside it, so new
            // entries can be queued meanwhile. The queue is cleared even when every entry is
            // dropped for having a critmod of 0.
            lock (this)
            {
                if (Vks.Count == 0)
                    return;
                foreach (Vk vv in Vks)
                {
                    if (vv.NoCritmod != 0)
                        lVkTemp.Add(vv);
                }
                Vks.Clear();
                if (lVkTemp.Count == 0)
                    return;
            }
            Dictionary<string, MetierValorisation> mv = new Dictionary<string, MetierValorisation>();
            foreach (Vk vk in lVkTemp)
            {
                // A missing dispotaille maps to 0, so critmod 12 gives the key "12-0". All entries
                // for one key share one MetierValorisation, loaded once, and later prices of the
                // same type overwrite earlier ones in queue order.
                string key = string.Format("{0}-{1}", vk.NoCritmod, vk.NoDispotaille.HasValue ? vk.NoDispotaille : 0);
                if (!mv.ContainsKey(key))
                    mv.Add(key, MetierValorisation.LoadValorisation(ContexteMetier, NoProfil, vk.NoCritmod, vk.NoDispotaille));

                if (vk.NoLigMvt.HasValue)
                {
                    if (vk.AddLigne)
                        mv[key].AddLigMvt(vk.NoLigMvt.Value);
                    else
                        mv[key].RemoveLigMvt(vk.NoLigMvt.Value);
                }
                else
                {
                    switch (vk.IsType)
                    {
                        case TypeP.pa:
                            mv[key].Pa = vk.Prix;
                            break;
                        case TypeP.pcf:
                            mv[key].PCF = vk.Prix;
                            break;
                        case TypeP.pvht:
                            mv[key].PVHT = vk.Prix;
                            break;
                        case TypeP.pvttc:
                            mv[key].PVTTC = vk.Prix;
                            break;
                    }
                }
            }
            // Every valorisation is attempted even after a failure. Each error is logged, and the
            // first one is rethrown at the end with its original stack trace kept by
            // ExceptionDispatchInfo.
            Exception erreur = null;
            foreach (MetierValorisation m in mv.Values)
            {
                try
                {
                    m.Sauvegarde(ContexteMetier, false);
                }
                catch (Exception e)
                {
                    ContexteMetier.Logs.Error(e);
                    if (erreur == null) erreur = e;
                }
            }
            if (erreur != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(erreur).Throw();
        }
        public void AddBon(string no)
        {
            // Convert.ToInt64 throws FormatException on text that is not a number and gives 0 for
            // null.
            AddBon(Convert.ToInt64(no));
        }
        /// <summary>
        /// Adds the movement to both lists without duplicates, so it stays known after a later
        /// LoadMouvement.
        /// </summary>
        public void AddBon(long no)
        {
            lock (this)
            {
                if (!_EntmvtsSelect.Contains(no))
                    _EntmvtsSelect.Add(no);
                if (!_Entmvts.Contains(no))
                    _Entmvts.Add(no);
            }
        }
        /// <summary>
        /// Removes the movement from both lists; an unknown number changes nothing.
        /// </summary>
        public void RemoveBon(long no)
        {
            lock (this)
            {
                if (_EntmvtsSelect.Contains(no))
                    _EntmvtsSelect.Remove(no);
                if (_Entmvts.Contains(no))
                    _Entmvts.Remove(no);
            }
        }
        public void LoadMouvement(ContexteMetier ContexteMetier)
        {
            lock (this)
            {
                // Reads non-cancelled movements whose lines are linked, outside quarantine, to
                // valorisation rows of the context user's profile, within the flag_type range of
                // the condition. The hand-added list is then appended, which can leave duplicates
                // that Contains ignores.
                List<long> list = ContexteMetier.SqlList<long>(String.Format("SELECT distinct no_entmvt FROM ligmvt LEFT JOIN valorisationlien as vl USING(no_ligmvt)  LEFT JOIN valorisation as v USING(no_valorisation) LEFT JOIN entmvt as e USING(no_entmvt) where v.no_profil = {0} and vl.quarantaine = 0 and e.annulation = false and (e.flag_type < 127 and e.flag_type <> 63)", ContexteMetier.UserParams.No_Profil));
                list.AddRange(_EntmvtsSelect);
                _Entmvts = list;
            }
        }
        public bool IsMouvement(long No_Entmvt)
        {
            // Reads _Entmvts without taking the lock.
            return _Entmvts.Contains(No_Entmvt);
        }

        public ULogInfo ApplicationDePrix(ContexteMetier ContexteMetier, bool ActivePV)
        {
            ULogInfo ret = null;
            // The using block scopes the named log. The ULogInfo returned on both the success and
            // the failure path is built from ContexteMetier.Logs.
            using(ContexteMetier.UseLog("PA-Temp-Change-Valeur", true, true))
            {
                //Annulation et clonage des mouvements en attente
                ContexteMetier.Logs.Info("Annulation et clonage");
                // Movements with maj above 1 are cloned one by one through ChangmentDeX, with l2
                // passed in. l2 is later extended with l3, so the price query and the reception
                // loop work on what ChangmentDeX placed in l2 plus the movements whose maj is 0 or
                // 1.
                List<long> l = ContexteMetier.SqlList<long>(String.Format("SELECT distinct no_entmvt FROM ligmvt LEFT JOIN valorisationlien as vl USING(no_ligmvt)  LEFT JOIN valorisation as v USING(no_valorisation) LEFT JOIN entmvt as e USING(no_entmvt) where v.no_profil = {0} and vl.quarantaine = 0 and e.maj > 1 and e.annulation = false and (e.flag_type < 127 and e.flag_type <> 63) and {1}", ContexteMetier.UserParams.No_Profil, chaineControleZero));
                List<long> l2 = new List<long>();
                foreach (long no in l)
                {
                    MetierEntrer.ChangmentDeX(ContexteMetier, "mvt", MetierEntrer.CloneType.CollectionMagasin, no, null, null, null, null, null, false, l2, false);
                }
                List<long> l3 = ContexteMetier.SqlList<long>(String.Format("SELECT distinct no_entmvt FROM ligmvt LEFT JOIN valorisationlien as vl USING(no_ligmvt)  LEFT JOIN valorisation as v USING(no_valorisation) LEFT JOIN entmvt as e USING(no_entmvt) where v.no_profil = {0} and vl.quarantaine = 0 and e.maj <= 1 and e.maj >= 0 and e.annulation = false and (e.flag_type < 127 and e.flag_type <> 63) and {1}", ContexteMetier.UserParams.No_Profil, chaineControleZero));
                // l5 holds the maj 1 movements flagged by majattend; they are removed from l3
                // below so that they get reprocessed.
                List<long> l5 = ContexteMetier.SqlList<long>(String.Format("SELECT distinct no_entmvt FROM ligmvt LEFT JOIN valorisationlien as vl USING(no_ligmvt)  LEFT JOIN valorisation as v USING(no_valorisation) LEFT JOIN entmvt as e USING(no_entmvt) where v.no_profil = {0} and vl.quarantaine = 0 and e.maj = 1 and e.annulation = false and (e.flag_type < 127 and e.flag_type <> 63) and {1} and COALESCE(majattend, false)", ContexteMetier.UserParams.No_Profil, chaineControleZero));
                //Application du tarif sur les mouvements validé et à jour
                Instructions instrs = new Instructions();
                l2.AddRange(l3);
                // A valorisation matches a detail when its critmod equals the article's and its
                // dispotaille is null or equal. Detail lines match through the ligmvt's
                // no_ligmvtlien, or directly for movements with maj 0 or 1.
                ContexteMetier.SQLReader(String.Format(@"SELECT distinct no_detmvt, v.pcf, v.pa, v.pvttc, v.pvht
FROM detmvt as dn
LEFT JOIN article as an USING(no_article)
LEFT JOIN ligmvt as ln USING(no_ligmvt)
LEFT JOIN entmvt as e USING(no_entmvt)
LEFT JOIN valorisation as v ON(v.no_critmod = an.no_critmod and (v.no_dispotaille is null or v.no_dispotaille = an.no_dispotaille))
LEFT JOIN valorisationlien as vl USING(no_valorisation)
WHERE v.no_profil = {1} and vl.quarantaine = 0 and (ln.no_ligmvtlien = vl.no_ligmvt or (e.maj <= 1 and ln.no_ligmvt = vl.no_ligmvt)) and ln.no_entmvt IN({0}) and {2}"
                    , StringSQL.GenerationIN(l2), ContexteMetier.UserParams.No_Profil, chaineControleZero),
        delegate (SQLReaderResult data)
        {
            // Maps the columns to detmvt fields: pcf to pa_hc, pa to pa, pvttc to pv and pvht to
            // pvht. Null prices are left out, and a detail with no price at all gets no update
            // instruction.
            List<Field> lf = new List<Field>();
            if (!data.DataReader.IsDBNull(1))
                lf.Add(new Field("pa_hc", data.DataReader.GetDecimal(1)));
            if (!data.DataReader.IsDBNull(2))
                lf.Add(new Field("pa", data.DataReader.GetDecimal(2)));
            if (!data.DataReader.IsDBNull(3))
                lf.Add(new Field("pv", data.DataReader.GetDecimal(3)));
            if (!data.DataReader.IsDBNull(4))
                lf.Add(new Field("pvht", data.DataReader.GetDecimal(4)));

            if (lf.Count > 0)
                instrs.Add(new InsUpdateMagic("detmvt", lf.ToArray(), data.DataReader.GetInt64(0)));
        });
                // Articles are read before the transaction, because PurgeSaisie deletes the
                // valorisation rows this join depends on, and MetierPATemporel.Calcul needs the
                // list afterwards.
                List<long> l4 = ContexteMetier.SqlList<long>(String.Format("SELECT no_article FROM article LEFT JOIN valorisation USING(no_critmod) WHERE no_profil = {0}", ContexteMetier.UserParams.No_Profil));
                ContexteMetier.Transaction(true);
                try
                {
                    ContexteMetier.SendToReplicateur(100, instrs, Constantes.RepPriorities.OpeAuto, Constantes.JobTypes.JOB_RepLourdeOffline);
                    // For example, l3 = {5, 7} and l5 = {7} leave l3 = {5}. With l2 = {5, 7}, only
                    // 7 is reloaded, updated and closed, as is every id in l2 that is not in l3.
                    foreach (long l1 in l5)
                    {
                        if (l3.Contains(l1))
                            l3.Remove(l1);
                    }
                    foreach (long l1 in l2)
                    {
                        if (!l3.Contains(l1))
                        {
                            MetierEntrer m = MetierEntrer.LoadReception(ContexteMetier, l1);

                            // SetAllMajPv receives ActivePV, then the reception is saved and
                            // Cloture is called on it, in that order.
                            m.SetAllMajPv(ActivePV);
                            m.Sauvegarde(ContexteMetier, false);
                            m.Cloture(ContexteMetier, true, false);
                        }
                    }
                    // The valorisation rows of the profile are purged inside the same try, so a
                    // purge failure also rolls back and returns the log.
                    PurgeSaisie(ContexteMetier);
                    ContexteMetier.Commit();
                }
                catch (Exception e)
                {
                    // On failure, the log info is returned at once and MetierPATemporel.Calcul is
                    // not run.
                    ContexteMetier.RollBack();
                    ContexteMetier.Logs.Error(e);
                    ret = SUlogInfo.GetUlogInfo(ContexteMetier.Logs);
                    return ret;
                }

                // Runs only after a successful commit, restricted to the articles in l4 and using
                // the RecalculRF and ReclaculTransfertFull flags.
                ParametrePATemporel pPAT = new ParametrePATemporel();
                pPAT.recalculRF = RecalculRF;
                pPAT.reclaculTransfertFull = ReclaculTransfertFull;
                MetierPATemporel.Calcul(ContexteMetier, pPAT, null, l4);
                ret = SUlogInfo.GetUlogInfo(ContexteMetier.Logs);
            }
            return ret;
        }

        public void PurgeSaisie(ContexteMetier ContexteMetier)
        {
            lock (this)
            {

                Instructions instrs = new Instructions();
                // Deletes every valorisation row of the context user's profile, with one delete
                // instruction each, sent as one replicated batch.
                List<long> lI = ContexteMetier.SqlList<long>(String.Format("SELECT no_valorisation FROM valorisation  WHERE no_profil = {0}", ContexteMetier.UserParams.No_Profil));
                foreach (long l in lI)
                {
                    instrs.Add(new InstructionDelete("valorisation", l.ToString()));
                }
                ContexteMetier.Transaction(true);
                try
                {
                    ContexteMetier.SendToReplicateur(100, instrs, Constantes.RepPriorities.OpeAuto, Constantes.JobTypes.JOB_RepLourdeAlert);
                    ContexteMetier.Commit();
                    // The movement lists are cleared only after the commit succeeds. On failure
                    // the rollback runs, the lists stay as they were and the exception is
                    // rethrown.
                    _Entmvts.Clear();
                    _EntmvtsSelect.Clear();
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
        }

        public void AppliqueSaisieAuto(ContexteMetier ContexteMetier, string whereModele, string filterQueryModele, int modifPA, decimal valeurPA, int modifPV, decimal valeurPV, List<long> noBon)
        {
            // Returns one row per movement detail of the critmods of the models selected by
            // whereModele, restricted to the movements in noBon; filterQueryModele is appended
            // with "and" when not empty. The ORDER BY puts later date_ent values last, so when
            // several rows share a critmod-dispotaille key, the last queued price wins in
            // Sauvegarde.
            string query = string.Format(
@"SELECT c.no_critmod, no_ligmvt, a.no_dispotaille, d.no_detmvt, d.pa_hc as pcf, d.pa, d.pv as pvttc, d.pvht, c.pm  FROM modele as m
LEFT JOIN critmod as c USING(no_modele)
LEFT JOIN ligmvt as l USING(no_critmod)
LEFT JOIN entmvt USING(no_entmvt)
LEFT JOIN detmvt as d USING(no_ligmvt)
LEFT JOIN article as a USING(no_article)
LEFT JOIN valorisation as v ON(v.no_critmod = c.no_critmod and (v.no_dispotaille is null or v.no_dispotaille = a.no_dispotaille) and v.no_profil = 16384)
WHERE {1} and l.no_entmvt IN({2})", ContexteMetier.UserParams.No_Profil, whereModele, StringSQL.GenerationIN(noBon));
            if (filterQueryModele != "") query += " and " + filterQueryModele;
            query += " ORDER BY date_ent, COALESCE(keytlr, 999999999999), l.no_entmvt";

            ContexteMetier.SQLReader(query,
                delegate (SQLReaderResult data)
                {
                    // The first three columns are read by position and the detail id after them.
                    // GetInt64 throws on a NULL column, so every row needs all four ids.
                    int iOrdinal = 0;
                    long noCritmod = data.DataReader.GetInt64(iOrdinal++);
                    long noLigmvt = data.DataReader.GetInt64(iOrdinal++);
                    long? noDispotaille = data.DataReader.GetInt64(iOrdinal++);
                    // When the critmod's pm flag is false, the size is dropped, so the
                    // valorisation is kept per critmod rather than per dispotaille.
                    if (data.DataReader.GetBoolean(data.DataReader.GetOrdinal("pm")) == false) noDispotaille = null;


                    long noDetMvt = data.DataReader.GetInt64(iOrdinal++);
                    AddLigneVks(noCritmod, noDispotaille, noLigmvt);
                    switch (modifPA)
                    {
                        case 1:
                            decimal pcf = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pcf"));
                            // modifPA 1 scales the row's pcf: a pcf of 10.00 with valeurPA 1.5 and
                            // 2 decimals gives a pa of 15.00. Math.Round rounds midpoints to even,
                            // so 2.345 becomes 2.34. modifPA 2 sets valeurPA as is, and any other
                            // value queues no pa.
                            AddVks(noCritmod, noDispotaille, TypeP.pa, Math.Round(pcf * valeurPA, ContexteMetier.UserParams.LocalComportement.TailleDecimal));
                            break;
                        case 2:
                            AddVks(noCritmod, noDispotaille, TypeP.pa, valeurPA);
                            break;
                    }
                    switch (modifPV)
                    {
                        // modifPV 1 scales pvttc with the local Arrondi rounding and 10 scales
                        // pvht with Math.Round. Values 2 and 12 set valeurPV as is on pvttc and
                        // pvht respectively, and other values queue no selling price.
                        case 1:
                            decimal pvttc = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvttc"));
                            AddVks(noCritmod, noDispotaille, TypeP.pvttc, ContexteMetier.UserParams.LocalComportement.Arrondi.Round(pvttc * valeurPV, ContexteMetier.UserParams.LocalComportement.TailleDecimal));
                            break;
                        case 2:
                            AddVks(noCritmod, noDispotaille, TypeP.pvttc, valeurPV);
                            break;
                        case 10:
                            decimal pvht = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pvht"));
                            AddVks(noCritmod, noDispotaille, TypeP.pvht, Math.Round(pvht * valeurPV, ContexteMetier.UserParams.LocalComportement.TailleDecimal));
                            break;
                        case 12:
                            AddVks(noCritmod, noDispotaille, TypeP.pvht, valeurPV);
                            break;
                        default:
                            break;
                    }
                });
            // Everything queued by the reader, plus anything already pending, is written in this
            // one call.
            Sauvegarde(ContexteMetier);
        }
    }
}
