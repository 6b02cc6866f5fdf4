/*
 * Edits the options of a scheduled task in a Windows Forms control, stored as a CronArgsBrilatix
 * object serialized to XML. LoadFromString parses the XML, or starts from defaults, and copies the
 * values into the send-method panel, the folder picker and three checkboxes. SaveToString reads
 * those controls back into the same object and returns its XML, so the two calls must run in that
 * order. The sender panel offers only file, FTP and e-mail delivery, and the designer code
 * preselects FTP.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using AvTextBox;
using Browse;
using CronDesigner;
using CronDesigner.LocalControls;
using Listes;
using RepGestionBase.Utilitaire.TacheCron;
using velleMex;
using RepCommon;
using TemplateObjet;
using VegaControl;

namespace Jaldadex
{
    public class ArgsBrilatix : VUserControl, ICronConfControl
    {

        private VCtrlHotSpot _VCtrlHotSpot1 = null;
        private VCtrlHotSpot _VCtrlHotSpot2 = null;

        /// <summary>
        /// Options object shared by the load and save methods; SaveToString changes it in place, so
        /// any property this form never edits keeps the value it had when loaded.
        /// </summary>
        private CronArgsBrilatix _OptionBrilatix = null;

        public ArgsBrilatix()
            : base()
        {

            InitializeComponent();


            // Limits the sender to the three methods that SaveToString's switch handles.
            sendWorkControl1.ConsiderOnly(SendWorkMethods.File | SendWorkMethods.Ftp | SendWorkMethods.EMail);
        }

        #region ICronConfControl Membres

        public void LoadFromString(string XML)
        {
            // Deserializes the stored XML; a null result falls back to a default object, so later
            // reads of its properties do not fail.
            this._OptionBrilatix = SerializableXml<CronArgsBrilatix>.LoadFromXML(XML);

            if (this._OptionBrilatix == null)
            {
                this._OptionBrilatix = new CronArgsBrilatix();
            }

            // The stored URL and e-mail fields are loaded whatever method was saved; the empty
            // strings leave those two protocol slots blank.
            sendWorkControl1.SetProtocol(this._OptionBrilatix.URL, "", this._OptionBrilatix.EmailAddress
                , this._OptionBrilatix.EmailSubject, "");



            sendWorkControl1.Compression = this._OptionBrilatix.Compression;

            avRepertoire1.Repertoire = this._OptionBrilatix.CheminFichier;

            checkNT.Checked = this._OptionBrilatix.NonReTelechargement;
            vSupp.Checked = this._OptionBrilatix.DeleteServeur;
            vAchive.Checked = this._OptionBrilatix.Archive;
        }

        public void PostData(string NoProfil)
        {
            ;
        }

        /// <summary>
        /// LoadFromString must run first. Otherwise _OptionBrilatix is null and the writes below
        /// throw.
        /// </summary>
        public string SaveToString()
        {


            if (_VCtrlHotSpot1 != null)
            {
                _VCtrlHotSpot1.Close();
            }

            _VCtrlHotSpot1 = null;

            if (_VCtrlHotSpot2 != null)
            {
                _VCtrlHotSpot2.Close();
            }

            _VCtrlHotSpot2 = null;

            // A method outside the three cases leaves URL untouched, and File or Ftp keep the
            // previously stored e-mail address and subject.
            switch (sendWorkControl1.SelectedMethod)
            {
                // Each method replaces the URL whole (a folder keeps no FTP host).
                case SendWorkMethods.File:

                    this._OptionBrilatix.URL = sendWorkControl1.URLAddress;

                    break;

                case SendWorkMethods.Ftp:
                    this._OptionBrilatix.URL = sendWorkControl1.URLAddress;
                    break;

                case SendWorkMethods.EMail:
                    this._OptionBrilatix.URL = sendWorkControl1.URLAddress;
                    this._OptionBrilatix.EmailAddress = sendWorkControl1.EMail;
                    this._OptionBrilatix.EmailSubject = sendWorkControl1.Subject;

                    break;
            }

            // Compression, folder and checkbox states are written for every method, not just the
            // selected one.
            this._OptionBrilatix.Compression = sendWorkControl1.Compression;

            this._OptionBrilatix.CheminFichier = avRepertoire1.Repertoire;

            this._OptionBrilatix.NonReTelechargement = checkNT.Checked;
            this._OptionBrilatix.DeleteServeur = vSupp.Checked;
            this._OptionBrilatix.Archive = vAchive.Checked;

            // Serializes the whole object, including the properties this form left as loaded.
            return this._OptionBrilatix.ToXml();
        }

        #endregion

        #region Code généré par le Concepteur de composants
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only releases the designer container when disposing explicitly, then lets the base
            // class release the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.browseColumnHeader2 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader1 = new Browse.BrowseColumnHeader();
            this.vPanel1 = new VegaControl.VPanel();
            this.vSupp = new VegaControl.VCheckBox();
            this.vAchive = new VegaControl.VCheckBox();
            this.checkNT = new VegaControl.VCheckBox();
            this.vLabel1 = new VegaControl.VLabel();
            this.avRepertoire1 = new AvTextBox.AvRepertoire();
            this.sendWorkControl1 = new CronDesigner.LocalControls.SendWorkControl();
            this.browseColumnHeader3 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader4 = new Browse.BrowseColumnHeader();
            this.vTooltip1 = new VegaControl.VTooltip();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // browseColumnHeader2
            // 
            this.browseColumnHeader2.AutoGt = true;
            this.browseColumnHeader2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader2.IconPackImg = null;
            this.browseColumnHeader2.ImageIndex = 0;
            this.browseColumnHeader2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader2.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.Width = 90;
            // 
            // browseColumnHeader1
            // 
            this.browseColumnHeader1.AutoGt = true;
            this.browseColumnHeader1.AutoTrie = false;
            this.browseColumnHeader1.ChampSQL = "\'\'";
            this.browseColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader1.ColonneEdit = true;
            this.browseColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader1.FormatChamp = RepCommon.ColumnCasing.StartingMajuscule;
            this.browseColumnHeader1.IconPackImg = null;
            this.browseColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.Width = 120;
            // 
            // vPanel1
            // 
            this.vPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vSupp);
            this.vPanel1.Controls.Add(this.vAchive);
            this.vPanel1.Controls.Add(this.checkNT);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Controls.Add(this.avRepertoire1);
            this.vPanel1.Controls.Add(this.sendWorkControl1);
            this.vPanel1.Location = new System.Drawing.Point(10, 13);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(767, 681);
            this.vPanel1.TabIndex = 2;
            this.vTooltip1.SetToolTip(this.vPanel1, "");
            // 
            // vLabel1
            // 
            this.vLabel1.Location = new System.Drawing.Point(4, 9);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(306, 20);
            this.vLabel1.TabIndex = 29;
            this.vLabel1.Text = "Dossier d\'exportation";
            this.vTooltip1.SetToolTip(this.vLabel1, "");
            // 
            // avRepertoire1
            // 
            this.avRepertoire1.BackColor = System.Drawing.SystemColors.Control;
            this.avRepertoire1.Location = new System.Drawing.Point(4, 32);
            this.avRepertoire1.Name = "avRepertoire1";
            this.avRepertoire1.Repertoire = "";
            this.avRepertoire1.Size = new System.Drawing.Size(306, 20);
            this.avRepertoire1.TabIndex = 28;
            this.vTooltip1.SetToolTip(this.avRepertoire1, "");
            // 
            // sendWorkControl1
            // 
            this.sendWorkControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sendWorkControl1.AutoName = true;
            this.sendWorkControl1.BackColor = System.Drawing.SystemColors.Control;
            this.sendWorkControl1.Destinataires = "";
            this.sendWorkControl1.EMail = "";
            this.sendWorkControl1.Filename = "Automatique";
            this.sendWorkControl1.FilePath = "";
            this.sendWorkControl1.ForceEtatCompression = false;
            this.sendWorkControl1.Location = new System.Drawing.Point(316, 0);
            this.sendWorkControl1.MinimumSize = new System.Drawing.Size(398, 649);
            this.sendWorkControl1.Name = "sendWorkControl1";
            this.sendWorkControl1.SaisieFilename = false;
            this.sendWorkControl1.SelectedMethod = RepGestionBase.Utilitaire.TacheCron.SendWorkMethods.Ftp;
            this.sendWorkControl1.Size = new System.Drawing.Size(451, 649);
            this.sendWorkControl1.Subject = "";
            this.sendWorkControl1.TabIndex = 27;
            this.vTooltip1.SetToolTip(this.sendWorkControl1, "");
            // 
            // browseColumnHeader3
            // 
            this.browseColumnHeader3.AutoGt = true;
            this.browseColumnHeader3.ChampSQL = "t.Nom";
            this.browseColumnHeader3.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader3.IconPackImg = null;
            this.browseColumnHeader3.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader3.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.Width = 134;
            // 
            // browseColumnHeader4
            // 
            this.browseColumnHeader4.AutoGt = true;
            this.browseColumnHeader4.ChampSQL = "\'\'";
            this.browseColumnHeader4.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader4.ColonneEdit = true;
            this.browseColumnHeader4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader4.FormatChamp = RepCommon.ColumnCasing.StartingMajuscule;
            this.browseColumnHeader4.IconPackImg = null;
            this.browseColumnHeader4.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader4.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.Width = 146;
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // checkNT
            // 
            this.checkNT.AutoSize = true;
            this.checkNT.ImageFromIconPack = null;
            this.checkNT.Location = new System.Drawing.Point(7, 58);
            this.checkNT.Name = "checkNT";
            this.checkNT.Size = new System.Drawing.Size(180, 17);
            this.checkNT.TabIndex = 48;
            this.checkNT.Text = "Ne pas re-télécharger les fichiers";
            this.vTooltip1.SetToolTip(this.checkNT, "Ne pas re-télécharger les fichiers déjà traités par une exécution de la tâche pré" +
        "cédant");
            this.checkNT.UseVisualStyleBackColor = true;
            // 
            // vAchive
            // 
            this.vAchive.AutoSize = true;
            this.vAchive.ImageFromIconPack = null;
            this.vAchive.Location = new System.Drawing.Point(7, 81);
            this.vAchive.Name = "vAchive";
            this.vAchive.Size = new System.Drawing.Size(71, 17);
            this.vAchive.TabIndex = 49;
            this.vAchive.Text = "Achivage";
            this.vTooltip1.SetToolTip(this.vAchive, "Achivage");
            this.vAchive.UseVisualStyleBackColor = true;
            // 
            // vSupp
            // 
            this.vSupp.AutoSize = true;
            this.vSupp.ImageFromIconPack = null;
            this.vSupp.Location = new System.Drawing.Point(7, 104);
            this.vSupp.Name = "vSupp";
            this.vSupp.Size = new System.Drawing.Size(206, 17);
            this.vSupp.TabIndex = 50;
            this.vSupp.Text = "Suppression des fichiers sur le serveur";
            this.vTooltip1.SetToolTip(this.vSupp, "Achivage");
            this.vSupp.UseVisualStyleBackColor = true;
            // 
            // ArgsBrilatix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Name = "ArgsBrilatix";
            this.Size = new System.Drawing.Size(789, 700);
            this.vTooltip1.SetToolTip(this, "");
            this.vPanel1.ResumeLayout(false);
            this.vPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        private VegaControl.VPanel vPanel1;
        private VegaControl.VTooltip vTooltip1;
        private Browse.BrowseColumnHeader browseColumnHeader1;
        private Browse.BrowseColumnHeader browseColumnHeader2;
        private SendWorkControl sendWorkControl1;
        private Browse.BrowseColumnHeader browseColumnHeader3;
        private Browse.BrowseColumnHeader browseColumnHeader4;
        private VegaControl.VLabel vLabel1;
        private AvTextBox.AvRepertoire avRepertoire1;
        private VegaControl.VCheckBox vAchive;
        private VegaControl.VCheckBox checkNT;
        private VegaControl.VCheckBox vSupp;

        #endregion
        #endregion
    }
}
