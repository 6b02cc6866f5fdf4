using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using norteRo.Metier.Vente;
using RepGestionBase;
using RepMetier;

namespace GestionVteBis.TicketService
{
    /// <summary>
    /// The follow-up record of a service sold at the till (ts_suivis, MetierSuiviService): the
    /// customer's note, the service's note, the day it was taken and its price. The sale screen
    /// gives its context (SetBrowseContext: kind of service, store, customer, unit price x 1000,
    /// sale line) and the kind of service (Init); LoadData("") opens a new follow-up, LoadData(n)
    /// follow-up n. OK writes it; with SetAgainFlag(true) the window then offers a new follow-up
    /// of the same context, otherwise it closes.
    /// </summary>
    public partial class ModifGestionService : UserControl, IBrowseRecordFormTemplate
    {
        private readonly VegaControl.VLabel vTitre = new VegaControl.VLabel();
        private readonly VegaControl.VTextBox vNoteClient = new VegaControl.VTextBox();
        private readonly VegaControl.VTextBox vNoteService = new VegaControl.VTextBox();
        private readonly DateTimePicker vDateCreation = new DateTimePicker();
        private readonly NumericUpDown vPvt = new NumericUpDown();
        private Form _Owner;
        private VForm _Fenetre;
        private MetierSuiviService _Metier = new MetierSuiviService();
        private MetierTicketService _MetierTicketService;
        private long?[] _Contexte = new long?[0];
        private bool _Again;
        private bool _Valide;
        private object _Reference;

        /// <summary>The options of the kind of service (copies printed, notification...).</summary>
        public MetierTicketService.cInfoService InfoService { get; set; } = new MetierTicketService.cInfoService();

        /// <summary>The follow-up shown (a MetierSuiviService).</summary>
        public CMetier Metier => _Metier;

        public ModifGestionService()
        {
            Size = new Size(420, 260);
            vTitre.SetBounds(8, 6, 400, 22);
            var l1 = new VegaControl.VLabel { Text = LoadPack.Translate("Note du client"), Left = 8, Top = 32, Width = 400 };
            vNoteClient.Multiline = true;
            vNoteClient.SetBounds(8, 52, 400, 60);
            var l2 = new VegaControl.VLabel { Text = LoadPack.Translate("Note du service"), Left = 8, Top = 118, Width = 400 };
            vNoteService.Multiline = true;
            vNoteService.SetBounds(8, 138, 400, 50);
            var l3 = new VegaControl.VLabel { Text = LoadPack.Translate("Pris le"), Left = 8, Top = 199, Width = 90 };
            vDateCreation.SetBounds(100, 196, 120, 22);
            vDateCreation.Format = DateTimePickerFormat.Short;
            var l4 = new VegaControl.VLabel { Text = LoadPack.Translate("Prix"), Left = 230, Top = 199, Width = 50 };
            vPvt.SetBounds(290, 196, 118, 22);
            vPvt.DecimalPlaces = 2;
            vPvt.Minimum = -1000000;
            vPvt.Maximum = 1000000;
            Controls.AddRange(new Control[] { vTitre, l1, vNoteClient, l2, vNoteService, l3, vDateCreation, l4, vPvt });
        }

        /// <summary>The kind of service of the follow-up.</summary>
        public void Init(MetierTicketService MetierTicketService)
        {
            _MetierTicketService = MetierTicketService;
            InfoService = MetierTicketService.InfoService;
            vTitre.Text = InfoService.Titre != "" ? InfoService.Titre : MetierTicketService.GetTicketServiceLibelle() ?? "";
        }

        /// <summary>After a write, a new follow-up of the same context is offered (true) or the window closes.</summary>
        public void SetAgainFlag(bool Again)
        {
            _Again = Again;
        }

        /// <summary>long?[]: kind of service, store, customer, unit price x 1000, sale line.</summary>
        public void SetBrowseContext(object Data)
        {
            _Contexte = Data as long?[] ?? new long?[0];
        }

        long? Contexte(int i) => i < _Contexte.Length ? _Contexte[i] : null;

