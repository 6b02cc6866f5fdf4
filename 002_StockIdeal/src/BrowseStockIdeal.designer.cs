namespace StockIdeal
{
    public partial class BrowseStockIdeal : VegaControl.VUserControl
    {
        // UserControl remplace la méthode Dispose pour nettoyer la liste des composants
        protected override void Dispose(bool disposing)
        {
            if (disposing && components is object)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Requis par le Concepteur Windows Form
        private System.ComponentModel.IContainer components;

        private VegaControl.VTabControl vTabControlQte;
        private VegaControl.VTabPage vTabPage1;
        private Listes.ListeAvecBouton browseQte;
        private Listes.BColumnHeader bColMagasin;
        private VegaControl.VMenuItem vMenuItemQtesAuto;
        private VegaControl.VMenuItem vMenuItemQtesAllCritInEachMag;
        private VegaControl.VMenuItem vMenuItemQtesAllEmptyFields;
        private VegaControl.VMenuItem vMenuItemQtesAllTailles;
        private Listes.BColumnHeader bColTotal;
        private VegaControl.VRetractGroup2 vRetractGroupSaisieAuto;
        private VegaControl.Templates.VExplainations vExplainationsQteAuto;
        private VegaControl.VRadioButton vRadioButtonQteFixe;
        private VegaControl.VNumericUpDown vNumericUpDownQteAuto;
        private VegaControl.VRadioButton vRadioButtonPercentStock;
        private VegaControl.VRadioButton vRadioButtonPercentVentes;
        private VegaControl.VButton vButtonSaisieAuto;
        private VegaControl.VTooltip vTooltip1;
        private AvControl.AvMultiMag avMultiMag1;

        // REMARQUE : la procédure suivante est requise par le Concepteur Windows Form
        // Elle peut être modifiée en utilisant le Concepteur Windows Form.  
        // Ne la modifiez pas en utilisant l'éditeur de code.
        private void InitializeComponent()
        {
            vTabControlQte = new VegaControl.VTabControl();
            vTabPage1 = new VegaControl.VTabPage();
            bColMagasin = new Listes.BColumnHeader();
            bColTotal = new Listes.BColumnHeader();
            vMenuItemQtesAuto = new VegaControl.VMenuItem();
            vMenuItemQtesAllCritInEachMag = new VegaControl.VMenuItem();
            vMenuItemQtesAllCritInEachMag.Click += new System.EventHandler(vMenuItemQtesAllCritInEachMag_Click);
            vMenuItemQtesAllTailles = new VegaControl.VMenuItem();
            vMenuItemQtesAllTailles.Click += new System.EventHandler(vMenuItemQtesAllTailles_Click);
            vMenuItemQtesAllEmptyFields = new VegaControl.VMenuItem();
            vMenuItemQtesAllEmptyFields.Click += new System.EventHandler(vMenuItemQtesAllEmptyFields_Click);
            vRetractGroupSaisieAuto = new VegaControl.VRetractGroup2();
            vExplainationsQteAuto = new VegaControl.Templates.VExplainations();
            vRadioButtonQteFixe = new VegaControl.VRadioButton();
            vRadioButtonQteFixe.CheckedChanged += new System.EventHandler(vRadioButtonQteFixe_CheckedChanged);
            vNumericUpDownQteAuto = new VegaControl.VNumericUpDown();
            vRadioButtonPercentStock = new VegaControl.VRadioButton();
            vRadioButtonPercentStock.CheckedChanged += new System.EventHandler(vRadioButtonPercentStock_CheckedChanged);
            vRadioButtonPercentVentes = new VegaControl.VRadioButton();
            vRadioButtonPercentVentes.CheckedChanged += new System.EventHandler(vRadioButtonPercentVentes_CheckedChanged);
            vButtonSaisieAuto = new VegaControl.VButton();
            vButtonSaisieAuto.Click += new System.EventHandler(vButtonSaisieAuto_Click);
            vTooltip1 = new VegaControl.VTooltip();
            avMultiMag1 = new AvControl.AvMultiMag();
            avMultiMag1.EvChangeSelection += new System.EventHandler(avMultiMag1_EvChangeSelection);
            avMultiMag1.BrowseGenerated += new System.EventHandler(avMultiMag1_BrowseGenerated);
            browseQte = new Listes.ListeAvecBouton();
            browseQte.EvAvantSelectedIndexChanged += new System.EventHandler<System.ComponentModel.CancelEventArgs>(browseQte_EvAvantSelectedIndexChanged);
            browseQte.EvColonneEdit += new Listes.BListView.PEdit(browseQte_EvColonneEdit);
            browseQte.ValideChampSaisie += new Listes.BListView.PEdit(browseQte_ValideChampSaisie);
            browseQte.ApresGenerationList += new System.EventHandler(browseQte_ApresGenerationList);
            vTabControlQte.SuspendLayout();
            vTabPage1.SuspendLayout();
            vRetractGroupSaisieAuto.vPanelContainer.SuspendLayout();
            vRetractGroupSaisieAuto.SuspendLayout();
            SuspendLayout();
            // 
            // vTabControlQte
            // 
            vTabControlQte.Controls.Add(vTabPage1);
            vTabControlQte.Dock = System.Windows.Forms.DockStyle.Fill;
            vTabControlQte.Location = new System.Drawing.Point(0, 206);
            vTabControlQte.Name = "vTabControlQte";
            vTabControlQte.SelectedIndex = 0;
            vTabControlQte.Size = new System.Drawing.Size(537, 157);
            vTabControlQte.TabIndex = 0;
            vTabControlQte.TabStop = false;
            vTooltip1.SetToolTip(vTabControlQte, "");
            // 
            // vTabPage1
            // 
            vTabPage1.Controls.Add(browseQte);
            vTabPage1.Location = new System.Drawing.Point(4, 22);
            vTabPage1.Name = "vTabPage1";
            vTabPage1.Size = new System.Drawing.Size(529, 131);
            vTabPage1.TabIndex = 0;
            vTabPage1.Text = "Par défaut";
            vTooltip1.SetToolTip(vTabPage1, "");
            vTabPage1.UseVisualStyleBackColor = true;
            // 
            // bColMagasin
            // 
            bColMagasin.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bColMagasin.ColForeColor = System.Drawing.Color.Black;
            bColMagasin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bColMagasin.ForeColor = System.Drawing.SystemColors.ControlText;
            bColMagasin.ImageIndex = 0;
            bColMagasin.IconPackImg = null;
            bColMagasin.ListView = browseQte;
            bColMagasin.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            bColMagasin.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bColMagasin.Text = "Magasins";
            bColMagasin.VideSiDouble = true;
            bColMagasin.Width = 75;
            // 
            // bColTotal
            // 
            bColTotal.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bColTotal.ColForeColor = System.Drawing.Color.Black;
            bColTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bColTotal.ForeColor = System.Drawing.SystemColors.ControlText;
            bColTotal.FormatChamp = (RepCommon.ColumnCasing)(10);
            bColTotal.IconPackImg = null;
            bColTotal.ListView = browseQte;
            bColTotal.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            bColTotal.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            bColTotal.Text = "Total";
            bColTotal.Width = 55;
            // 
            // vMenuItemQtesAuto
            // 
            vMenuItemQtesAuto.Image = null;
            vMenuItemQtesAuto.ImageFromIconPack = null;
            vMenuItemQtesAuto.Index = -1;
            vMenuItemQtesAuto.MenuItems.AddRange(new VegaControl.VMenuItem[] { vMenuItemQtesAllCritInEachMag, vMenuItemQtesAllTailles, vMenuItemQtesAllEmptyFields });
            vMenuItemQtesAuto.Text = "Changement automatique des quantités pour ...";
            // 
            // vMenuItemQtesAllCritInEachMag
            // 
            vMenuItemQtesAllCritInEachMag.Image = null;
            vMenuItemQtesAllCritInEachMag.ImageFromIconPack = null;
            vMenuItemQtesAllCritInEachMag.Index = 0;
            vMenuItemQtesAllCritInEachMag.OwnerDraw = true;
            vMenuItemQtesAllCritInEachMag.Text = "Tous magasins (Ctrl + F5)";
            // 
            // vMenuItemQtesAllTailles
            // 
            vMenuItemQtesAllTailles.Image = null;
            vMenuItemQtesAllTailles.ImageFromIconPack = null;
            vMenuItemQtesAllTailles.Index = 1;
            vMenuItemQtesAllTailles.OwnerDraw = true;
            vMenuItemQtesAllTailles.Text = "Toutes les tailles existantes (Ctrl + F9)";
            // 
            // vMenuItemQtesAllEmptyFields
            // 
            vMenuItemQtesAllEmptyFields.Image = null;
            vMenuItemQtesAllEmptyFields.ImageFromIconPack = null;
            vMenuItemQtesAllEmptyFields.Index = 2;
            vMenuItemQtesAllEmptyFields.OwnerDraw = true;
            vMenuItemQtesAllEmptyFields.Text = "Toutes les zones vides (Ctrl + F8)";
            // 
            // vRetractGroupSaisieAuto
            // 
            vRetractGroupSaisieAuto.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            vRetractGroupSaisieAuto.BackColor = System.Drawing.SystemColors.Control;
            vRetractGroupSaisieAuto.Dock = System.Windows.Forms.DockStyle.Top;
            vRetractGroupSaisieAuto.Location = new System.Drawing.Point(0, 0);
            vRetractGroupSaisieAuto.MinimumSize = new System.Drawing.Size(1, 15);
            vRetractGroupSaisieAuto.Name = "vRetractGroupSaisieAuto";
            vRetractGroupSaisieAuto.Size = new System.Drawing.Size(537, 206);
            vRetractGroupSaisieAuto.TabIndex = 2;
            vRetractGroupSaisieAuto.Title = "Saisie automatique";
            vTooltip1.SetToolTip(vRetractGroupSaisieAuto, "");
            vRetractGroupSaisieAuto.UseLeftMargin = false;
            // 
            // vRetractGroupSaisieAuto.vPanelContainer
            // 
            vRetractGroupSaisieAuto.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(avMultiMag1);
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(vExplainationsQteAuto);
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(vRadioButtonQteFixe);
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(vNumericUpDownQteAuto);
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(vRadioButtonPercentStock);
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(vRadioButtonPercentVentes);
            vRetractGroupSaisieAuto.vPanelContainer.Controls.Add(vButtonSaisieAuto);
            vRetractGroupSaisieAuto.vPanelContainer.Location = new System.Drawing.Point(0, 21);
            vRetractGroupSaisieAuto.vPanelContainer.Name = "_vPanelContainer";
            vRetractGroupSaisieAuto.vPanelContainer.Size = new System.Drawing.Size(537, 179);
            vRetractGroupSaisieAuto.vPanelContainer.TabIndex = 2;
            vTooltip1.SetToolTip(vRetractGroupSaisieAuto.vPanelContainer, "");
            // 
            // vExplainationsQteAuto
            // 
            vExplainationsQteAuto.BackColor = System.Drawing.SystemColors.Control;
            vExplainationsQteAuto.ColorFix = true;
            vExplainationsQteAuto.ForeColor = System.Drawing.SystemColors.Highlight;
            vExplainationsQteAuto.Image = null;
            vExplainationsQteAuto.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            vExplainationsQteAuto.Location = new System.Drawing.Point(12, 5);
            vExplainationsQteAuto.Name = "vExplainationsQteAuto";
            vExplainationsQteAuto.Size = new System.Drawing.Size(182, 54);
            vExplainationsQteAuto.TabIndex = 0;
            vExplainationsQteAuto.Text = "Explications sur la saisie automatique";
            vExplainationsQteAuto.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vTooltip1.SetToolTip(vExplainationsQteAuto, "");
            // 
            // vRadioButtonQteFixe
            // 
            vRadioButtonQteFixe.BackColor = System.Drawing.SystemColors.Control;
            vRadioButtonQteFixe.Location = new System.Drawing.Point(15, 112);
            vRadioButtonQteFixe.Name = "vRadioButtonQteFixe";
            vRadioButtonQteFixe.Size = new System.Drawing.Size(179, 38);
            vRadioButtonQteFixe.TabIndex = 4;
            vRadioButtonQteFixe.Text = "Quantité &fixe";
            vTooltip1.SetToolTip(vRadioButtonQteFixe, "");
            vRadioButtonQteFixe.UseVisualStyleBackColor = true;
            // 
            // vNumericUpDownQteAuto
            // 
            vNumericUpDownQteAuto.BackColor = System.Drawing.SystemColors.Window;
            vNumericUpDownQteAuto.ForeColor = System.Drawing.SystemColors.WindowText;
            vNumericUpDownQteAuto.Location = new System.Drawing.Point(15, 62);
            vNumericUpDownQteAuto.Name = "vNumericUpDownQteAuto";
            vNumericUpDownQteAuto.Size = new System.Drawing.Size(62, 21);
            vNumericUpDownQteAuto.TabIndex = 1;
            vTooltip1.SetToolTip(vNumericUpDownQteAuto, "");
            // 
            // vRadioButtonPercentStock
            // 
            vRadioButtonPercentStock.AutoSize = true;
            vRadioButtonPercentStock.BackColor = System.Drawing.SystemColors.Control;
            vRadioButtonPercentStock.Location = new System.Drawing.Point(109, 89);
            vRadioButtonPercentStock.Name = "vRadioButtonPercentStock";
            vRadioButtonPercentStock.Size = new System.Drawing.Size(77, 17);
            vRadioButtonPercentStock.TabIndex = 3;
            vRadioButtonPercentStock.Text = "% du st&ock";
            vTooltip1.SetToolTip(vRadioButtonPercentStock, "");
            vRadioButtonPercentStock.UseVisualStyleBackColor = true;
            // 
            // vRadioButtonPercentVentes
            // 
            vRadioButtonPercentVentes.AutoSize = true;
            vRadioButtonPercentVentes.BackColor = System.Drawing.SystemColors.Control;
            vRadioButtonPercentVentes.Checked = true;
            vRadioButtonPercentVentes.Location = new System.Drawing.Point(15, 89);
            vRadioButtonPercentVentes.Name = "vRadioButtonPercentVentes";
            vRadioButtonPercentVentes.Size = new System.Drawing.Size(88, 17);
            vRadioButtonPercentVentes.TabIndex = 2;
            vRadioButtonPercentVentes.TabStop = true;
            vRadioButtonPercentVentes.Text = "% des ve&ntes";
            vTooltip1.SetToolTip(vRadioButtonPercentVentes, "");
            vRadioButtonPercentVentes.UseVisualStyleBackColor = true;
            // 
            // vButtonSaisieAuto
            // 
            vButtonSaisieAuto.IconSize = 32;
            vButtonSaisieAuto.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vButtonSaisieAuto.ImageFromIconPack = "Appliquer";
            vButtonSaisieAuto.Location = new System.Drawing.Point(3, 156);
            vButtonSaisieAuto.MultiLineLabel = true;
            vButtonSaisieAuto.Name = "vButtonSaisieAuto";
            vButtonSaisieAuto.Size = new System.Drawing.Size(136, 23);
            vButtonSaisieAuto.TabIndex = 5;
            vButtonSaisieAuto.Text = "Appliquer";
            vTooltip1.SetToolTip(vButtonSaisieAuto, "Applique toutes les modifications sans fermer la fenêtre");
            vButtonSaisieAuto.UseVisualStyleBackColor = true;
            // 
            // vTooltip1
            // 
            vTooltip1.AutoPopDelay = 5000;
            vTooltip1.ToolTipTitle = "";
            vTooltip1.UseAnimation = true;
            // 
            // avMultiMag1
            // 
            avMultiMag1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            avMultiMag1.BackColor = System.Drawing.SystemColors.Control;
            avMultiMag1.LiaisonFiltre = null;
            avMultiMag1.Location = new System.Drawing.Point(200, 5);
            avMultiMag1.Name = "avMultiMag1";
            avMultiMag1.Size = new System.Drawing.Size(333, 174);
            avMultiMag1.TabIndex = 6;
            vTooltip1.SetToolTip(avMultiMag1, "");
            // 
            // browseQte
            // 
            browseQte.ActiveLecture = false;
            browseQte.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            browseQte.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            browseQte.BClone = null;
            browseQte.BCreer = null;
            browseQte.BModifier = null;
            browseQte.BSelect = null;
            browseQte.BSupprimer = null;
            browseQte.ColorDisable = System.Drawing.SystemColors.GrayText;
            browseQte.ColorFondTotal = System.Drawing.SystemColors.Window;
            browseQte.ColorGrille = System.Drawing.Color.LightGray;
            browseQte.ColorPreSelectFond = System.Drawing.Color.FromArgb(233, 242, 250);
            browseQte.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            browseQte.ColorSelectFond = System.Drawing.Color.FromArgb(189, 219, 248);
            browseQte.ColorTotal = System.Drawing.SystemColors.WindowText;
            browseQte.Columns.AddRange(new Listes.BColumnHeader[] { bColMagasin, bColTotal });
            browseQte.Dock = System.Windows.Forms.DockStyle.Fill;
            browseQte.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            browseQte.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            browseQte.Location = new System.Drawing.Point(0, 0);
            browseQte.Metro = false;
            browseQte.Name = "browseQte";
            browseQte.SaisieBox = true;
            browseQte.SelectNiveauTree = 0;
            browseQte.SelectParClickDroit = true;
            browseQte.Size = new System.Drawing.Size(529, 131);
            browseQte.TabIndex = 0;
            browseQte.TailleHeader = 20;
            browseQte.Tailleligne = 18;
            browseQte.TailleSupHeader = 20;
            browseQte.Text = "browse1";
            vTooltip1.SetToolTip(browseQte, "Saisie des quantités (ALT + B)");
            browseQte.TreeColumn = null;
            browseQte.TypeFormSaisie = "";
            // 
            // BrowseStockIdeal
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(vTabControlQte);
            Controls.Add(vRetractGroupSaisieAuto);
            Name = "BrowseStockIdeal";
            Size = new System.Drawing.Size(537, 363);
            vTooltip1.SetToolTip(this, "");
            Load += new System.EventHandler(BrowseStockIdeal_Load);
            Enter += new System.EventHandler(BrowseStockIdeal_Enter);
            vTabControlQte.ResumeLayout(false);
            vTabPage1.ResumeLayout(false);
            vRetractGroupSaisieAuto.vPanelContainer.ResumeLayout(false);
            vRetractGroupSaisieAuto.vPanelContainer.PerformLayout();
            vRetractGroupSaisieAuto.ResumeLayout(false);
            vRetractGroupSaisieAuto.PerformLayout();
            ResumeLayout(false);
        }

        internal class _Donnee_Ref
        {
            public string No_Magasin = "";
            public System.Collections.Generic.Dictionary<int, int> DicTaille = new System.Collections.Generic.Dictionary<int, int>();
        }
    }
}
