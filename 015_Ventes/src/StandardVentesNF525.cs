/*
 * Drives the point-of-sale window: it exposes its controls and typed values to an OVentesNF525
 * controller, and it turns toolbar clicks into function-key codes passed to that controller's
 * ActionKey. SetOVentes must run before most handlers fire, because they dereference _OVentes
 * without a check. ChangementDePhase reshapes the toolbar for each sale phase. An embedded browser
 * shows HTML info whose links use custom prefixes; Navigating cancels those links and calls the
 * controller instead. InfoHtml and DocumentCompleted share _Top, _Left and _Restaution so the
 * scroll position survives a content swap. Ticket type and panel visibility are stored as WOption
 * XML in the user's comfort parameters on the form's save and load events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using AvControl;
using AvForm;
using AvSaisie;
using AvSaisie.Lieur;
using GestionVte.Tactile;
using ImpressionDirect;
using LienSGBDM.UIs;
using Listes;
using LoadResources;
using quaveZa;
using piu_ClientApi;
using torbeZo;
using norteRo.Metier;
using static piu_Ventes.MetierDebit;
using ProtConcert;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using VegaControl;
using Listes.SchemaList;

namespace Ventes
{
    public class StandardVentesNF525 : VForm, IVentesNF525
    {
        /// <summary>
        /// Snapshot of the display preferences saved with the window; the field initialisers are
        /// the defaults used when nothing is stored (ticket index 1, photo and client info shown).
        /// </summary>
        public class WOption :SerializableXml<WOption>
        {
            public int TicketInt = 1;
            public bool Photo = true;
            public bool InfoClient = true;
        }

        /// <summary>
        /// Binder built in the constructor over vList, the sale-line list.
        /// </summary>
        private LieurFicheDetvte _LieurFiche;

        private OVentesNF525 _OVentes;

        /// <summary>
        /// _Top and _Left hold the browser scroll offsets captured by InfoHtml just before the
        /// document is replaced.
        /// </summary>
        private int _Top;

        private int _Left;

        /// <summary>
        /// Set by InfoHtml when new content is loaded, and consumed and cleared by
        /// vWebInfo_DocumentCompleted, so offsets are reapplied once per load.
        /// </summary>
        private bool _Restaution;

        private IContainer components;
        private VLabel vLMontant;
        private BDetailVente vList;
        private VLabel vLabel1;
        private VLabel vLabel2;
        private FileSchema SchemaLigVte;
        private FileSchema SchemaDetVte;
        private VTextBox vRecherche;
        private VSplitContainer vSplitVente;
        private BReglementVente vListReg;
        private VPanel vPSaisieReg;
        private VSplitContainer vSplitTactileBas;
        private VSplitContainer vSplitContainerReg;
        private VLabel vLabel3;
        private VGroupBox vGroupBox1;
        private VGroupBox vGroupBox2;
        private VToolStripContainer vToolStripVente;
        private VToolStrip vToolStrip;
        private VToolStripButton tCreationClient;
        private VToolStripButton tModificationClient;
        private VToolStripButton tClient;
        private VToolStripButton tArticle;
        private VToolStripButton tReg;
        private VToolStripButton tTicket;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private VWebBrowser vWebInfo;
        private VPanel vPanelinfos;
        private ToolStripSeparator toolStripSeparator3;
        private ControlCode vNDebit;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton tClaviers;
        private VSplitContainer vSplitTactileDroite;
        private ControleTactile vTactileBas;
        private ControleTactile vTactileDroite;
        private ToolStripButton tFinjournee;
        private ToolStripSeparator toolStripSeparator5;
        private VContextMenuStrip vContextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private VToolStripButton tDebitAttente;
        private ToolStripSeparator toolStripSeparator6;
        private VButton vRechercheDebit;
        private ToolStripButton tannulationdebit;
        private VSplitContainer vSplitContainer1;
        private SqlPhotosCollection.Diaporama Diaporama1;
        private SchemaTextBox vNote;
        private VLabel vLabel4;
        private VCheckBox vCheckBox1;
        private VToolStripButton tReservation;
        private VToolStripButton tRemiseBanque;
        private VToolStripButton tAnalyse;
        private ToolStripComboBox ttypeTicket;
        private ToolStripSeparator toolStripSeparator7;
        private VToolStripButton tSousTotal;
        private System.Windows.Forms.Timer timer1;
        private AvTextBox.AvRechFile vCaissier;
        private ToolStripSplitButton tParametre;
        private ToolStripMenuItem afficherPhotoToolStripMenuItem;
        private ToolStripMenuItem cacherPhotoToolStripMenuItem;
        private ToolStripMenuItem afficherInformationsClientsToolStripMenuItem;
        private ToolStripMenuItem cacherInformationsClientsToolStripMenuItem;
        private ToolStripButton tClose;

        private class LieurFicheDetvte : MetierDatarFiche<piu_Ventes.MetierDebit.DetVte>
        {
            /// <summary>
            /// Reads the value from _Retour().GetNoCritMod() and passes its string form through
            /// _Control; a null value yields an empty string instead.
            /// </summary>
            public override string _No_Critmod
            {
                get
                {
                    object noCritMod = _Retour().GetNoCritMod();
                    if(noCritMod != null)
                    {
                        return _Control(noCritMod.ToString());
                    }

                    return "";
                }
            }

            public LieurFicheDetvte(ListeAvecBouton Liste) : base(Liste)
            {
            }
        }

        /// <summary>
        /// Raised for every command key before base processing; a subscriber that sets Traiter on
        /// the args consumes the key, and ProcessCmdKey then returns true.
        /// </summary>
        public event EventHandler<EventArgProcessCmdKey> EventProcessCmdKey; 

        public VTextBox ControlNote => vNote;

        public Control RechercheParListeDebit => vRechercheDebit;

        public VTextBox ControlRecherche => vRecherche;

        /// <summary>
        /// Control saisie du caissier
        /// </summary>
        public AvTextBox.AvAbstractRecherche ControlCaissier => vCaissier;

        public ControlCode ControlNDebit => vNDebit;

        public BDetailVente ListDetvte => vList;

        public BReglementVente ListReglement => vListReg;

        public ControleTactile TactileBas => vTactileBas;

        public ControleTactile TactileDroite => vTactileDroite;

        public SplitContainer SplitContainerDroite => vSplitTactileDroite;

        public SplitContainer SplitContainerBas => vSplitTactileBas;

        public SqlPhotosCollection.Diaporama Diaporama => Diaporama1;

        public string Note
        {
            get => vNote.Text;
            set => vNote.Text = value;
        }

        public string ValeurRecherche
        {
            get => vRecherche.Text.Trim();
            set => vRecherche.Text = value;
        }

        /// <summary>
        /// The setter does nothing in design mode, and otherwise fixes the cashier choice with an
        /// empty second argument.
        /// </summary>
        public string ValeurCaissier
        {
            get => vCaissier.Choix;
            set 
            {
                if (! Parametre.Params.DesignMode)
                    vCaissier.FixeValeur(value, "");
            }
        }

        public long ValeurNDebit
        {
            get => vNDebit.Value;
            set => vNDebit.Value = value;
        }

        /// <summary>
        /// Write-only. For non-empty HTML, the current scroll offsets are saved when a body exists
        /// (otherwise the browser is refreshed), and the restore flag is armed. An empty string
        /// replaces the document without arming a restore, so the next load keeps the top-left
        /// position.
        /// </summary>
        public string InfoHtml
        {
            set
            {
                if (vWebInfo != null && !vWebInfo.IsDisposed)
                {
                    if (value != "")
                    {
                        if (vWebInfo.Document != null && vWebInfo.Document.Body != null)
                        {
                            _Top = vWebInfo.Document.Body.ScrollTop;
                            _Left = vWebInfo.Document.Body.ScrollLeft;
                        }
                        else
                        {
                            vWebInfo.Refresh();
                        }

                        _Restaution = true;
                    }

                    vWebInfo.DocumentText = value;
                }
            }
        }

        /// <summary>
        /// Text containing "rendu" in any case, for example "Rendu 12.50 €", gets a 16.25 pt font
        /// without ellipsis so the longer text shows in full. Any other value, such as "100.00 €",
        /// gets 33.25 pt with ellipsis.
        /// </summary>
        public string TotalDebit
        {
            set
            {
                if (value.ToLower().IndexOf("rendu") >= 0)
                {
                    vLMontant.Font = new Font(vLMontant.Font.FontFamily, 16.25f, FontStyle.Regular);
                    vLMontant.AutoEllipsis = false;
                }
                else
                {
                    vLMontant.Font = new Font(vLMontant.Font.FontFamily, 33.25f, FontStyle.Regular);
                    vLMontant.AutoEllipsis = true;
                }

                vLMontant.Text = value;
            }
        }

        public VForm GetForm()
        {
            return this;
        }

        /// <summary>
        /// Stores the controller and mirrors the ValiderLeCodeDebit option into the checkbox. If
        /// this changes Checked, vCheckBox1_CheckedChanged fires and writes the same value back to
        /// the option.
        /// </summary>
        public void SetOVentes(OVentesNF525 OVentes)
        {
            _OVentes = OVentes;
            vCheckBox1.Checked = ParamVente.OptionVente.ValiderLeCodeDebit;
        }

        public StandardVentesNF525()
        {
            // Must come first, because the buttons whose images are replaced below are created
            // there; the pack images override the ones loaded from resources.
            InitializeComponent();
            tReg.Image = LoadPack.Images("paramParite32");
            tCreationClient.Image = LoadPack.Images("ProfilCaisse32");
            tModificationClient.Image = LoadPack.Images("paramSaisie32");
            tClient.Image = LoadPack.Images("ProfilConsultation32");
            tArticle.Image = LoadPack.Images("commande32");
            tTicket.Image = LoadPack.Images("facture_32");
            tDebitAttente.Image = LoadPack.Images("paramCommunication32");
            tannulationdebit.Image = LoadPack.Images("delete32");
            tFinjournee.Image = LoadPack.Images("EditionDossier32");
            tRemiseBanque.Image = LoadPack.Images("paramModReg32");
            tClaviers.Image = LoadPack.Images("paramClaviers32");
            tReservation.Image = LoadPack.Images("planachat32");
            tAnalyse.Image = LoadPack.Images("stats32");
            tSousTotal.Image = LoadPack.Images("listeventes32");

            _LieurFiche = new LieurFicheDetvte(vList);

            // Registers the form with the task and mailer message-bubble hosts after the controls
            // exist.
            EnterTab = true;
            ITask.InsertMessageBubble(this);
            IMailer.IMailerPlugin.InsertMessageBubble(this);

            // Replaces the designer tooltip with a translated text that also describes the
            // negative-stock count that timer1_Tick reports on this button.
            tArticle.ToolTipText = LoadPack
                    .Translate("Recherche Article - F7\nNombre de déclinaisons/tailles avec un stock négatif pour le magasin du réplicateur");
        }

        /// <summary>
        /// Valeur du ticket désiré
        /// </summary>
        public int Ticket
        {
            // The selected index of the ticket-type combo, -1 when nothing is selected. As with
            // any ComboBox, setting a value below -1 or at or above the item count (five items)
            // throws ArgumentOutOfRangeException.
            get => ttypeTicket.SelectedIndex;
            set => ttypeTicket.SelectedIndex = value;
        }

        /// <summary>
        /// Titre de la fenétre
        /// </summary>
        public string Titre
        {
            set => Text = value;
        }

        /// <summary>
        /// Quand on commence un nouveau débit (appelé juste après avoir initialisé MaxNDebit)
        /// </summary>
        public void InitNewDebit(long MaxNDebit)
        {
            // In design mode there is no controller, so the method leaves at once. Otherwise it
            // shows the controller's total for the new debit and clears the cashier field.
            if (Parametre.Params.DesignMode)
                return;
            TotalDebit = _OVentes.StringTotal();
            vCaissier.FixeValeur("", "");
        }

        /// <summary>
        /// Selectionner tout dans le texte de recherche articles ...
        /// </summary>
        public void SelectAllRecherche()
        {
            vRecherche.SelectAll();
        }

        private void vCaissier_ApresSelectionParBouton(object source, BrowseEventDataArgs e)
        {
            // The selected field is converted with Convert.ToInt64, so a non-numeric selection
            // throws FormatException before the sale is started.
            _OVentes.DebutDeLaVente(Convert.ToInt64(e.ChampDeSelection.ToString()));
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Gives subscribers the first chance at every key; only unhandled keys reach the base
            // form's processing.
            EventArgProcessCmdKey args = new EventArgProcessCmdKey(keyData);

            if (EventProcessCmdKey != null)
            {
                EventProcessCmdKey(this, args);
            }

            if (args.Traiter)
                return true;

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Each toolbar button sends the same key code as its keyboard shortcut, so a click and a
        /// key press go through the one ActionKey path; here Recherche Règlement is F2.
        /// </summary>
        private void tReg_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F2);
        }

        private void tCreationClient_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F3);
        }

        private void tModificationClient_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F4);
        }

        private void tClient_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F6);
        }

        private void tArticle_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F7);
        }

        private void tTicket_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F8);
        }

        private void tDebitAttente_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F9);
        }

        private void tannulationdebit_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F11);
        }

        private void tFinjournee_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F12);
        }

        private void tClaviers_Click(object sender, EventArgs e)
        {
            _OVentes.OpenClavierTactile();
        }

        private void tRemiseBanque_Click(object sender, EventArgs e)
        {
            // Modifier keys are combined into the code with the function key, so Ctrl+F12 reaches
            // ActionKey as a single Keys value.
            _OVentes.ActionKey(Keys.F12 | Keys.Control);
        }

        private void tReservation_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F5);
        }

        private void tAnalyse_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F8 | Keys.Control);
        }

        private void tSousTotal_Click(object sender, EventArgs e)
        {
            _OVentes.ActionKey(Keys.F9 | Keys.Control);
        }

        /// <summary>
        /// CodeCassier disables the whole toolbar and the note but leaves item visibility as the
        /// previous phase set it. EnAttente shows ticket, day-end and bank items and hides the sale
        /// items. Vente does the reverse. Any other phase value changes nothing.
        /// </summary>
        public void ChangementDePhase(PhaseDeVente PhaseDeVente)
        {
            switch (PhaseDeVente)
            {
                case Ventes.PhaseDeVente.CodeCassier:
                    vToolStrip.Enabled = false;
                    vNote.Enabled = false;
                    break;
                case Ventes.PhaseDeVente.EnAttente:
                    tSousTotal.Visible = false;
                    vToolStrip.Enabled = true;
                    tTicket.Visible = true;
                    tFinjournee.Visible = true;
                    tRemiseBanque.Visible = true;
                    toolStripSeparator4.Visible = true;
                    toolStripSeparator5.Visible = true;
                    toolStripSeparator6.Visible = true;
                    tModificationClient.Visible = false;
                    tCreationClient.Visible = false;
                    tReg.Visible = false;
                    toolStripSeparator3.Visible = false;
                    tDebitAttente.Visible = false;
                    tannulationdebit.Visible = false;
                    vNote.Enabled = false;
                    tReservation.Visible = false;
                    break;
                case Ventes.PhaseDeVente.Vente:
                    tSousTotal.Visible = true;
                    tReservation.Visible = true;
                    vToolStrip.Enabled = true;
                    tTicket.Visible = false;
                    tFinjournee.Visible = false;
                    tRemiseBanque.Visible = false;
                    toolStripSeparator4.Visible = true;
                    toolStripSeparator5.Visible = true;
                    toolStripSeparator6.Visible = false;
                    tModificationClient.Visible = true;
                    tDebitAttente.Visible = true;
                    tannulationdebit.Visible = true;
                    // Client modification is enabled only when a debit exists and IsMembre reports
                    // true; in every other case the button is visible but disabled.
                    if (_OVentes._MetierDebit != null && _OVentes._MetierDebit.IsMembre())
                        tModificationClient.Enabled = true;
                    else
                        tModificationClient.Enabled = false;
                    tCreationClient.Visible = true;
                    tReg.Visible = true;
                    toolStripSeparator3.Visible = true;
                    vNote.Enabled = true;
                    break;
            }
        }
        /// <summary>
        /// Skipped in design mode. After the base update, the line list is regenerated on the
        /// calling thread, and the info HTML is rebuilt only once a controller is attached.
        /// </summary>
        public override void UpdateIU(UserConfort UserConfort)
        {
            if (Parametre.Params.DesignMode)
                return;

            base.UpdateIU(UserConfort);
            ListDetvte.GeneListeNonThread();
            if (_OVentes != null)
                _OVentes.InformationHtml();
        }

        private void StandardVentes_AvantSauvegardXml(object sender, EventArgs e)
        {
            // Captures the current ticket index and panel flags, and stores them as XML under this
            // window's save name with the key "WOption".
            WOption opt = new WOption();
            opt.TicketInt = Ticket;
            opt.Photo = Photo;
            opt.InfoClient = InfoClient;
            Parametre.CurrentUser.ConfortParams.SetParam(NomDeSauveGarde, "WOption",opt.ToXml());
        }

        private void StandardVentes_ApresLectureXml(object sender, EventArgs e)
        {
            // The XML of a fresh WOption is the fallback when nothing is stored, and a null load
            // result falls back to defaults as well.
            WOption opt = SerializableXml<WOption>.LoadFromXML((string)Parametre.CurrentUser.ConfortParams.GetParam(NomDeSauveGarde, "WOption", new WOption().ToXml()));
            if(opt == null)
                opt = new WOption();
            Ticket = opt.TicketInt;
            Photo = opt.Photo; 
            InfoClient = opt.InfoClient;

            // Applies the flags through the same menu handlers the user clicks, so panel collapse
            // state and properties stay in agreement. The photo branch calls the controller, so
            // _OVentes must already be set when this event runs.
            if (Photo)
                afficherPhotoToolStripMenuItem_Click(sender, EventArgs.Empty); 
            else
                cacherPhotoToolStripMenuItem_Click(sender, EventArgs.Empty);

            if (InfoClient)
                afficherInformationsClientsToolStripMenuItem_Click(sender, EventArgs.Empty);
            else
                cacherInformationsClientsToolStripMenuItem_Click(sender, EventArgs.Empty);

        }

        private void vWebInfo_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Offsets are reapplied only when a load was armed by InfoHtml and the body is
            // available.
            if (vWebInfo != null && !vWebInfo.IsDisposed && vWebInfo.Document != null && vWebInfo.Document.Body != null && _Restaution)
            {
                vWebInfo.Document.Body.ScrollTop = _Top;
                vWebInfo.Document.Body.ScrollLeft = _Left;
            }

            // Cleared even when nothing could be restored, so a later unrelated load never jumps
            // to stale offsets.
            _Restaution = false;
        }

        private void vCheckBox1_CheckedChanged(object sender, EventArgs e)
        {
            // Writes straight to the shared sale option; per its tooltip, this window does not
            // persist the value itself.
            ParamVente.OptionVente.ValiderLeCodeDebit = vCheckBox1.Checked;
        }

        private void vWebInfo_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // The decoded URL is split on every colon, and the first part picks the action. For
            // example, "ticket:123" gives ["ticket","123"] and calls Add("123", browser). Only the
            // text up to the next colon reaches Add or AddReCharge.
            string[] info = HttpUtility.UrlDecode(e.Url.AbsoluteUri).Split(new char[] { ':' });

            // Gift data is JSON that may contain colons, so it is re-split with a limit of 2 to
            // keep everything after the first colon. The link is cancelled even when no debit
            // exists, in which case nothing is added.
            if (info.Length > 1 && info[0] == "codecadeaux")
            {
                if (_OVentes._MetierDebit != null)
                    _OVentes.AddCadeaux(SerializableJSON<torbeZo.MetierCarteClient.InfoCadeaux>.LoadFromJSON(HttpUtility.UrlDecode(e.Url.AbsoluteUri).Split(new char[] { ':' }, 2)[1]));
                e.Cancel = true;
            }
            else if (info.Length > 1 && info[0] == "ticket")
            {
                _OVentes.Add(info[1], (Control)sender);
                e.Cancel = true;
            }
            else if (info.Length > 1 && info[0] == "code")
            {
                _OVentes.Add(info[1], (Control)sender);
                e.Cancel = true;
            }
            else if (info.Length > 1 && info[0] == "rpp")
            {
                _OVentes.AddReCharge(info[1]);
                e.Cancel = true;
            }
            else if (info.Length > 0 && info[0] == "rfdesactive")
            {
                _OVentes.RFDesactive();
                e.Cancel = true;
            }
            else if (info.Length > 0 && info[0] == "rfactive")
            {
                _OVentes.RFActive();
                e.Cancel = true;
            }
            else if (info.Length > 0 && info[0] == "mailactive")
            {
                _OVentes.ModificationEMail();
                e.Cancel = true;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // The count runs only while the form is visible and enabled, and any exception is
                // swallowed so the timer keeps running.
                if (Visible && Enabled)
                    INegatifPlugin.CountNegatif(FindForm(),tArticle);
            }
            catch
            {
            }

            // The designer sets no interval, so the first tick comes at the Timer default of 100
            // ms; every later tick comes at 300000 ms, which is five minutes.
            timer1.Interval = 300000;
        }

        private void StandardVentesNF525_Shown(object sender, EventArgs e)
        {
            // When the user parameter is true, the RFS column is shown, made editable and widened
            // to at least 120 pixels.
            if(Parametre.CurrentUser.Params.GetBool("ParamsRFSInconnue"))
            {
                ListDetvte.RFS.Montrer();
                ListDetvte.RFS.NonVisible = false;
                ListDetvte.RFS.ColonneEdit = true;
                if (ListDetvte.RFS.Width < 120)
                    ListDetvte.RFS.Width = 120;
            }
        }

        #region Multimedia
        /// <summary>
        /// These flags mirror the collapse state of the photo panel and the client-info panel; the
        /// four menu handlers below keep them in sync, and the save event persists them.
        /// </summary>
        public bool Photo { get; set; }  = true;

        public bool InfoClient { get; set; } = true;

        private void afficherPhotoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Loads the photos through the controller before expanding the panel, then returns
            // focus to the search box so scanning can continue.
            _OVentes.LecturePhoto();
            vSplitContainer1.Panel2Collapsed = false;
            vRecherche.Focus();
            Photo = true;
        }

        private void cacherPhotoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            vSplitContainer1.Panel2Collapsed = true;
            Photo = false;
        }

        private void afficherInformationsClientsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            vSplitContainerReg.Panel2Collapsed = false;
            InfoClient = true;
        }

        private void cacherInformationsClientsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            vSplitContainerReg.Panel2Collapsed = true;
            InfoClient = false;
        }
        #endregion

        /// <summary>
        /// Explicit interface member exposing the form's disposed state to callers that hold only
        /// IVentesNF525.
        /// </summary>
        bool IVentesNF525.IsDisposed => IsDisposed;

        private void tClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases components such as the timer and file schemas; the child controls are
            // disposed by the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. A tool-strip container holds the toolbar above vSplitTactileDroite,
        /// whose right touch panel starts collapsed. That holds the header group boxes and
        /// vSplitTactileBas, whose bottom touch panel starts collapsed around vSplitVente.
        /// vSplitVente puts sale lines beside photos on top, and payments with the note beside the
        /// info browser below. It also wires every event handler used by this form.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StandardVentesNF525));
            vLMontant = new VLabel();
            vLabel1 = new VLabel();
            vLabel2 = new VLabel();
            SchemaLigVte = new FileSchema(components);
            SchemaDetVte = new FileSchema(components);
            vRecherche = new VTextBox();
            vSplitVente = new VSplitContainer();
            vSplitContainer1 = new VSplitContainer();
            vList = new BDetailVente();
            Diaporama1 = new SqlPhotosCollection.Diaporama();
            vSplitContainerReg = new VSplitContainer();
            vPSaisieReg = new VPanel();
            vNote = new SchemaTextBox();
            vLabel4 = new VLabel();
            vListReg = new BReglementVente();
            vPanelinfos = new VPanel();
            vWebInfo = new VWebBrowser();
            vSplitTactileBas = new VSplitContainer();
            vTactileBas = new ControleTactile();
            vLabel3 = new VLabel();
            vGroupBox1 = new VGroupBox();
            vGroupBox2 = new VGroupBox();
            vCaissier = new AvTextBox.AvRechFile();
            vRechercheDebit = new VButton();
            vNDebit = new ControlCode();
            vCheckBox1 = new VCheckBox();
            vToolStripVente = new VToolStripContainer();
            vSplitTactileDroite = new VSplitContainer();
            vTactileDroite = new ControleTactile();
            vToolStrip = new VToolStrip();
            tReg = new VToolStripButton();
            toolStripSeparator3 = new ToolStripSeparator();
            tCreationClient = new VToolStripButton();
            tModificationClient = new VToolStripButton();
            tClient = new VToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            tArticle = new VToolStripButton();
            tReservation = new VToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            tTicket = new VToolStripButton();
            tAnalyse = new VToolStripButton();
            toolStripSeparator4 = new ToolStripSeparator();
            tDebitAttente = new VToolStripButton();
            tannulationdebit = new ToolStripButton();
            tSousTotal = new VToolStripButton();
            toolStripSeparator5 = new ToolStripSeparator();
            tFinjournee = new ToolStripButton();
            tRemiseBanque = new VToolStripButton();
            toolStripSeparator6 = new ToolStripSeparator();
            tClaviers = new ToolStripButton();
            tParametre = new ToolStripSplitButton();
            afficherPhotoToolStripMenuItem = new ToolStripMenuItem();
            cacherPhotoToolStripMenuItem = new ToolStripMenuItem();
            afficherInformationsClientsToolStripMenuItem = new ToolStripMenuItem();
            cacherInformationsClientsToolStripMenuItem = new ToolStripMenuItem();
            tClose = new ToolStripButton();
            toolStripSeparator7 = new ToolStripSeparator();
            ttypeTicket = new ToolStripComboBox();
            vContextMenuStrip1 = new VContextMenuStrip();
            toolStripMenuItem1 = new ToolStripMenuItem();
            timer1 = new System.Windows.Forms.Timer(components);
            ((ISupportInitialize)(vSplitVente)).BeginInit();
            vSplitVente.Panel1.SuspendLayout();
            vSplitVente.Panel2.SuspendLayout();
            vSplitVente.SuspendLayout();
            ((ISupportInitialize)(vSplitContainer1)).BeginInit();
            vSplitContainer1.Panel1.SuspendLayout();
            vSplitContainer1.Panel2.SuspendLayout();
            vSplitContainer1.SuspendLayout();
            ((ISupportInitialize)(vSplitContainerReg)).BeginInit();
            vSplitContainerReg.Panel1.SuspendLayout();
            vSplitContainerReg.Panel2.SuspendLayout();
            vSplitContainerReg.SuspendLayout();
            vPSaisieReg.SuspendLayout();
            vPanelinfos.SuspendLayout();
            ((ISupportInitialize)(vSplitTactileBas)).BeginInit();
            vSplitTactileBas.Panel1.SuspendLayout();
            vSplitTactileBas.Panel2.SuspendLayout();
            vSplitTactileBas.SuspendLayout();
            vGroupBox1.SuspendLayout();
            vGroupBox2.SuspendLayout();
            vToolStripVente.ContentPanel.SuspendLayout();
            vToolStripVente.TopToolStripPanel.SuspendLayout();
            vToolStripVente.SuspendLayout();
            ((ISupportInitialize)(vSplitTactileDroite)).BeginInit();
            vSplitTactileDroite.Panel1.SuspendLayout();
            vSplitTactileDroite.Panel2.SuspendLayout();
            vSplitTactileDroite.SuspendLayout();
            vToolStrip.SuspendLayout();
            vContextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // vToolTip
            // 
            vToolTip.AutoPopDelay = 4800;
            // 
            // vLMontant
            // 
            vLMontant.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            vLMontant.AutoEllipsis = true;
            vLMontant.BackColor = Color.Transparent;
            vLMontant.Font = new Font("Segoe UI Historic", 33.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            vLMontant.ForeColor = SystemColors.WindowText;
            vLMontant.Location = new Point(1, 6);
            vLMontant.Name = "vLMontant";
            vLMontant.Size = new Size(266, 59);
            vLMontant.TabIndex = 0;
            vLMontant.Text = "100.00 €";
            vLMontant.TextAlign = ContentAlignment.MiddleRight;
            vToolTip.SetToolTip(vLMontant, "Montant de la transaction");
            // 
            // vLabel1
            // 
            vLabel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            vLabel1.BackColor = SystemColors.Control;
            vLabel1.ForeColor = SystemColors.WindowText;
            vLabel1.Location = new Point(6, 14);
            vLabel1.Name = "vLabel1";
            vLabel1.Size = new Size(97, 20);
            vLabel1.TabIndex = 0;
            vLabel1.Text = "N° Dé&bit";
            vLabel1.TextAlign = ContentAlignment.MiddleLeft;
            vToolTip.SetToolTip(vLabel1, "");
            // 
            // vLabel2
            // 
            vLabel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            vLabel2.BackColor = SystemColors.Control;
            vLabel2.ForeColor = SystemColors.WindowText;
            vLabel2.Location = new Point(264, 15);
            vLabel2.Name = "vLabel2";
            vLabel2.Size = new Size(52, 21);
            vLabel2.TabIndex = 4;
            vLabel2.Text = "Ca&issier";
            vLabel2.TextAlign = ContentAlignment.MiddleLeft;
            vToolTip.SetToolTip(vLabel2, "");
            // 
            // SchemaLigVte
            // 
            SchemaLigVte.Table = "LigVte";
            // 
            // SchemaDetVte
            // 
            SchemaDetVte.Table = "DetVte";
            // 
            // vRecherche
            // 
            vRecherche.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            vRecherche.ForceColor = false;
            vRecherche.Location = new Point(135, 43);
            vRecherche.Name = "vRecherche";
            vRecherche.Size = new Size(336, 22);
            vRecherche.SupportTransparency = false;
            vRecherche.TabIndex = 7;
            vRecherche.TextInterieur = "";
            vToolTip.SetToolTip(vRecherche, "Codes des articles vendus, Codes règlements, Cartes de fidélités ou, Nom d'un client ...");
            // 
            // vSplitVente
            // 
            vSplitVente.BackColor = SystemColors.Control;
            vSplitVente.Dock = DockStyle.Fill;
            vSplitVente.Location = new Point(0, 0);
            vSplitVente.Name = "vSplitVente";
            vSplitVente.Orientation = Orientation.Horizontal;
            vSplitVente.Panel1.BackColor = SystemColors.Control;
            vSplitVente.Panel1.Controls.Add(vSplitContainer1);
            vToolTip.SetToolTip(vSplitVente.Panel1, "");
            vSplitVente.Panel2.BackColor = SystemColors.Control;
            vSplitVente.Panel2.Controls.Add(vSplitContainerReg);
            vToolTip.SetToolTip(vSplitVente.Panel2, "");
            vSplitVente.Size = new Size(756, 422);
            vSplitVente.SplitterDistance = 185;
            vSplitVente.TabIndex = 0;
            vSplitVente.TabStop = false;
            vToolTip.SetToolTip(vSplitVente, "");
            // 
            // vSplitContainer1
            // 
            vSplitContainer1.BackColor = SystemColors.Control;
            vSplitContainer1.Dock = DockStyle.Fill;
            vSplitContainer1.Location = new Point(0, 0);
            vSplitContainer1.Name = "vSplitContainer1";
            vSplitContainer1.Panel1.BackColor = SystemColors.Control;
            vSplitContainer1.Panel1.Controls.Add(vList);
            vToolTip.SetToolTip(vSplitContainer1.Panel1, "");
            vSplitContainer1.Panel2.BackColor = SystemColors.Control;
            vSplitContainer1.Panel2.Controls.Add(Diaporama1);
            vToolTip.SetToolTip(vSplitContainer1.Panel2, "");
            vSplitContainer1.Size = new Size(756, 185);
            vSplitContainer1.SplitterDistance = 657;
            vSplitContainer1.TabIndex = 1;
            vSplitContainer1.TabStop = false;
            vToolTip.SetToolTip(vSplitContainer1, "");
            // 
            // vList
            // 
            vList.ActionEnter = false;
            vList.ActiveBoldRecherche = false;
            vList.ActiveLecture = false;
            vList.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
            vList.BackColor_ligne2 = SystemColors.Window;
            vList.BClone = null;
            vList.BCreer = null;
            vList.BModifier = null;
            vList.BSelect = null;
            vList.BSupprimer = null;
            vList.ColorDisable = SystemColors.GrayText;
            vList.ColorFondTotal = SystemColors.Window;
            vList.ColorGrille = Color.LightGray;
            vList.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
            vList.ColorSelectContour = SystemColors.Highlight;
            vList.ColorSelectFond = Color.FromArgb(160, 208, 246);
            vList.ColorTotal = SystemColors.WindowText;
            vList.Dock = DockStyle.Fill;
            vList.FenetrePop = false;
            vList.ForeColor_ligne1 = SystemColors.WindowText;
            vList.ForeColor_ligne2 = SystemColors.WindowText;
            vList.HeaderCliquable = false;
            vList.isRGPD = false;
            vList.LigneTotal = true;
            vList.Location = new Point(0, 0);
            vList.Metro = false;
            vList.MultiSelect = true;
            vList.Name = "vList";
            vList.NomDeSauveGarde = "Detail vente de la fenêtre X";
            vList.SaisieBox = true;
            vList.SelectNiveauTree = 0;
            vList.Size = new Size(657, 185);
            vList.TabIndex = 0;
            vList.TailleHeader = 20;
            vList.Tailleligne = 18;
            vList.TailleSupHeader = 20;
            vToolTip.SetToolTip(vList, "Liste des articles vendus");
            vList.TreeColumn = null;
            vList.TypeFormSaisie = "";
            // 
            // Diaporama1
            // 
            Diaporama1.AllowDrop = true;
            Diaporama1.BackColor = SystemColors.Window;
            Diaporama1.Dock = DockStyle.Fill;
            Diaporama1.Location = new Point(0, 0);
            Diaporama1.Modifiable = SqlPhotosCollection.DiaporamaModifiableState.Modifiable;
            Diaporama1.Name = "Diaporama1";
            Diaporama1.PhotosSizeMax = 0;
            Diaporama1.RepPriorities = RepCommon.Constantes.RepPriorities.Local;
            Diaporama1.Size = new Size(95, 185);
            Diaporama1.SlideTime = 2000;
            Diaporama1.TabIndex = 1;
            Diaporama1.TabStop = false;
            Diaporama1.TitleDiaporamaByDefault = "Diaporama";
            vToolTip.SetToolTip(Diaporama1, "");
            // 
            // vSplitContainerReg
            // 
            vSplitContainerReg.BackColor = SystemColors.Control;
            vSplitContainerReg.Dock = DockStyle.Fill;
            vSplitContainerReg.Location = new Point(0, 0);
            vSplitContainerReg.Name = "vSplitContainerReg";
            vSplitContainerReg.Panel1.BackColor = SystemColors.Control;
            vSplitContainerReg.Panel1.Controls.Add(vPSaisieReg);
            vToolTip.SetToolTip(vSplitContainerReg.Panel1, "");
            vSplitContainerReg.Panel2.BackColor = SystemColors.Control;
            vSplitContainerReg.Panel2.Controls.Add(vPanelinfos);
            vToolTip.SetToolTip(vSplitContainerReg.Panel2, "");
            vSplitContainerReg.Size = new Size(756, 233);
            vSplitContainerReg.SplitterDistance = 400;
            vSplitContainerReg.TabIndex = 0;
            vSplitContainerReg.TabStop = false;
            vToolTip.SetToolTip(vSplitContainerReg, "");
            // 
            // vPSaisieReg
            // 
            vPSaisieReg.AutoScroll = true;
            vPSaisieReg.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            vPSaisieReg.BackColor = SystemColors.Control;
            vPSaisieReg.Controls.Add(vNote);
            vPSaisieReg.Controls.Add(vLabel4);
            vPSaisieReg.Controls.Add(vListReg);
            vPSaisieReg.Dock = DockStyle.Fill;
            vPSaisieReg.Location = new Point(0, 0);
            vPSaisieReg.Name = "vPSaisieReg";
            vPSaisieReg.Size = new Size(400, 233);
            vPSaisieReg.TabIndex = 5;
            vToolTip.SetToolTip(vPSaisieReg, "");
            // 
            // vNote
            // 
            vNote.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vNote.Champs = "libelle";
            vNote.FileSchema = SchemaLigVte;
            vNote.Font = new Font("Segoe UI Historic", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            vNote.ForceColor = false;
            vNote.Location = new Point(61, 210);
            vNote.Name = "vNote";
            vNote.Size = new Size(338, 22);
            vNote.SupportTransparency = false;
            vNote.TabIndex = 2;
            vNote.TextInterieur = "";
            vToolTip.SetToolTip(vNote, "Motif d'action");
            // 
            // vLabel4
            // 
            vLabel4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            vLabel4.AutoSize = true;
            vLabel4.BackColor = SystemColors.Control;
            vLabel4.ForeColor = SystemColors.WindowText;
            vLabel4.Location = new Point(-3, 214);
            vLabel4.Name = "vLabel4";
            vLabel4.Size = new Size(37, 13);
            vLabel4.TabIndex = 1;
            vLabel4.Text = "&Notes";
            vToolTip.SetToolTip(vLabel4, "");
            // 
            // vListReg
            // 
            vListReg.ActionEnter = false;
            vListReg.ActiveLecture = false;
            vListReg.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vListReg.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
            vListReg.BackColor_ligne2 = SystemColors.Window;
            vListReg.BClone = null;
            vListReg.BCreer = null;
            vListReg.BModifier = null;
            vListReg.BSelect = null;
            vListReg.BSupprimer = null;
            vListReg.ColorDisable = SystemColors.GrayText;
            vListReg.ColorFondTotal = SystemColors.Window;
            vListReg.ColorGrille = Color.LightGray;
            vListReg.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
            vListReg.ColorSelectContour = SystemColors.Highlight;
            vListReg.ColorSelectFond = Color.FromArgb(160, 208, 246);
            vListReg.ColorTotal = SystemColors.WindowText;
            vListReg.FenetrePop = false;
            vListReg.ForeColor_ligne1 = SystemColors.WindowText;
            vListReg.ForeColor_ligne2 = SystemColors.WindowText;
            vListReg.HeaderCliquable = false;
            vListReg.isRGPD = false;
            vListReg.Location = new Point(0, 0);
            vListReg.Metro = false;
            vListReg.Name = "vListReg";
            vListReg.NomDeSauveGarde = "Rgèglement de vente de la fenêtre X";
            vListReg.SaisieBox = true;
            vListReg.SelectNiveauTree = 0;
            vListReg.Size = new Size(400, 196);
            vListReg.TabIndex = 0;
            vListReg.TailleHeader = 20;
            vListReg.Tailleligne = 18;
            vListReg.TailleSupHeader = 20;
            vToolTip.SetToolTip(vListReg, "Liste des reglements");
            vListReg.TreeColumn = null;
            vListReg.TypeFormSaisie = "";
            // 
            // vPanelinfos
            // 
            vPanelinfos.BackColor = SystemColors.Control;
            vPanelinfos.Controls.Add(vWebInfo);
            vPanelinfos.Dock = DockStyle.Fill;
            vPanelinfos.ExStyle = PanelExStyle.Border;
            vPanelinfos.Location = new Point(0, 0);
            vPanelinfos.Name = "vPanelinfos";
            vPanelinfos.Padding = new Padding(1);
            vPanelinfos.Size = new Size(352, 233);
            vPanelinfos.TabIndex = 1;
            vToolTip.SetToolTip(vPanelinfos, "");
            // 
            // vWebInfo
            // 
            vWebInfo.CausesValidation = false;
            vWebInfo.Dock = DockStyle.Fill;
            vWebInfo.IsWebBrowserContextMenuEnabled = false;
            vWebInfo.Location = new Point(1, 1);
            vWebInfo.MinimumSize = new Size(20, 20);
            vWebInfo.Name = "vWebInfo";
            vWebInfo.Size = new Size(350, 231);
            vWebInfo.TabIndex = 0;
            vToolTip.SetToolTip(vWebInfo, "");
            vWebInfo.Url = new Uri("about:blank", UriKind.Absolute);
            vWebInfo.WebBrowserShortcutsEnabled = false;
            vWebInfo.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(vWebInfo_DocumentCompleted);
            vWebInfo.Navigating += new WebBrowserNavigatingEventHandler(vWebInfo_Navigating);
            // 
            // vSplitTactileBas
            // 
            vSplitTactileBas.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vSplitTactileBas.BackColor = SystemColors.Control;
            vSplitTactileBas.FixedPanel = FixedPanel.Panel2;
            vSplitTactileBas.IsSplitterFixed = true;
            vSplitTactileBas.Location = new Point(0, 69);
            vSplitTactileBas.Name = "vSplitTactileBas";
            vSplitTactileBas.Orientation = Orientation.Horizontal;
            vSplitTactileBas.Panel1.BackColor = SystemColors.Control;
            vSplitTactileBas.Panel1.Controls.Add(vSplitVente);
            vToolTip.SetToolTip(vSplitTactileBas.Panel1, "");
            vSplitTactileBas.Panel2.AutoScroll = true;
            vSplitTactileBas.Panel2.BackColor = SystemColors.Control;
            vSplitTactileBas.Panel2.Controls.Add(vTactileBas);
            vToolTip.SetToolTip(vSplitTactileBas.Panel2, "");
            vSplitTactileBas.Panel2Collapsed = true;
            vSplitTactileBas.SavOrientation = false;
            vSplitTactileBas.Size = new Size(756, 422);
            vSplitTactileBas.SplitterDistance = 191;
            vSplitTactileBas.TabIndex = 2;
            vSplitTactileBas.TabStop = false;
            vToolTip.SetToolTip(vSplitTactileBas, "");
            // 
            // vTactileBas
            // 
            vTactileBas.BackColor = SystemColors.Control;
            vTactileBas.Location = new Point(0, 2);
            vTactileBas.Name = "vTactileBas";
            vTactileBas.Size = new Size(129, 47);
            vTactileBas.TabIndex = 0;
            vToolTip.SetToolTip(vTactileBas, "");
            // 
            // vLabel3
            // 
            vLabel3.AutoSize = true;
            vLabel3.BackColor = SystemColors.Control;
            vLabel3.ForeColor = SystemColors.WindowText;
            vLabel3.Location = new Point(6, 46);
            vLabel3.Name = "vLabel3";
            vLabel3.Size = new Size(119, 13);
            vLabel3.TabIndex = 6;
            vLabel3.Text = "&Articles, règlements ...";
            vToolTip.SetToolTip(vLabel3, "");
            // 
            // vGroupBox1
            // 
            vGroupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            vGroupBox1.BackColor = SystemColors.Control;
            vGroupBox1.Controls.Add(vLMontant);
            vGroupBox1.Location = new Point(482, -6);
            vGroupBox1.Name = "vGroupBox1";
            vGroupBox1.Size = new Size(274, 69);
            vGroupBox1.TabIndex = 1;
            vGroupBox1.TabStop = false;
            vToolTip.SetToolTip(vGroupBox1, "");
            // 
            // vGroupBox2
            // 
            vGroupBox2.BackColor = SystemColors.Control;
            vGroupBox2.Controls.Add(vCaissier);
            vGroupBox2.Controls.Add(vRechercheDebit);
            vGroupBox2.Controls.Add(vNDebit);
            vGroupBox2.Controls.Add(vLabel1);
            vGroupBox2.Controls.Add(vLabel3);
            vGroupBox2.Controls.Add(vLabel2);
            vGroupBox2.Controls.Add(vRecherche);
            vGroupBox2.Controls.Add(vCheckBox1);
            vGroupBox2.Location = new Point(0, -6);
            vGroupBox2.Name = "vGroupBox2";
            vGroupBox2.Size = new Size(477, 69);
            vGroupBox2.TabIndex = 0;
            vGroupBox2.TabStop = false;
            vToolTip.SetToolTip(vGroupBox2, "");
            // 
            // vCaissier
            // 
            vCaissier.BackColor = SystemColors.Control;
            vCaissier.FormSize = new Size(0, 0);
            vCaissier.IgnoreRef = "";
            vCaissier.Location = new Point(322, 16);
            vCaissier.MaxLength = 32767;
            vCaissier.Name = "vCaissier";
            vCaissier.Size = new Size(149, 23);
            vCaissier.TabIndex = 5;
            vCaissier.TableToUse = AvTextBox.AvRechFile.table.Caissier;
            vToolTip.SetToolTip(vCaissier, "");
            // 
            // vRechercheDebit
            // 
            vRechercheDebit.Font = new Font("Arial", 9f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            vRechercheDebit.IconSize = 32;
            vRechercheDebit.ImageFromIconPack = null;
            vRechercheDebit.Location = new Point(233, 15);
            vRechercheDebit.MultiLineLabel = true;
            vRechercheDebit.Name = "vRechercheDebit";
            vRechercheDebit.Size = new Size(20, 20);
            vRechercheDebit.TabIndex = 3;
            vRechercheDebit.TabStop = false;
            vRechercheDebit.Text = "?";
            vToolTip.SetToolTip(vRechercheDebit, "");
            vRechercheDebit.UseVisualStyleBackColor = true;
            // 
            // vNDebit
            // 
            vNDebit.ForceColor = false;
            vNDebit.Location = new Point(135, 16);
            vNDebit.Name = "vNDebit";
            vNDebit.Size = new Size(95, 22);
            vNDebit.SupportTransparency = false;
            vNDebit.TabIndex = 2;
            vNDebit.TextInterieur = "";
            vToolTip.SetToolTip(vNDebit, "");
            vNDebit.Value = 0L;
            // 
            // vCheckBox1
            // 
            vCheckBox1.BackColor = SystemColors.Control;
            vCheckBox1.ImageFromIconPack = null;
            vCheckBox1.Location = new Point(119, 16);
            vCheckBox1.Name = "vCheckBox1";
            vCheckBox1.Size = new Size(26, 20);
            vCheckBox1.TabIndex = 1;
            vToolTip.SetToolTip(vCheckBox1, "Active ou désactive la saisie automatique du numéro de débit (Attention ce paramètre n'est pas sauvegarde. Il est le reflet de l'option « Valider automatiquement le numéro de débit »)");
            vCheckBox1.UseVisualStyleBackColor = true;
            vCheckBox1.CheckedChanged += new EventHandler(vCheckBox1_CheckedChanged);
            // 
            // vToolStripVente
            // 
            vToolStripVente.BottomToolStripPanel.BackColor = SystemColors.Control;
            vToolTip.SetToolTip(vToolStripVente.BottomToolStripPanel, "");
            vToolStripVente.ContentPanel.BackColor = SystemColors.Control;
            vToolStripVente.ContentPanel.Controls.Add(vSplitTactileDroite);
            vToolStripVente.ContentPanel.Font = new Font("Segoe UI Historic", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            vToolStripVente.ContentPanel.Size = new Size(780, 497);
            vToolTip.SetToolTip(vToolStripVente.ContentPanel, "");
            vToolStripVente.Dock = DockStyle.Fill;
            vToolStripVente.LeftToolStripPanel.BackColor = SystemColors.Control;
            vToolTip.SetToolTip(vToolStripVente.LeftToolStripPanel, "");
            vToolStripVente.Location = new Point(2, 2);
            vToolStripVente.Name = "vToolStripVente";
            vToolStripVente.RightToolStripPanel.BackColor = SystemColors.Control;
            vToolTip.SetToolTip(vToolStripVente.RightToolStripPanel, "");
            vToolStripVente.Size = new Size(780, 557);
            vToolStripVente.TabIndex = 7;
            vToolStripVente.Text = "vToolStripContainer1";
            vToolTip.SetToolTip(vToolStripVente, "");
            vToolStripVente.TopToolStripPanel.BackColor = SystemColors.Control;
            vToolStripVente.TopToolStripPanel.Controls.Add(vToolStrip);
            vToolTip.SetToolTip(vToolStripVente.TopToolStripPanel, "");
            // 
            // vSplitTactileDroite
            // 
            vSplitTactileDroite.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vSplitTactileDroite.BackColor = SystemColors.Control;
            vSplitTactileDroite.FixedPanel = FixedPanel.Panel2;
            vSplitTactileDroite.IsSplitterFixed = true;
            vSplitTactileDroite.Location = new Point(12, 3);
            vSplitTactileDroite.Name = "vSplitTactileDroite";
            vSplitTactileDroite.Panel1.BackColor = SystemColors.Control;
            vSplitTactileDroite.Panel1.Controls.Add(vGroupBox2);
            vSplitTactileDroite.Panel1.Controls.Add(vGroupBox1);
            vSplitTactileDroite.Panel1.Controls.Add(vSplitTactileBas);
            vToolTip.SetToolTip(vSplitTactileDroite.Panel1, "");
            vSplitTactileDroite.Panel2.AutoScroll = true;
            vSplitTactileDroite.Panel2.BackColor = SystemColors.Control;
            vSplitTactileDroite.Panel2.Controls.Add(vTactileDroite);
            vToolTip.SetToolTip(vSplitTactileDroite.Panel2, "");
            vSplitTactileDroite.Panel2Collapsed = true;
            vSplitTactileDroite.SavOrientation = false;
            vSplitTactileDroite.Size = new Size(756, 491);
            vSplitTactileDroite.SplitterDistance = 731;
            vSplitTactileDroite.TabIndex = 4;
            vSplitTactileDroite.TabStop = false;
            vToolTip.SetToolTip(vSplitTactileDroite, "");
            // 
            // vTactileDroite
            // 
            vTactileDroite.BackColor = SystemColors.Control;
            vTactileDroite.Location = new Point(0, 0);
            vTactileDroite.Name = "vTactileDroite";
            vTactileDroite.Size = new Size(65, 58);
            vTactileDroite.TabIndex = 0;
            vToolTip.SetToolTip(vTactileDroite, "");
            // 
            // vToolStrip
            // 
            vToolStrip.BackColor = SystemColors.Control;
            vToolStrip.Dock = DockStyle.None;
            vToolStrip.Font = new Font("Segoe UI", 12f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            vToolStrip.ImageScalingSize = new Size(32, 32);
            vToolStrip.Items.AddRange(new ToolStripItem[] {
            tReg,
            toolStripSeparator3,
            tCreationClient,
            tModificationClient,
            tClient,
            toolStripSeparator1,
            tArticle,
            tReservation,
            toolStripSeparator2,
            tTicket,
            tAnalyse,
            toolStripSeparator4,
            tDebitAttente,
            tannulationdebit,
            tSousTotal,
            toolStripSeparator5,
            tFinjournee,
            tRemiseBanque,
            toolStripSeparator6,
            tClaviers,
            tParametre,
            tClose,
            toolStripSeparator7,
            ttypeTicket});
            vToolStrip.Location = new Point(3, 0);
            vToolStrip.Name = "vToolStrip";
            vToolStrip.Size = new Size(777, 60);
            vToolStrip.TabIndex = 0;
            vToolTip.SetToolTip(vToolStrip, "");
            // 
            // tReg
            // 
            tReg.Image = ((Image)(resources.GetObject("tReg.Image")));
            tReg.ImageTransparentColor = Color.Magenta;
            tReg.Name = "tReg";
            tReg.Size = new Size(68, 57);
            tReg.Text = "Rech. R.";
            tReg.TextImageRelation = TextImageRelation.ImageAboveText;
            tReg.ToolTipText = "Recherche Règlement - F2";
            tReg.Click += new EventHandler(tReg_Click);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(6, 60);
            // 
            // tCreationClient
            // 
            tCreationClient.Image = ((Image)(resources.GetObject("tCreationClient.Image")));
            tCreationClient.ImageTransparentColor = Color.Magenta;
            tCreationClient.Name = "tCreationClient";
            tCreationClient.Size = new Size(90, 57);
            tCreationClient.Text = "Création C.";
            tCreationClient.TextImageRelation = TextImageRelation.ImageAboveText;
            tCreationClient.ToolTipText = "Création Client - F3";
            tCreationClient.Click += new EventHandler(tCreationClient_Click);
            // 
            // tModificationClient
            // 
            tModificationClient.Image = ((Image)(resources.GetObject("tModificationClient.Image")));
            tModificationClient.ImageTransparentColor = Color.Magenta;
            tModificationClient.Name = "tModificationClient";
            tModificationClient.Size = new Size(75, 57);
            tModificationClient.Text = "Modif. C.";
            tModificationClient.TextImageRelation = TextImageRelation.ImageAboveText;
            tModificationClient.ToolTipText = "Modification client - F4";
            tModificationClient.Click += new EventHandler(tModificationClient_Click);
            // 
            // tClient
            // 
            tClient.Image = ((Image)(resources.GetObject("tClient.Image")));
            tClient.ImageTransparentColor = Color.Magenta;
            tClient.Name = "tClient";
            tClient.Size = new Size(68, 57);
            tClient.Text = "Rech. C.";
            tClient.TextImageRelation = TextImageRelation.ImageAboveText;
            tClient.ToolTipText = " Recherche Client - F6";
            tClient.Click += new EventHandler(tClient_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 60);
            // 
            // tArticle
            // 
            tArticle.Image = ((Image)(resources.GetObject("tArticle.Image")));
            tArticle.ImageTransparentColor = Color.Magenta;
            tArticle.Name = "tArticle";
            tArticle.Size = new Size(79, 57);
            tArticle.Text = "Rech. Art.";
            tArticle.TextImageRelation = TextImageRelation.ImageAboveText;
            tArticle.ToolTipText = "Recherche Article - F7";
            tArticle.Click += new EventHandler(tArticle_Click);
            // 
            // tReservation
            // 
            tReservation.Image = ((Image)(resources.GetObject("tReservation.Image")));
            tReservation.ImageTransparentColor = Color.Magenta;
            tReservation.Name = "tReservation";
            tReservation.Size = new Size(47, 57);
            tReservation.Text = "Résa";
            tReservation.TextImageRelation = TextImageRelation.ImageAboveText;
            tReservation.ToolTipText = "Gestion des réservations, devis et commandes clients - F5";
            tReservation.Click += new EventHandler(tReservation_Click);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 60);
            // 
            // tTicket
            // 
            tTicket.CheckOnClick = true;
            tTicket.Image = ((Image)(resources.GetObject("tTicket.Image")));
            tTicket.ImageTransparentColor = Color.Magenta;
            tTicket.Name = "tTicket";
            tTicket.Size = new Size(54, 57);
            tTicket.Text = "Ticket";
            tTicket.TextDirection = ToolStripTextDirection.Horizontal;
            tTicket.TextImageRelation = TextImageRelation.ImageAboveText;
            tTicket.ToolTipText = "Ticket - F8";
            tTicket.Click += new EventHandler(tTicket_Click);
            // 
            // tAnalyse
            // 
            tAnalyse.Image = ((Image)(resources.GetObject("tAnalyse.Image")));
            tAnalyse.ImageTransparentColor = Color.Magenta;
            tAnalyse.Name = "tAnalyse";
            tAnalyse.Size = new Size(43, 57);
            tAnalyse.Text = "Stat.";
            tAnalyse.TextImageRelation = TextImageRelation.ImageAboveText;
            tAnalyse.ToolTipText = "Statistiques et utilitaires - Ctrl + F8";
            tAnalyse.Click += new EventHandler(tAnalyse_Click);
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new Size(6, 60);
            // 
            // tDebitAttente
            // 
            tDebitAttente.Image = ((Image)(resources.GetObject("tDebitAttente.Image")));
            tDebitAttente.ImageTransparentColor = Color.Magenta;
            tDebitAttente.Name = "tDebitAttente";
            tDebitAttente.Size = new Size(64, 57);
            tDebitAttente.Text = "Attente";
            tDebitAttente.TextImageRelation = TextImageRelation.ImageAboveText;
            tDebitAttente.ToolTipText = "Débit en attente - F9";
            tDebitAttente.Click += new EventHandler(tDebitAttente_Click);
            // 
            // tannulationdebit
            // 
            tannulationdebit.Image = ((Image)(resources.GetObject("tannulationdebit.Image")));
            tannulationdebit.ImageTransparentColor = Color.Magenta;
            tannulationdebit.Name = "tannulationdebit";
            tannulationdebit.Size = new Size(58, 57);
            tannulationdebit.Text = "Annul.";
            tannulationdebit.TextImageRelation = TextImageRelation.ImageAboveText;
            tannulationdebit.ToolTipText = "Annulation de débit - F11";
            tannulationdebit.Click += new EventHandler(tannulationdebit_Click);
            // 
            // tSousTotal
            // 
            tSousTotal.Image = ((Image)(resources.GetObject("tSousTotal.Image")));
            tSousTotal.ImageTransparentColor = Color.Magenta;
            tSousTotal.Name = "tSousTotal";
            tSousTotal.Size = new Size(63, 57);
            tSousTotal.Text = "Sous T.";
            tSousTotal.TextImageRelation = TextImageRelation.ImageAboveText;
            tSousTotal.ToolTipText = "Edition d'un sous total sur le ticket - Ctrl + F9";
            tSousTotal.Click += new EventHandler(tSousTotal_Click);
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new Size(6, 60);
            // 
            // tFinjournee
            // 
            tFinjournee.Image = ((Image)(resources.GetObject("tFinjournee.Image")));
            tFinjournee.ImageTransparentColor = Color.Magenta;
            tFinjournee.Name = "tFinjournee";
            tFinjournee.Size = new Size(67, 57);
            tFinjournee.Text = "Fin de j.";
            tFinjournee.TextImageRelation = TextImageRelation.ImageAboveText;
            tFinjournee.ToolTipText = " Fin de journée - F12";
            tFinjournee.Click += new EventHandler(tFinjournee_Click);
            // 
            // tRemiseBanque
            // 
            tRemiseBanque.Image = ((Image)(resources.GetObject("tRemiseBanque.Image")));
            tRemiseBanque.ImageTransparentColor = Color.Magenta;
            tRemiseBanque.Name = "tRemiseBanque";
            tRemiseBanque.Size = new Size(104, 57);
            tRemiseBanque.Text = "R. en banque";
            tRemiseBanque.TextImageRelation = TextImageRelation.ImageAboveText;
            tRemiseBanque.ToolTipText = "Remise en banque espèce - Ctrl + F12";
            tRemiseBanque.Click += new EventHandler(tRemiseBanque_Click);
            // 
            // toolStripSeparator6
            // 
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new Size(6, 60);
            // 
            // tClaviers
            // 
            tClaviers.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tClaviers.Image = ((Image)(resources.GetObject("tClaviers.Image")));
            tClaviers.ImageTransparentColor = Color.Magenta;
            tClaviers.Name = "tClaviers";
            tClaviers.Size = new Size(36, 36);
            tClaviers.TextImageRelation = TextImageRelation.ImageAboveText;
            tClaviers.ToolTipText = "Clavier Tactile";
            tClaviers.Click += new EventHandler(tClaviers_Click);
            // 
            // tParametre
            // 
            tParametre.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tParametre.DropDownItems.AddRange(new ToolStripItem[] {
            afficherPhotoToolStripMenuItem,
            cacherPhotoToolStripMenuItem,
            afficherInformationsClientsToolStripMenuItem,
            cacherInformationsClientsToolStripMenuItem});
            tParametre.Image = ((Image)(resources.GetObject("tParametre.Image")));
            tParametre.ImageTransparentColor = Color.Magenta;
            tParametre.Name = "tParametre";
            tParametre.Size = new Size(48, 36);
            tParametre.Text = "toolStripSplitButton1";
            tParametre.ToolTipText = "Paramétres";
            // 
            // afficherPhotoToolStripMenuItem
            // 
            afficherPhotoToolStripMenuItem.Name = "afficherPhotoToolStripMenuItem";
            afficherPhotoToolStripMenuItem.Size = new Size(275, 26);
            afficherPhotoToolStripMenuItem.Text = "Afficher Photo";
            afficherPhotoToolStripMenuItem.Click += new EventHandler(afficherPhotoToolStripMenuItem_Click);
            // 
            // cacherPhotoToolStripMenuItem
            // 
            cacherPhotoToolStripMenuItem.Name = "cacherPhotoToolStripMenuItem";
            cacherPhotoToolStripMenuItem.Size = new Size(275, 26);
            cacherPhotoToolStripMenuItem.Text = "Cacher Photo";
            cacherPhotoToolStripMenuItem.Click += new EventHandler(cacherPhotoToolStripMenuItem_Click);
            // 
            // afficherInformationsClientsToolStripMenuItem
            // 
            afficherInformationsClientsToolStripMenuItem.Name = "afficherInformationsClientsToolStripMenuItem";
            afficherInformationsClientsToolStripMenuItem.Size = new Size(275, 26);
            afficherInformationsClientsToolStripMenuItem.Text = "Afficher informations clients";
            afficherInformationsClientsToolStripMenuItem.Click += new EventHandler(afficherInformationsClientsToolStripMenuItem_Click);
            // 
            // cacherInformationsClientsToolStripMenuItem
            // 
            cacherInformationsClientsToolStripMenuItem.Name = "cacherInformationsClientsToolStripMenuItem";
            cacherInformationsClientsToolStripMenuItem.Size = new Size(275, 26);
            cacherInformationsClientsToolStripMenuItem.Text = "Cacher informations clients";
            cacherInformationsClientsToolStripMenuItem.Click += new EventHandler(cacherInformationsClientsToolStripMenuItem_Click);
            // 
            // tClose
            // 
            tClose.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tClose.Image = ((Image)(resources.GetObject("tClose.Image")));
            tClose.ImageTransparentColor = Color.Magenta;
            tClose.Name = "tClose";
            tClose.Size = new Size(36, 36);
            tClose.Text = "toolStripButton1";
            tClose.ToolTipText = "Fermeture";
            tClose.Click += new EventHandler(tClose_Click);
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new Size(6, 60);
            // 
            // ttypeTicket
            // 
            ttypeTicket.AutoCompleteCustomSource.AddRange(new string[] {
            "Aucune édition",
            "Ticket",
            "Facture (si un client est sélectioné)",
            "Ticket + Ticket cadeaux"});
            ttypeTicket.AutoToolTip = true;
            ttypeTicket.DropDownStyle = ComboBoxStyle.DropDownList;
            ttypeTicket.DropDownWidth = 200;
            ttypeTicket.FlatStyle = FlatStyle.Standard;
            ttypeTicket.Items.AddRange(new object[] {
            "Aucune édition",
            "Ticket",
            "Facture",
            "Ticket + Ticket cadeaux",
            "Ticket + Ticket"});
            ttypeTicket.Name = "ttypeTicket";
            ttypeTicket.Size = new Size(121, 23);
            ttypeTicket.ToolTipText = "Type d'impression de ticket";
            // 
            // vContextMenuStrip1
            // 
            vContextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            toolStripMenuItem1});
            vContextMenuStrip1.Name = "vContextMenuStrip1";
            vContextMenuStrip1.Size = new Size(181, 26);
            vToolTip.SetToolTip(vContextMenuStrip1, "");
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(180, 22);
            toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // timer1
            // 
            timer1.Enabled = true;
            timer1.Tick += new EventHandler(timer1_Tick);
            // 
            // StandardVentesNF525
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(784, 561);
            Controls.Add(vToolStripVente);
            MinimumSize = new Size(800, 400);
            Name = "StandardVentesNF525";
            NomDeSauveGarde = "Fenêtre des ventes X";
            Text = "StandardVentes";
            vToolTip.SetToolTip(this, "");
            ApresLectureXml += new EventHandler(StandardVentes_ApresLectureXml);
            AvantSauvegardXml += new EventHandler(StandardVentes_AvantSauvegardXml);
            Shown += new EventHandler(StandardVentesNF525_Shown);
            vSplitVente.Panel1.ResumeLayout(false);
            vSplitVente.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(vSplitVente)).EndInit();
            vSplitVente.ResumeLayout(false);
            vSplitContainer1.Panel1.ResumeLayout(false);
            vSplitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(vSplitContainer1)).EndInit();
            vSplitContainer1.ResumeLayout(false);
            vSplitContainerReg.Panel1.ResumeLayout(false);
            vSplitContainerReg.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(vSplitContainerReg)).EndInit();
            vSplitContainerReg.ResumeLayout(false);
            vPSaisieReg.ResumeLayout(false);
            vPSaisieReg.PerformLayout();
            vPanelinfos.ResumeLayout(false);
            vSplitTactileBas.Panel1.ResumeLayout(false);
            vSplitTactileBas.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(vSplitTactileBas)).EndInit();
            vSplitTactileBas.ResumeLayout(false);
            vGroupBox1.ResumeLayout(false);
            vGroupBox2.ResumeLayout(false);
            vGroupBox2.PerformLayout();
            vToolStripVente.ContentPanel.ResumeLayout(false);
            vToolStripVente.TopToolStripPanel.ResumeLayout(false);
            vToolStripVente.TopToolStripPanel.PerformLayout();
            vToolStripVente.ResumeLayout(false);
            vToolStripVente.PerformLayout();
            vSplitTactileDroite.Panel1.ResumeLayout(false);
            vSplitTactileDroite.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(vSplitTactileDroite)).EndInit();
            vSplitTactileDroite.ResumeLayout(false);
            vToolStrip.ResumeLayout(false);
            vToolStrip.PerformLayout();
            vContextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
