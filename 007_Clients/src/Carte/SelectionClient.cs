/*
 * A modal dialog lists member rows from a query joining membre, adresses and pays, and asks the
 * user to pick one or to go on without one. Each exit button closes the form with its own
 * DialogResult. Cancel sets NoMembre to null, OK sets it to the selected member id, and Yes sets
 * it to the same kind of id. The caller reads DialogResult and then NoMembre after the form
 * closes. The list constructor limits the rows to the given member numbers.
 */
using AvForm;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Clients.Carte
{
    public class SelectionClient : VForm
    {
        private IContainer components = (IContainer) null;
        private VegaControl.VButton vButtonModifier;
        private VegaControl.VButton vButtonCreer;
        private Browse.Browse browse1;
        private VegaControl.VLabel vLabel1;
        private Browse.BrowseColumnHeader bIdent;
        private Browse.BrowseColumnHeader bNom;
        private Browse.BrowseColumnHeader bPrenom;
        private Browse.BrowseColumnHeader bMail;
        private Browse.BrowseColumnHeader btelPortable;
        private Browse.BrowseColumnHeader btelFix;
        private Browse.BrowseColumnHeader bJour;
        private Browse.BrowseColumnHeader bMois;
        private Browse.BrowseColumnHeader bAnnee;
        private Browse.BrowseColumnHeader bCodePostal;
        private Browse.BrowseColumnHeader bVille;
        private Browse.BrowseColumnHeader bAdresse1;
        private Browse.BrowseColumnHeader bAdresse2;
        private Browse.BrowseColumnHeader bAdresse3;
        private Browse.BrowseColumnHeader bPays;
        private VegaControl.VButton vReprendre;

        /// <summary>
        /// Only the three button handlers set this. It is null after Cancel and holds the selected
        /// m.no_membre after OK or Yes.
        /// </summary>
        public long? NoMembre { get; set; }

        public SelectionClient()
        {
            // Modifier stays disabled until browse1_SelectedIndexChanged sees a valid selection.
            this.InitializeComponent();
            ((Control) this.vButtonModifier).Enabled = false;
        }

        public SelectionClient(List<long> NoMembres)
          : this()
        {
            // The ids are joined with commas, so {12, 40} gives "m.no_membre IN (12,40)".
            this.browse1.SqlAddWhere = "m.no_membre IN (" + string.Join<long>(",", (IEnumerable<long>) NoMembres) + ")";
        }

        private void vButtonCreer_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.NoMembre = new long?();
            this.Close();
        }

        private void vButtonModifier_Click(object sender, EventArgs e)
        {
            // Without a valid selection the handler returns and the dialog stays open.
            if (!this.browse1.SelectValide())
                return;
            this.DialogResult = DialogResult.OK;
            // ChampDeReference holds the selected row's m.no_membre, the column set as
            // SqlChampDeReference.
            this.NoMembre = new long?(Convert.ToInt64(this.browse1.ChampDeReference));
            this.Close();
        }

        private void browse1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.browse1.SelectValide())
                ((Control) this.vButtonModifier).Enabled = true;
            else
                ((Control) this.vButtonModifier).Enabled = false;
        }

        private void vReprendre_Click(object sender, EventArgs e)
        {
            if (!this.browse1.SelectValide())
                return;
            // Yes separates resuming entry from OK, and both return the same id.
            this.DialogResult = DialogResult.Yes;
            this.NoMembre = new long?(Convert.ToInt64(this.browse1.ChampDeReference));
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter clicks Modifier as AcceptButton and Escape clicks Creer as CancelButton, so
        /// keyboard exits run the same handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (SelectionClient));
            this.vButtonModifier = new VegaControl.VButton();
            this.vButtonCreer = new VegaControl.VButton();
            this.browse1 = new Browse.Browse();
            this.bIdent = new Browse.BrowseColumnHeader();
            this.bNom = new Browse.BrowseColumnHeader();
            this.bPrenom = new Browse.BrowseColumnHeader();
            this.bMail = new Browse.BrowseColumnHeader();
            this.btelPortable = new Browse.BrowseColumnHeader();
            this.btelFix = new Browse.BrowseColumnHeader();
            this.bJour = new Browse.BrowseColumnHeader();
            this.bMois = new Browse.BrowseColumnHeader();
            this.bAnnee = new Browse.BrowseColumnHeader();
            this.bCodePostal = new Browse.BrowseColumnHeader();
            this.bVille = new Browse.BrowseColumnHeader();
            this.bAdresse1 = new Browse.BrowseColumnHeader();
            this.bAdresse2 = new Browse.BrowseColumnHeader();
            this.bAdresse3 = new Browse.BrowseColumnHeader();
            this.bPays = new Browse.BrowseColumnHeader();
            this.vLabel1 = new VegaControl.VLabel();
            this.vReprendre = new VegaControl.VButton();
            this.SuspendLayout();
            ((Control) this.vButtonModifier).Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.vButtonModifier.IconSize = 32;
            this.vButtonModifier.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonModifier.ImageFromIconPack = "Modifier";
            ((Control) this.vButtonModifier).Location = new Point(269, 577);
            this.vButtonModifier.MultiLineLabel = true;
            ((Control) this.vButtonModifier).Name = "vButtonModifier";
            ((Control) this.vButtonModifier).Size = new Size(243, 23);
            ((Control) this.vButtonModifier).TabIndex = 3;
            ((Control) this.vButtonModifier).Text = "Modifier et utiliser le client sélectionné ";
            this.vToolTip.SetToolTip((Control) this.vButtonModifier, "Modifie l'enregistrement actuellement sélectionné");
            this.vButtonModifier.UseVisualStyleBackColor = true;
            ((Control) this.vButtonModifier).Click += new EventHandler(this.vButtonModifier_Click);
            ((Control) this.vButtonCreer).Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            ((Button) this.vButtonCreer).DialogResult = DialogResult.Cancel;
            this.vButtonCreer.IconSize = 32;
            this.vButtonCreer.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonCreer.ImageFromIconPack = "Creer";
            ((Control) this.vButtonCreer).Location = new Point(5, 577);
            this.vButtonCreer.MultiLineLabel = true;
            ((Control) this.vButtonCreer).Name = "vButtonCreer";
            ((Control) this.vButtonCreer).Size = new Size(258, 23);
            ((Control) this.vButtonCreer).TabIndex = 4;
            ((Control) this.vButtonCreer).Text = "Forcer la création du client malgré tout";
            this.vToolTip.SetToolTip((Control) this.vButtonCreer, "Crée un nouvel enregistrement");
            this.vButtonCreer.UseVisualStyleBackColor = true;
            ((Control) this.vButtonCreer).Click += new EventHandler(this.vButtonCreer_Click);
            ((Control) this.browse1).Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.browse1.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
            this.browse1.BackColor_ligne2 = SystemColors.Window;
            this.browse1.BClone = (VegaControl.IListBouton) null;
            this.browse1.BCreer = (VegaControl.IListBouton) null;
            this.browse1.BLien = (Browse.Browse) null;
            this.browse1.BModifier = (VegaControl.IListBouton) null;
            this.browse1.BSelect = (VegaControl.IListBouton) null;
            this.browse1.BSupprimer = (VegaControl.IListBouton) null;
            this.browse1.ColorDisable = SystemColors.GrayText;
            this.browse1.ColorFondTotal = SystemColors.Window;
            this.browse1.ColorGrille = Color.LightGray;
            this.browse1.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
            this.browse1.ColorSelectContour = SystemColors.Highlight;
            this.browse1.ColorSelectFond = Color.FromArgb(160, 208, 246);
            this.browse1.ColorTotal = SystemColors.WindowText;
            ((Listes.ListColumnHeader) this.browse1.Columns).AddRange(new Listes.BColumnHeader[15]
            {
         this.bIdent,
         this.bNom,
         this.bPrenom,
         this.bMail,
         this.btelPortable,
         this.btelFix,
         this.bJour,
         this.bMois,
         this.bAnnee,
         this.bCodePostal,
         this.bVille,
         this.bAdresse1,
         this.bAdresse2,
         this.bAdresse3,
         this.bPays
            });
            this.browse1.ForeColor_ligne1 = SystemColors.WindowText;
            this.browse1.ForeColor_ligne2 = SystemColors.WindowText;
            this.browse1.GuidBrowse = "{5F6E7C13-2BAD-49AF-8511-7A1FF960837A}";
            this.browse1.LinkedTabForms = (AvForm.FormFlottante.ConteneurTabForm) null;
            ((Control) this.browse1).Location = new Point(5, 89);
            this.browse1.Metro = false;
            ((Control) this.browse1).Name = "browse1";
            this.browse1.SelectNiveauTree = 0;
            ((Control) this.browse1).Size = new Size(791, 482);
            this.browse1.SqlAddTable = "membre as m LEFT JOIN familleclient as fc USING(no_familleclient) LEFT JOIN adresses as a USING(no_adresses) LEFT JOIN pays as p USING(no_pays)";
            this.browse1.SqlChampDeReference = "m.no_membre";
            this.browse1.SQLLien = "";
            this.browse1.SupportLocalization = false;
            ((Control) this.browse1).TabIndex = 1;
            this.browse1.TailleHeader = 20;
            this.browse1.Tailleligne = 18;
            this.browse1.TailleSupHeader = 20;
            ((Control) this.browse1).Text = "browse1";
            this.vToolTip.SetToolTip((Control) this.browse1, "");
            this.browse1.TreeColumn = (Listes.BColumnHeader) null;
            this.browse1.TypeFormSaisie = "";
            this.browse1.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browse1_SelectedIndexChanged);
            this.bIdent.AutoGt = true;
            this.bIdent.ChampSQL = "m.ident";
            this.bIdent.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bIdent.ColForeColor = Color.Black;
            this.bIdent.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bIdent.ForeColor = SystemColors.ControlText;
            this.bIdent.FormatChamp = RepCommon.ColumnCasing.UpperCase;
            this.bIdent.IconPackImg = (string) null;
            this.bIdent.ListView = this.browse1;
            this.bIdent.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bIdent.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bIdent.Text = "Identifiant";
            this.bIdent.Width = 60;
            this.bNom.AutoGt = true;
            this.bNom.ChampSQL = "m.nom";
            this.bNom.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bNom.ColForeColor = Color.Black;
            this.bNom.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bNom.ForeColor = SystemColors.ControlText;
            this.bNom.FormatChamp = RepCommon.ColumnCasing.UpperCase;
            this.bNom.IconPackImg = (string) null;
            this.bNom.ListView = this.browse1;
            this.bNom.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bNom.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bNom.Text = "Nom";
            this.bNom.Width = 90;
            this.bPrenom.AutoGt = true;
            this.bPrenom.ChampSQL = "m.prenom";
            this.bPrenom.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bPrenom.ColForeColor = Color.Black;
            this.bPrenom.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bPrenom.ForeColor = SystemColors.ControlText;
            this.bPrenom.FormatChamp = RepCommon.ColumnCasing.FirstUpper;
            this.bPrenom.IconPackImg = (string) null;
            this.bPrenom.ListView = this.browse1;
            this.bPrenom.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bPrenom.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bPrenom.Text = "Prénom";
            this.bPrenom.Width = 90;
            this.bMail.AutoGt = true;
            this.bMail.ChampSQL = "m.mail";
            this.bMail.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bMail.ColForeColor = Color.Black;
            this.bMail.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bMail.ForeColor = SystemColors.ControlText;
            this.bMail.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.bMail.IconPackImg = (string) null;
            this.bMail.ListView = this.browse1;
            this.bMail.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bMail.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bMail.Text = "E-mail";
            this.bMail.Width = 220;
            this.btelPortable.AutoGt = true;
            this.btelPortable.ChampSQL = "m.tel1";
            this.btelPortable.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.btelPortable.ColForeColor = Color.Black;
            this.btelPortable.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.btelPortable.ForeColor = SystemColors.ControlText;
            this.btelPortable.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.btelPortable.IconPackImg = (string) null;
            this.btelPortable.ListView = this.browse1;
            this.btelPortable.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.btelPortable.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.btelPortable.Text = "Portable";
            this.btelPortable.Width = 90;
            this.btelFix.AutoGt = true;
            this.btelFix.ChampSQL = "m.tel2";
            this.btelFix.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.btelFix.ColForeColor = Color.Black;
            this.btelFix.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.btelFix.ForeColor = SystemColors.ControlText;
            this.btelFix.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.btelFix.IconPackImg = (string) null;
            this.btelFix.ListView = this.browse1;
            this.btelFix.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.btelFix.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.btelFix.Text = "Fixe";
            this.btelFix.Width = 90;
            this.bJour.AutoGt = true;
            this.bJour.ChampSQL = "m.jj1";
            this.bJour.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bJour.ColForeColor = Color.Black;
            this.bJour.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bJour.ForeColor = SystemColors.ControlText;
            this.bJour.FormatChamp = RepCommon.ColumnCasing.NumberOnly;
            this.bJour.IconPackImg = (string) null;
            this.bJour.ListView = this.browse1;
            this.bJour.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bJour.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bJour.Text = "Jour";
            this.bJour.Width = 40;
            this.bMois.AutoGt = true;
            this.bMois.ChampSQL = "m.mm1";
            this.bMois.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bMois.ColForeColor = Color.Black;
            this.bMois.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bMois.ForeColor = SystemColors.ControlText;
            this.bMois.FormatChamp = RepCommon.ColumnCasing.FormatNumber;
            this.bMois.IconPackImg = (string) null;
            this.bMois.ListView = this.browse1;
            this.bMois.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bMois.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bMois.Text = "Mois";
            this.bMois.Width = 40;
            this.bAnnee.AutoGt = true;
            this.bAnnee.ChampSQL = "m.aa1";
            this.bAnnee.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAnnee.ColForeColor = Color.Black;
            this.bAnnee.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAnnee.ForeColor = SystemColors.ControlText;
            this.bAnnee.FormatChamp = RepCommon.ColumnCasing.FormatNumber;
            this.bAnnee.IconPackImg = (string) null;
            this.bAnnee.ListView = this.browse1;
            this.bAnnee.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bAnnee.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAnnee.Text = "Année";
            this.bAnnee.Width = 50;
            this.bCodePostal.AutoGt = true;
            this.bCodePostal.ChampSQL = "a.code_postal";
            this.bCodePostal.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bCodePostal.ColForeColor = Color.Black;
            this.bCodePostal.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bCodePostal.ForeColor = SystemColors.ControlText;
            this.bCodePostal.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.bCodePostal.IconPackImg = (string) null;
            this.bCodePostal.ListView = this.browse1;
            this.bCodePostal.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bCodePostal.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bCodePostal.Text = "Code Postal";
            this.bCodePostal.Width = 50;
            this.bVille.AutoGt = true;
            this.bVille.ChampSQL = "a.ville";
            this.bVille.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bVille.ColForeColor = Color.Black;
            this.bVille.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bVille.ForeColor = SystemColors.ControlText;
            this.bVille.FormatChamp = RepCommon.ColumnCasing.FirstUpper;
            this.bVille.IconPackImg = (string) null;
            this.bVille.ListView = this.browse1;
            this.bVille.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bVille.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bVille.Text = "Ville";
            this.bVille.Width = 90;
            this.bAdresse1.AutoGt = true;
            this.bAdresse1.ChampSQL = "a.adresse1";
            this.bAdresse1.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse1.ColForeColor = Color.Black;
            this.bAdresse1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse1.ForeColor = SystemColors.ControlText;
            this.bAdresse1.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.bAdresse1.IconPackImg = (string) null;
            this.bAdresse1.ListView = this.browse1;
            this.bAdresse1.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bAdresse1.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse1.Text = "Adresse 1";
            this.bAdresse1.Width = 90;
            this.bAdresse2.AutoGt = true;
            this.bAdresse2.ChampSQL = "a.adresse2";
            this.bAdresse2.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse2.ColForeColor = Color.Black;
            this.bAdresse2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse2.ForeColor = SystemColors.ControlText;
            this.bAdresse2.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.bAdresse2.IconPackImg = (string) null;
            this.bAdresse2.ListView = this.browse1;
            this.bAdresse2.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bAdresse2.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse2.Text = "Adresse 2";
            this.bAdresse2.Width = 90;
            this.bAdresse3.AutoGt = true;
            this.bAdresse3.ChampSQL = "a.adresse3";
            this.bAdresse3.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse3.ColForeColor = Color.Black;
            this.bAdresse3.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse3.ForeColor = SystemColors.ControlText;
            this.bAdresse3.FormatChamp = RepCommon.ColumnCasing.LowerCase;
            this.bAdresse3.IconPackImg = (string) null;
            this.bAdresse3.ListView = this.browse1;
            this.bAdresse3.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bAdresse3.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bAdresse3.Text = "Adresse 3";
            this.bAdresse3.Width = 90;
            this.bPays.AutoGt = true;
            this.bPays.ChampSQL = "p.pays";
            this.bPays.ColFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bPays.ColForeColor = Color.Black;
            this.bPays.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bPays.ForeColor = SystemColors.ControlText;
            this.bPays.FormatChamp = RepCommon.ColumnCasing.FirstUpper;
            this.bPays.IconPackImg = (string) null;
            this.bPays.ListView = this.browse1;
            this.bPays.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bPays.SFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
            this.bPays.Text = "Pays";
            this.bPays.Width = 90;
            ((Control) this.vLabel1).Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ((Control) this.vLabel1).Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, (byte) 0);
            ((Control) this.vLabel1).Location = new Point(5, 16);
            ((Control) this.vLabel1).Name = "vLabel1";
            ((Control) this.vLabel1).Size = new Size(791, 70);
            ((Control) this.vLabel1).TabIndex = 0;
            ((Control) this.vLabel1).Text = componentResourceManager.GetString("vLabel1.Text");
            this.vToolTip.SetToolTip((Control) this.vLabel1, "");
            ((Control) this.vReprendre).Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.vReprendre.IconSize = 32;
            this.vReprendre.ImageFromIconPack = (string) null;
            ((Control) this.vReprendre).Location = new Point(518, 577);
            this.vReprendre.MultiLineLabel = true;
            ((Control) this.vReprendre).Name = "vReprendre";
            ((Control) this.vReprendre).Size = new Size(232, 23);
            ((Control) this.vReprendre).TabIndex = 2;
            ((Control) this.vReprendre).Text = "Reprendre la saisie du client";
            this.vToolTip.SetToolTip((Control) this.vReprendre, "");
            this.vReprendre.UseVisualStyleBackColor = true;
            ((Control) this.vReprendre).Click += new EventHandler(this.vReprendre_Click);
            this.AcceptButton = (IButtonControl) this.vButtonModifier;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = (IButtonControl) this.vButtonCreer;
            this.ClientSize = new Size(801, 605);
            this.Controls.Add((Control) this.vReprendre);
            this.Controls.Add((Control) this.vLabel1);
            this.Controls.Add((Control) this.browse1);
            this.Controls.Add((Control) this.vButtonCreer);
            this.Controls.Add((Control) this.vButtonModifier);
            this.Name = nameof (SelectionClient);
            this.Text = "Sélection d'un client";
            this.vToolTip.SetToolTip((Control) this, "");
            this.ResumeLayout(false);
        }
    }
}
