/*
 * Imports a price-change file one line at a time and turns it into saved reception documents
 * carrying new prices. Init must run first because it creates _DicLignes; Import then resolves the
 * store and collection for a line, queries every size of the matching model or code in each store,
 * and merges the results into _DicLignes through AddTaille. AddTaille keeps a size only when a
 * file price differs from the database or the bon is forced. Fin calls Enregistrement only when no
 * errors were counted and _IExtracteur.Graphique is set. Enregistrement groups the records by
 * store and collection into MetierEntrer documents and saves them in one transaction.
 */
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;

using TemplateObjet;

using mellaNia.Common;
using mellaNia.Utilitaire;

using LoadResources;

namespace mellaNia.Importateur
{
    /// <summary>
    /// Holds the records gathered across all lines of one file until Enregistrement writes them.
    /// </summary>
    public class IPrix : Extracteur
    {
        #region [Class LigneRec]

        /// <summary>
        /// One record per store, collection and critmod key built in Import; sizes from several
        /// file lines with the same key accumulate in the same record.
        /// </summary>
        private class LigneRec
        {
            public bool Pm;
            public string No_CritMod = "";
            public string No_Magasin = "";
            public string No_Collection = "";
            public string No_Groupe_Taxe = "";
            /// <summary>
            /// Keyed by No_LibTaille; AddTaille adds a key at most once, and only when the size
            /// counts as changed or the bon is forced.
            /// </summary>
            public Dictionary<string, structureTaille> Tailles = new Dictionary<string, structureTaille>();
            /// <summary>
            /// Magasin and Collection keep raw codes; Enregistrement looks them up again when the
            /// matching number fails _AModifier.
            /// </summary>
            public string Magasin = "";
            public string Collection = "";
            /// <summary>
            /// Overwritten by Import on every row with the file date or _DateBon, so the last row
            /// merged into a record decides its date.
            /// </summary>
            public DateTime DateActif = DateTime.Now;
        }

        #endregion

        #region [Class structureTaille]

        /// <summary>
        /// Prices for one size; the plain fields may be converted between currencies in AddTaille,
        /// while the *file fields keep the value read from the file and are only filled when the
        /// matching field is active.
        /// </summary>
        class structureTaille
        {
            public decimal PCF;
            public decimal PA_Reel;
            public decimal Pv;
            public decimal PvHT;
            public decimal PvfileHT;
            public int Qte;
            public decimal Pamp;
            public decimal PCFfile;
            public decimal PA_Reelfile;
            public decimal Pvfile;
            /// <summary>
            /// Stays empty when the size has no article row in the store; Enregistrement then
            /// builds the detail from No_LibTaille and the prices instead.
            /// </summary>
            public string No_Article = "";
            public string No_LibTaille = "";
        }

        #endregion

        /// <summary>
        /// Keyed by "'store-collection-critmod"; created in Init and read by Enregistrement.
        /// </summary>
        Dictionary<string, LigneRec> _DicLignes;
        DateTime _DateBon;
        /// <summary>
        /// Starts as the constructor list; Import replaces it with a one-store list whenever the
        /// store field is active.
        /// </summary>
        List<string> _ListMagasin;
        string _No_Marque = "";
        /// <summary>
        /// Builds the WHERE clause for the model search in Import.
        /// </summary>
        RModele _RModele;
        public IPrix(IExtracteur IExtracteur, TemplateObjet.ParamsControl.IParamsValues UserParams, OptionImp OptionImp, string No_Param_Referencier
            , string No_Collection, string No_Marque, List<string> ListMagasin, DateTime DateBon, bool ForcerMonnaies, string No_Monnaies)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, No_Collection, ForcerMonnaies, No_Monnaies)
        {
            _ListMagasin = ListMagasin;
            _No_Marque = No_Marque;
            _DateBon = DateBon;
            _RModele = new RModele(this, No_Marque);
        }

        #region [Properties]
        public override TImp TypeImport { get { return TImp.ChangementPrix; } }

        #endregion

