/*
 * Builds stock movement headers for a receipt business object, either from negative stock or from
 * open order lines, and keeps the header fields in step across stores. Each header is a
 * TClassTable in _Entete, and _DicEntMagasin maps each store to its header. Most SetAll methods
 * write a value into every existing header and also keep it in a cached field, which AddEntete
 * copies into each header it creates. The GetAll methods read the first header and fall back to
 * the cached field when there is none. The two batch methods fill lines through GetAddLignes and
 * AddDetail, call Sauvegarde each time their grouping key changes, then commit, rolling back on
 * any exception raised inside their try block.
 */
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using TemplateObjet;
using TemplateObjet.Interfaces;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Corrige les stocks pour toutes les valeurs en dessous de 0 en créant un bon de correction de stock
        /// </summary>
        public static void AjustementSurVente(ContexteMetier ContexteMetier, long no_magasin, DateTime DateDeb, DateTime DateFin)
        {
            ContexteMetier.Logs.Info(LoadResources.LoadPack.Translate("Corrections de stock"));
            string Libelle = "";
            // With the same start and end date the label names a single day; otherwise it names
            // the range. Both forms add today's date as the day the correction was made.
            if (DateDeb == DateFin)
                Libelle = LoadResources.LoadPack.StringFormat("Correction sur négatif du {0:d} fait le {1:d}", DateDeb, DateTime.Today);
            else
                Libelle = LoadResources.LoadPack.StringFormat("Correction sur négatif du {0:d} au {1:d} fait le {2:d}", DateDeb, DateFin, DateTime.Today);

            // One receipt object gathers every correction of the run. The store header is added
            // before SetAllFlagMaj below, because AddEntete refuses to add a header once
            // GetAllFlagMaj returns anything other than OpMaj.None.
            MetierEntrer metierEntrer = CreateReception(ContexteMetier);
            metierEntrer.AddEntete(Convert.ToInt64(no_magasin));
            // A coefficient of 1, which is also the value SetAllCoefPa substitutes for zero or
            // negative input.
            metierEntrer.SetAllCoefPa(1);
            metierEntrer.SetAllDateEnt(DateDeb);
            // This TypeMvt overload only writes flag_type when _TypeEntrer is Reception; for other
            // entry kinds the call does nothing.
            metierEntrer.SetAllFlagType(TypeMvt.CorrectionNegatif);
            metierEntrer.SetAllLibelle(Libelle);
            metierEntrer.SetAllFlagMaj(OpMaj.All);
            // Registered before any work is done, so that when the transaction raises EvCloture
            // the created movements are closed and reported in the log.
            ContexteMetier.Transaction().EvCloture += (sender, e) =>
            {
                // Nothing is closed or logged while the object still reports IsCreation.
                if (!metierEntrer.IsCreation())
                {
                    metierEntrer.Cloture(ContexteMetier);
                    // The header numbers of this object go into an IN list, so the query fetches
                    // each movement's code and the label of its collection.
                    string sql = string.Format(
                        @"SELECT code_ent, collection.libelle 
                            FROM entmvt 
                            LEFT JOIN collection USING(no_collection) 
                            WHERE no_entmvt in({0})", StringSQL.GenerationIN(metierEntrer.GetNoEntetes()));

                    ContexteMetier.SQLReader(sql, (data) =>
                    {
                        // Logs one line per movement: its code formatted by PCode with the user's
                        // settings, then the collection label in brackets.
                        ContexteMetier.Logs.Info(LoadResources.LoadPack.StringFormat("Bon n° {0} [{1}] créé.", ProcedureFormatage.PCode(ContexteMetier.UserParams, null, data.DataReader.GetString(0)), data.DataReader.GetString(1)));
                    });
                }
            };
            try
            {
                // Holds the no_critmod of the previous row. Null means no row has been read yet,
                // which also tells the code after the loop whether a final save is needed.
                long? oldcritmode = null;
                // The read runs on the connection from GetNewConnexion, while the saves inside the
                // callback go through ContexteMetier.
                using (var contexte = ContexteMetier.GetNewConnexion())
                {
                    // Selects the articles of the given store with negative stock, leaving out any
                    // article whose model, criteria, store or own row is in quarantine. Ordering
                    // by no_critmod keeps the rows of one criteria together, so they can be
                    // grouped.
                    contexte.SQLReader(string.Format(
@"SELECT a.stock, a.no_magasin, a.no_critmod, a.no_article
                                        FROM article as a
                                        LEFT JOIN magasin as m USING(no_magasin)
                                        LEFT JOIN critmod as c USING(no_critmod)
                                        LEFT JOIN modele as mo USING(no_modele)
                                        WHERE a.stock < 0  and mo.quarantaine = 0 and c.quarantaine = 0 and m.quarantaine = 0 and a.quarantaine = 0 and no_magasin = {0}
                                        ORDER BY a.no_critmod, a.no_magasin", no_magasin), (data) =>
                    {
                        int stock = data.DataReader.GetInt32(0);
                        long no_critmod = data.DataReader.GetInt64(2);
                        long no_article = data.DataReader.GetInt64(3);
                        // When the criteria changes, the lines gathered so far are saved before
                        // any line of the next criteria is added.
                        if (oldcritmode.HasValue && oldcritmode != no_critmod)
                        {
                            metierEntrer.Sauvegarde(ContexteMetier, true);
                        }

                        oldcritmode = no_critmod;
                        // Adds a detail for the article on the first line for this criteria and
                        // store, with the quantity that brings the stock back to zero. For
                        // example, a stock of -3 gives Qte 3.
                        metierEntrer.GetAddLignes(ContexteMetier, no_critmod, no_magasin)[0].AddDetail(ContexteMetier, no_article).Qte = -stock;

                    });
                }

                // Runs only when at least one row was read. If no article has negative stock,
                // nothing is saved and the commit below has nothing of this run to write.
                if (oldcritmode.HasValue)
                {
                    // The maj flag is set back to OpMaj.None before the last group is saved.
                    metierEntrer.SetAllFlagMaj(OpMaj.None);
                    metierEntrer.Sauvegarde(ContexteMetier, true);
                }

                ContexteMetier.Commit();
            }
            catch (CancelException)
            {
                // A cancellation rolls back without logging an error.
                ContexteMetier.RollBack();
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its full exception text, and the whole
                // correction is rolled back.
                ContexteMetier.Logs.Error(LoadResources.LoadPack.Translate("Annulation de la mise à jour"));
                ContexteMetier.Logs.Error(ex.ToString());
                ContexteMetier.RollBack();
            }
        }

        /// <summary>
        /// Réception automatique par rapport a une requête
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="no_magasinrec"></param>
        public void ReceptionAuto(ContexteMetier ContexteMetier, long? no_magasinrec, string WhereQuerie)
        {

            // Creates the headers for every store and order matching the same condition before any
            // line is read, so the supplier and currency settings are already in place when lines
            // are added.
            ReceptionManuelInit(ContexteMetier, no_magasinrec, WhereQuerie);

            ContexteMetier.Transaction().EvCloture += (sender, e) =>
            {
            };

            try
            {
                using (var contexte = ContexteMetier.GetNewConnexion())
                {
                    // Tracks the previous ligmulti; a new value starts a new group of order lines.
                    long? ligmultiold = null;
                    // Reads order details that still have a quantity left, meaning ordered minus
                    // delivered minus cancelled: 10 ordered, 4 delivered and 1 cancelled leaves 5.
                    // WhereQuerie is inserted as raw SQL and can use the aliases d, l, e, a and c.
                    // Ordering by ligmulti, then no_ligcde, keeps each group together.
                    contexte.SQLReader(string.Format(
                        @"SELECT l.ligmulti, c.no_modele, a.no_critmod, e.no_magasin, l.no_ligcde, a.no_libtaille, (d.qt_cde - d.qt_liv - d.qt_ann) AS qcde , d.pa_hc, d.pa, d.pv, d.pvht, d.no_detcde, e.coef_pa, no_double_monnaie, multi, parite, d.pa_hc2, d.pa2, d.pv2, d.pvht2
                        FROM detcde AS d 
                        LEFT JOIN ligcde AS l USING(no_ligcde) 
                        LEFT JOIN entcde AS e USING(no_entcde) 
                        LEFT JOIN article AS a USING(no_article)                        
                        LEFT JOIN critmod AS c on(c.no_critmod = a.no_critmod)                     
                        WHERE {0} AND (d.qt_cde - d.qt_liv - d.qt_ann) > 0 
                        ORDER BY l.ligmulti, l.no_ligcde", WhereQuerie), (data) =>
                    {
                        #region Initialisation des paramètres 
                        long ligmulti = data.DataReader.GetInt64(0);
                        // On the first row, or when ligmulti changes, the previous group is saved
                        // (except on the first row), then a line is added for the row's model,
                        // no_modele.
                        if ((ligmultiold == null || ligmultiold != ligmulti))
                        {
                            if(ligmultiold != null)
                                this.Sauvegarde(ContexteMetier, true);

                            this.AddLigne(ContexteMetier, data.DataReader.GetInt64(1), null, null, true);
                            ligmultiold = ligmulti;
                        }

                        long no_critmod = data.DataReader.GetInt64(2);
                        long no_magasin = data.DataReader.GetInt64(3);
                        // A receiving store given by the caller replaces the order's store on
                        // every row.
                        if (no_magasinrec != null)
                            no_magasin = no_magasinrec.Value;
                        var lignes = GetAddLignes(ContexteMetier, no_critmod, no_magasin);
                        // A row is skipped when GetAddLignes returns no line for its criteria and
                        // store.
                        if (lignes.Count() == 0)
                            return;
                        var ligne = lignes[0];
                        long no_ligcde = data.DataReader.GetInt64(4);
                        // A line takes the first order line that reaches it. A different no_ligcde
                        // arriving on the same line throws; the generic catch below logs this and
                        // rolls back.
                        if (ligne.No_LigCde == null)
                            ligne.No_LigCde = no_ligcde;
                        else if (ligne.No_LigCde != no_ligcde)
                            throw new UEG_Exception(16777219, "Les lignes de commandes ne sont pas identique");
                        long no_libtaille = data.DataReader.GetInt64(5);
                        // One detail per size, holding the remaining quantity from column 6.
                        var detail = ligne.AddDetail(ContexteMetier, null, no_libtaille);
                        detail.Qte = data.DataReader.GetInt32(6);
                        detail.PCF = data.DataReader.GetDecimal(7);
                        detail.PCF2 = data.DataReader.GetDecimal(16);
                        var coef = data.DataReader.GetDecimal(12);
                        // If the coefficient on the order header differs from this receipt's
                        // coefficient, purchase prices are recomputed from the supplier cost: PCF
                        // 10 with coefficient 2 gives PA 20. Otherwise the order's PA and PA2 are
                        // kept.
                        if (GetAllCoefPa() != coef)
                        {
                            detail.PA = detail.PCF * GetAllCoefPa();
                            detail.PA2 = detail.PCF2 * GetAllCoefPa();
                        }
                        else
                        {
                            detail.PA = data.DataReader.GetDecimal(8);
                            detail.PA2 = data.DataReader.GetDecimal(17);
                        }
                        // The pv and pvht prices for both currencies are copied from the order
                        // detail, and No_DetCde links the detail back to that order detail.
                        detail.SetPV(data.DataReader.GetDecimal(9), data.DataReader.GetDecimal(10));
                        detail.SetPV2(data.DataReader.GetDecimal(18), data.DataReader.GetDecimal(19));
                        detail.No_DetCde = data.DataReader.GetInt64(11);
                        #endregion
                    });
                    // Saves the last group. Nothing is saved when the query returned no rows.
                    if (ligmultiold != null)
                        this.Sauvegarde(ContexteMetier, true);
                }
                ContexteMetier.Commit();
            }
            catch (CancelException)
            {
                ContexteMetier.RollBack();
            }
            catch (Exception ex)
            {
                ContexteMetier.Logs.Error(LoadResources.LoadPack.Translate("Annulation de la mise à jour"));
                ContexteMetier.Logs.Error(ex.ToString());
                ContexteMetier.RollBack();
            }
        }

        /// <summary>
        /// Initialise les entêtes de réception par rapport a une requête
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="no_magasinrec"></param>
        public void ReceptionManuelInit(ContexteMetier ContexteMetier, long? no_magasinrec, string WhereQuerie)
        {
            // Locks the instance, the same lock AddEntete takes, while headers are added from the
            // query rows.
            lock (this)
            {
                // WhereQuerie is inserted as raw SQL and can use the aliases e and l. DISTINCT
                // returns one row per combination of store, order, supplier and currency settings.
                ContexteMetier.SQLReader(string.Format(
                    @"SELECT distinct no_magasin, no_entcde, no_fournisseur, no_double_monnaie, multi, parite FROM entcde as e LEFT JOIN ligcde as l USING(no_entcde) WHERE {0}", WhereQuerie), (data) =>
                    {
                        long no_magasin = data.DataReader.GetInt64(0);
                        // With a forced receiving store, every row maps to the same store.
                        // AddEntete then returns the existing header for later rows, so only the
                        // first row's no_entcde is stored.
                        if (no_magasinrec != null)
                            no_magasin = no_magasinrec.Value;

                        // These SetAll calls run before AddEntete, so the cached fields it copies
                        // already hold this row's parity and currency. They also overwrite every
                        // existing header, so after several rows all headers carry the last row's
                        // values.
                        SetAllParite(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("parite")));
                        SetAllMulti(data.DataReader.GetBoolean(data.DataReader.GetOrdinal("multi")));
                        // The double-currency number is set only when it is not null; otherwise
                        // the previous value stays.
                        if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("no_double_monnaie")))
                            SetAllNoDoubleMonnaie(data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_double_monnaie")));

                        AddEntete(no_magasin, data.DataReader.GetInt64(1));
                        // Called after AddEntete, so the supplier also reaches the header just
                        // added, through the table loop.
                        SetAllNoFournisseur(data.DataReader.GetInt64(2));
                    });
            }
        }

        #region Text

        /// <summary>
        /// Retourne le texte pour mettre dans le topbar en fonction du type du mouvement
        /// </summary>
        /// <param name="TypeMvt"></param>
        /// <returns></returns>
        public static string TextType(TypeMvt TypeMvt)
        {
            // Maps a movement type to its translated title. Types that are not listed, such as
            // CorrectionNegatif, give an empty string.
            switch (TypeMvt)
            {
                case TypeMvt.CorrectionStock:
                    return LoadResources.LoadPack.Translate("Saisie des corrections de stock");
                case TypeMvt.RetourFournisseur:
                // Supplier returns and reverse invoices share one title.
                case TypeMvt.FactureInverse:
                    return LoadResources.LoadPack.Translate("Saisie des retours fournisseur");
                case TypeMvt.ChangementPrix:
                    return LoadResources.LoadPack.Translate("Saisie des changements de prix");
                case TypeMvt.ChangementTarif:
                    return LoadResources.LoadPack.Translate("Saisie des changements de tarification (PCF, PA et PV)");
                case TypeMvt.DemandeEtiquette:
                    return LoadResources.LoadPack.Translate("Saisie des demandes d'étiquettes");
                case TypeMvt.ReprisesInitiales:
                    return LoadResources.LoadPack.Translate("Saisie des reprises de stocks");
                case TypeMvt.Reception:
                    return LoadResources.LoadPack.Translate("Saisie des réceptions directes");
                case TypeMvt.Tarification:
                    return LoadResources.LoadPack.Translate("Saisie des tarifications");
                default:
                    return "";
            }
        }

        #endregion

        #region ID

        /// <summary>
        /// Retourne si c'est un client ou un fournisseur
        /// </summary>
        /// <param name="TypeMvt"></param>
        /// <returns></returns>
        public static bool IsFournisseur(TypeMvt TypeMvt)
        {
            // Stock corrections, price changes, label requests and tariff changes return false;
            // every other value returns true.
            switch (TypeMvt)
            {
                case TypeMvt.CorrectionStock:
                case TypeMvt.ChangementPrix:
                case TypeMvt.DemandeEtiquette:
                case TypeMvt.ChangementTarif:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Retourne si les montants sont en monnaie du magasin ou du fournisseur
        /// </summary>
        /// <param name="TypeMvt"></param>
        /// <returns></returns>
        public static bool IsMonnaies(TypeMvt TypeMvt)
        {
            // Stock corrections, supplier returns and reverse invoices return false; every other
            // value returns true.
            switch (TypeMvt)
            {
                case TypeMvt.CorrectionStock:
                case TypeMvt.RetourFournisseur:
                case TypeMvt.FactureInverse:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Retourne si l'utilisateur a le droit d'utiliser le coef sur PA ou le changer
        /// Exemple, pour les retours fournisseurs on veut pas donner le droit de minimiser les PAs
        /// </summary>
        /// <param name="TypeMvt"></param>
        /// <returns></returns>
        public static bool IsCoef(TypeMvt TypeMvt)
        {
            // Label requests are added to the types in IsMonnaies that return false; every other
            // value returns true.
            switch (TypeMvt)
            {
                case TypeMvt.CorrectionStock:
                case TypeMvt.RetourFournisseur:
                case TypeMvt.FactureInverse:
                case TypeMvt.DemandeEtiquette:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Retourne si le type de mouvement permet de créer des modèles
        /// </summary>
        /// <param name="TypeMvt"></param>
        /// <returns></returns>
        public static bool IsCreateModele(TypeMvt TypeMvt)
        {
            // Price changes, label requests and tariff changes return false; every other value
            // returns true.
            switch (TypeMvt)
            {
                case TypeMvt.ChangementPrix:
                case TypeMvt.DemandeEtiquette:
                case TypeMvt.ChangementTarif:
                    return false;
                default:
                    return true;
            }
        }
        #endregion

        public int GetRound()
        {
            // Uses four decimals when the model has a unit of measure other than
            // SystemeMetrique.Aucun; otherwise uses the user's configured number of decimals.
            if (_MetierModele != null && _MetierModele.GetModeleUnite() != SystemeMetrique.Aucun)
                return 4;
            return _UserParams.LocalComportement.TailleDecimal;
        }
        #region Gestion du all

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="majpv"></param>
        public void SetAllMajPv(bool majpv)
        {
            // Writes the value into each existing header and keeps it in _majpv. AddEntete does
            // not copy _majpv into the headers it creates.
            foreach (TClassTable table in _Entete)
            {
                table["majpv"] = majpv;
            }
            _majpv = majpv;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Libelle"></param>
        public void SetAllLibelle(string Libelle)
        {
            // Stored lower-cased and trimmed, so " Retour " becomes "retour". A null argument
            // throws here.
            Libelle = Libelle.ToLower().Trim();
            foreach (TClassTable table in _Entete)
            {
                table["libelle"] = Libelle;
            }
            _Libelle = Libelle;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="memo"></param>
        public void SetAllMemo(string memo)
        {
            // Null becomes an empty memo, and each § becomes a newline, so "a§b" is stored as two
            // lines.
            if (memo == null)
                memo = "";
            memo = memo.Replace("§", "\n");
            foreach (TClassTable table in _Entete)
            {
                table["memo"] = memo;
            }
            _Memo = memo;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Tag"></param>
        public void SetAllTag(string Tag)
        {
            foreach (TClassTable table in _Entete)
            {
                table["tag"] = Tag;
            }
            _Tag = Tag;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="TagMeta"></param>
        public void SetAllTagMeta(string TagMeta)
        {
            // The ?. operator leaves null as null; any other value is lower-cased and trimmed.
            TagMeta = TagMeta?.ToLower().Trim();
            foreach (TClassTable table in _Entete)
            {
                table["tagmeta"] = TagMeta;
            }
            _TagMeta = TagMeta;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="DateEnt"></param>
        public void SetAllDateEnt(DateTime DateEnt)
        {
            foreach (TClassTable table in _Entete)
            {
                // Headers keep their date when the annulation value read from _Entete is true.
                // Only the date part is stored, and the cached _DateEnt is updated in every case.
                if (_Entete["annulation"] == null || (bool)_Entete["annulation"] == false)
                    table["date_ent"] = DateEnt.Date;
            }
            _DateEnt = DateEnt;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="No_Collection"></param>
        public void SetAllNoCollection(long No_Collection)
        {
            foreach (TClassTable table in _Entete)
            {
                table["no_collection"] = No_Collection;
            }
            _No_Collection = No_Collection;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="No_Double_Monnaie"></param>
        public void SetAllNoDoubleMonnaie(long? No_Double_Monnaie)
        {
            foreach (TClassTable table in _Entete)
            {
                table["no_double_monnaie"] = No_Double_Monnaie;
            }
            _No_Double_Monnaie = No_Double_Monnaie;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="No_Fournisseur"></param>
        public void SetAllNoFournisseur(long? No_Fournisseur)
        {
            foreach (TClassTable table in _Entete)
            {
                table["no_fournisseur"] = No_Fournisseur;
            }
            _No_Fournisseur = No_Fournisseur;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Multi"></param>
        public void SetAllMulti(bool Multi)
        {
            foreach (TClassTable table in _Entete)
            {
                table["multi"] = Multi;
            }
            _Multi = Multi;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Parite"></param>
        public void SetAllParite(decimal Parite)
        {
            foreach (TClassTable table in _Entete)
            {
                table["parite"] = Parite;
            }
            _Parite = Parite;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Frais"></param>
        public void SetAllFrais(decimal Frais)
        {
            foreach (TClassTable table in _Entete)
            {
                table["frais"] = Frais;
            }
            _Frais = Frais;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Coef_Pa"></param>
        public void SetAllCoefPa(decimal Coef_Pa)
        {
            // Zero or negative coefficients become 1, so -2 is stored as 1.
            if (Coef_Pa <= 0)
                Coef_Pa = 1;

            foreach (TClassTable table in _Entete)
            {
                table["coef_pa"] = Coef_Pa;
            }
            _Coef_Pa = Coef_Pa;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Flag_Type"></param>
        public void SetAllFlagType(TypeCde Flag_Type)
        {
            // Applies only to order entries; for any other entry kind the call does nothing.
            if (_TypeEntrer != TypeEntrer.Cde)
                return;

            foreach (TClassTable table in _Entete)
            {
                table["flag_type"] = (int)Flag_Type;
            }
            _Flag_Type = (int)Flag_Type;
            // A linked entry (_No_Lien set) may only be Annulation or Solde. Any other type is
            // replaced through one recursive call, by Solde when GetAllAnnulation is true and by
            // Annulation otherwise. The recursion stops because both of those types are excluded
            // from this test.
            if (_No_Lien.HasValue && _Flag_Type != (int)TypeCde.Annulation && _Flag_Type != (int)TypeCde.Solde)
            {
                if (GetAllAnnulation())
                    SetAllFlagType(TypeCde.Solde);
                else
                    SetAllFlagType(TypeCde.Annulation);
            }
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="Flag_Type"></param>
        public void SetAllFlagType(TypeMvt Flag_Type)
        {
            // Applies only to receptions; the TypeCde overload handles orders.
            if (_TypeEntrer != TypeEntrer.Reception)
                return;

            foreach (TClassTable table in _Entete)
            {
                table["flag_type"] = (int)Flag_Type;
            }
            _Flag_Type = (int)Flag_Type;
        }

        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <param name="No_Entech"></param>
        public void SetAllNoEntech(long? No_Entech)
        {
            // Only receptions carry no_entech; for other entry kinds neither the headers nor the
            // cached field change.
            if (_TypeEntrer != TypeEntrer.Reception)
                return;

            foreach (TClassTable table in _Entete)
            {
                table["no_entech"] = No_Entech;
            }
            _No_Entech = No_Entech;
        }
        #endregion

        #region Get du all
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public long? GetAllNoEntech()
        {
            // Like the getters below it, this returns the first header's value on the loop's first
            // pass and uses the cached field only when there is no header.
            foreach (TClassTable table in _Entete)
            {
                return (long?)table["no_entech"];
            }
            return _No_Entech;
        }

        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public string GetAllLibelle()
        {
            foreach (TClassTable table in _Entete)
            {
                return (string)table["libelle"];
            }
            return _Libelle;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public string GetAllTag()
        {
            foreach (TClassTable table in _Entete)
            {
                return (string)table["tag"];
            }
            return _Tag;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public string GetAllMemo()
        {
            foreach (TClassTable table in _Entete)
            {
                // Unlike the other getters, this skips headers whose memo is null and returns the
                // first non-null memo.
                if (table["memo"] != null)
                    return (string)table["memo"];
            }
            return _Memo;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public string GetAllTagMeta()
        {
            foreach (TClassTable table in _Entete)
            {
                return (string)table["tagmeta"];
            }
            return _TagMeta;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public DateTime GetAllDateEnt()
        {
            foreach (TClassTable table in _Entete)
            {
                // When the annulation value read from _Entete is true, every header is skipped and
                // the cached _DateEnt is returned.
                if (_Entete["annulation"] != null && (bool)_Entete["annulation"] == true)
                    continue;
                return (DateTime)table["date_ent"];
            }
            return _DateEnt;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public long? GetAllNoCollection()
        {
            foreach (TClassTable table in _Entete)
            {
                return (long?)table["no_collection"];
            }
            return _No_Collection;
        }

        public long GetNoMagasin(RepGestionBase.Replication.MagicNumber MagicNumber)
        {
            // Looks up the header by the MagicNumber that AddEntete returned; the cast expects the
            // store to be set.
            return (long)_Entete[MagicNumber]["no_magasin"];
        }

        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public long? GetAllNoDoubleMonnaie()
        {
            foreach (TClassTable table in _Entete)
            {
                return (long?)table["no_double_monnaie"];
            }
            return _No_Double_Monnaie;
        }

        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public long? GetAllNoFournisseur()
        {
            foreach (TClassTable table in _Entete)
            {
                return (long?)table["no_fournisseur"];
            }
            return _No_Fournisseur;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public long? GetAllEntMulti()
        {
            // Returns null when there is no header, since no cached field exists for entmulti.
            foreach (TClassTable table in _Entete)
            {
                return (long?)table["entmulti"];
            }
            return null;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public bool GetAllMulti()
        {
            foreach (TClassTable table in _Entete)
            {
                return (bool)table["multi"];
            }
            return _Multi;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public decimal GetAllParite()
        {
            foreach (TClassTable table in _Entete)
            {
                return (decimal)table["parite"];
            }
            return _Parite;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public decimal GetAllFrais()
        {
            foreach (TClassTable table in _Entete)
            {
                return (decimal)table["frais"];
            }
            return _Frais;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public decimal GetAllCoefPa()
        {

            foreach (TClassTable table in _Entete)
            {
                return (decimal)table["coef_pa"];
            }
            return _Coef_Pa;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public TypeCde GetAllCdeFlagType()
        {
            foreach (TClassTable table in _Entete)
            {
                // flag_type is stored as an int, so it is converted before the enum cast. The same
                // column holds TypeCde for orders and TypeMvt for receptions.
                return (TypeCde)Convert.ToInt32(table["flag_type"]);
            }
            return (TypeCde)_Flag_Type;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public TypeMvt GetAllMvtFlagType()
        {
            foreach (TClassTable table in _Entete)
            {
                return (TypeMvt)Convert.ToInt32(table["flag_type"]);
            }
            return (TypeMvt)_Flag_Type;
        }
        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public OpMaj GetAllFlagMaj()
        {
            foreach (TClassTable table in _Entete)
            {
                // Returns OpMaj.None when there is no header, which is what lets AddEntete create
                // the first one.
                return (OpMaj)table["maj"];
            }
            return OpMaj.None;
        }

        /// <summary>
        /// Unlike the other SetAll methods, no cached field is kept, so a header added afterwards
        /// starts with maj 0, as set in AddEntete.
        /// </summary>
        internal void SetAllFlagMaj(OpMaj OpMaj)
        {
            foreach (TClassTable table in _Entete)
            {
                table["maj"] = (int)OpMaj;
            }
        }

        /// <summary>
        /// Get des No_Entetes
        /// </summary>
        /// <returns></returns>
        public bool IsOneEntete
        {
            get
            {
                foreach (TClassTable table in _Entete)
                {
                    // True as soon as any header has a primary key.
                    if (table.IsPrimaryKey)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Get des No_Entetes
        /// </summary>
        /// <returns></returns>
        public long? GetOneNoEntete()
        {
            // Returns the key of the first header that has one, or null if none does.
            foreach (TClassTable table in _Entete)
            {
                if (table.IsPrimaryKey)
                    return table.PrimaryKey;
            }
            return null;
        }

        /// <summary>
        /// Get des No_Entetes
        /// </summary>
        /// <returns></returns>
        public long? GetOneCodeEnt()
        {
            foreach (TClassTable table in _Entete)
            {
                if (table.IsPrimaryKey)
                    return (long?)table["code_ent"];
            }
            return null;
        }

        /// <summary>
        /// Get des No_Entetes
        /// </summary>
        /// <returns></returns>
        public List<long> GetCodeEnts()
        {
            // Only headers with a primary key contribute their code_ent, and the cast requires
            // code_ent to be set on each of them.
            var liste = new List<long>();
            foreach (TClassTable table in _Entete)
            {
                if (table.IsPrimaryKey)
                    liste.Add((long)table["code_ent"]);
            }
            return liste;
        }

        /// <summary>
        /// Get des No_Entetes
        /// </summary>
        /// <returns></returns>
        public string GetNomCodeEnts()
        {
            // Joins the formatted codes with ", ", so two headers give two PCode strings separated
            // by one comma, and no header gives an empty string.
            StringBuilder builder = new StringBuilder();
            foreach (var code in GetCodeEnts())
            {
                if (builder.Length > 0)
                    builder.Append(", ");
                builder.Append(ProcedureFormatage.PCode(null, null, code));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Get des No_Magasin
        /// </summary>
        /// <returns></returns>
        public long? GetOneNoMagasin()
        {
            // The store of the first header, or null when there is no header.
            foreach (TClassTable table in _Entete)
            {
                return (long?)table["no_magasin"];
            }
            return null;
        }
        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <returns></returns>
        public void SetAllReliquat(bool Reliquat)
        {
            foreach (TClassTable tEnt in _Entete)
            {
                // The line tables are the children named "lig" followed by TypeText; every line of
                // every header gets the flag.
                IEnumerable<TClassTable> ligents = tEnt.GetTables("lig" + TypeText);
                foreach (TClassTable table in ligents)
                {
                    table["reliquat"] = Reliquat;
                }
            }
        }

        /// <summary>
        /// Get du All
        /// </summary>
        /// <returns></returns>
        public TSaisieRecCde GetSaisieRecCde()
        {

            foreach (TClassTable table in _Entete)
            {
                // The entry mode is kept in the low three bits of flag (mask 7), so flag 13 gives
                // mode 5.
                return (TSaisieRecCde)((int)(table["flag"]) & 7);
            }
            return (TSaisieRecCde)(_flag & 7);
        }
        /// <summary>
        /// Chargement/Remplissage du All
        /// </summary>
        /// <returns></returns>
        public void SetSaisieRecCde(TSaisieRecCde SaisieRecCde)
        {

            foreach (TClassTable table in _Entete)
            {
                // Clears the low three bits and adds the mode, leaving the higher bits as they
                // were: flag 13 with mode 2 gives 8 + 2 = 10. A mode above 7 would spill into the
                // higher bits.
                table["flag"] = ((int)(table["flag"]) & ~7) + (int)SaisieRecCde;
            }
            _flag = (_flag & ~7) + (int)SaisieRecCde;
        }
        #endregion

        #region Creating modele

        public RepGestionBase.Replication.MagicNumber AddEntete(long No_Magasin, long? No_Entcde = null)
        {
            lock (this)
            {
                // One header per store: a store that is already present returns its existing
                // MagicNumber and nothing changes.
                if (_DicEntMagasin.ContainsKey(No_Magasin))
                    return _DicEntMagasin[No_Magasin].MagicNumber;
                // New headers are refused, and null is returned, once the first header's maj flag
                // is not OpMaj.None.
                if (GetAllFlagMaj() != OpMaj.None)
                    return null;

                RepGestionBase.Replication.AutoMulti autoMulti = null;
                long? entmulti = null;
                // Only the first header is examined. Its AutoMulti calculator and its entmulti
                // value are reused, so every header shares them.
                foreach (TClassTable table in _Entete)
                {
                    foreach (RepGestionBase.Replication.AutoCalcul autoCalcul in table.AutoCalCuls)
                    {
                        if (autoCalcul is RepGestionBase.Replication.AutoMulti)
                        {
                            autoMulti = autoCalcul as RepGestionBase.Replication.AutoMulti;
                            break;
                        }
                    }
                    entmulti = (long?)table["entmulti"];
                    break;
                }

                // When there is no header yet, a new AutoMulti is created for the entmulti column.
                if (autoMulti == null)
                    autoMulti = new RepGestionBase.Replication.AutoMulti("entmulti");

                // The new header takes every cached value set by the SetAll methods, plus the
                // order number passed in, with maj set to 0.
                var classTable = _Entete.AddNewClassTable();
                classTable.AddAutoCalcul(autoMulti);
                classTable["no_magasin"] = No_Magasin;
                classTable["entmulti"] = entmulti;
                classTable["no_entech"] = _No_Entech;
                classTable["no_collection"] = _No_Collection;
                classTable["libelle"] = _Libelle;
                classTable["tag"] = _Tag;
                classTable["tagmeta"] = _TagMeta;
                classTable["date_ent"] = _DateEnt.Date;
                classTable["no_collection"] = _No_Collection;
                classTable["no_double_monnaie"] = _No_Double_Monnaie;
                classTable["no_fournisseur"] = _No_Fournisseur;
                classTable["multi"] = _Multi;
                classTable["parite"] = _Parite;
                classTable["frais"] = _Frais;
                classTable["coef_pa"] = _Coef_Pa;
                classTable["flag_type"] = _Flag_Type;
                classTable["flag"] = _flag;
                classTable["no_entcdelien"] = _No_Lien;
                classTable["memo"] = _Memo;
                classTable["no_entcde"] = No_Entcde;
                classTable["maj"] = 0;

                // Registering the store here is what makes later calls for the same store return
                // this header.
                _DicEntMagasin.Add(No_Magasin, classTable);
                return classTable.MagicNumber;
            }
        }

        #endregion
    }
}