        /// <summary>The kind of service of the follow-up (given by Init, else read from the context).</summary>
        public MetierTicketService GetMetierTicketService(ContexteMetier ContexteMetier)
        {
            if (_MetierTicketService == null && Contexte(0) != null)
                _MetierTicketService = MetierTicketService.LoadFromTicketService(ContexteMetier, Contexte(0).Value.ToString());
            return _MetierTicketService;
        }

        public VForm CreateRecordWindow(Form Owner)
        {
            _Owner = Owner;
            var f = new VForm { Text = LoadPack.Translate("Suivi de service"), StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 300), FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false };
            Dock = DockStyle.Top;
            var ok = new VegaControl.VButton { Text = LoadPack.Translate("OK"), Left = 252, Top = 266, Width = 75, Height = 28 };
            var annuler = new VegaControl.VButton { Text = LoadPack.Translate("Annuler"), Left = 333, Top = 266, Width = 75, Height = 28, DialogResult = DialogResult.Cancel };
            ok.Click += delegate { Valider(); };
            annuler.Click += delegate { f.Close(); };
            f.Controls.Add(this);
            f.Controls.Add(ok);
            f.Controls.Add(annuler);
            f.CancelButton = annuler;
            _Fenetre = f;
            return f;
        }

        /// <summary>Reads follow-up Reference ("" or null: a new one from the context) and shows the window.</summary>
        public void LoadData(object Reference)
        {
            _Reference = Reference;
            _Valide = false;
            string no = Convert.ToString(Reference ?? "");
            if (no != "")
                SGBDM.Action(_Owner, c => _Metier = MetierSuiviService.LoadFromSuiviService(c, Convert.ToInt64(no)));
            else
                _Metier = Nouveau();
            vNoteClient.Text = no != "" ? _Metier.GetTSSuivieNoteClient() ?? "" : "";
            vNoteService.Text = no != "" ? _Metier.GetTSSuivieNoteService() ?? "" : "";
            vDateCreation.Value = no != "" ? _Metier.GetTSSuivieDateCreation() : DateTime.Today;
            vPvt.Value = no != "" ? _Metier.GetTSSuiviePVT() : (Contexte(3) ?? 0) / 1000m;
            if (_Fenetre != null && !_Fenetre.Visible)
                _Fenetre.ShowOwned(_Owner);
        }

        /// <summary>A new follow-up of the context: kind of service, store, customer, sale line.</summary>
        MetierSuiviService Nouveau()
        {
            var m = new MetierSuiviService();
            m.SetTSSuivieNoTSParams(Contexte(0) ?? (_MetierTicketService != null ? _MetierTicketService.GetTicketServiceNoTSParams() : (long?)null));
            m.SetTSSuivieNoMagasin(Contexte(1));
            m.SetTSSuivieNoMembre(Contexte(2));
            m.SetTSSuivieNoDetVte(Contexte(4));
            return m;
        }

        /// <summary>Writes the follow-up with what was typed (its checks may refuse it).</summary>
        internal void Ecrire(ContexteMetier ContexteMetier)
        {
            _Metier.SetTSSuivieNoteClient(vNoteClient.Text);
            _Metier.SetTSSuivieNoteService(vNoteService.Text);
            _Metier.SetTSSuivieDateCreation(vDateCreation.Value);
            _Metier.SetTSSuiviePVT(vPvt.Value);
            _Metier.Sauvegarde(ContexteMetier);
        }

        void Valider()
        {
            bool ecrit = false;
            SGBDM.Action(_Fenetre, c => { Ecrire(c); ecrit = true; });
            if (!ecrit)
                return;
            _Valide = true;
            _Reference = _Metier.GetTSSuivieNoTSSuivis();
            if (_Again)
            {
                LoadData("");
                _Valide = true;
                return;
            }
            _Fenetre.DialogResult = DialogResult.OK;
            _Fenetre.Close();
        }

        public bool GetIfRecordValidated() => _Valide;

        public object GetActiveReference() => _Reference;
    }
}