        /// <summary>
        /// Handles one file line: Gen from Gencod picks the code or model, then each store in
        /// _ListMagasin gets one query whose rows are merged into _DicLignes.
        /// </summary>
        protected override void Import(TemplateObjet.ProgressTraitment Source, int Cpt, string Ligne)
        {
            ContexteMetier contextemetier = IExtracteur.CreateContexteMetier(Source);
            string cle = "", no_master = null;
            // Gen is passed by ref to RetourWhere in the model search, so that call can change it
            // before the error message uses it.
            string Gen = Gencod(Ligne, true);

            //recherche du magasin
            InfoTable infomagasin = ((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("ref_magasin");
            InfoTable infocol = ((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("ref_collection");
            DescriptionChamp inficodemag = ((TChamps<DescriptionChamp>)infomagasin.Champs).ReturnObject("code_magasin");
            DescriptionChamp inficodecol = ((TChamps<DescriptionChamp>)infocol.Champs).ReturnObject("code_collection");

            InfoChamp infomag = _InfoImportation[ChampDImportation.Magasin];
            // A store given in the line overrides the constructor list, so the line applies to
            // that single store.
            if (infomag.Actif)
            {
                _ListMagasin = new List<string>();
                string nomagasin = "";
                string tempst = infomag.Champ;
                // When MagasinPolaris is off, _CalculNo resolves the code; if it fails, the
                // pending _Instructions are sent to the replicator and cleared before the line is
                // dropped. The other path just drops the line.
                if (_InfoImportation[OptionImportion.MagasinPolaris].TBool == TBool.False)
                {
                    nomagasin = _CalculNo(Source, ALaBonneTaille(infomag.Champ, inficodemag), _ErrMagasin, _RMagasin, ref _OpenMagasin, ref tempst, "ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref cle);
                    if (nomagasin == "")
                    {
                        _IExtracteur.SendToReplicateur(Source, _Instructions);
                        _Instructions.Clear();
                        return;
                    }
                    _ListMagasin.Add(nomagasin);
                }
                else
                {
                    nomagasin = NoMagasin(Source, ALaBonneTaille(infomag.Champ, inficodemag));
                    if (nomagasin == "")
                        return;
                    _ListMagasin.Add(nomagasin);
                }
            }

            string no_collection = "";
            string rcollection = "";
            InfoChamp infocole = _InfoImportation[ChampDImportation.Collection];
            // rcollection receives the raw collection code by ref and is stored in each record so
            // Enregistrement can retry the lookup.
            if (infocole.Actif)
                no_collection = _CalculNo(Source, ALaBonneTaille(infocole.Champ, inficodecol), _ErrCollection, _RCollection, ref _OpenCollection, ref rcollection
                                        , "ref_collection", "code_collection", LoadPack.Translate("Le code collection ({0}) n'est pas défini"), ref no_master);
            else
                no_collection = _No_Collection;

            foreach (string nomagasin in _ListMagasin)
            {
                // Loads the store's currency data before the query for that store runs.
                RetourMonnaiesMagasin(contextemetier, nomagasin);
                string rqtStats = "";

                // Both queries return the same ten columns in the same order, so one reader
                // callback serves both; article is LEFT JOINed, so sizes without an article in the
                // store still come back with null article columns.
                if (_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True)
                {
                    rqtStats = string.Format(@"SELECT cm.no_critmod, dt.no_libtaille, a.no_article, m.no_groupe_taxe, a.pa_hc, a.pva, cm.pm, a.stock, a.pa, a.pvaht 
                                        FROM critmod AS cm 
                                        LEFT JOIN niveau1 AS n1 USING(no_niveau1) 
                                        LEFT JOIN niveau2 AS n2 USING(no_niveau2) 
                                        LEFT JOIN niveau3 AS n3 USING(no_niveau3) 
                                        LEFT JOIN niveau4 AS n4 USING(no_niveau4) 
                                        LEFT JOIN modele AS m USING(no_modele) 
                                        LEFT JOIN dispotaille AS dt USING(no_critmod)
                                        LEFT JOIN libtaille AS lt USING(no_libtaille)
                                        LEFT JOIN article AS a on(dt.no_critmod = a.no_critmod and a.no_magasin = {0} and dt.no_libtaille = a.no_libtaille)
                                        WHERE  {1}", nomagasin, _RModele.RetourWhere(Source, Cpt, Ligne, ref Gen, false));
                }
                else
                {
                    // Code search: single quotes in Gen are doubled before it is placed in the SQL
                    // literal, and the extra condition comes from
                    // ConditionCode.RetourWhereArticle.
                    rqtStats = string.Format(@"SELECT cc.no_critmod, cc.no_libtaille, a.no_article, m.no_groupe_taxe, a.pa_hc, a.pva, cm.pm, a.stock, a.pa, a.pvaht 
                                          FROM code AS c 
                                          LEFT JOIN critcode AS cc USING(no_code)                                         
                                          LEFT JOIN critmod AS cm USING(no_critmod) 
                                          LEFT JOIN modele AS m USING(no_modele) 
                                          LEFT JOIN article AS a ON(a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin = {0}) 
                                          WHERE c.code = '{1}' AND {2}", nomagasin, (Gen ?? "").Replace("'", "''"), ConditionCode.RetourWhereArticle("c"));
                }

                // Set by the callback when at least one row comes back for this store.
                bool test = false;
                contextemetier.SQLReader(rqtStats, (data) =>
                {
                    LigneRec ligneRec = new LigneRec();
                    ligneRec.No_Magasin = nomagasin;
                    DateTime DateActif = DateTime.Now;
                    InfoChamp infodate = _InfoImportation[ChampDImportation.DateActive];
                    if (infodate.Actif)
                    {
                        // If the file date cannot be parsed, an error is recorded and DateTime.Now
                        // from above is kept for the row.
                        try
                        {
                            DateActif = DeFormatDate(infodate.Champ, OptionImportion.TypeDate);
                        }
                        catch
                        {
                            MessageErr(LoadPack.StringFormat("Erreur de format de date ({0})", infodate.Champ));
                        }
                    }
                    else
                    {
                        DateActif = _DateBon;
                    }

                    // AutoCollection replaces the captured no_collection, so the new value also
                    // holds for later rows and stores of this line.
                    if ((TBool)_InfoImportation[OptionImportion.AutoCollection].Donnee == TBool.True)
                        no_collection = norteRo.Metier.BaseSetup.MetierCollection.AutoCollection(contextemetier, DateActif, true).ToString();

                    ligneRec.No_Collection = no_collection;
                    ligneRec.Collection = rcollection;

                    string No_CritMod = data.DataReader.GetString(0);
                    string No_LibTaille = data.DataReader.GetString(1);
                    string No_Groupe_Taxe = data.DataReader.GetString(3);
                    bool Pm = data.DataReader.GetBoolean(6);

                    // Article values stay zero unless column 2 is not null; pva and pvaht are
                    // null-checked on their own.
                    decimal Pa = 0, PCF = 0, Pv = 0, PvHT = 0;
                    int qte = 0;
                    string No_Article = "";
                    if (!data.DataReader.IsDBNull(2))
                    {
                        No_Article = data.DataReader.GetString(2);
                        PCF = data.DataReader.GetDecimal(4);
                        Pa = data.DataReader.GetDecimal(8);
                        if (!data.DataReader.IsDBNull(5))
                            Pv = data.DataReader.GetDecimal(5);
                        qte = data.DataReader.GetInt32(7);
                        if (!data.DataReader.IsDBNull(9))
                            PvHT = data.DataReader.GetDecimal(9);
                    }

                    ligneRec.No_CritMod = No_CritMod;
                    ligneRec.No_Groupe_Taxe = No_Groupe_Taxe;
                    ligneRec.Pm = Pm;

                    // Example: store 3, collection 12, critmod 450 gives "'3-12-450"; an existing
                    // record is reused so its Tailles keep growing.
                    cle = string.Format("'{0}-{1}-{2}", ligneRec.No_Magasin, ligneRec.No_Collection, ligneRec.No_CritMod);
                    if (!_DicLignes.ContainsKey(cle))
                    {
                        _DicLignes.Add(cle, ligneRec);
                    }
                    else
                    {
                        ligneRec = _DicLignes[cle];
                    }
                    ligneRec.DateActif = DateActif;
                    test = true;
                    // AddTaille gets a connection from GetNewConnexion, disposed after each row,
                    // rather than the one whose reader is being read.
                    using (ContexteMetier contextemetier2 = contextemetier.GetNewConnexion())
                    {
                        AddTaille(contextemetier2, ligneRec, No_Article, No_LibTaille, PCF, Pa, Pv, qte, PvHT);
                    }
                });

                // No rows means the code or model is unknown; the message shows Gen up to its
                // first '-', and the return also skips the remaining stores.
                if (!test)
                {
                    MessageErr(LoadPack.StringFormat("Le code ou le modèle ({0}) n'existe pas dans la base", Gen.Split('-')[0]));
                    return;
                }
            }
        }

        /// <summary>
        /// Builds one size from the active file fields and the database values passed in; Cpt
        /// counts each price that differs from the database, and the size is stored only if Cpt is
        /// positive or ForceLeBonDeChangementDePrix is on.
        /// </summary>
        private void AddTaille(ContexteMetier contextemetier, LigneRec ligneRec, string No_Article, string No_LibTaille
                                , decimal PCF, decimal PA, decimal PV, int Qte, decimal PVHT)
        {
            // The rounding table is used by GetPV and, when currencies are forced, to round the
            // converted sale prices.
            TemplateObjet.ParamsControl.TypeParametre.Arrondi tabarrondi = GetArrondi();
            if (!ligneRec.Tailles.ContainsKey(No_LibTaille))
            {
                int Cpt = 0;
                structureTaille tai = new structureTaille();
                tai.No_Article = No_Article;
                tai.No_LibTaille = No_LibTaille;

                InfoChamp infoPA = _InfoImportation[ChampDImportation.PA];
                InfoChamp infoPAReel = _InfoImportation[ChampDImportation.PA_Reel];

                // With the PA field active, the file value replaces PCF and also feeds PA_Reel
                // when the PA_Reel field is inactive; example: file 12.50 against a database 12.00
                // increments Cpt.
                if (infoPA.Actif)
                {
                    tai.PCF = GetPrix(infoPA.ChampNumeric);
                    if (PCF != tai.PCF)
                    {
                        Cpt++;
                    }
                    tai.PCFfile = tai.PCF;
                    if (!infoPAReel.Actif)
                    {
                        tai.PA_Reel = tai.PCF;
                        tai.PA_Reelfile = tai.PCF;
                    }
                }
                else
                {
                    // With the PA field inactive, the database PCF is kept only for an existing
                    // article and only when it is not zero.
                    if (tai.No_Article != "")
                    {
                        if (PCF != 0)
                        {
                            tai.PCF = PCF;
                            tai.PA_Reel = PCF;
                        }
                    }
                    else
                    {
                        if (!infoPAReel.Actif)
                            MessageErr(LoadPack.StringFormat("Il n'y a pas de prix d'achat catalogue dans le magasin #{1} pour l'article({0})", No_Article, ligneRec.No_Magasin));
                    }
                }


                // An active PA_Reel field overrides the PA_Reel value copied above and is compared
                // with the database pa column.
                if (infoPAReel.Actif)
                {
                    tai.PA_Reel = GetPrix(infoPAReel.ChampNumeric);
                    tai.PA_Reelfile = tai.PA_Reel;
                    if (PA != tai.PA_Reel)
                    {
                        Cpt++;
                    }
                }
                else
                {
                    if (tai.No_Article != "")
                    {
                        if (PA != 0)
                            tai.PA_Reel = PA;
                    }
                    else
                    {
                        if (!infoPA.Actif)
                            MessageErr(LoadPack.StringFormat("Il n'a pas de prix d'achat réel dans le magasin {0} pour l'article({0})", No_Article, ligneRec.No_Magasin));
                    }
                }

                InfoChamp infoPAMP = _InfoImportation[ChampDImportation.PAMP];
                // An active PAMP field counts as a change every time; no database value is
                // compared.
                if (infoPAMP.Actif)
                {
                    tai.Pamp = GetPrix(infoPAMP.ChampNumeric);
                    Cpt++;
                }

                InfoChamp infoPV = _InfoImportation[ChampDImportation.PV];
                InfoChamp infoPVHT = _InfoImportation[ChampDImportation.PVHT];
                if (infoPV.Actif)
                {
                    // With PrixSup on, the file price is used only when it is higher than the
                    // current price after GetPV; example: current 25.00 and file 19.99 keeps
                    // 25.00, so Pv equals PV and Cpt does not move.
                    if (_InfoImportation[OptionImportion.PrixSup].TBool == TBool.False || GetPV(GetPrix(infoPV.ChampNumeric), tabarrondi) > PV)
                    {
                        tai.Pv = GetPV(GetPrix(infoPV.ChampNumeric), tabarrondi);
                        tai.Pvfile = GetPV(GetPrix(infoPV.ChampNumeric), tabarrondi);
                    }
                    else
                    {
                        tai.Pv = PV;
                        tai.Pvfile = PV;
                    }

                    if (tai.Pv != PV)
                        Cpt++;
                }
                else
                {
                    if (tai.No_Article != "")
                    {
                        if (PV != 0)
                            tai.Pv = PV;
                    }
                }

                // Same rule as above for the price without tax, compared with the database pvaht.
                if (infoPVHT.Actif)
                {
                    if (_InfoImportation[OptionImportion.PrixSup].TBool == TBool.False || GetPV(GetPrix(infoPVHT.ChampNumeric), tabarrondi) > PVHT)
                    {
                        tai.PvHT = GetPV(GetPrix(infoPVHT.ChampNumeric), tabarrondi);
                        tai.PvfileHT = GetPV(GetPrix(infoPVHT.ChampNumeric), tabarrondi);
                    }
                    else
                    {
                        tai.PvHT = PVHT;
                        tai.PvfileHT = PVHT;
                    }

                    if (tai.PvHT != PVHT)
                        Cpt++;
                }
                else
                {
                    if (tai.No_Article != "")
                    {
                        if (PVHT != 0)
                            tai.PvHT = PVHT;
                    }
                }

                // Inversermonnaies swaps the conversion direction between the store currency and
                // _MetierMonnaiesParites; the Cpt comparisons above have already used the values
                // before conversion.
                if (_ForcerMonnaies)
                {
                    MetierMonnaiesParites ConvertirDans = null;
                    MetierMonnaiesParites Convertit = null;
                    if ((TBool)_InfoImportation[OptionImportion.Inversermonnaies].Donnee == TBool.False)
                    {
                        ConvertirDans = RetourMonnaiesMagasin(contextemetier, ligneRec.No_Magasin);
                        Convertit = _MetierMonnaiesParites;
                    }
                    else
                    {
                        Convertit = RetourMonnaiesMagasin(contextemetier, ligneRec.No_Magasin);
                        ConvertirDans = _MetierMonnaiesParites;
                    }

                    if (infoPA.Actif)
                    {
                        tai.PCF = ConvertirDans.ToConvert(tai.PCF, Convertit, _UserParams.LocalComportement.TailleDecimal);
                        tai.PA_Reel = ConvertirDans.ToConvert(tai.PA_Reel, Convertit, _UserParams.LocalComportement.TailleDecimal);
                    }
                    else if (infoPAReel.Actif)
                    {
                        tai.PA_Reel = ConvertirDans.ToConvert(tai.PA_Reel, Convertit, _UserParams.LocalComportement.TailleDecimal);
                    }

                    // Sale prices are converted and rounded only when ChangementMonnaisPA is off;
                    // otherwise they stay as read.
                    if ((TBool)_InfoImportation[OptionImportion.ChangementMonnaisPA].Donnee == TBool.False)
                    {
                        if (infoPV.Actif)
                            tai.Pv = tabarrondi.Round(ConvertirDans.ToConvert(tai.Pv, Convertit, _UserParams.LocalComportement.TailleDecimal), _UserParams.LocalComportement.TailleDecimal);
                        if (infoPVHT.Actif)
                            tai.PvHT = tabarrondi.Round(ConvertirDans.ToConvert(tai.PvHT, Convertit, _UserParams.LocalComportement.TailleDecimal), _UserParams.LocalComportement.TailleDecimal);
                    }

                    if (infoPAMP.Actif)
                    {
                        tai.Pamp = ConvertirDans.ToConvert(tai.Pamp, Convertit, _UserParams.LocalComportement.TailleDecimal);
                    }
                }

                // A size without an article resets Cpt to zero, so it is kept only when the bon is
                // forced.
                tai.Qte = Qte;
                if (tai.No_Article == "")
                    Cpt = 0;
                if (Cpt > 0 || _InfoImportation[OptionImportion.ForceLeBonDeChangementDePrix].TBool == TBool.True)
                {
                    ligneRec.Tailles.Add(No_LibTaille, tai);
                }
            }
            else
            {
                // A second entry for the same size keeps the first one; the message appears only
                // when CrontroleTaille is off.
                if (_InfoImportation[OptionImportion.CrontroleTaille].TBool == TBool.False)
                    MessageErr(LoadPack.StringFormat("Seconde entrée pour l'article ({0})", No_Article));
            }
        }

        /// <summary>
        /// When TypeDePrix is on, file prices are read as hundredths: 1250 becomes 12.50.
        /// </summary>
        private decimal GetPrix(decimal p)
        {
            if ((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
                return p / 100;
            else
                return p;
        }
        
        /// <summary>
        /// Resets progress, prints the start message and creates _DicLignes, which Import needs
        /// before its first line.
        /// </summary>
        protected override void Init(TemplateObjet.ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des changements de prix"), LoadPack.Translate("Traitement du fichier"), false));
            Source.Stats.Invalidate();
            IExtracteur.Message(LoadPack.Translate("Traitement des changements de prix"));
            _DicLignes = new Dictionary<string, LigneRec>();
        }

        /// <summary>
        /// Any counted error stops the run with _ToBeContinue set to false and nothing saved.
        /// </summary>
        protected override void Fin(TemplateObjet.ProgressTraitment Source)
        {
            if (CptError != 0)
            {
                _ToBeContinue = false;
                return;
            }

            if (_IExtracteur.Graphique)
            {
                Enregistrement(Source);
            }
        }

        /// <summary>
        /// Writes every record with at least one size inside a single transaction, one MetierEntrer
        /// per store and collection, then sends the control file and commits.
        /// </summary>
        public override void Enregistrement(TemplateObjet.ProgressTraitment Source)
        {
            #region [Enregistrement]

            // Shared with the closing handler below, which closes and reports every document
            // created here.
            Dictionary<string, MetierEntrer> dicEnt = new Dictionary<string, MetierEntrer>();
            ContexteMetier contextemetier = IExtracteur.CreateContexteMetier(Source);
            // On closing, the documents are closed unless NoCloture is on, then every entmvt
            // sharing an entmulti with their headers is listed with its code and collection label.
            contextemetier.Transaction(true).EvCloture += (sender, e) =>
            {
                if (_InfoImportation[OptionImportion.NoCloture].TBool == TBool.False)
                {
                    foreach (MetierEntrer me in dicEnt.Values)
                    {
                        me.Cloture(contextemetier, false, false);
                    }
                }

                List<long> temp = new List<long>();
                foreach (MetierEntrer me in dicEnt.Values)
                {
                    temp.AddRange(me.GetNoEntetes());
                }
                contextemetier.SQLReader(string.Format("SELECT DISTINCT e.code_ent, co.libelle FROM entmvt AS e LEFT JOIN collection AS co USING(no_collection) WHERE e.entmulti IN(SELECT entmulti FROM entmvt WHERE no_entmvt IN({0}))"
                                                        , StringSQL.GenerationIN(temp)), (data) =>
                                {
                                    IExtracteur.Message(LoadPack.StringFormat("Création ou modification du bon de changement de prix N° {0} de la collection {1}"
                                    , ProcedureFormatage.PCode(_UserParams, null, data.DataReader.GetInt64(0)), data.DataReader.GetString(1)));
                                });

            };

            try
            {
                int cpt = 0;
                InfoChamp infoMag = _InfoImportation[ChampDImportation.Magasin];
                InfoChamp infocollection = _InfoImportation[ChampDImportation.Collection];
                Dictionary<MetierEntrer, List<MetierEntrer.Ligne>> dicArticles = new Dictionary<MetierEntrer, List<MetierEntrer.Ligne>>();
                DescriptionChamp des = ((TChamps<DescriptionChamp>)((TChamps<InfoTable>)_IExtracteur.InfoTables).ReturnObject("entmvt").Champs).ReturnObject("libelle");
                // Sorting by critmod, then collection, fixes the order in which lines are added to
                // the documents.
                List<LigneRec> temp1 = new List<LigneRec>();
                temp1.AddRange(_DicLignes.Values);
                temp1.Sort(new Comparison<LigneRec>(delegate (LigneRec x, LigneRec y)
                {
                    int res = x.No_CritMod.CompareTo(y.No_CritMod);
                    if (res != 0)
                    {
                        return res;
                    }
                    res = x.No_Collection.CompareTo(y.No_Collection);
                    return res;
                }));

                foreach (LigneRec ligneRec in temp1)
                {
                    // Records with no kept sizes are skipped.
                    if (ligneRec.Tailles.Count == 0)
                        continue;
                    // A store number that fails _AModifier is looked up again from the raw code;
                    // if that fails too, the whole transaction is rolled back and nothing from the
                    // file is kept.
                    if (!_AModifier(ligneRec.No_Magasin) && infoMag.Actif)
                    {
                        ligneRec.No_Magasin = NoMagasin(Source, ligneRec.Magasin.Replace("'", "''"));
                        if (!_AModifier(ligneRec.No_Magasin))
                        {
                            MessageErr(LoadPack.StringFormat("Le code magasin ({0}) n'est pas défini, le fichier est ignoré", ligneRec.Magasin.ToUpper()));
                            contextemetier.RollBack();
                            return;
                        }
                    }
                    // Same retry for the collection, using _RCollection and _No_Param_Referencier,
                    // with the same rollback on failure.
                    if (!_AModifier(ligneRec.No_Collection) && infocollection.Actif)
                    {
                        ligneRec.No_Collection = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RCollection, ligneRec.Collection.Replace("'", "''"), _No_Param_Referencier));
                        if (!_AModifier(ligneRec.No_Collection))
                        {
                            MessageErr(LoadPack.StringFormat("Le code collection ({0}) n'est pas défini, le fichier est ignoré", ligneRec.Collection.ToUpper()));
                            contextemetier.RollBack();
                            return;
                        }
                    }

                    // Example: store 3 and collection 12 share the document keyed "3-12".
                    string cle = string.Format("{0}-{1}", ligneRec.No_Magasin, ligneRec.No_Collection);
                    MetierEntrer metierent = null;
                    if (!dicEnt.ContainsKey(cle))
                    {
                        // A new document gets coefficient 1, the record's date, no supplier and a
                        // libelle built from the file name and fitted to the entmvt column.
                        metierent = MetierEntrer.CreateReception(contextemetier);
                        metierent.AddEntete(Convert.ToInt64(ligneRec.No_Magasin));
                        metierent.SetAllCoefPa(1);
                        metierent.SetAllDateEnt(ligneRec.DateActif);
                        // ImportCPA adds the Optimise flag to the reception type.
                        if ((TBool)_InfoImportation[OptionImportion.ImportCPA].Donnee == TBool.True)
                            metierent.SetAllFlagType((TypeMvt)(TypeMvt.ReceptionMvt | TypeMvt.Optimise));
                        else
                            metierent.SetAllFlagType(TypeMvt.ReceptionMvt);
                        metierent.SetAllNoCollection(Convert.ToInt64(ligneRec.No_Collection));
                        metierent.SetAllNoFournisseur(null);
                        metierent.SetAllLibelle(ALaBonneTaille(LoadPack.StringFormat("Importation du fichier {0}", new FileInfo(_FileName).Name), des));
                        if (_ForcerMonnaies)
                        {
                            metierent.SetDoubleMonnaie(contextemetier, _MetierMonnaiesParites);
                        }
                        dicEnt.Add(cle, metierent);
                    }
                    else
                    {
                        metierent = dicEnt[cle];
                    }
                    cpt++;
                    // The document is saved only when AddLigne returns exactly one line for the
                    // critmod.
                    List<MetierEntrer.Ligne> list2 = metierent.AddLigne(contextemetier, null, Convert.ToInt64(ligneRec.No_CritMod), null, true);
                    if (list2.Count == 1)
                    {
                        MetierEntrer.Ligne metierl = list2[0];

                        if (!dicArticles.ContainsKey(metierent))
                        {
                            dicArticles.Add(metierent, new List<MetierEntrer.Ligne>());
                        }
                        dicArticles[metierent].Add(metierl);

                        InfoChamp infoPAMP = _InfoImportation[ChampDImportation.PAMP];
                        foreach (structureTaille tailles in ligneRec.Tailles.Values)
                        {
                            InfoChamp infoPA = _InfoImportation[ChampDImportation.PA];
                            InfoChamp infoPAReel = _InfoImportation[ChampDImportation.PA_Reel];
                            // Details that already exist for a size are left untouched.
                            MetierEntrer.Detail metierd = metierl.GetDetail(Convert.ToInt64(tailles.No_LibTaille));
                            if (metierd == null)
                            {
                                // A known article gives a detail built from the article; otherwise
                                // the detail is built from the size number with the prices.
                                if (tailles.No_Article != "")
                                    metierd = metierl.AddDetail(contextemetier, Convert.ToInt64(tailles.No_Article), null, null, null, null, null);
                                else
                                {
                                    metierd = metierl.AddDetail(contextemetier, null, Convert.ToInt64(tailles.No_LibTaille), null, tailles.PCF, infoPA.Actif || infoPAReel.Actif ? tailles.PA_Reel : tailles.PCF * 1, null);
                                    metierd.SetPV(tailles.Pv, tailles.PvHT);
                                }

                                if (infoPAMP.Actif)
                                    metierd.APamp = tailles.Pamp;
                                metierd.PCF = tailles.PCF;
                                // PA takes PA_Reel when the PA or PA_Reel field is active,
                                // otherwise PCF.
                                metierd.PA = infoPA.Actif || infoPAReel.Actif ? tailles.PA_Reel : tailles.PCF * 1;
                                metierd.SetPV(tailles.Pv, tailles.PvHT);

                                // Forced currencies also record the unconverted file prices
                                // against the file's currency.
                                if (_ForcerMonnaies)
                                {
                                    metierd.AddPaMonnaies(_MetierMonnaiesParites.GetPariteNoMonnaies(), tailles.PCFfile, infoPA.Actif || infoPAReel.Actif ? tailles.PA_Reelfile : tailles.PCFfile * 1);
                                    metierd.SetPV2(tailles.Pvfile, tailles.PvfileHT);
                                }
                            }
                        }
                        // The force flag is set before each save, and the document is saved after
                        // every line it receives.
                        metierent.ForceCreatePrix = (TBool)_InfoImportation[OptionImportion.ForceLeBonDeChangementDePrix].Donnee == TBool.True;
                        ((CMetier)metierent).Sauvegarde(contextemetier, true);
                    }

                }

                Source.Stats.ClearSteps();
                Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des réceptions"), LoadPack.Translate("Ecriture dans la base"), true));
                Source.Stats.ChangeToStep(0, cpt);
                Source.Stats.Invalidate();

                // The control file instruction goes to the replicator inside the same transaction
                // before the commit.
                contextemetier.SendToReplicateur((Instruction)AddControlFile(), Constantes.RepPriorities.Reliable, Constantes.JobTypes.InApplication, null);
                contextemetier.Commit();
            }
            catch (Exception e)
            {
                // Any exception rolls back everything written so far and is rethrown wrapped with
                // the message "RollBack".
                contextemetier.RollBack();
                throw new Exception("RollBack", e);
            }


            #endregion
        }
    }
}
