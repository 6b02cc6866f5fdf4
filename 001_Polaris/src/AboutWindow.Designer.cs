namespace Polaris
{
    partial class AboutWindow
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelEditor = new ZalvarenControl.VLabel();
            this.labelVersion = new ZalvarenControl.VLinkLabel();
            this.labelThx = new ZalvarenControl.VLabel();
            this.labelThxList = new ZalvarenControl.VLabel();
            this.labelDevs = new ZalvarenControl.VLabel();
            this.vButtonUpdate = new ZalvarenControl.VButton();
            this.vLabelMAJ = new ZalvarenControl.VLabel();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.vLinkLabel1 = new ZalvarenControl.VLinkLabel();
            this.SuspendLayout();
            // 
            // vToolTip
            // 
            this.vToolTip.AutoPopDelay = 4800;
            // 
            // labelEditor
            // 
            this.labelEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelEditor.BackColor = System.Drawing.Color.Transparent;
            this.labelEditor.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelEditor.Location = new System.Drawing.Point(12, 363);
            this.labelEditor.Name = "labelEditor";
            this.labelEditor.Size = new System.Drawing.Size(396, 30);
            this.labelEditor.TabIndex = 5;
            this.labelEditor.Text = "-";
            this.vToolTip.SetToolTip(this.labelEditor, "");
            // 
            // labelVersion
            // 
            this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelVersion.BackColor = System.Drawing.Color.Transparent;
            this.labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelVersion.Location = new System.Drawing.Point(12, 75);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(285, 25);
            this.labelVersion.TabIndex = 4;
            this.labelVersion.TabStop = true;
            this.labelVersion.Text = "5.01.0.00000";
            this.vToolTip.SetToolTip(this.labelVersion, "Cliquez ici pour télécharger le Certificat");
            this.labelVersion.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.labelVersion_Click);
            // 
            // labelThx
            // 
            this.labelThx.BackColor = System.Drawing.Color.Transparent;
            this.labelThx.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelThx.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelThx.Location = new System.Drawing.Point(13, 9);
            this.labelThx.Name = "labelThx";
            this.labelThx.Size = new System.Drawing.Size(258, 29);
            this.labelThx.TabIndex = 2;
            this.labelThx.Text = "Nous utilisons les implémentations libres ou assimilées de technologies suivantes" +
    " :";
            this.vToolTip.SetToolTip(this.labelThx, "");
            // 
            // labelThxList
            // 
            this.labelThxList.BackColor = System.Drawing.Color.Transparent;
            this.labelThxList.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelThxList.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelThxList.Location = new System.Drawing.Point(13, 38);
            this.labelThxList.Name = "labelThxList";
            this.labelThxList.Size = new System.Drawing.Size(240, 28);
            this.labelThxList.TabIndex = 3;
            this.labelThxList.Text = "PostgreSQL, NpgSQL, Tao/OpenGL, PDFReport, SharpZipLib, TortoiseSVN,  SSH.NET";
            this.vToolTip.SetToolTip(this.labelThxList, "");
            // 
            // labelDevs
            // 
            this.labelDevs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDevs.BackColor = System.Drawing.Color.Transparent;
            this.labelDevs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDevs.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelDevs.Location = new System.Drawing.Point(329, 117);
            this.labelDevs.Name = "labelDevs";
            this.labelDevs.Size = new System.Drawing.Size(295, 149);
            this.labelDevs.TabIndex = 7;
            this.vToolTip.SetToolTip(this.labelDevs, "");
            // 
            // vButtonUpdate
            // 
            this.vButtonUpdate.IconSize = 32;
            this.vButtonUpdate.ImageFromIconPack = null;
            this.vButtonUpdate.Location = new System.Drawing.Point(210, 117);
            this.vButtonUpdate.MultiLineLabel = true;
            this.vButtonUpdate.Name = "vButtonUpdate";
            this.vButtonUpdate.Size = new System.Drawing.Size(86, 23);
            this.vButtonUpdate.TabIndex = 1;
            this.vButtonUpdate.Text = "Mettre à jour...";
            this.vToolTip.SetToolTip(this.vButtonUpdate, "");
            this.vButtonUpdate.UseVisualStyleBackColor = true;
            this.vButtonUpdate.Visible = false;
            // 
            // vLabelMAJ
            // 
            this.vLabelMAJ.BackColor = System.Drawing.Color.Transparent;
            this.vLabelMAJ.Location = new System.Drawing.Point(12, 117);
            this.vLabelMAJ.Name = "vLabelMAJ";
            this.vLabelMAJ.Size = new System.Drawing.Size(187, 54);
            this.vLabelMAJ.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vLabelMAJ, "");
            // 
            // vLabel2
            // 
            this.vLabel2.BackColor = System.Drawing.Color.Transparent;
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(326, 9);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(285, 56);
            this.vLabel2.TabIndex = 9;
            this.vLabel2.Text = "Support disponible au 01 00 00 00 00, ouvert du lundi au vendredi de 9h00 à 12h00 " +
    "et de 14h00 à 18h00.";
            this.vToolTip.SetToolTip(this.vLabel2, "");
            // 
            // vLinkLabel1
            // 
            this.vLinkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vLinkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.vLinkLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLinkLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLinkLabel1.Location = new System.Drawing.Point(326, 75);
            this.vLinkLabel1.Name = "vLinkLabel1";
            this.vLinkLabel1.Size = new System.Drawing.Size(285, 25);
            this.vLinkLabel1.TabIndex = 10;
            this.vLinkLabel1.TabStop = true;
            this.vLinkLabel1.Text = "support@support.example";
            this.vToolTip.SetToolTip(this.vLinkLabel1, "E-mail de hotline");
            this.vLinkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.vLinkLabel1_LinkClicked);
            // 
            // AboutWindow
            // 
            this.AuthorizePlugin = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = Polaris.Properties.Resources.splash;
            this.ClientSize = new System.Drawing.Size(640, 400);
            this.Controls.Add(this.vLinkLabel1);
            this.Controls.Add(this.vLabel2);
            this.Controls.Add(this.vButtonUpdate);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.vLabelMAJ);
            this.Controls.Add(this.labelDevs);
            this.Controls.Add(this.labelThxList);
            this.Controls.Add(this.labelThx);
            this.Controls.Add(this.labelEditor);
            this.ForeColor = System.Drawing.SystemColors.Desktop;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutWindow";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "A propos du logiciel...";
            this.vToolTip.SetToolTip(this, "");
            this.Shown += new System.EventHandler(this.AboutWindow_Shown);
            this.ResumeLayout(false);

        }

        #endregion

        private ZalvarenControl.VLabel labelEditor;
        private ZalvarenControl.VLinkLabel labelVersion;
        private ZalvarenControl.VLabel labelThx;
        private ZalvarenControl.VLabel labelThxList;
        private ZalvarenControl.VLabel labelDevs;
        private ZalvarenControl.VLabel vLabelMAJ;
        private ZalvarenControl.VButton vButtonUpdate;
        private ZalvarenControl.VLabel vLabel2;
        private ZalvarenControl.VLinkLabel vLinkLabel1;

    }
}
