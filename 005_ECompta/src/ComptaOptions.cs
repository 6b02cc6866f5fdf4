/*
 * Edits the settings of a scheduled accounting export and turns them to and from an XML string.
 * LoadFromString parses the XML into a CronArgsCompta object, or creates a default one, and copies
 * its values into the form's controls. SaveToString checks the form, copies the controls back into
 * that same object and returns its XML. Because SaveToString writes into the object held in
 * _CronArgsCompta, a load must come first. Every public method does nothing while
 * Params.DesignMode is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using VegaControl;
using Filters;
using AvControl;
using TemplateObjet;
using Listes;
using AvForm;
using Parametre;
using System.Windows.Forms;
using RepGestionBase.Utilitaire.TacheCron;
using valsaNo;
using RepCommon;
using System.IO;

namespace ECompta
{
    public class ComptaOptions : VUserControl, ICronConfControl
    {
        /// <summary>
        /// Marker placed on the journal list when a save finds no journal checked; it is closed and
        /// cleared at the start of each save and whenever a journal checkbox changes.
        /// </summary>
        VCtrlHotSpot _VCtrlHotSpot2;

        /// <summary>
        /// Settings object created by LoadFromString and updated in place by SaveToString, so
        /// fields not bound to a control keep their loaded values.
        /// </summary>
        CronArgsCompta _CronArgsCompta;
        private AvMultiMag avMultiMag1;
        private IContainer components;
        private AvTextBox.AvListEnum avListEnum1;
        private VTabControl vTabControl1;
        private VTabPage vTabPage1;
        private VTabControl vTabControl2;
        private VTabPage vTabPage2;
        private CronDesigner.LocalControls.SendWorkControl sendWorkControl1;
        private VLabel vLabel1;
        private VCheckBox vForce;
        private VLabel vLabel2;
        private AvDate avDateDeb;
        private AvDate avDateFin;
        private VCheckBox vEntête;
        private VTextBox vTextBox1;
        private VLabel vLabel3;
        private VCheckBox vEntVte;
        private VCheckBox vUTF8;
        private VCheckBox vCheckBoxIncludeFCRegl;
        private AvComboBoxEnum avComboBoxEnum1;
        private VLabel vLabel4;
        private VLabel lMonnaie;
        private VTextBox vMonnaies;
        private VLabel vLabel5;
        private VTextBox vDecimal;
        private VLabel vLabel6;
        public VTextBox vExtension;
        private VTextBox vScripteVte;
        private VLabel vLabel7;
        private VTextBox vScripteBon;
        private VLabel vLabel8;
        private VTooltip vTooltip1;
        private VLabel vLabel13;
        public VTextBox vFileName;

        public ComptaOptions()
        {
            this.InitializeComponent();

            if ( !Params.DesignMode )
            {
                // Limits the sender to file, FTP and e-mail, the three methods SaveToString
                // handles.
                sendWorkControl1.ConsiderOnly( SendWorkMethods.File | SendWorkMethods.Ftp | SendWorkMethods.EMail );
                // The check state of each row's first cell is what load and save read as a
                // selected journal.
                avListEnum1.Columns[0].CheckBox = true;
            }
        }

        public void LoadFromString(string XML)
        {
            if (Params.DesignMode) return;
            //Pour le chargement, j'initialise tous mes contronles et en fonction du template j'affecte les valeurs
            if (XML != "")
            {
                //Chargement du rep du template XML vers CronArgsCompta
                _CronArgsCompta = valsaNo.CronArgsCompta.LoadFromXML(XML);
            }
            //Si le rep XML est vide on créé un nouvel objet et on l'initialise avec les valeurs par défauts
            if (_CronArgsCompta == null)
            {
                // Reached when LoadFromXML returns null, or when XML is empty and no earlier call
                // stored an object; an object kept from an earlier call is reused on empty XML.
                _CronArgsCompta = new valsaNo.CronArgsCompta();
            }

            avDateDeb.Date = _CronArgsCompta.DateDeb;
            avDateFin.Date = _CronArgsCompta.DateFin;
            vForce.Checked = _CronArgsCompta.ForceExport;
            vEntête.Checked = _CronArgsCompta.Entete;
            avComboBoxEnum1.SelectedItem = _CronArgsCompta.Format;
            // Runs after the format is set, so a saved date format overrides the "ddMMyyyy" that
            // choosing PGI writes in the combo handler.
            vTextBox1.Text = _CronArgsCompta.FormatDate;
            vEntVte.Checked = _CronArgsCompta.EntVte;
            vUTF8.Checked = _CronArgsCompta.UTF8;
            avMultiMag1.IncludeListMags(_CronArgsCompta.ListeMagasin);
            // The handler applies the same shop list again once the selector raises
            // BrowseGenerated, then unsubscribes itself.
            avMultiMag1.BrowseGenerated += new EventHandler(avMultiMag_BrowseGenerated);
            vCheckBoxIncludeFCRegl.Checked = _CronArgsCompta.IncludeFCJRegl;
            vMonnaies.Text = _CronArgsCompta.Monnaies;
            vExtension.Text = _CronArgsCompta.Extension;
            vFileName.Text = _CronArgsCompta.FileName;
            vDecimal.Text = _CronArgsCompta.Decimal;
            vScripteVte.Text = _CronArgsCompta.ScriptLibelleVte;
            vScripteBon.Text = _CronArgsCompta.ScriptLibelleBon;
            foreach (BListViewItem b in avListEnum1.Items)
            {
                // Each row keeps its enum value in the cell just past the visible columns, at
                // index Columns.Count. Rows are only ever checked here, never unchecked, so checks
                // already on the list stay.
                JournauxCompta l = (JournauxCompta)b.data[avListEnum1.Columns.Count].donnee;
                if (_CronArgsCompta.ListJournaux.IndexOf(l) >= 0)
                {
                    b.data[0].Check = CheckState.Checked;
                }
            }

            // Only the URL, e-mail address and subject are restored; the other two arguments are
            // empty.
            sendWorkControl1.SetProtocol(_CronArgsCompta.URL, "", _CronArgsCompta.EmailAddress, _CronArgsCompta.EmailSubject, "");
            avListEnum1.Invalidate();
        }

        void avMultiMag_BrowseGenerated(object sender, EventArgs e)
        {
            if (Params.DesignMode) return;
            avMultiMag1.IncludeListMags(_CronArgsCompta.ListeMagasin);            
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            avMultiMag1.BrowseGenerated -= new EventHandler(avMultiMag_BrowseGenerated);
        }

        public void PostData(string NoProfil)
        {
        }

        public string SaveToString()
        {
            if (Params.DesignMode) return "";

            if ( this._VCtrlHotSpot2 != null ) _VCtrlHotSpot2.Close();
            this._VCtrlHotSpot2 = null;
            bool lBlock = false;

            // A true result from the shop selector's check blocks the save.
            if ( avMultiMag1.ControlSaisie(true, true, true, "") ) lBlock = true;

            Boolean lJournalSelectionne = false;
            foreach (BListViewItem b in avListEnum1.Items)
            {
                JournauxCompta l = (JournauxCompta)b.data[avListEnum1.Columns.Count].donnee;
                if (b.data[0].Check == CheckState.Checked)
                {
                    lJournalSelectionne = true;
                    break;
                }
            }
            if ( !lJournalSelectionne )
            {
                lBlock = true;
                _VCtrlHotSpot2 = new VCtrlHotSpot( avListEnum1, 0x9000001 );
            }

            // An empty string means nothing was saved and _CronArgsCompta is left unchanged.
            if ( lBlock ) return "";

            switch( sendWorkControl1.SelectedMethod )
            {
                case SendWorkMethods.File:
                    // File mode keeps the existing URL object and changes only its protocol and
                    // path, while FTP and e-mail replace it with the sender's address.
                    _CronArgsCompta.URL.Protocol = "file";
                    _CronArgsCompta.URL.Path = sendWorkControl1.FilePath;
                    break;
                case SendWorkMethods.Ftp:
                    _CronArgsCompta.URL = sendWorkControl1.URLAddress;
                    break;
                case SendWorkMethods.EMail:
                    _CronArgsCompta.URL = sendWorkControl1.URLAddress;
                    _CronArgsCompta.EmailAddress = sendWorkControl1.EMail;
                    _CronArgsCompta.EmailSubject = sendWorkControl1.Subject;
                    break;
            }

            _CronArgsCompta.DateDeb = avDateDeb.Date;
            _CronArgsCompta.DateFin = avDateFin.Date;
            _CronArgsCompta.ForceExport = vForce.Checked;
            _CronArgsCompta.Entete = vEntête.Checked;
            _CronArgsCompta.EntVte = vEntVte.Checked;
            
            _CronArgsCompta.UTF8 = vUTF8.Checked;
            _CronArgsCompta.IncludeFCJRegl = vCheckBoxIncludeFCRegl.Checked;

            _CronArgsCompta.Monnaies = vMonnaies.Text;
            // The combo is bound to the FormatCompta enumeration, so the cast matches its items.
            _CronArgsCompta.Format = (FormatCompta)avComboBoxEnum1.SelectedItem;
            _CronArgsCompta.Extension = vExtension.Text;
            _CronArgsCompta.Decimal = vDecimal.Text;
            _CronArgsCompta.ScriptLibelleVte = vScripteVte.Text;
            _CronArgsCompta.ScriptLibelleBon = vScripteBon.Text;
            _CronArgsCompta.FileName = vFileName.Text;


            // An empty date format falls back to CronArgsCompta.DateDefaut().
            if (vTextBox1.Text != "")
            {
                _CronArgsCompta.FormatDate = vTextBox1.Text;
            }
            else
            {
                _CronArgsCompta.FormatDate = CronArgsCompta.DateDefaut();
            }

            // Both lists are rebuilt from scratch, so shops or journals no longer selected
            // disappear from the saved XML.
            _CronArgsCompta.ListeMagasin.Clear();
            _CronArgsCompta.ListeMagasin.AddRange( avMultiMag1.GetListMags() );

            _CronArgsCompta.ListJournaux.Clear();
            foreach (BListViewItem b in avListEnum1.Items)
            {
                JournauxCompta l = (JournauxCompta)b.data[avListEnum1.Columns.Count].donnee;
                if (b.data[0].Check == CheckState.Checked)
                {
                    _CronArgsCompta.ListJournaux.Add(l);
                }
            }
            return this._CronArgsCompta.ToXml();
        }

        private void avListEnum1_EvCheckBoxChange(object sender, EventArgsCheckBox e)
        {
            if ( this._VCtrlHotSpot2 != null ) _VCtrlHotSpot2.Close();
            this._VCtrlHotSpot2 = null;
        }

        private void vForce_CheckedChanged(object sender, EventArgs e)
        {
            // The date range can be edited only when the export is forced. Both pickers start
            // disabled, and setting vForce.Checked in LoadFromString runs this handler when the
            // value changes.
            avDateDeb.Enabled = vForce.Checked;
            avDateFin.Enabled = vForce.Checked;
        }

        private void avComboBoxEnum1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking PGI overwrites the date format with "ddMMyyyy"; other formats leave the text
            // as it is.
            if ((FormatCompta)avComboBoxEnum1.SelectedItem == FormatCompta.PGI)
                vTextBox1.Text = "ddMMyyyy";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the journal list fills its rows from JournauxCompta, the end date
        /// uses the start date as its minimum, and the file name tooltip shows the supported name
        /// pattern.
        /// </summary>
        private void InitializeComponent()
        {
            this.avMultiMag1 = new AvControl.AvMultiMag();
            this.avListEnum1 = new AvTextBox.AvListEnum();
            this.vTabControl1 = new VegaControl.VTabControl();
            this.vTabPage1 = new VegaControl.VTabPage();
            this.vTabControl2 = new VegaControl.VTabControl();
            this.vTabPage2 = new VegaControl.VTabPage();
            this.sendWorkControl1 = new CronDesigner.LocalControls.SendWorkControl();
            this.vLabel1 = new VegaControl.VLabel();
            this.vForce = new VegaControl.VCheckBox();
            this.vLabel2 = new VegaControl.VLabel();
            this.avDateDeb = new AvForm.AvDate();
            this.avDateFin = new AvForm.AvDate();
            this.vEntête = new VegaControl.VCheckBox();
            this.vTextBox1 = new VegaControl.VTextBox();
            this.vLabel3 = new VegaControl.VLabel();
            this.vEntVte = new VegaControl.VCheckBox();
            this.vUTF8 = new VegaControl.VCheckBox();
            this.vCheckBoxIncludeFCRegl = new VegaControl.VCheckBox();
            this.avComboBoxEnum1 = new VegaControl.AvComboBoxEnum();
            this.vLabel4 = new VegaControl.VLabel();
            this.lMonnaie = new VegaControl.VLabel();
            this.vMonnaies = new VegaControl.VTextBox();
            this.vExtension = new VegaControl.VTextBox();
            this.vLabel5 = new VegaControl.VLabel();
            this.vDecimal = new VegaControl.VTextBox();
            this.vLabel6 = new VegaControl.VLabel();
            this.vScripteVte = new VegaControl.VTextBox();
            this.vLabel7 = new VegaControl.VLabel();
            this.vScripteBon = new VegaControl.VTextBox();
            this.vLabel8 = new VegaControl.VLabel();
            this.vTooltip1 = new VegaControl.VTooltip();
            this.vLabel13 = new VegaControl.VLabel();
            this.vFileName = new VegaControl.VTextBox();
            this.vTabControl1.SuspendLayout();
            this.vTabPage1.SuspendLayout();
            this.vTabControl2.SuspendLayout();
            this.vTabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // avMultiMag1
            // 
            this.avMultiMag1.BackColor = System.Drawing.SystemColors.Control;
            this.avMultiMag1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.avMultiMag1.LiaisonFiltre = null;
            this.avMultiMag1.Location = new System.Drawing.Point(0, 0);
            this.avMultiMag1.Margin = new System.Windows.Forms.Padding(4);
            this.avMultiMag1.Name = "avMultiMag1";
            this.avMultiMag1.Size = new System.Drawing.Size(792, 157);
            this.avMultiMag1.TabIndex = 0;
            this.vTooltip1.SetToolTip(this.avMultiMag1, "");
            // 
            // avListEnum1
            // 
            this.avListEnum1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.avListEnum1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avListEnum1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.avListEnum1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.avListEnum1.ColorGrille = System.Drawing.Color.LightGray;
            this.avListEnum1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
            this.avListEnum1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.avListEnum1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
            this.avListEnum1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.avListEnum1.ColumnMove = false;
            this.avListEnum1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.avListEnum1.DoubleClic = null;
            this.avListEnum1.Enumeration = "RepCommon.JournauxCompta, RepCommon";
            this.avListEnum1.FenetrePop = false;
            this.avListEnum1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avListEnum1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avListEnum1.GrillVertical = false;
            this.avListEnum1.HeaderCliquable = false;
            this.avListEnum1.HeaderVisible = false;
            this.avListEnum1.isRGPD = false;
            this.avListEnum1.Location = new System.Drawing.Point(0, 0);
            this.avListEnum1.Metro = false;
            this.avListEnum1.Name = "avListEnum1";
            this.avListEnum1.SelectedItem = RepCommon.JournauxCompta.VenteCaisseFC;
            this.avListEnum1.Size = new System.Drawing.Size(318, 101);
            this.avListEnum1.TabIndex = 1;
            this.avListEnum1.TailleHeader = 20;
            this.avListEnum1.Tailleligne = 18;
            this.avListEnum1.TailleSupHeader = 20;
            this.avListEnum1.Text = "avListEnum1";
            this.vTooltip1.SetToolTip(this.avListEnum1, "");
            this.avListEnum1.TreeColumn = null;
            this.avListEnum1.EvCheckBoxChange += new System.EventHandler<Listes.EventArgsCheckBox>(this.avListEnum1_EvCheckBoxChange);
            // 
            // vTabControl1
            // 
            this.vTabControl1.Controls.Add(this.vTabPage1);
            this.vTabControl1.Location = new System.Drawing.Point(0, 0);
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.Size = new System.Drawing.Size(326, 127);
            this.vTabControl1.TabIndex = 3;
            this.vTooltip1.SetToolTip(this.vTabControl1, "");
            // 
            // vTabPage1
            // 
            this.vTabPage1.Controls.Add(this.avListEnum1);
            this.vTabPage1.Location = new System.Drawing.Point(4, 22);
            this.vTabPage1.Name = "vTabPage1";
            this.vTabPage1.Size = new System.Drawing.Size(318, 101);
            this.vTabPage1.TabIndex = 0;
            this.vTabPage1.Text = "Journaux à exporter";
            this.vTooltip1.SetToolTip(this.vTabPage1, "");
            // 
            // vTabControl2
            // 
            this.vTabControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTabControl2.Controls.Add(this.vTabPage2);
            this.vTabControl2.Location = new System.Drawing.Point(0, 417);
            this.vTabControl2.Name = "vTabControl2";
            this.vTabControl2.SelectedIndex = 0;
            this.vTabControl2.Size = new System.Drawing.Size(800, 183);
            this.vTabControl2.TabIndex = 4;
            this.vTooltip1.SetToolTip(this.vTabControl2, "");
            // 
            // vTabPage2
            // 
            this.vTabPage2.Controls.Add(this.avMultiMag1);
            this.vTabPage2.Location = new System.Drawing.Point(4, 22);
            this.vTabPage2.Name = "vTabPage2";
            this.vTabPage2.Size = new System.Drawing.Size(792, 157);
            this.vTabPage2.TabIndex = 0;
            this.vTabPage2.Text = "Magasin d\'exportation";
            this.vTooltip1.SetToolTip(this.vTabPage2, "");
            // 
            // sendWorkControl1
            // 
            this.sendWorkControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sendWorkControl1.AutoName = true;
            this.sendWorkControl1.AutoScroll = true;
            this.sendWorkControl1.BackColor = System.Drawing.SystemColors.Control;
            this.sendWorkControl1.Compression = true;
            this.sendWorkControl1.Destinataires = "";
            this.sendWorkControl1.EMail = "";
            this.sendWorkControl1.Filename = "Automatique";
            this.sendWorkControl1.FilePath = "";
            this.sendWorkControl1.Location = new System.Drawing.Point(333, 4);
            this.sendWorkControl1.Margin = new System.Windows.Forms.Padding(4);
            this.sendWorkControl1.MinimumSize = new System.Drawing.Size(398, 649);
            this.sendWorkControl1.Name = "sendWorkControl1";
            this.sendWorkControl1.SaisieFilename = false;
            this.sendWorkControl1.SelectedMethod = RepGestionBase.Utilitaire.TacheCron.SendWorkMethods.Ftp;
            this.sendWorkControl1.Size = new System.Drawing.Size(463, 649);
            this.sendWorkControl1.Subject = "";
            this.sendWorkControl1.TabIndex = 28;
            this.vTooltip1.SetToolTip(this.sendWorkControl1, "");
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(0, 394);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(140, 21);
            this.vLabel1.TabIndex = 29;
            this.vLabel1.Text = "Date début";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel1, "");
            // 
            // vForce
            // 
            this.vForce.AutoSize = true;
            this.vForce.BackColor = System.Drawing.SystemColors.Control;
            this.vForce.ImageFromIconPack = null;
            this.vForce.Location = new System.Drawing.Point(168, 156);
            this.vForce.Name = "vForce";
            this.vForce.Size = new System.Drawing.Size(115, 17);
            this.vForce.TabIndex = 30;
            this.vForce.Text = "Forcer l\'exportation";
            this.vTooltip1.SetToolTip(this.vForce, "");
            this.vForce.UseVisualStyleBackColor = true;
            this.vForce.CheckedChanged += new System.EventHandler(this.vForce_CheckedChanged);
            // 
            // vLabel2
            // 
            this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(330, 396);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(157, 21);
            this.vLabel2.TabIndex = 31;
            this.vLabel2.Text = "Date de fin";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel2, "");
            // 
            // avDateDeb
            // 
            this.avDateDeb.BackColor = System.Drawing.SystemColors.Control;
            this.avDateDeb.DateMin = null;
            this.avDateDeb.Enabled = false;
            this.avDateDeb.Location = new System.Drawing.Point(170, 394);
            this.avDateDeb.MinimumSize = new System.Drawing.Size(0, 22);
            this.avDateDeb.Name = "avDateDeb";
            this.avDateDeb.Size = new System.Drawing.Size(152, 22);
            this.avDateDeb.TabIndex = 32;
            this.vTooltip1.SetToolTip(this.avDateDeb, "");
            // 
            // avDateFin
            // 
            this.avDateFin.BackColor = System.Drawing.SystemColors.Control;
            this.avDateFin.DateMin = this.avDateDeb;
            this.avDateFin.Enabled = false;
            this.avDateFin.Location = new System.Drawing.Point(415, 396);
            this.avDateFin.MinimumSize = new System.Drawing.Size(0, 22);
            this.avDateFin.Name = "avDateFin";
            this.avDateFin.Size = new System.Drawing.Size(116, 22);
            this.avDateFin.TabIndex = 33;
            this.vTooltip1.SetToolTip(this.avDateFin, "");
            // 
            // vEntête
            // 
            this.vEntête.AutoSize = true;
            this.vEntête.BackColor = System.Drawing.SystemColors.Control;
            this.vEntête.ImageFromIconPack = null;
            this.vEntête.Location = new System.Drawing.Point(168, 133);
            this.vEntête.Name = "vEntête";
            this.vEntête.Size = new System.Drawing.Size(103, 17);
            this.vEntête.TabIndex = 34;
            this.vEntête.Text = "Entête de fichier";
            this.vTooltip1.SetToolTip(this.vEntête, "");
            this.vEntête.UseVisualStyleBackColor = true;
            // 
            // vTextBox1
            // 
            this.vTextBox1.ForceColor = false;
            this.vTextBox1.Location = new System.Drawing.Point(171, 179);
            this.vTextBox1.Name = "vTextBox1";
            this.vTextBox1.Size = new System.Drawing.Size(151, 20);
            this.vTextBox1.SupportTransparency = false;
            this.vTextBox1.TabIndex = 35;
            this.vTextBox1.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vTextBox1, "");
            // 
            // vLabel3
            // 
            this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel3.Location = new System.Drawing.Point(-3, 179);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(157, 21);
            this.vLabel3.TabIndex = 36;
            this.vLabel3.Text = "Format de la date";
            this.vLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel3, "");
            // 
            // vEntVte
            // 
            this.vEntVte.AutoSize = true;
            this.vEntVte.BackColor = System.Drawing.SystemColors.Control;
            this.vEntVte.ImageFromIconPack = null;
            this.vEntVte.Location = new System.Drawing.Point(0, 156);
            this.vEntVte.Name = "vEntVte";
            this.vEntVte.Size = new System.Drawing.Size(156, 17);
            this.vEntVte.TabIndex = 37;
            this.vEntVte.Text = "Cumul par entête de ventes";
            this.vTooltip1.SetToolTip(this.vEntVte, "");
            this.vEntVte.UseVisualStyleBackColor = true;
            // 
            // vUTF8
            // 
            this.vUTF8.AutoSize = true;
            this.vUTF8.BackColor = System.Drawing.SystemColors.Control;
            this.vUTF8.ImageFromIconPack = null;
            this.vUTF8.Location = new System.Drawing.Point(0, 133);
            this.vUTF8.Name = "vUTF8";
            this.vUTF8.Size = new System.Drawing.Size(124, 17);
            this.vUTF8.TabIndex = 38;
            this.vUTF8.Text = "Exportation en UTF8";
            this.vTooltip1.SetToolTip(this.vUTF8, "");
            this.vUTF8.UseVisualStyleBackColor = true;
            // 
            // vCheckBoxIncludeFCRegl
            // 
            this.vCheckBoxIncludeFCRegl.AutoSize = true;
            this.vCheckBoxIncludeFCRegl.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckBoxIncludeFCRegl.ImageFromIconPack = null;
            this.vCheckBoxIncludeFCRegl.Location = new System.Drawing.Point(333, 373);
            this.vCheckBoxIncludeFCRegl.Name = "vCheckBoxIncludeFCRegl";
            this.vCheckBoxIncludeFCRegl.Size = new System.Drawing.Size(241, 17);
            this.vCheckBoxIncludeFCRegl.TabIndex = 39;
            this.vCheckBoxIncludeFCRegl.Text = "Inclure les frais de caisse avec les règlements";
            this.vTooltip1.SetToolTip(this.vCheckBoxIncludeFCRegl, "");
            this.vCheckBoxIncludeFCRegl.UseVisualStyleBackColor = true;
            // 
            // avComboBoxEnum1
            // 
            this.avComboBoxEnum1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.avComboBoxEnum1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avComboBoxEnum1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.avComboBoxEnum1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avComboBoxEnum1.DropDownWidth = 124;
            this.avComboBoxEnum1.Enumeration = "valsaNo.FormatCompta, valsaNo";
            this.avComboBoxEnum1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.FormattingEnabled = true;
            this.avComboBoxEnum1.Location = new System.Drawing.Point(171, 205);
            this.avComboBoxEnum1.Name = "avComboBoxEnum1";
            this.avComboBoxEnum1.Size = new System.Drawing.Size(151, 21);
            this.avComboBoxEnum1.TabIndex = 40;
            this.vTooltip1.SetToolTip(this.avComboBoxEnum1, "");
            this.avComboBoxEnum1.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnum1_SelectedIndexChanged);
            // 
            // vLabel4
            // 
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel4.Location = new System.Drawing.Point(-3, 205);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(118, 21);
            this.vLabel4.TabIndex = 41;
            this.vLabel4.Text = "Format de l\'export";
            this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel4, "");
            // 
            // lMonnaie
            // 
            this.lMonnaie.BackColor = System.Drawing.SystemColors.Control;
            this.lMonnaie.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lMonnaie.Location = new System.Drawing.Point(0, 232);
            this.lMonnaie.Name = "lMonnaie";
            this.lMonnaie.Size = new System.Drawing.Size(118, 25);
            this.lMonnaie.TabIndex = 42;
            this.lMonnaie.Text = "Monnaie";
            this.lMonnaie.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.lMonnaie, "");
            // 
            // vMonnaies
            // 
            this.vMonnaies.ForceColor = false;
            this.vMonnaies.Location = new System.Drawing.Point(171, 232);
            this.vMonnaies.Name = "vMonnaies";
            this.vMonnaies.Size = new System.Drawing.Size(151, 20);
            this.vMonnaies.SupportTransparency = false;
            this.vMonnaies.TabIndex = 43;
            this.vMonnaies.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vMonnaies, "");
            // 
            // vExtension
            // 
            this.vExtension.ForceColor = false;
            this.vExtension.Location = new System.Drawing.Point(171, 258);
            this.vExtension.Name = "vExtension";
            this.vExtension.Size = new System.Drawing.Size(151, 20);
            this.vExtension.SupportTransparency = false;
            this.vExtension.TabIndex = 45;
            this.vExtension.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vExtension, "");
            // 
            // vLabel5
            // 
            this.vLabel5.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel5.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel5.Location = new System.Drawing.Point(0, 257);
            this.vLabel5.Name = "vLabel5";
            this.vLabel5.Size = new System.Drawing.Size(149, 21);
            this.vLabel5.TabIndex = 44;
            this.vLabel5.Text = "Extension de fin de fichier";
            this.vLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel5, "");
            // 
            // vDecimal
            // 
            this.vDecimal.ForceColor = false;
            this.vDecimal.Location = new System.Drawing.Point(171, 318);
            this.vDecimal.Name = "vDecimal";
            this.vDecimal.Size = new System.Drawing.Size(151, 20);
            this.vDecimal.SupportTransparency = false;
            this.vDecimal.TabIndex = 47;
            this.vDecimal.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vDecimal, "");
            // 
            // vLabel6
            // 
            this.vLabel6.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel6.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel6.Location = new System.Drawing.Point(0, 286);
            this.vLabel6.Name = "vLabel6";
            this.vLabel6.Size = new System.Drawing.Size(118, 21);
            this.vLabel6.TabIndex = 46;
            this.vLabel6.Text = "Nom du ficher";
            this.vLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel6, "");
            // 
            // vScripteVte
            // 
            this.vScripteVte.ForceColor = false;
            this.vScripteVte.Location = new System.Drawing.Point(171, 344);
            this.vScripteVte.Name = "vScripteVte";
            this.vScripteVte.Size = new System.Drawing.Size(151, 20);
            this.vScripteVte.SupportTransparency = false;
            this.vScripteVte.TabIndex = 49;
            this.vScripteVte.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vScripteVte, "Balises supportées <Magasin>, <Caisse>, <Debit> , <TypeReg>, <Code> et  <LibReg>");
            // 
            // vLabel7
            // 
            this.vLabel7.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel7.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel7.Location = new System.Drawing.Point(0, 344);
            this.vLabel7.Name = "vLabel7";
            this.vLabel7.Size = new System.Drawing.Size(118, 21);
            this.vLabel7.TabIndex = 48;
            this.vLabel7.Text = "Scripte du libelle vente";
            this.vLabel7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel7, "");
            // 
            // vScripteBon
            // 
            this.vScripteBon.ForceColor = false;
            this.vScripteBon.Location = new System.Drawing.Point(171, 370);
            this.vScripteBon.Name = "vScripteBon";
            this.vScripteBon.Size = new System.Drawing.Size(151, 20);
            this.vScripteBon.SupportTransparency = false;
            this.vScripteBon.TabIndex = 51;
            this.vScripteBon.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vScripteBon, "Balises supportées <Magasin>, <Collection> et <Bon> ");
            // 
            // vLabel8
            // 
            this.vLabel8.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel8.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel8.Location = new System.Drawing.Point(0, 369);
            this.vLabel8.Name = "vLabel8";
            this.vLabel8.Size = new System.Drawing.Size(118, 21);
            this.vLabel8.TabIndex = 50;
            this.vLabel8.Text = "Scripte du libelle bon";
            this.vLabel8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel8, "");
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // vLabel13
            // 
            this.vLabel13.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel13.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel13.Location = new System.Drawing.Point(0, 318);
            this.vLabel13.Name = "vLabel13";
            this.vLabel13.Size = new System.Drawing.Size(118, 21);
            this.vLabel13.TabIndex = 46;
            this.vLabel13.Text = "Séparateur décimal";
            this.vLabel13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel13, "");
            // 
            // vFileName
            // 
            this.vFileName.ForceColor = false;
            this.vFileName.Location = new System.Drawing.Point(171, 287);
            this.vFileName.Name = "vFileName";
            this.vFileName.Size = new System.Drawing.Size(151, 20);
            this.vFileName.SupportTransparency = false;
            this.vFileName.TabIndex = 52;
            this.vFileName.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vFileName, "Le programme  supporte ce format Compta-{0:yyyyMMdd-HHmmss}.{1} ou 0 est la date e" +
        "t 1 l’extension ");
            // 
            // ComptaOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vFileName);
            this.Controls.Add(this.vTabControl2);
            this.Controls.Add(this.vScripteBon);
            this.Controls.Add(this.vLabel8);
            this.Controls.Add(this.vScripteVte);
            this.Controls.Add(this.vLabel7);
            this.Controls.Add(this.vDecimal);
            this.Controls.Add(this.vLabel13);
            this.Controls.Add(this.vLabel6);
            this.Controls.Add(this.vExtension);
            this.Controls.Add(this.vLabel5);
            this.Controls.Add(this.vMonnaies);
            this.Controls.Add(this.lMonnaie);
            this.Controls.Add(this.vLabel4);
            this.Controls.Add(this.avComboBoxEnum1);
            this.Controls.Add(this.vCheckBoxIncludeFCRegl);
            this.Controls.Add(this.vUTF8);
            this.Controls.Add(this.vEntVte);
            this.Controls.Add(this.vLabel3);
            this.Controls.Add(this.vTextBox1);
            this.Controls.Add(this.vEntête);
            this.Controls.Add(this.avDateFin);
            this.Controls.Add(this.avDateDeb);
            this.Controls.Add(this.vLabel2);
            this.Controls.Add(this.vForce);
            this.Controls.Add(this.vLabel1);
            this.Controls.Add(this.vTabControl1);
            this.Controls.Add(this.sendWorkControl1);
            this.Name = "ComptaOptions";
            this.Size = new System.Drawing.Size(800, 600);
            this.vTooltip1.SetToolTip(this, "");
            this.vTabControl1.ResumeLayout(false);
            this.vTabPage1.ResumeLayout(false);
            this.vTabControl2.ResumeLayout(false);
            this.vTabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
