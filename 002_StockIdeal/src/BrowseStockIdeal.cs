/*
 * Holds a grid editor for ideal stock quantities, with one row per selected store and model
 * criterion and one column per size, backed by a shared ManageStockI instance.
 * LoadBrowseStockIdeal fills that instance on a background job under a mutex, then regenerates the
 * grid. Regeneration goes through BuildBrowseQte, which rebuilds the size headers on the UI thread
 * and then emits rows filtered by _FilterNoMags and _FilterNoCrit. Cell edits, automatic fills and
 * quantity grids write back through CreateOrUpdateQteIdeale and raise the modification flag, which
 * is mirrored onto the criteria list when one is attached. SauveRef snapshots the grid by store
 * and size order so that Enregistrer can save it and copy it to every criterion of a group.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Listes;
using static RepCommon.Constantes;
using RepGestionSQL;
using LienSGBDM;

namespace StockIdeal
{
    public partial class BrowseStockIdeal
    {

        #region  Données 

        /// <summary>
        /// Criteria list whose HasBeenAModification flag is kept in step with this control's own
        /// flag; it may be null, and every write checks for that first.
        /// </summary>
        private SelectionUniversel.AvListeRecherCriteres _AvListeRecherCriteres;
        /// <summary>
        /// Shared data holder read by the grid builder and written by edits; ResetBrowse replaces
        /// it, and Enregistrer reloads it once per criterion, so it ends up holding the last
        /// criterion saved.
        /// </summary>
        private ManageStockI _StockIdeal = new ManageStockI();
        /// <summary>
        /// Current load job, kept so that the next LoadBrowseStockIdeal can cancel it with
        /// SystemCancel before starting a new one.
        /// </summary>
        private DesignProgress.Traitment _LoadingStockI = new DesignProgress.Traitment();
        /// <summary>
        /// Serialises LoadFromCritMod calls, so two overlapping load jobs never fill _StockIdeal at
        /// the same time.
        /// </summary>
        private readonly object _LoadingStockIGeneralMutex = new object();
        /// <summary>
        /// Store numbers selected in avMultiMag1; rows are built only for these stores, so an empty
        /// list yields an empty grid.
        /// </summary>
        private List<long> _FilterNoMags = new List<long>();
        /// <summary>
        /// An empty string means all criteria are listed; otherwise only the criterion with this
        /// number gets rows, and the automatic fill uses it as its criterion filter.
        /// </summary>
        private string _FilterNoCrit = "";
        /// <summary>
        /// Size columns appended after the designer's two columns, so data index 0 is the store, 1
        /// is the total and 2 onward are sizes in OrdreTaille order.
        /// </summary>
        private BColumnHeader[] _ColonnesTailles = null;
        private AvForm.VForm _ParentWindow;
        /// <summary>
        /// Set once the user changes a quantity, cleared after a successful load.
        /// </summary>
        private bool _bHasBeenAModification;

        #endregion

        #region  Propriétés 

        #region  Propriétés P/R 

        /// <summary>
        /// Hidden from the property grid; owners read it to know whether unsaved quantities exist
        /// and may reset it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool HasBeenAModification
        {
            get
            {
                return _bHasBeenAModification;
            }
            set
            {
                _bHasBeenAModification = value;
            }
        }

        public SelectionUniversel.AvListeRecherCriteres AvListeRecherCriteres
        {
            get
            {
                return _AvListeRecherCriteres;
            }
            set
            {
                _AvListeRecherCriteres = value;
            }
        }

        #endregion

        #endregion

        #region  Constructeur 

        public BrowseStockIdeal()
        {
            InitializeComponent();
            // Starts with the sales-percentage text because the designer checks that radio button
            // by default.
            vExplainationsQteAuto.Text = LoadResources.LoadPack.Translate("Applique une quantité calculée en pourcentage des ventes aux articles existants affichés ci-dessous.\nPar ex : 10 articles vendus, 20% saisi, 2 sera alors le stock d'alerte.");
            // Registers BuildBrowseQte as the routine the list calls to produce its rows.
            browseQte.ThreadStart = new ListeAvecBouton.ListDelegateOrder(BuildBrowseQte);

            var menuGrilleQte = new VegaControl.VMenuItem(LoadResources.LoadPack.Translate("Grilles quantitatives"));
            menuGrilleQte.Click += new EventHandler(menuGrilleQte_Click);
            browseQte.MBrowse.MenuItems.Add(1, menuGrilleQte);
            // The edit handlers read the typed value from ControlSaisies[1].
            browseQte.ControlSaisies.Add(new AvTextBox.AvRControlNumerique());
            browseQte.MBrowse.MenuItems.Add(3, vMenuItemQtesAuto);

            // Allocates the maximum number of size columns once; BuildColumns later labels the
            // ones the model's size grid uses and hides the rest.
            _ColonnesTailles = new BColumnHeader[Parametre.CurrentUser.Params.LocalComportement.NombreMaxTaille];
            for (int i = 0; i < _ColonnesTailles.Length; i++)
            {
                _ColonnesTailles[i] = new BColumnHeader();
                _ColonnesTailles[i].AutoTrie = false;
                _ColonnesTailles[i].Width = Parametre.CurrentUser.Params.LocalComportement.TailleDefaut;
                _ColonnesTailles[i].SauvWidth = Parametre.CurrentUser.Params.LocalComportement.TailleDefaut;
                _ColonnesTailles[i].TypeSaisie = 1;
                _ColonnesTailles[i].FormatChamp = (RepCommon.ColumnCasing)(10);
            }
            // Appended after Magasins and Total, so size order k lands at column index k + 1
            // (order 1 is column 2).
            browseQte.Columns.AddRange(_ColonnesTailles);
            Browse.AutoFormat.ForceFormat(bColMagasin, (Browse.FormatHeaderType)(12), new string[] { "" });
        }

        #endregion

        #region  Héritage 

        /// <summary>
        /// Ctrl+F5, Ctrl+F8 and Ctrl+F9 run the automatic-fill menu items only while the grid has
        /// focus, and otherwise fall through to the base handler. Alt+B is always consumed and
        /// moves focus to the grid.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.F5 | Keys.Control:
                    if (browseQte.ContainsFocus)
                    {
                        vMenuItemQtesAllCritInEachMag.PerformClick();
                        return true;
                    }
                    break;
                case Keys.F8 | Keys.Control:
                    if (browseQte.ContainsFocus)
                    {
                        vMenuItemQtesAllEmptyFields.PerformClick();
                        return true;
                    }
                    break;
                case Keys.F9 | Keys.Control:
                    if (browseQte.ContainsFocus)
                    {
                        vMenuItemQtesAllTailles.PerformClick();
                        return true;
                    }
                    break;

                case Keys.B | Keys.Alt:
                    browseQte.Focus();
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region  Méthodes 

        /// <summary>
        /// Cancels any running load, then loads the given criterion on a new background job that
        /// blocks windowToBlock. On success it refreshes the store filter, regenerates the grid and
        /// clears both modification flags, because the grid now matches stored data.
        /// </summary>
        public void LoadBrowseStockIdeal(AvForm.VForm windowToBlock, string No_CritMod)
        {
            _LoadingStockI.SystemCancel();
            _ParentWindow = windowToBlock;
            _LoadingStockI = new DesignProgress.Traitment();
            _LoadingStockI.TraitmentProc += (DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats) =>
            {
                // The wait for the mutex can itself be cancelled, so a superseded load does not
                // wait behind the one that replaced it.
                Source.CancelableEnterMonitor(_LoadingStockIGeneralMutex);
                try
                {
                    _StockIdeal.LoadFromCritMod(new ContexteFrontEnd(Source), No_CritMod);
                }
                finally
                {
                    Monitor.Exit(_LoadingStockIGeneralMutex);
                }
            };
            _LoadingStockI.TraitmentComplete += (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                // A system abort is the cancellation raised when a newer load supersedes this one,
                // so it is marked handled and ignored. Any other error leaves ExceptionHandled as
                // it was and the grid is not rebuilt.
                if (Error is TemplateObjet.CancelException && ((TemplateObjet.CancelException)Error).SystemAbort)
                {
                    ExceptionHandled = true;
                    return;
                }
                if (Error == null)
                {
                    _FilterNoMags = avMultiMag1.GetNoMagains();
                    browseQte.GeneListeNonThread();
                    _bHasBeenAModification = false;
                    if (_AvListeRecherCriteres != null)
                    {
                        _AvListeRecherCriteres.HasBeenAModification = false;
                    }
                    // Focuses the grid and opens the first cell only if the left mouse button is
                    // still held when loading ends.
                    if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
                    {
                        browseQte.Focus();
                        browseQte.EditPremiereCase();
                    }
                }
            };
            _LoadingStockI.QuietTime = 1000;
            _LoadingStockI.BeginExecute(windowToBlock);
        }

        /// <summary>
        /// Takes no arguments so that it fits a ThreadStart and can be passed to Invoke.
        /// </summary>
        private void InvokeGenerateColums()
        {
            BuildColumns(_ColonnesTailles);
        }

        /// <summary>
        /// Relabels the size headers from the model's size grid. It does nothing when no model is
        /// loaded or the grid has no sizes, and in that case the previous headers stay. Example:
        /// three sizes with orders 1 to 3 and ten columns show columns 0 to 2 and hide 3 to 9.
        /// </summary>
        private void BuildColumns(BColumnHeader[] TColumnHeader)
        {
            if (_StockIdeal.Modele != null)
            {
                if (_StockIdeal.GrilleTaille.Count > 0)
                {
                    // EndUpdate is in a finally block so that an exception while relabelling does
                    // not leave the grid frozen.
                    browseQte.BeginUpdate();
                    try
                    {
                        for (int i = 0; i <= TColumnHeader.Length - 1; i++)
                        {
                            TColumnHeader[i].Text = "";
                            TColumnHeader[i].ColAlign = System.Drawing.ContentAlignment.MiddleRight;
                            TColumnHeader[i].Tag = null;
                            TColumnHeader[i].ColonneEdit = true;
                        }

                        for (int i = 0; i <= _StockIdeal.GrilleTaille.Count - 1; i++)
                        {
                            // Sizes whose order exceeds the allocated column count are skipped and
                            // never shown.
                            if (_StockIdeal.GrilleTaille[i].OrdreTaille <= TColumnHeader.Length)
                            {
                                TColumnHeader[_StockIdeal.GrilleTaille[i].OrdreTaille - 1].Text = _StockIdeal.GrilleTaille[i].Libelle[1].ToString().ToUpper();
                                // The Taille in Tag is what row building, cell validation and
                                // SauveRef use to map a column back to its size.
                                TColumnHeader[_StockIdeal.GrilleTaille[i].OrdreTaille - 1].Tag = _StockIdeal.GrilleTaille[i];
                            }
                        }
                        // A column left with empty text has no size, so it is hidden; the total
                        // handlers also skip empty-text columns.
                        for (int i = 0; i <= TColumnHeader.Length - 1; i++)
                        {
                            if (TColumnHeader[i].Text == "")
                            {
                                TColumnHeader[i].Cacher();
                            }
                            else
                            {
                                TColumnHeader[i].Montrer();
                            }
                        }
                    }
                    finally
                    {
                        browseQte.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row per (selected store, matching criterion). data[0] holds the store's
        /// display values with the store key in Tag. data[1] holds the row total with the criterion
        /// number in Tag. Each size cell starts at 0 and then receives the matching article's ideal
        /// stock. Any exception is logged and swallowed, so the grid may be left partly filled.
        /// </summary>
        private void BuildBrowseQte(ref BListViewItem Selected, BListViewItemCollection Items)
        {
            try
            {
                // Header changes must happen on the UI thread and must be finished before rows are
                // sized from Columns.Count.
                FindForm().Invoke(new ThreadStart(InvokeGenerateColums));

                // The same lock is taken by the post-generation handler and by the total
                // recalculations, so none of them sees a half-built list.
                lock (browseQte)
                {
                    BListViewItem oItem = null;
                    foreach (KeyValuePair<string, norteRo.StockMini.Magasin> kvp in _StockIdeal.MagasinsList)
                    {
                        // Store numbers are compared as long, matching the type of the filter
                        // list.
                        if (_FilterNoMags.Contains(Convert.ToInt64(kvp.Value.No_Magasin)))
                        {
                            foreach (norteRo.Metier.Mouvement.MetierModele.CritMod oCrit in _StockIdeal.Modele.GetCritMods())
                            {
                                if (_FilterNoCrit != "")
                                {
                                    if (_FilterNoCrit != oCrit.No_CritMod?.ToString())
                                    {
                                        continue;
                                    }
                                }
                                oItem = new BListViewItem(browseQte.Columns.Count);

                                oItem.data[0].donnee = new object[] { kvp.Value.OrderMagasin, kvp.Value.Code_Magasin, kvp.Value.Libelle, kvp.Value.Ville, kvp.Value.Libelle_Societe };
                                oItem.data[0].Tag = kvp.Key;
                                oItem.data[1].Tag = oCrit.No_CritMod?.ToString();

                                for (int i = 0; i <= Parametre.CurrentUser.Params.LocalComportement.NombreMaxTaille - 1; i++)
                                {
                                    // Size columns are the last NombreMaxTaille columns, so this
                                    // offset lands on them whatever comes before.
                                    oItem.data[browseQte.Columns.Count - _ColonnesTailles.Length + i].donnee = 0;
                                }

                                int lStockIdeal = 0;
                                foreach (norteRo.StockMini.StockArticle oQte in _StockIdeal.GetArticlesFromCritMag(oCrit.No_CritMod?.ToString(), kvp.Key))
                                {
                                    // Finds the column whose size number equals the article's. An
                                    // article with no such column is neither displayed nor added
                                    // to the total. Example: sizes S and M with 2 and 3 give cells
                                    // 2 and 3 and a total of 5.
                                    for (int j = browseQte.Columns.Count - 1; j >= 0; j--)
                                    {
                                        if (browseQte.Columns[j].Tag != null && browseQte.Columns[j].Tag is norteRo.Metier.Mouvement.MetierModele.Taille)
                                        {
                                            if (((norteRo.Metier.Mouvement.MetierModele.Taille)browseQte.Columns[j].Tag).No_LibTaille?.ToString() == oQte.Key.NoLibTaille)
                                            {
                                                oItem.data[j].donnee = oQte.StockIdeal;
                                                lStockIdeal += oQte.StockIdeal;
                                                break;
                                            }
                                        }
                                    }
                                }
                                oItem.data[1].donnee = lStockIdeal;
                                Items.Add(oItem);
                            }
                        }
                    }

                    browseQte.EditPremiereCase();
                }
            }
            catch (Exception ex)
            {
                logger.ULog.AppLog.Critical(ex);
            }
        }

        /// <summary>
        /// Empties the grid and replaces the data holder with a blank one; a new
        /// LoadBrowseStockIdeal is needed before anything is shown again.
        /// </summary>
        public void ResetBrowse()
        {
            browseQte.Items.Clear();
            avMultiMag1.Focus();
            _StockIdeal = new ManageStockI();
        }

        private void BrowseStockIdeal_Enter(object sender, EventArgs e)
        {
            browseQte.Focus();
            browseQte.EditPremiereCase();
        }

        private void browseQte_ApresGenerationList(object sender, EventArgs e)
        {
            // Verrou pris côté browseQte.BuildBrowseQte(...)
            lock (browseQte)
            {
                _FilterNoMags = avMultiMag1.GetNoMagains();
            }
        }

        /// <summary>
        /// Refreshes the filter and the rows, then sends Alt+B, which ProcessCmdKey turns into
        /// focusing the grid.
        /// </summary>
        private void avMagasinQTe_DataChanged(object sender, EventArgs e)
        {
            _FilterNoMags = avMultiMag1.GetNoMagains();
            browseQte.ActiveFocus = false;
            browseQte.GeneListeNonThread();
            browseQte.EditPremiereCase();
            SendKeys.Send("%b");
        }

        /// <summary>
        /// Applies one quantity to every article of the current criterion filter and selected
        /// stores. The value is re-read from the control on each pass, so percentages never
        /// compound. Fixed mode uses it as is; percentage modes take the ceiling of value × Stock /
        /// 100 or value × QteVendue / 100. Example: 20 % of 10 sold gives 2, and 15 % of 7 gives
        /// ceil(1.05) = 2.
        /// </summary>
        private void vButtonSaisieAuto_Click(object sender, EventArgs e)
        {
            // A negative entry is refused: a hotspot is shown on the numeric field and nothing is
            // applied.
            if (vNumericUpDownQteAuto.Value < 0)
            {
                var cTemp = new AvForm.VCtrlHotSpot(vNumericUpDownQteAuto, 150994946);
                return;
            }

            foreach (norteRo.StockMini.StockArticle oQte in _StockIdeal.GetArticlesFromCritMag(_FilterNoCrit, _FilterNoMags))
            {
                // Convert.ToInt32 on a decimal rounds to the nearest integer, with ties going to
                // the even one.
                int valeur = Convert.ToInt32(vNumericUpDownQteAuto.Value);
                if (vRadioButtonPercentStock.Checked)
                {
                    valeur = Convert.ToInt32(Math.Ceiling(valeur * oQte.Stock / 100d));
                }
                else if (vRadioButtonPercentVentes.Checked)
                {
                    valeur = Convert.ToInt32(Math.Ceiling(valeur * oQte.QteVendue / 100d));
                }
                _StockIdeal.CreateOrUpdateQteIdeale(new CleArticle(oQte.Key.NoCritmod, oQte.No_Magasin, oQte.Key.NoLibTaille), valeur);
            }

            // Both flags are raised even if no article matched the filters.
            _bHasBeenAModification = true;
            if (_AvListeRecherCriteres != null)
            {
                _AvListeRecherCriteres.HasBeenAModification = true;
            }
            browseQte.ActiveFocus = false;
            browseQte.GeneListeNonThread();
        }

        private void vRadioButtonPercentVentes_CheckedChanged(object sender, EventArgs e)
        {
            vExplainationsQteAuto.Text = LoadResources.LoadPack.Translate("Applique une quantité calculée en pourcentage des ventes aux articles existants affichés ci-dessous.\n" +
                                                                          "Par ex : 10 articles vendus, 20% saisi, 2 sera alors le stock d'alerte.");
        }

        private void vRadioButtonPercentStock_CheckedChanged(object sender, EventArgs e)
        {
            vExplainationsQteAuto.Text = LoadResources.LoadPack.Translate("Applique une quantité calculée en pourcentage du stock aux articles existants affichés ci-dessous.\n" +
                                            "Par ex : 10 articles en stock, 20% saisi, 2 sera alors le stock d'alerte.");
        }

        private void vRadioButtonQteFixe_CheckedChanged(object sender, EventArgs e)
        {
            vExplainationsQteAuto.Text = LoadResources.LoadPack.Translate("Applique un stock d'alerte fixe aux articles existants affichés ci-dessous.");
        }

        /// <summary>
        /// Queues action code 3 with the selected row's criterion and store;
        /// makeSameTraitment_TraitmentProc reads them back in this order from ContextDatas.
        /// </summary>
        private void vMenuItemQtesAllCritInEachMag_Click(object sender, EventArgs e)
        {
            if (browseQte.SelectValide())
            {
                string sCritmod = Convert.ToString(browseQte.Items[browseQte.Selected].data[1].Tag);
                string sNoMag = Convert.ToString(browseQte.Items[browseQte.Selected].data[0].Tag);
                var oTraitment = new DesignProgress.Traitment(LoadResources.LoadPack.Translate("Application des valeurs"));
                oTraitment.TraitmentComplete += makeSameTraitment_TraitmentComplete;
                oTraitment.TraitmentProc += makeSameTraitment_TraitmentProc;
                oTraitment.BeginExecute(FindForm(), 3, sCritmod, sNoMag);
            }
        }

        private void vMenuItemQtesAllTailles_Click(object sender, EventArgs e)
        {
            if (browseQte.SelectValide())
            {
                string sCritmod = Convert.ToString(browseQte.Items[browseQte.Selected].data[1].Tag);
                string sNoMag = Convert.ToString(browseQte.Items[browseQte.Selected].data[0].Tag);
                // The fourth context value is the quantity currently typed in the cell editor.
                int nQteValeur = Convert.ToInt32(browseQte.ControlSaisies[1].Donnee);
                var oTraitment = new DesignProgress.Traitment(LoadResources.LoadPack.Translate("Application des valeurs"));
                oTraitment.TraitmentComplete += makeSameTraitment_TraitmentComplete;
                oTraitment.TraitmentProc += makeSameTraitment_TraitmentProc;
                oTraitment.BeginExecute(FindForm(), 5, sCritmod, sNoMag, nQteValeur);
            }
        }

        /// <summary>
        /// Queues action code 4 for the selected row.
        /// </summary>
        private void vMenuItemQtesAllEmptyFields_Click(object sender, EventArgs e)
        {
            if (browseQte.SelectValide())
            {
                string sCritmod = Convert.ToString(browseQte.Items[browseQte.Selected].data[1].Tag);
                string sNoMag = Convert.ToString(browseQte.Items[browseQte.Selected].data[0].Tag);
                var oTraitment = new DesignProgress.Traitment(LoadResources.LoadPack.Translate("Application des valeurs"));
                oTraitment.TraitmentComplete += makeSameTraitment_TraitmentComplete;
                oTraitment.TraitmentProc += makeSameTraitment_TraitmentProc;
                oTraitment.BeginExecute(FindForm(), 4, sCritmod, sNoMag);
            }
        }

        /// <summary>
        /// Dispatches on the action code in ContextDatas[0], passing the criterion and store from
        /// slots 1 and 2. Code 5 also unboxes slot 3 as an int. Unknown codes do nothing.
        /// </summary>
        private void makeSameTraitment_TraitmentProc(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
        {
            switch (Convert.ToInt32(Source.ContextDatas[0]))
            {
                case 1:
                    _StockIdeal.MakeSameOneCritInEachMag(Source, (string)Source.ContextDatas[1], (string)Source.ContextDatas[2]);
                    break;
                case 2:
                    _StockIdeal.MakeSameAllCritInOneMag(Source, (string)Source.ContextDatas[1], (string)Source.ContextDatas[2]);
                    break;
                case 3:
                    _StockIdeal.MakeSameAllCritInEachMag(Source, (string)Source.ContextDatas[1], (string)Source.ContextDatas[2]);
                    break;
                case 4:
                    _StockIdeal.MakeSameAllEmptyFields(Source, (string)Source.ContextDatas[1], (string)Source.ContextDatas[2]);
                    break;
                case 5:
                    _StockIdeal.MakeSameAllTailles(Source, (string)Source.ContextDatas[1], (string)Source.ContextDatas[2], (int)Source.ContextDatas[3]);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Regenerates the grid whether or not the job failed; errors are not marked handled here.
        /// </summary>
        private void makeSameTraitment_TraitmentComplete(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            browseQte.ActiveFocus = false;
            browseQte.GeneListeNonThread();
        }

        /// <summary>
        /// Opens the quantity-grid picker filtered on the loaded model's size grid; it returns at
        /// once if no size grid is loaded.
        /// </summary>
        private void menuGrilleQte_Click(object sender, EventArgs e)
        {
            if (_StockIdeal.GrilleTaille == null)
            {
                return;
            }
            var form = new BaseSetup.ParamGestionQtes();
            form.Filtre(_StockIdeal.Modele.GetModeleGrilleTaille().ToString());
            form.OnSelect += ParamGestionQtes_OnSelect;
            form.ApresParentReactive += ParamGestionQtes_ApresParentReactive;
            form.ShowOwned(FindForm());
        }

        /// <summary>
        /// Carries the chosen grid number to the background reader through ContextData.
        /// </summary>
        private void ParamGestionQtes_OnSelect(object source, BrowseEventDataArgs e)
        {
            var traitment = new DesignProgress.Traitment();
            traitment.ContextData = e.ChampDeSelection;
            traitment.TraitmentProc += getGrilleQuantitative_TraitmentProc;
            traitment.TraitmentComplete += getGrilleQuantitative_TraitmentComplete;
            traitment.BeginExecute(FindForm());
        }

        private void getGrilleQuantitative_TraitmentProc(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
        {
            // Single quotes are doubled before the number is placed inside the SQL literal; lines
            // come back sorted by ordre.
            string strSQL = string.Format("SELECT ordre, qt_liv FROM liste_grille_qte WHERE no_grille_qte = '{0}' ORDER BY ordre", Convert.ToString(Source.ContextData).Replace("'", "''"));
            // Lecture des donnees
            var reader = new SQLDirectReader(SGBDM.ListeConnexions, strSQL);
            reader.DatasTraitment += readerQte_DatasTraitment;
            reader.Execute(Source);
            // Hands the reader's dictionary to the completion handler through the job.
            Source.ContextReturnData = reader.ContextReturnData;
        }

        /// <summary>
        /// Builds an ordre → qt_liv map, checking for cancellation on each row; a repeated ordre
        /// makes Dictionary.Add throw.
        /// </summary>
        private void readerQte_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            var dicBase = new Dictionary<int, int>();
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                dicBase.Add(SqlDataResult.DataReader.GetInt32(0), SqlDataResult.DataReader.GetInt32(1));
            }
            Reader.ContextReturnData = dicBase;
        }

        /// <summary>
        /// Applies the loaded grid to the selected row only, one quantity per size order, then
        /// regenerates. An ordre with no matching size gives an empty size number, which is passed
        /// on as is.
        /// </summary>
        private void getGrilleQuantitative_TraitmentComplete(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null && browseQte.SelectValide())
            {
                var dicBase = (Dictionary<int, int>)Source.ContextReturnData;
                string strNoMag = Convert.ToString(browseQte.Items[browseQte.Selected].data[0].Tag);
                string strNoCritmod = Convert.ToString(browseQte.Items[browseQte.Selected].data[1].Tag);
                foreach (KeyValuePair<int, int> kvp in dicBase)
                {
                    CleArticle oCle = new CleArticle(strNoCritmod, strNoMag, GetNoTailleFromOrdre(kvp.Key));
                    _StockIdeal.CreateOrUpdateQteIdeale(oCle, kvp.Value);
                }
                browseQte.GeneListeNonThread();
            }
        }

        /// <summary>
        /// Returns the size number of the first size with this order, or an empty string when none
        /// has it.
        /// </summary>
        private string GetNoTailleFromOrdre(int ordre)
        {
            foreach (norteRo.Metier.Mouvement.MetierModele.Taille oTaille in _StockIdeal.GrilleTaille)
            {
                if (oTaille.OrdreTaille == ordre)
                {
                    return oTaille.No_LibTaille.ToString();
                }
            }
            return "";
        }

        private void ParamGestionQtes_ApresParentReactive(object sender, EventArgs e)
        {
            browseQte.Focus();
        }

        /// <summary>
        /// Rejects input that is not an integer. Otherwise it stores the value only when it differs
        /// from the cell, keyed by the row's criterion and store and the column's size. Example:
        /// the cell holds 3; typing 3 changes nothing, while typing 5 records 5 and raises both
        /// flags on the first change.
        /// </summary>
        private void browseQte_ValideChampSaisie(object sender, EventArgsEdit e)
        {
            int nValeur;
            if (!int.TryParse(browseQte.ControlSaisies[1].Donnee.ToString(), out nValeur))
            {
                e.Valide = false;
            }
            else
            {
                if (Convert.ToInt32(browseQte.Items[e.Ligne].data[e.Colonne].donnee) != nValeur)
                {
                    if (!_bHasBeenAModification)
                    {
                        _bHasBeenAModification = true;
                        if (_AvListeRecherCriteres != null)
                        {
                            _AvListeRecherCriteres.HasBeenAModification = true;
                        }
                    }
                    string sNoMag = Convert.ToString(browseQte.Items[e.Ligne].data[0].Tag);
                    string sNoCritmod = Convert.ToString(browseQte.Items[e.Ligne].data[1].Tag);
                    string sNoTaille = ((norteRo.Metier.Mouvement.MetierModele.Taille)browseQte.Columns[e.Colonne].Tag).No_LibTaille?.ToString();
                    CleArticle oCle = new CleArticle(sNoCritmod, sNoMag, sNoTaille);
                    _StockIdeal.CreateOrUpdateQteIdeale(oCle, nValeur);
                }
            }
        }

        /// <summary>
        /// Recomputes the edited row's total from all visible size columns, parsing the text shown
        /// in each cell.
        /// </summary>
        private void browseQte_EvColonneEdit(object sender, EventArgsEdit e)
        {
            int Total = 0;
            lock (browseQte)
            {
                for (int i = 2; i <= browseQte.Columns.Count - 1; i++)
                {
                    if (browseQte.Columns[i].Text != "")
                    {
                        Total = Total + int.Parse(browseQte.Items[e.Ligne].data[i].Text);
                    }
                }

                browseQte.Items[e.Ligne].data[1].donnee = Total;
            }
        }

        /// <summary>
        /// Same total recalculation, applied to the row about to lose the selection, so its total
        /// reflects the last edit before the selection moves.
        /// </summary>
        private void browseQte_EvAvantSelectedIndexChanged(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int Total = 0;
            lock (browseQte)
            {
                for (int i = 2; i <= browseQte.Columns.Count - 1; i++)
                {
                    if (browseQte.Columns[i].Text != "" && browseQte.PreSelectedItem != null)
                    {
                        Total = Total + int.Parse(browseQte.PreSelectedItem.data[i].Text);
                    }
                }

                if (browseQte.PreSelectedItem != null)
                    browseQte.PreSelectedItem.data[1].donnee = Total;
            }
        }

        /// <summary>
        /// Snapshots the grid by store: each size column with a value of at least 0 goes into
        /// DicTaille under its OrdreTaille, and stores with no such value are left out. Sizes are
        /// keyed by order rather than size number so that Enregistrer can match them across
        /// criteria. A second row for the same store makes Add throw.
        /// </summary>
        internal Dictionary<string, _Donnee_Ref> SauveRef()
        {
            Dictionary<string, _Donnee_Ref> oListeRef = new Dictionary<string, _Donnee_Ref>();
            foreach (BListViewItem oDonnee in browseQte.Items)
            {
                _Donnee_Ref oRef = new _Donnee_Ref();
                oRef.No_Magasin = Convert.ToString(oDonnee.data[0].Tag);
                for (int j = 2; j <= browseQte.Columns.Count - 1; j++)
                {
                    var oTaille = browseQte.Columns[j].Tag as norteRo.Metier.Mouvement.MetierModele.Taille;
                    // The Tag check skips the store and total columns and any column without a
                    // size.
                    if (oTaille != null && Convert.ToInt32(oDonnee.data[j].donnee) >= 0)
                    {
                        oRef.DicTaille.Add(oTaille.OrdreTaille, Convert.ToInt32(oDonnee.data[j].donnee));
                    }
                }
                if (oRef.DicTaille.Count > 0)
                {
                    oListeRef.Add(oRef.No_Magasin, oRef);
                }
            }
            return oListeRef;
        }

        /// <summary>
        /// Saves the current data and sends the replication instructions when there are any. For a
        /// group of more than one criterion, it then reloads each criterion, copies the snapshot
        /// onto it by size order, saves it again and advances the progress once per criterion.
        /// </summary>
        internal void Enregistrer(RepGestionBase.ContexteMetier ContexteMetier, Dictionary<string, _Donnee_Ref> DicRef, List<string> ListeCritmod)
        {
            // Sauvegarde des valeurs en cours
            RepGestionBase.Replication.Instructions oInstructions = _StockIdeal.Sauvegarder(ContexteMetier);
            if (oInstructions.Count > 0)
            {
                ContexteMetier.SendToReplicateur(oInstructions, RepPriorities.High, JobTypes.JobPutEntity);
            }

            // Si il s'agit d'un groupe de crit, il faut propager les qtés aux critères du groupe
            if (ListeCritmod.Count > 1)
            {
                // Progress is sized to the number of criteria to process.
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, ListeCritmod.Count);

                foreach (string sCritMod in ListeCritmod)
                {
                    // Replaces the contents of _StockIdeal, so after the loop the control holds
                    // the last criterion's data.
                    _StockIdeal.LoadFromCritMod(ContexteMetier, sCritMod);

                    Dictionary<int, string> dicColonneTaille = new Dictionary<int, string>(); // Ordre Table,  No_Taille
                    foreach (norteRo.Metier.Mouvement.MetierModele.Taille oTaille in _StockIdeal.GrilleTaille)
                    {
                        // Two sizes with the same order make Add throw.
                        dicColonneTaille.Add(oTaille.OrdreTaille, oTaille.No_LibTaille?.ToString());
                    }

                    foreach (_Donnee_Ref oRef in DicRef.Values)
                    {
                        foreach (KeyValuePair<int, int> DicTaille in oRef.DicTaille)
                        {
                            // Orders missing from this criterion's grid are skipped. Example: a
                            // snapshot {1: 4, 2: 6} applied to a grid with only order 1 sets just
                            // that size to 4.
                            if (dicColonneTaille.ContainsKey(DicTaille.Key))
                            {
                                CleArticle oCle = new CleArticle(sCritMod, oRef.No_Magasin, dicColonneTaille[DicTaille.Key]);
                                _StockIdeal.CreateOrUpdateQteIdeale(oCle, DicTaille.Value);
                            }
                        }
                    }
                    // Sauvegarde des valeurs en cours
                    RepGestionBase.Replication.Instructions oInstructions2 = _StockIdeal.Sauvegarder(ContexteMetier);
                    if (oInstructions2.Count > 0)
                    {
                        ContexteMetier.SendToReplicateur(oInstructions2, RepPriorities.High, JobTypes.JobPutEntity);
                    }

                    ContexteMetier.ProgressTraitment.Stats.CurrentNbMade += 1L;
                }
            }
        }

        #endregion

        #region  Evenements 

        private void BrowseStockIdeal_Load(object sender, EventArgs e)
        {
            // Starts with every store selected.
            avMultiMag1.SelectTousMagasin();
        }

        /// <summary>
        /// Any change in store selection refreshes the filter and rebuilds the rows.
        /// </summary>
        private void avMultiMag1_EvChangeSelection(object sender, EventArgs e)
        {
            _FilterNoMags = avMultiMag1.GetNoMagains();
            browseQte.GeneListeNonThread();
        }

        private void avMultiMag1_BrowseGenerated(object sender, EventArgs e)
        {
            _FilterNoMags = avMultiMag1.GetNoMagains();
            browseQte.GeneListeNonThread();
        }

        #endregion

    }
}
