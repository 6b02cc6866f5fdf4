/*
 * Edits the settings of a scheduled SMS and mailing task. LoadFromString reads the XML into an
 * options object, kept in _Args, and fills the controls from it. SaveToString writes the control
 * values back into that same object and turns it into XML, so fields that no control shows are
 * saved as they were read. LoadFromString should run before SaveToString; otherwise a fresh
 * default options object is saved. PostData does nothing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LoadResources;
using norteRo.Metier.Client;
using norteRo.Utilitaire;
using RepGestionBase.Utilitaire.TacheCron;

namespace Mailing
{
    /// <summary>
    /// Settings of the task "SMS et Mailing automatique" (SMSAutoOptions): the event date of the
    /// customers selected (none, or date 1, 2 or 3 of the member) and how many days before it,
    /// all customers or not, the sending methods, whether the SMS are sent and their text, the
    /// vouchers and their amount. The customer filters and the other mailing options are kept as
    /// they were read.
    /// </summary>
    public class AutoSMS : UserControl, ICronConfControl
    {
        /// <summary>
        /// Shared by LoadFromString and SaveToString: a load replaces it, and a save changes only
        /// the fields the controls show.
        /// </summary>
        SMSAutoOptions _Args = new SMSAutoOptions();

        readonly ComboBox _TypeFiltre = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        readonly NumericUpDown _NJourA = new NumericUpDown { Minimum = 0, Maximum = 365, Width = 70 };
        readonly CheckBox _TousLesClients = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Tous les clients") };
        readonly CheckedListBox _Methodes = new CheckedListBox { Width = 220, Height = 110, CheckOnClick = true };
        readonly CheckBox _EnvoiSMS = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Envoyer les SMS") };
        readonly TextBox _Message = new TextBox { Width = 360, Height = 60, Multiline = true };
        readonly CheckBox _Bons = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Générer des bons") };
        readonly NumericUpDown _Montant = new NumericUpDown { Minimum = 0, Maximum = 100000, DecimalPlaces = 2, Width = 90 };

        static Label Titre(string Texte) => new Label { AutoSize = true, Text = Texte, Padding = new Padding(0, 6, 0, 0) };

        public AutoSMS()
        {
            _TypeFiltre.Items.AddRange(new object[] { LoadPack.Translate("Sans date d'événement"), LoadPack.Translate("Date d'événement 1"), LoadPack.Translate("Date d'événement 2"), LoadPack.Translate("Date d'événement 3") });
            // Every sending type except Mobile gets a row. Methods is rebuilt on save from the
            // ticked rows only, so Mobile is never among the methods saved.
            foreach (MetierMailing.TypeEnvoi t in Enum.GetValues(typeof(MetierMailing.TypeEnvoi)))
                if (t != MetierMailing.TypeEnvoi.Mobile) _Methodes.Items.Add(t);
            FlowLayoutPanel p = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            p.Controls.AddRange(new Control[] { Titre(LoadPack.Translate("Clients dont la date d'événement est")), _TypeFiltre,
                Titre(LoadPack.Translate("Dans (jours)")), _NJourA, _TousLesClients, Titre(LoadPack.Translate("Méthodes d'envoi")), _Methodes,
                _EnvoiSMS, Titre(LoadPack.Translate("Message SMS")), _Message, _Bons, Titre(LoadPack.Translate("Montant du bon")), _Montant });
            Controls.Add(p);
        }

        public ComboBox TypeFiltre => _TypeFiltre;
        public NumericUpDown NJourA => _NJourA;
        public CheckBox TousLesClients => _TousLesClients;
        public CheckedListBox Methodes => _Methodes;
        public CheckBox EnvoiSMS => _EnvoiSMS;
        public TextBox Message => _Message;
        public CheckBox Bons => _Bons;
        public NumericUpDown Montant => _Montant;

        public void LoadFromString(string XML)
        {
            _Args = SMSAutoOptions.LoadFromXML(XML);
            MetierMailing.MailingParams p = _Args.MailingParams;
            // The value is clamped to the four entries of the list, 0 to 3, so a stored 7 selects
            // entry 3 and a stored -2 selects entry 0.
            _TypeFiltre.SelectedIndex = Math.Max(0, Math.Min(3, _Args.TypeFiltre));
            // A NumericUpDown throws when Value is set outside its Minimum and Maximum, so the
            // value read is clamped to 0..365 first: 400 shows as 365.
            _NJourA.Value = Math.Max(0, Math.Min(365, _Args.NJourA));
            _TousLesClients.Checked = p.AllClient;
            for (int i = 0; i < _Methodes.Items.Count; i++)
                _Methodes.SetItemChecked(i, p.Methods.Contains((MetierMailing.TypeEnvoi)_Methodes.Items[i]));
            _EnvoiSMS.Checked = _Args.AutoSMS;
            _Message.Text = p.SmsMessage ?? "";
            _Bons.Checked = p.Bons != null && p.Bons.GenerationBon;
            // A missing Bons gives 0, and any other amount is clamped to the control's range of 0
            // to 100000.
            _Montant.Value = p.Bons == null ? 0 : Math.Max(0, Math.Min(100000, p.Bons.Montant));
        }

        public string SaveToString()
        {
            MetierMailing.MailingParams p = _Args.MailingParams;
            // After a load this is 0 to 3; before any load it can be -1, when nothing is selected.
            _Args.TypeFiltre = _TypeFiltre.SelectedIndex;
            // Mono's NumericUpDown keeps its Value until the text typed is validated: the text is read.
            _Args.NJourA = int.TryParse(_NJourA.Text, out int jours) ? jours : (int)_NJourA.Value;
            _Args.AutoSMS = _EnvoiSMS.Checked;
            p.AllClient = _TousLesClients.Checked;
            p.Methods = _Methodes.CheckedItems.Cast<MetierMailing.TypeEnvoi>().ToArray();
            p.SmsMessage = _Message.Text;
            // Bons is created when none was read, so the voucher flag and amount always have an
            // object to hold them.
            p.Bons = p.Bons ?? new MetierMailing.InfoBon();
            p.Bons.GenerationBon = _Bons.Checked;
            // As with the days, the typed text comes first, parsed with the current culture; empty
            // or unreadable text falls back to Value.
            p.Bons.Montant = decimal.TryParse(_Montant.Text, out decimal montant) ? montant : _Montant.Value;
            _Args.MailingParams = p;
            return _Args.ToXml();
        }

        /// <summary>
        /// The settings reach the caller only through SaveToString.
        /// </summary>
        public void PostData(string NoProfil)
        {
        }
    }
}
