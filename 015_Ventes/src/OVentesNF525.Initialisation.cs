/*
 * Runs the sale screen's start-up logic. It holds the packed highest debit number, the list styles
 * and the HTML formatters; it builds the image list and the two row styles, and it handles the
 * search, cashier and debit-number fields. A Tab in the debit-number field compares the entered
 * value with _MaxNDebit. From that it loads an existing debit (_Demande), resets the screen for a
 * new one (InitNewDebit), or moves to cashier entry, which leads to DebutDeLaVente and
 * ActiveSaisieVente. Each SGBDM.Action call gets business work in its first callback and window
 * updates in its second, sharing a local captured by both. PluginRun checks the sale day's state
 * before handing over to _Run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ApiPolaris;
using AvControl;
using AvForm;
using AvSaisie;
using AvSaisie.Lieur;
using Browse;
using DesignProgress;
using Listes;
using quaveZa;
using piu_Ventes;
using RepGestionBase;
using RepCommon;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using ProtConcert;
using AvTextBox;
using Filters;
using ImpressionDirect.Afficheur;
using LienSGBDM;
using LoadResources;
using logger;
using ManagedReports;
using torbeZo;
using norteRo;
using RepGestionSQL;
using TemplateRecord;
using VegaControl;
using System.IO.Ports;
using CronDesigner;
using ExtractionWindow;
using GestionVte;
using GestionVteBis;
using IOLicence;
using UEG = logger.UEG_Exception;
using RepClient;
using System.Web;
using System.Windows.Forms.VisualStyles;
using Image = System.Drawing.Image;

namespace Ventes
{
    public partial class OVentesNF525 : IOVentesNF525
    {
        #region Zone de proriétés

        // *********************************************************************************************************************************
        internal ContexteFrontEnd parametreOnly = new ContexteFrontEnd(null);

        // *********************************************************************************************************************************
        public String FinTransaction = "FT";

        /// <summary>
        /// Highest known debit number, packed. The low 14 bits (mask 16383) hold the debit part and
        /// the bits above hold the journée part, as split in ControlNDebit_PressTabKey. It starts
        /// at 1 until InitNewDebit stores the value from CalculMaxDebit.
        /// </summary>
        private Int64 _MaxNDebit = 1;
        #endregion Zone de proriétés

        #region Zone des propriétés HTML
        /// <summary>
        /// Classe HTMLVendeur pour O_TR_CAISSIER
        /// </summary>
        private HtmlFormat.HTMLVendeur _HTMLVendeur = new HtmlFormat.HTMLVendeur();

        /// <summary>
        /// Classe HTMLClient pour O_TR_VENTE_CARTE
        /// </summary>
        private HtmlFormat.HTMLClient _HTMLClient = new HtmlFormat.HTMLClient(true);

        /// <summary>
        /// Classe HTMLCodeDebit pour O_TR_TR_CODE_DEBIT
        /// </summary>
        private HtmlFormat.HTMLCodeDebit _HTMLCodeDebit = new HtmlFormat.HTMLCodeDebit();

        /// <summary>
        /// Classe HTMLCarte pour O_TR_VENTE_CARTE_RETOUR
        /// </summary>
        private HtmlFormat.HTMLCarte _HTMLCarte = new HtmlFormat.HTMLCarte();

        /// <summary>
        /// Classe HTMLAlerte pour O_TR_VENTE_ALERTE
        /// </summary>
        private HtmlFormat.HTMLAlerte _HTMLAlerte = new HtmlFormat.HTMLAlerte();

        /// <summary>
        /// Classe HTMLReglement pour O_TR_VENTE_PAIEMENT
        /// </summary>
        private HtmlFormat.HTMLReglement _HTMLReglement = new HtmlFormat.HTMLReglement();
        /// <summary>
        /// Classe HTMLBons pour O_TR_VENTE_BON
        /// </summary>
        private HtmlFormat.HTMLBons _HTMLBons = new HtmlFormat.HTMLBons();
        #endregion Zone des propriétés HTML

        #region Zone des bureaux méthodes
        internal EditBoxQte _EditBoxQte = new EditBoxQte();

        // *****TD285************************************************************************************************************************
        private readonly object _Mutex = new object();

        // *********************************************************************************************************************************
        private ImageList _ImageList = new ImageList();

        // *********************************************************************************************************************************
        private BStyle _bErr = new BStyle();
        private BStyle _bOk = new BStyle();

        // *********************************************************************************************************************************
        private Dictionary<string, int> _DicStock = new Dictionary<string, int>();

        // *********************************************************************************************************************************
        String _No_Vendeur = "";

        // *********************************************************************************************************************************
        String _VendeurName = "";

        #endregion Zone des bureaux méthodes

        #region Méthodes standard

        public OVentesNF525()
        {
            // Only an empty string stops construction here, before any image or style is built. A
            // null default tax does not equal "" and passes this check.
            if (ParamVente.OptionVente.TaxeVenteDefaut == "")
            {
                throw new UEG(150994989, LoadPack.Translate("la taxe par défaut"));
            }

            /// Création de l'image pour les listes que j'utilise
            this._ImageList.ColorDepth = ColorDepth.Depth32Bit;
            // 32x32 matches the IconSize of 32 given to both row styles below.
            this._ImageList.ImageSize = new Size(32, 32);
            this._ImageList.TransparentColor = Color.Transparent;
            // The order of these two Add calls fixes the indices: MiseJourOK is 0 (_bOk) and
            // MiseJourErr is 1 (_bErr).
            this._ImageList.Images.Add(LoadPack.Images("MiseJourOK"));
            this._ImageList.Images.Add(LoadPack.Images("MiseJourErr"));

            this._bErr.BackColor = Color.White;
            this._bErr.CadreColor = Color.Black;
            this._bErr.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this._bErr.ForeColor = SystemColors.ControlText;
            this._bErr.IconPackImg = null;
            this._bErr.IconSize = 32;
            // Index 1 is the second image added, MiseJourErr.
            this._bErr.ImageIndex = 1;
            this._bErr.SelectBackColor = SystemColors.Highlight;
            this._bErr.SelectFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this._bErr.SelectForeColor = SystemColors.ControlText;

            this._bOk.BackColor = Color.White;
            this._bOk.CadreColor = Color.Black;
            this._bOk.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this._bOk.ForeColor = SystemColors.ControlText;
            this._bOk.IconPackImg = null;
            this._bOk.IconSize = 32;
            // Index 0 is the first image added, MiseJourOK.
            this._bOk.ImageIndex = 0;
            this._bOk.SelectBackColor = SystemColors.Highlight;
            this._bOk.SelectFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this._bOk.SelectForeColor = SystemColors.ControlText;
        }
        #endregion Méthodes standard

        #region Méthodes Event interface
        /// <summary>
        /// A Tab in the search field submits the trimmed text to Add with a zero decimal and
        /// cancels the Tab. If the field is blank, the Tab moves the detail list's selected column
        /// to the quantity column.
        /// </summary>
        private void ControlRecherche_PressTabKey(object sender, VTextBox.EventArgTab e)
        {
            if (this._FenetreVente.ValeurRecherche.Trim() != "")
            {
                e.Cancel = true;
                String _String = this._FenetreVente.ValeurRecherche.Trim();
                // The text is copied to _String and the field cleared before Add, so the field is
                // already empty for the next entry whatever Add does.
                this._FenetreVente.ValeurRecherche = "";
                Add(_String, (System.Windows.Forms.Control)sender, 0.0M);
            }
            else
            {
                this._FenetreVente.ListDetvte.ColSelect = this._FenetreVente.ListDetvte.Qte.PosIndex;
            }
            // Processes any queued keystrokes before the handler returns.
            SendKeys.Flush();
        }

        /// <summary>
        /// Only two cashier-field inputs are passed to Add. One is a 'v' or 'V' followed by an
        /// integer, e.g. "V12" lowercased to "v12", with "12" checked by IsEntier. The other is any
        /// text starting with '*'. Any other text stays in the field untouched.
        /// </summary>
        private void ControlCaissier_RecherchebKey(object sender, EventArgs e)
        {
            if (Parametre.Params.DesignMode) return;
            // The non-empty test comes first so that indexing [0] cannot fail on an empty field.
            if ((this._FenetreVente.ControlCaissier.Text != "") && (this._FenetreVente.ControlCaissier.Text.ToLower()[0] == 'v'))
            {
                if (FormatString.IsEntier(this._FenetreVente.ControlCaissier.Text.ToLower().Substring(1)))
                {
                    String _String = this._FenetreVente.ControlCaissier.Text;
                    this._FenetreVente.ControlCaissier.Text = "";
                    Add(_String, (System.Windows.Forms.Control)sender, 0.0M);
                    SendKeys.Flush();
                    return;
                }
            }
            else if (this._FenetreVente.ControlCaissier.Text != "" && this._FenetreVente.ControlCaissier.Text[0] == '*') // gajout code bare annul debit
            {
                String _String = this._FenetreVente.ControlCaissier.Text;
                this._FenetreVente.ControlCaissier.Text = "";
                Add(_String, (System.Windows.Forms.Control)sender, 0.0M);
                SendKeys.Flush();
            }
        }

        /// <summary>
        /// The Tab is always cancelled here. The entered number then decides between a special
        /// code, loading a debit, starting a new day's debit, or going on to cashier entry.
        /// </summary>
        private void ControlNDebit_PressTabKey(object sender, VTextBox.EventArgTab e)
        {
            e.Cancel = true;

            // Length > 1 guards Substring(0, 2). Text starting with "*#" bypasses debit-number
            // validation and goes to Add.
            if (this._FenetreVente.ControlNDebit.Text.Length > 1 && this._FenetreVente.ControlNDebit.Text.Substring(0, 2) == "*#")
            {
                e.Cancel = true;
                String _String = this._FenetreVente.ControlNDebit.Text;
                this._FenetreVente.ControlNDebit.Text = "";
                Add(_String, (System.Windows.Forms.Control)sender, 0.0M);
                return;
            }

            // Contrôle du format de la valeur
            if (this._FenetreVente.ControlNDebit.OnValidating())
            {
                Int64 _aComparer = this._FenetreVente.ValeurNDebit;

                // Worked example with _MaxNDebit = (3 << 14) | 5 = 49157. Entering 49157 gives
                // equal parts and leads to cashier entry. 49156 has debit part 4 ≠ 5, so it loads
                // that debit. 65541 = (4 << 14) | 5 has a higher journée with the same debit part,
                // so it calls InitNewDebit.
                Int64 MaxNDebit_NoDebit = this._MaxNDebit & 16383L;
                Int64 aComparer_NoDebit = _aComparer & 16383L;

                Int64 MaxNDebit_NoJournee = this._MaxNDebit >> 14;
                Int64 aComparer_NoJournee = _aComparer >> 14;

                // Si le numéro de débit est inférieur au maxi connu
                if (aComparer_NoJournee < MaxNDebit_NoJournee || MaxNDebit_NoDebit != aComparer_NoDebit)
                {
                    // A different debit part always takes this branch, even when the journée part
                    // is higher. For example, 65537 = (4 << 14) | 1 is loaded, not treated as a
                    // new day.
                    _Demande(_aComparer, this._FenetreVente.ControlNDebit);
                    this._ControlNouveauDebit = false;
                }
                else if (aComparer_NoJournee > MaxNDebit_NoJournee)
                {
                    // InitNewDebit with no arguments recomputes the maximum and clears the screen
                    // back to the waiting phase.
                    InitNewDebit();
                }
                else
                {
                    // Controle de la pertinence de création d'un nouveau débit.
                    this._ControlNouveauDebit = true;
                    // With AutoCaissier the configured cashier number starts the sale directly. An
                    // empty or null number only logs an error and leaves the phase unchanged.
                    if (ParamVente.OptionVente.AutoCaissier)
                    {
                        if ((ParamVente.OptionVente.No_Caissier == "") || (ParamVente.OptionVente.No_Caissier == null))
                        {
                            ULog.AppLog.Error(new UEG(33554612));
                        }
                        else
                        {
                            this.DebutDeLaVente(Convert.ToInt64(ParamVente.OptionVente.No_Caissier));
                        }
                    }
                    else
                    {
                        // Manual cashier entry: the cashier field is opened and emptied, the phase
                        // becomes CodeCassier and the total is refreshed.
                        this._FenetreVente.ControlCaissier.Enabled = true;
                        this._FenetreVente.ValeurCaissier = "";
                        this._PhaseDeVente = PhaseDeVente.CodeCassier;
                        this._FenetreVente.ChangementDePhase(this._PhaseDeVente);
                        this._FenetreVente.ControlCaissier.Focus();
                        this._FenetreVente.TotalDebit = StringTotal();
                        // With AutoVendeur, the last seller is recalled: his number is looked up
                        // (his name shown), and the search flagged selects it when it ends.
                        if (ParamVente.OptionVente.AutoVendeur)
                        {
                            this._FenetreVente.ControlCaissier.Choix = this._No_Vendeur;
                            this._PullsRecherche = true;
                        }
                    }
                }
            }
            else
            {
                // A value that fails format validation is treated as a request for debit 0.
                this._ControlNouveauDebit = false;
                Int64 _aComparer = 0x00;

                _Demande(_aComparer, this._FenetreVente.ControlNDebit);
            }
            SendKeys.Flush();
        }
        /// <summary>
        /// Loads the debit whose number is Demande. If it is found, it becomes the current debit,
        /// the customer display queue is cleared and the debit is shown. If not, the current debit
        /// is left as it was. In both cases the field is then reset to _MaxNDebit and refocused.
        /// </summary>
        private void _Demande(Int64 Demande, Control Control)
        {

            
            // Il faut charger le débit
            MetierDebit MetierDebit = null;
            // The local MetierDebit is written in the first callback and read in the second, so it
            // links the load to the display step.
            SGBDM.Action((Form)this._FenetreVente.GetForm(),
                c =>
                {
                    MetierDebit =  _MetierJourneeVente.LoadNDebit( c, Demande);
                },
                t =>
                {
                    if (MetierDebit != null)
                    {
                        this._MetierDebit = MetierDebit;
                        
                        if (GestionAfficheur.AfficheurEnCours.QueueVente.Count > 0)
                        {
                            GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
                        }
                        
                        this._FenetreVente.ControlNDebit.Enabled = true;
                        AfficheDebit();
                    }
                    // After viewing any debit, the field shows the maximum again, so a later Tab
                    // on it reaches the new-debit comparison.
                    this._FenetreVente.ValeurNDebit = this._MaxNDebit;
                    this._FenetreVente.ControlNDebit.Focus();
                }, null, true);
        }

        /// <summary>
        /// Resets the screen for a new debit in one of three modes. No_LigVte loads a clone or
        /// resumed debit; No_Caissier starts a sale for that cashier straight away; neither waits
        /// for a debit number. Control is used only to place the error hotspot in the failure
        /// callback.
        /// </summary>
        public void InitNewDebit(Int64? No_Caissier = null, Int64? No_LigVte = null, bool Clone = false, string Libelle = "",
            Control Control = null)
        {
            this._ControlNouveauDebit = false;
            Int64 max = 0;

            MetierDebit te = null;
            SGBDM.Action((Form)this._FenetreVente.GetForm(), c =>
                {
                    // te stays null unless a line number is given. Only the No_LigVte branch of
                    // the switch below reads it.
                    if (No_LigVte != null)
                    {
                        te = this._MetierJourneeVente.LoadCloneDebit(c, No_LigVte.Value, Clone, Libelle);
                        if (Clone)
                        {
                            // The day object is replaced before CalculMaxDebit runs, so for a
                            // clone the maximum is computed on the clone's day.
                            this._MetierJourneeVente = te.MetierJourneeVente;
                        }
                    }
                    
                    // Il faut chercher le max sur NDebit dans le tableau
                    max = this._MetierJourneeVente.CalculMaxDebit(c);
                }, t =>
                {
                    
                    this._MaxNDebit = max;

                    // Le débit courant est mis à null
                    this._MetierDebit = null;

                    // Pending customer display entries are dropped so nothing from the previous
                    // debit is shown.
                    if (GestionAfficheur.AfficheurEnCours.QueueVente.Count > 0)
                    {
                        GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
                    }

                    // On désactive la recherche
                    this._FenetreVente.ControlRecherche.Enabled = false;
                    // On désactive le vendeur
                    this._FenetreVente.ControlCaissier.Enabled = false;
                    // ResetObject clears the cashier field's selected object as well as its text,
                    // which is emptied again below.
                    this._FenetreVente.ControlCaissier.ResetObject();
                    // Les listes sont vidées
                    this._FenetreVente.ListDetvte.Items.Clear();
                    this._FenetreVente.ListReglement.Items.Clear();

                    // Le code débit est effacé
                    this._FenetreVente.ValeurNDebit = this._MaxNDebit;
                    this._FenetreVente.ValeurCaissier = "";
                    // The window gets the new maximum both as the field value and through its own
                    // InitNewDebit.
                    this._FenetreVente.InitNewDebit(this._MaxNDebit);

                    // On désactive la saisie
                    this._FenetreVente.ListDetvte.SaisieBox = false;
                    this._FenetreVente.ListReglement.SaisieBox = false;

                    // On change la phase
                    this._PhaseDeVente = PhaseDeVente.EnAttente;

                    // on efface l'objet diaporama enregistré dans la classe si il y en avait un
                    if (this._FenetreVente.Diaporama != null)
                    {
                        this._FenetreVente.Diaporama.NoDiaporama = 0;
                    }

                    // on met l'afficheur en normal
                    GestionAfficheur.AfficheurEnCours.ModeVente = false;

                    // Màj du texte d'aide
                    this.ParamVente_ChangementDeClavier(this._FenetreVente.GetForm(), EventArgs.Empty);

                    // total débit
                    this._FenetreVente.TotalDebit = StringTotal();

                    // Only the No_LigVte case with Clone leaves early. Every other path falls
                    // through to the phase change and AfficheDebit at the end.
                    switch (No_LigVte.HasValue)
                    {
                        case true:
                            if (Clone)
                            {
                                // ActiveSaisieVente sets the Vente phase and shows the debit
                                // itself, so the final ChangementDePhase and AfficheDebit are
                                // skipped by this return.
                                this.ActiveSaisieVente(te);
                                return;
                            }
                            else
                            {
                                // A resumed, non-cloned debit becomes current while the phase
                                // stays EnAttente and the debit-number field keeps focus.
                                this._MetierDebit = te;

                                this._FenetreVente.ControlNDebit.Focus();
                            }
                            break;
                        default:
                            if (No_Caissier.HasValue)
                            {
                                // La liste des débits est bloquée
                                this._FenetreVente.ControlNDebit.Enabled = false;
                                // The debit list is locked while a sale created for this cashier
                                // is under way.
                                this._FenetreVente.RechercheParListeDebit.Enabled = false;
                                this.DebutDeLaVente(No_Caissier.Value);
                            }
                            else
                            {
                                // La liste des débits est repassée en mode lecture
                                this._FenetreVente.ControlNDebit.Enabled = true;
                                this._FenetreVente.RechercheParListeDebit.Enabled = true;
                                this._FenetreVente.ControlNDebit.Focus();

                                if (ParamVente.OptionVente.ValiderLeCodeDebit)
                                {
                                    // The field now shows _MaxNDebit. If this Tab reaches
                                    // ControlNDebit_PressTabKey, both packed parts are equal, so
                                    // it takes the new-debit path without the user pressing Tab.
                                    SendKeys.Send("{Tab}");
                                }
                            }
                            break;
                    }

                    this._FenetreVente.ChangementDePhase(this._PhaseDeVente);

                    AfficheDebit();
                },
                (t, ee) =>
                {
                    // Only the UEG with code "0x0010000A3", whose title contains
                    // "MetierJourneeVente : 7", is handled, and only when a Control was passed.
                    // The code is shown as a hotspot on that control, the sale form is closed and
                    // true is returned. Every other error returns false.
                    if (ee is UEG e && e.UError.HexaNoErr == "0x0010000A3")
                    {
                        if (e.UError.Titre.Contains("MetierJourneeVente : 7"))
                        {
                            if (Control != null)
                            {
                                new VCtrlHotSpot(Control, 150995081);
                                ((Form)this._FenetreVente.GetForm()).Close();
                                return true;
                            }
                        }
                    }

                    return false;
                }, true);
        }

        /// <summary>
        /// Creates a debit for the cashier and opens sale entry. The flag is set under lock before
        /// the action starts and cleared in its second callback. A call that arrives while a
        /// creation is still pending returns without creating a second debit.
        /// </summary>
        public void DebutDeLaVente(Int64 No_Caissier)
        {
            SendKeys.Flush();

            lock (this)
            {
                if (this.reentrancecreationdebit)
                {
                    return;
                }

                this.reentrancecreationdebit = true;

                MetierDebit te = null;
                SGBDM.Action((Form)this._FenetreVente.GetForm(), c =>
                {
                    // Le débit de n'existe pas on en crée un nouveau avec le code caissier fourni.
                    te = this._MetierJourneeVente.CreateDebit(c, No_Caissier);
                }, t =>
                {
                    this.ActiveSaisieVente(te);

                    lock (this)
                    {
                        this.reentrancecreationdebit = false;
                    }
                });
            }

        }

        /// <summary>
        /// Makes MetierDebit current and opens sale entry. Search and note are enabled and the
        /// cashier field disabled, both lists accept entry, the change to give back is reset to
        /// zero, and the phase becomes Vente.
        /// </summary>
        private void ActiveSaisieVente(MetierDebit MetierDebit)
        {
            // la saisie des ventes peut commencer.
            this._MetierDebit = MetierDebit;
            
            if (GestionAfficheur.AfficheurEnCours.QueueVente.Count > 0)
            {
                GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
            }


            this._FenetreVente.ControlRecherche.Enabled = true;
            this._FenetreVente.ControlNote.Enabled = true;
            this._FenetreVente.ControlCaissier.Enabled = false;
            this._FenetreVente.ValeurRecherche = "";
            this._FenetreVente.ControlRecherche.Focus();
            this._FenetreVente.ListDetvte.SaisieBox = true;
            this._FenetreVente.ListReglement.SaisieBox = true;

            // La valeur de rendu de monnaies est remise à zéro
            this._RenduMonnaies = 0;

            // The debit is shown after the change is reset, so the display starts from zero
            // change.
            AfficheDebit();

            // la recherche est validé
            this._PhaseDeVente = PhaseDeVente.Vente;
            this._FenetreVente.ChangementDePhase(this._PhaseDeVente);

            // On envoi le douchette dans la zone de recherche
            SendKeys.Send("%a");

            // A pending ticket code from the day object is applied only to a newly created debit.
            // It is cleared right after Add so that only one debit receives it.
            if (this._MetierJourneeVente.AutoDebitAnnuleCodeTicket != null && MetierDebit.IsCreation())
            {
                Add(this._MetierJourneeVente.AutoDebitAnnuleCodeTicket, this._FenetreVente.ControlRecherche, 0.0M);
                this._MetierJourneeVente.AutoDebitAnnuleCodeTicket = null;
            }
        }

        /// <summary>
        /// Resumes an existing debit. The display queue is cleared first, RepriseDebit runs in the
        /// first callback, and the window is locked into the Vente phase in the second.
        /// </summary>
        private void _RepriseDebit(MetierDebit MetierDebit)
        {
            if (GestionAfficheur.AfficheurEnCours.QueueVente.Count > 0)
            {
                GestionAfficheur.AfficheurEnCours.QueueVente.Clear();
            }
            
            SGBDM.Action((Form)this._FenetreVente.GetForm(), c =>
                {
                    this._MetierJourneeVente.RepriseDebit(c, MetierDebit);
                },
                t =>
                {
                    // A new debit has no line debit number yet, so the field keeps its value.
                    // Otherwise the nullable number is read with .Value.
                    if (!MetierDebit.IsCreation())
                        this._FenetreVente.ValeurNDebit = MetierDebit.GetLigVteNDebit().Value;

                    // les zones de saisie sont verrouillées
                    this._FenetreVente.ControlRecherche.Enabled = true;
                    this._FenetreVente.ControlCaissier.Enabled = false;
                    // The debit number and debit list stay locked while a resumed debit is edited.
                    // They are opened again by InitNewDebit.
                    this._FenetreVente.ControlNDebit.Enabled = false;
                    this._FenetreVente.RechercheParListeDebit.Enabled = false;
                    this._FenetreVente.ValeurRecherche = "";
                    this._FenetreVente.ControlRecherche.Focus();

                    // la recherche est validé
                    this._PhaseDeVente = PhaseDeVente.Vente;
                    this._FenetreVente.ListDetvte.SaisieBox = true;
                    this._FenetreVente.ListReglement.SaisieBox = true;
                    this._FenetreVente.ChangementDePhase(this._PhaseDeVente);

                    // The debit becomes current only after the phase change, just before it is
                    // shown.
                    this._MetierDebit = MetierDebit;
                    AfficheDebit();

                    // Unlike ActiveSaisieVente, the pending ticket code is applied here whether or
                    // not the debit is new.
                    if (this._MetierJourneeVente.AutoDebitAnnuleCodeTicket != null)
                    {
                        Add(this._MetierJourneeVente.AutoDebitAnnuleCodeTicket, this._FenetreVente.ControlRecherche, 0.0M);
                        this._MetierJourneeVente.AutoDebitAnnuleCodeTicket = null;
                    }

                    // For a new debit, the local "DonneeVente" value is cleared and the total is
                    // pushed to the customer display.
                    if (MetierDebit.IsCreation())
                    {
                        this._MetierDebit.SetVariableLocal("DonneeVente", null);
                        this._AddAfficheurTotal();
                    }
                }, null, true);
        }

        /// <summary>
        /// Sets the detail list's context menu items before it opens. Delete needs a selected row
        /// and the Vente phase. The client item also needs a current debit for which IsCarte is
        /// true. The card-option and defective items follow the selected row's flags.
        /// </summary>
        private void MBrowse_PopupListDetvte(object sender, EventArgs e)
        {
            // si je peut supprimer la ligne je peut modifier
            if (this._FenetreVente.ListDetvte.SelectValide() && this._PhaseDeVente == PhaseDeVente.Vente)
            {
                this._SuppListDetvte.Enabled = true;
            }
            else
            {
                this._SuppListDetvte.Enabled = false;
            }

            if (null == this._MetierDebit || this._MetierDebit.IsCarte() == false || this._PhaseDeVente != PhaseDeVente.Vente)
            {
                this._SuppClient1.Enabled = false;
            }
            else
            {
                this._SuppClient1.Enabled = true;
            }

            // Affectation de l'option carte
            if (this._FenetreVente.ListDetvte.SelectValide())
            {
                // The selected row's reference object is the DetVte line it displays.
                MetierDebit.DetVte detVte = (MetierDebit.DetVte)this._FenetreVente.ListDetvte.GetChampDeReference(this._FenetreVente.ListDetvte.Selected);
                this._ModificationOptionCarte.Enabled = detVte.IsDonneeCarteInterne;
                // The defective item is enabled only for a row already flagged Defectueux.
                this._ModificationDefectueux.Enabled = detVte.Defectueux;
            }
            else
            {
                this._ModificationOptionCarte.Enabled = false;
                this._ModificationDefectueux.Enabled = false;
            }

        }

        /// <summary>
        /// Liaison pour lancement de l'écran de ventes : Méthode généralement publique.
        /// </summary>
        /// <param name="Form">Form: Form dont l'owner est ce pluginRun.</param>
        /// <param name="MetierJourneeVente">MetierJourneeVente correspond à un enregistrement de l'enregsitrement']
        /// <param name="Liste">Controle Browse en cours.</param>
        /// <param name="No_LigVte">No_LigVte si clone ou si reprise débit.</param>
        /// <param name="clone">Test du clonage.</param>
        public void PluginRun(Form Form, MetierJourneeVente MetierJourneeVente, ListeAvecBouton Liste = null, Int64? No_LigVte = null, bool clone = false, string libelle = "")
        {
            // Owner is the same Form given here, so later messages shown on _Owner have the same
            // parent.
            this._Owner = Form;
            //TD 498 - Complément date journée vente
            this._MetierJourneeVente = MetierJourneeVente;

            // The day state is computed before the clone and resume checks, but only the switch
            // below uses it.
            MetierJourneeVente.EtatVente etatjournee = MetierJourneeVente.IsAutoriseSaisie(new ContexteFrontEnd(new ProgressTraitment(null, null, null)));

            // A resumed or cloned line goes straight to _Run whatever the day's state. The label
            // is passed only for a clone.
            if (No_LigVte != null && !clone)
            {
                this._Run(Form, Liste, No_LigVte, clone, "");
                return;
            }
            else if (No_LigVte != null && clone)
            {
                this._Run(Form, Liste, No_LigVte, clone, libelle);
                return;
            }

            // Closed, finished, station-bound and mixed-mode days show a message and stop. A day
            // in progress needs confirmation and rights, and a day not yet started runs directly.
            switch (etatjournee)
            {
                case MetierJourneeVente.EtatVente.Cloture:
                    MessageBox.Show(Form, LoadPack.Translate("Les ventes clôturées ne peuvent être modifiées"),
                        LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;

                case MetierJourneeVente.EtatVente.TermineeNonCloturee:
                    MessageBox.Show(Form, LoadPack.Translate("La vente est terminée, elle ne peut être modifiée"),
                        LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;

                case MetierJourneeVente.EtatVente.LieePostCreation:
                    MessageBox.Show(Form, LoadPack.Translate("Seul le poste qui a crée la vente peut la modifier"),
                        LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;

                case MetierJourneeVente.EtatVente.ModeVenteReelle_Et_ModeEcoleMixte:
                    MessageBox.Show(this._Owner,
                        LoadPack.Translate("Il est impossible de saisir des ventes 'en mode école' et 'en mode normal' sur une même caisse"),
                        LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;

                case MetierJourneeVente.EtatVente.EnCours:

                    // For a Support-profile user, the station's store number, a string, is
                    // compared with the day's store number as text. On a mismatch the day is
                    // refused.
                    if (SGBDM.Replicateur.CurrentUser.ProfilToken == TokenKind.Support)
                    {
                        if (Parametre.CurrentUser.Params.No_Magasin != MetierJourneeVente.GetEntVteNoMagasin().ToString())
                        {
                            MessageBox.Show(Form,LoadPack.Translate("Un poste caisse ne peut pas modifier une journée de ventes d'un autre magasin"),
                            LoadPack.Translate("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    // The default button is No. Yes asks for the edit and card-sale rights: one
                    // callback runs _Run and the other closes the owner.
                    if (MessageBox.Show(this._Owner,
                        LoadPack.Translate("Le magasin, la caisse ou la date de la journée de ventes ne correspond pas au poste ou à la date d'aujourd'hui.\nVoulez-vous continuer ?"),
                        LoadPack.Translate("Attention"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        VBVerrouNext.Autorisation(new ContexteFrontEnd(new Traitment()), CSTRights.Gestion_Des_Journees_De_Vente_Edition, CSTRights.Saisie_De_Vente_Carte,
                                      Form, MetierJourneeVente.GetUMsgLogEntVte(), () => this._Run(Form, Liste), () => this._Owner.Close());
                    }
                    else if (Liste == null)
                    {
                        this._Owner.Close();
                    }
                    break;

                case MetierJourneeVente.EtatVente.NonDemarre:
                    // A day not yet started needs no confirmation or rights check.
                    this._Run(Form, Liste);
                    break;
            }
        }
        #endregion Méthodes Event interface
    }
}
