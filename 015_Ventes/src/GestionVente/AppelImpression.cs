using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using piu_Ventes;
using TemplateObjet.API;

namespace Ventes.GestionVente
{
    /// <summary>
    /// Asked at the end of a sale: how the customer gets the receipt. The choice is the
    /// DialogResult: Yes a paper receipt, OK by e-mail (to Email), Abort a dematerialised receipt
    /// (the customer scans a code), Cancel no receipt; closing the window otherwise chooses
    /// nothing.
    /// </summary>
    public class AppelImpression : VForm
    {
        readonly MetierDebit _Debit;
        readonly TextBox _Email = new TextBox();
        readonly Label _Info = new Label();
        readonly Button _Papier = new Button();
        readonly Button _Mail = new Button();
        readonly Button _Dematerialise = new Button();
        readonly Button _Aucun = new Button();

        public AppelImpression(MetierDebit Debit)
        {
            _Debit = Debit;
            Text = LoadPack.Translate("Ticket de caisse");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 170);

            _Info.SetBounds(12, 10, 396, 40);
            var lmail = new Label { Text = LoadPack.Translate("E-mail :"), AutoSize = true, Location = new Point(12, 60) };
            _Email.SetBounds(80, 57, 328, 22);
            _Email.Name = "Email";
            _Email.TextChanged += (s, e) => MajBoutons();

            Bouton(_Papier, "Papier", LoadPack.Translate("Ticket papier"), DialogResult.Yes, 12);
            Bouton(_Mail, "Mail", LoadPack.Translate("Par e-mail"), DialogResult.OK, 112);
            Bouton(_Dematerialise, "Dematerialise", LoadPack.Translate("Dématérialisé"), DialogResult.Abort, 212);
            Bouton(_Aucun, "Aucun", LoadPack.Translate("Pas de ticket"), DialogResult.Cancel, 312);
            Controls.AddRange(new Control[] { _Info, lmail, _Email });
            AcceptButton = _Papier;
            Load += (s, e) => { MajInfo(); MajBoutons(); };
        }

        void Bouton(Button b, string Nom, string Texte, DialogResult Resultat, int x)
        {
            b.Name = Nom;
            b.Text = Texte;
            b.SetBounds(x, 110, 96, 40);
            b.Click += (s, e) => { DialogResult = Resultat; Close(); };
            Controls.Add(b);
        }

        /// <summary>Address the receipt is sent to (the member's when known).</summary>
        public string Email
        {
            get { return _Email.Text.Trim(); }
            set { _Email.Text = value ?? ""; }
        }

        /// <summary>Number of the member the sale is for (null: none).</summary>
        public long? NoMembre { get; set; }

        /// <summary>A paper receipt may be chosen (a receipt printer is at hand).</summary>
        public bool OnImpression { get; set; } = true;

        /// <summary>Asked at the till: the dematerialised receipt may be chosen.</summary>
        public bool Caisse { get; set; }

        void MajInfo()
        {
            string s = "";
            if (_Debit != null)
                s = LoadPack.StringFormat(_Debit.MetierJourneeVente.GetNumberFormatInfo(), "Vente de {0:c}", _Debit.GetLigVtePVTTTC());
            if (NoMembre.HasValue)
                s += (s != "" ? " - " : "") + LoadPack.StringFormat("Membre n° {0}", NoMembre.Value);
            _Info.Text = s;
        }

        void MajBoutons()
        {
            _Papier.Enabled = OnImpression;
            _Dematerialise.Enabled = Caisse;
            _Mail.Enabled = FormatString.IsMail(Email);
        }
    }
}
