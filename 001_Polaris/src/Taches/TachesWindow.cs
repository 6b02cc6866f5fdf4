using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LoadResources;
using PlugIns;
using RepGestionBase;
using RepGestionBase.Utilitaire.TacheCron;

namespace Polaris.Taches
{
    /// <summary>
    /// L'écran des tâches planifiées : les tâches de tous les plug-ins par catégorie ; pour la
    /// tâche choisie, son contrôle de réglage (chargé depuis le nom que donne son PluginCronTache)
    /// reçoit les arguments gardés ; Enregistrer garde ce qu'il rend ; Exécuter maintenant lance la
    /// tâche et montre son message. Sa planification (active, toutes les N heures, prochaine
    /// exécution), que suit le démon, est gardée avec les réglages.
    /// </summary>
    public class TachesWindow : Form
    {
        readonly RepEnvironment _Environnement;
        readonly ListBox _Liste = new ListBox { Dock = DockStyle.Left, Width = 320 };
        readonly Panel _Reglage = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        readonly TextBox _Message = new TextBox { Dock = DockStyle.Bottom, Height = 90, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        readonly Button _Enregistrer = new Button { Text = LoadPack.Translate("Enregistrer les réglages"), Width = 170 };
        readonly Button _Executer = new Button { Text = LoadPack.Translate("Exécuter maintenant"), Width = 170 };
        readonly CheckBox _Actif = new CheckBox { Text = LoadPack.Translate("Active"), AutoSize = true };
        readonly NumericUpDown _Periodicite = new NumericUpDown { Maximum = 8760, Width = 60 };
        readonly DateTimePicker _Prochaine = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm", ShowCheckBox = true, Width = 160 };
        ICronConfControl _Controle;

        public TachesWindow() : this(RepEnvironment.Current) { }

        public TachesWindow(RepEnvironment Environnement)
        {
            _Environnement = Environnement ?? RepEnvironment.Current;
            Text = LoadPack.Translate("Tâches planifiées");
            Size = new Size(980, 640);
            StartPosition = FormStartPosition.CenterParent;
            var bas = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            bas.Controls.Add(_Executer);
            bas.Controls.Add(_Enregistrer);
            bas.Controls.AddRange(new Control[] { _Prochaine, new Label { Text = LoadPack.Translate("Prochaine exécution"), AutoSize = true },
                _Periodicite, new Label { Text = LoadPack.Translate("Toutes les (heures)"), AutoSize = true }, _Actif });
            Controls.Add(_Reglage);
            Controls.Add(_Liste);
            Controls.Add(_Message);
            Controls.Add(bas);
            foreach (var t in PluginTaches.CronTaches.OrderBy(t => t.Categorie).ThenBy(t => t.Label))
                _Liste.Items.Add(new Element(t));
            _Liste.SelectedIndexChanged += (s, e) => Afficher();
            _Enregistrer.Click += (s, e) => Enregistrer();
            _Executer.Click += (s, e) => ExecuterMaintenant();
            _Enregistrer.Enabled = _Executer.Enabled = false;
        }

        sealed class Element
        {
            public readonly PluginCronTache Tache;
            public Element(PluginCronTache t) { Tache = t; }
            public override string ToString() => (Tache.Categorie == "" ? "" : Tache.Categorie + " / ") + Tache.Label;
        }

        public PluginCronTache TacheChoisie => (_Liste.SelectedItem as Element)?.Tache;

        /// <summary>
        /// Le contrôle de réglage de la tâche choisie (null si elle n'en a pas).
        /// </summary>
        public ICronConfControl Controle => _Controle;

        /// <summary>
        /// Le message de la dernière exécution.
        /// </summary>
        public string Message => _Message.Text;

        /// <summary>La planification de la tâche choisie (Prochaine non cochée : au prochain tour du démon).</summary>
        public CheckBox Actif => _Actif;
        public NumericUpDown Periodicite => _Periodicite;
        public DateTimePicker Prochaine => _Prochaine;

        /// <summary>
        /// Choisit la tâche de ce libellé.
        /// </summary>
        public void Choisir(string Libelle)
        {
            for (int i = 0; i < _Liste.Items.Count; i++)
                if (((Element)_Liste.Items[i]).Tache.Label == Libelle) { _Liste.SelectedIndex = i; return; }
            throw new ArgumentException(LoadPack.StringFormat("Tâche inconnue : {0}", Libelle));
        }

        void Afficher()
        {
            _Reglage.Controls.Clear();
            _Reglage.AutoScrollMinSize = Size.Empty;
            _Controle = null;
            var t = TacheChoisie;
            _Enregistrer.Enabled = _Executer.Enabled = t != null;
            if (t == null) return;
            var p = GestionTaches.LirePlanification(_Environnement, t.Label);
            _Actif.Checked = p.Item1;
            _Periodicite.Value = p.Item2;
            _Prochaine.Value = p.Item3 ?? DateTime.Now;
            _Prochaine.Checked = p.Item3 != null;
            try
            {
                _Controle = t.CreateConfControl();
                if (_Controle != null)
                {
                    _Controle.LoadFromString(GestionTaches.LireArgs(_Environnement, t.Label));
                    // The panel fills its place and keeps at least its own size: the place scrolls.
                    if (_Controle is Control c) { _Reglage.AutoScrollMinSize = c.Size; c.Dock = DockStyle.Fill; _Reglage.Controls.Add(c); }
                }
                else if (t.ConfControl != "")
                    _Reglage.Controls.Add(new Label { AutoSize = true, Text = LoadPack.StringFormat("Contrôle de réglage introuvable : {0}", t.ConfControl) });
            }
            catch (Exception e)
            {
                _Controle = null;
                _Reglage.Controls.Add(new Label { AutoSize = true, Text = e.Message });
            }
        }

        /// <summary>
        /// Garde les arguments rendus par le contrôle de réglage.
        /// </summary>
        public void Enregistrer()
        {
            var t = TacheChoisie;
            if (t == null) return;
            long profil = GestionTaches.LireProfil(_Environnement, t.Label);
            string args = _Controle?.SaveToString() ?? GestionTaches.LireArgs(_Environnement, t.Label);
            // A settings control answers "" when its checks refuse the entry: nothing is saved.
            if (_Controle != null && args == "")
            {
                _Message.Text = LoadPack.Translate("Réglages incomplets : non enregistrés");
                return;
            }
            GestionTaches.EnregistrerArgs(_Environnement, t.Label, args, profil);
            // Mono's NumericUpDown keeps its Value until the text typed is validated: the text is read.
            GestionTaches.EnregistrerPlanification(_Environnement, t.Label, _Actif.Checked, int.TryParse(_Periodicite.Text, out int heures) ? heures : (int)_Periodicite.Value, _Prochaine.Checked ? _Prochaine.Value : (DateTime?)null);
            _Controle?.PostData(profil.ToString());
            _Message.Text = LoadPack.Translate("Réglages enregistrés");
        }

        /// <summary>
        /// Exécute la tâche choisie et montre son message.
        /// </summary>
        public void ExecuterMaintenant()
        {
            var t = TacheChoisie;
            if (t == null) return;
            Cursor = Cursors.WaitCursor;
            try
            {
                var r = GestionTaches.Executer(_Environnement, t.Label);
                _Message.Text = (r.IsError ? LoadPack.Translate("Erreur") + " : " : "") + r.Message;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
