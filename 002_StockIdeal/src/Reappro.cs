using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LoadResources;
using norteRo.StockMini;
using RepGestionBase;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using VirtualObjects;

namespace StockIdeal
{
    /// <summary>
    /// Settings of the task "Réapprovisionnement par stocks d'alerte" (the string
    /// "StockIdeal.Reappro,StockIdeal" of its entry), kept as ReapproArgs: how the needs are met
    /// (transfers, orders or both), which priorities rank the stores, the safety stock, the forced
    /// alert level, the options of the orders; the stores taking part with their flags and
    /// priorities as receiver and giver; the suppliers with their priorities. The arguments it does
    /// not show (article filter, sales dates...) are kept as they were read.
    /// </summary>
    public class Reappro : UserControl, ICronConfControl
    {
        /// <summary>
        /// Kept from LoadFromString to SaveToString so arguments with no control here are written
        /// back as read.
        /// </summary>
        ReapproArgs _Args = new ReapproArgs();

        /// <summary>
        /// Item order follows the enum values: the selected index is cast to MethReappro, StockSecu
        /// or TypePriorite both ways.
        /// </summary>
        readonly ComboBox _Methode = Liste(LoadPack.Translate("Transferts"), LoadPack.Translate("Commandes"), LoadPack.Translate("Transferts et commandes"));
        readonly ComboBox _Priorites = Liste(LoadPack.Translate("Priorités enregistrées"), LoadPack.Translate("Priorités calculées"), LoadPack.Translate("Priorités forcées"));
        readonly ComboBox _StockSecu = Liste(LoadPack.Translate("Aucun"), LoadPack.Translate("Fixe"), LoadPack.Translate("Pourcentage"));
        readonly NumericUpDown _StockSecuValeur = new NumericUpDown { Minimum = 0, Maximum = 100000, Width = 70 };
        /// <summary>
        /// -1 is the "none" value of the forced stock mini.
        /// </summary>
        readonly NumericUpDown _StockMiniForce = new NumericUpDown { Minimum = -1, Maximum = 100000, Width = 70 };
        readonly CheckBox _Franco = Case(LoadPack.Translate("Respecter le franco des fournisseurs"));
        readonly CheckBox _Cloture = Case(LoadPack.Translate("Clôture automatique"));
        readonly CheckBox _DepotSpecial = Case(LoadPack.Translate("Dépôt spécial"));
        readonly CheckBox _Lissage = Case(LoadPack.Translate("Lissage"));
        readonly CheckBox _SansMouvement = Case(LoadPack.Translate("Sans mouvement"));
        readonly DateTimePicker _Livraison = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        readonly DataGridView _Magasins = Grille();
        readonly DataGridView _Fournisseurs = Grille();
        readonly Label _Erreur = new Label { AutoSize = true, ForeColor = System.Drawing.Color.DarkRed };

        static ComboBox Liste(params string[] Valeurs)
        {
            var c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170 };
            c.Items.AddRange(Valeurs);
            return c;
        }

        static CheckBox Case(string Texte) => new CheckBox { AutoSize = true, Text = Texte };

        /// <summary>
        /// Rows cannot be added or deleted: stores and suppliers come only from the arguments.
        /// </summary>
        static DataGridView Grille() => new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };

        static Label Titre(string Texte) => new Label { AutoSize = true, Text = Texte, Padding = new Padding(0, 6, 0, 0) };

        public Reappro()
        {
            // Column Names are read by SaveToString; renaming one breaks it.
            _Magasins.Columns.Add(new DataGridViewTextBoxColumn { Name = "Code", HeaderText = LoadPack.Translate("Code"), ReadOnly = true });
            _Magasins.Columns.Add(new DataGridViewTextBoxColumn { Name = "Magasin", HeaderText = LoadPack.Translate("Magasin"), ReadOnly = true });
            _Magasins.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Recoit", HeaderText = LoadPack.Translate("Reçoit") });
            _Magasins.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Donne", HeaderText = LoadPack.Translate("Donne") });
            // An int ValueType makes the grid refuse non-numeric priorities.
            _Magasins.Columns.Add(new DataGridViewTextBoxColumn { Name = "PrioriteR", HeaderText = LoadPack.Translate("Priorité en réception"), ValueType = typeof(int) });
            _Magasins.Columns.Add(new DataGridViewTextBoxColumn { Name = "PrioriteE", HeaderText = LoadPack.Translate("Priorité en émission"), ValueType = typeof(int) });
            _Fournisseurs.Columns.Add(new DataGridViewTextBoxColumn { Name = "Fournisseur", HeaderText = LoadPack.Translate("Fournisseur"), ReadOnly = true });
            _Fournisseurs.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Actif", HeaderText = LoadPack.Translate("Actif") });
            _Fournisseurs.Columns.Add(new DataGridViewTextBoxColumn { Name = "Priorite", HeaderText = LoadPack.Translate("Priorité"), ValueType = typeof(int) });
            _Fournisseurs.Columns.Add(new DataGridViewTextBoxColumn { Name = "Franco", HeaderText = LoadPack.Translate("Franco"), ReadOnly = true });

            var options = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
            options.Controls.AddRange(new Control[]
            {
                Titre(LoadPack.Translate("Méthode")), _Methode, Titre(LoadPack.Translate("Priorités")), _Priorites,
                Titre(LoadPack.Translate("Stock de sécurité")), _StockSecu, _StockSecuValeur,
                Titre(LoadPack.Translate("Stock mini forcé (-1 : aucun)")), _StockMiniForce,
                Titre(LoadPack.Translate("Livraison prévue")), _Livraison,
                _Franco, _Cloture, _DepotSpecial, _Lissage, _SansMouvement, _Erreur,
            });

            // Added before the options so it is docked last and fills below them.
            var listes = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            listes.Panel1.Controls.Add(_Magasins);
            listes.Panel1.Controls.Add(new Label { Dock = DockStyle.Top, Text = LoadPack.Translate("Magasins") });
            listes.Panel2.Controls.Add(_Fournisseurs);
            listes.Panel2.Controls.Add(new Label { Dock = DockStyle.Top, Text = LoadPack.Translate("Priorités des fournisseurs") });

            Controls.Add(listes);
            Controls.Add(options);
            MinimumSize = new System.Drawing.Size(500, 400);
        }

        public DataGridView Magasins => _Magasins;

        public DataGridView Fournisseurs => _Fournisseurs;

        public ComboBox Methode => _Methode;

        public ComboBox Priorites => _Priorites;

        /// <summary>
        /// Shows the stored arguments ("" : those of a new restock), with every store in service
        /// and every supplier of the base (those not in the arguments yet are added after the
        /// others).
        /// </summary>
        public void LoadFromString(string XML)
        {
            _Args = string.IsNullOrWhiteSpace(XML) ? new ReapproArgs() : ReapproArgs.LoadFromXML(XML);
            RepEnvironment env = RepEnvironment.Current;
            // Without an environment or pool, only the stores and suppliers already in the XML are
            // shown.
            if (env != null && env.Pool != null)
            {
                _Args.PrioritesMagasin.LoadAllMags(new ProgressTraitment(), env.Pool);
                _Args.PrioritesFournisseur.LoadAllFourns(new ProgressTraitment(), env.UserParams, "", env.Pool);
            }

            _Methode.SelectedIndex = (int)_Args.MethodeReappro;
            // Clamped to 0..2, the three priority items.
            _Priorites.SelectedIndex = Math.Max(0, Math.Min(2, _Args.TypePriorite));
            _StockSecu.SelectedIndex = (int)_Args.StockSecuType;
            // Kept at or above the control's Minimum of 0, which Value would otherwise reject.
            _StockSecuValeur.Value = Math.Max(0, _Args.StockSecuValue);
            _StockMiniForce.Value = Math.Max(-1, _Args.ForcedStockMini);
            _Franco.Checked = _Args.Franco;
            _Cloture.Checked = _Args.ClotureAuto;
            _DepotSpecial.Checked = _Args.DepotSpecial;
            _Lissage.Checked = _Args.Lissage;
            _SansMouvement.Checked = _Args.SansMouvement;
            // DateTimePicker rejects a date below MinDate, so an unset date shows today.
            _Livraison.Value = _Args.DatePrevLivraison < _Livraison.MinDate ? DateTime.Today : _Args.DatePrevLivraison;

            _Magasins.Rows.Clear();
            foreach (Magasin m in _Args.PrioritesMagasin.Magasins)
            {
                int i = _Magasins.Rows.Add(m.Code_Magasin, m.Libelle, m.ActifR, m.ActifE, m.PrioriteR, m.PrioriteE);
                // The row keeps its Magasin; SaveToString writes the edited cells back into it.
                _Magasins.Rows[i].Tag = m;
            }
            _Fournisseurs.Rows.Clear();
            foreach (Fournisseur f in _Args.PrioritesFournisseur.Fournisseurs)
            {
                int i = _Fournisseurs.Rows.Add(f.ToString(), f.Actif, f.Priorite, f.Franco);
                _Fournisseurs.Rows[i].Tag = f;
            }
            _Erreur.Text = "";
        }

        static int Entier(object Valeur, int Defaut)
        {
            // An empty or non-numeric cell keeps the previous value; "abc" gives Defaut.
            return Valeur != null && int.TryParse(Convert.ToString(Valeur), out int n) ? n : Defaut;
        }

        /// <summary>
        /// The arguments as shown; "" (refused) when no store receives, since nothing could then be
        /// restocked.
        /// </summary>
        public string SaveToString()
        {
            // Commits the cell being typed in, so its value is read below.
            _Magasins.EndEdit();
            _Fournisseurs.EndEdit();
            bool unReceveur = false;
            foreach (DataGridViewRow r in _Magasins.Rows)
            {
                var m = (Magasin)r.Tag;
                // An unset check cell gives false.
                m.ActifR = Convert.ToBoolean(r.Cells["Recoit"].Value);
                m.ActifE = Convert.ToBoolean(r.Cells["Donne"].Value);
                m.PrioriteR = Entier(r.Cells["PrioriteR"].Value, m.PrioriteR);
                m.PrioriteE = Entier(r.Cells["PrioriteE"].Value, m.PrioriteE);
                unReceveur |= m.ActifR;
            }
            foreach (DataGridViewRow r in _Fournisseurs.Rows)
            {
                var f = (Fournisseur)r.Tag;
                f.Actif = Convert.ToBoolean(r.Cells["Actif"].Value);
                f.Priorite = Entier(r.Cells["Priorite"].Value, f.Priorite);
            }
            // Row edits are already copied into the stores and suppliers of _Args when this
            // refuses; the options below are not.
            if (!unReceveur)
            {
                _Erreur.Text = LoadPack.Translate("Aucun magasin ne reçoit : choisissez au moins un magasin en réception.");
                return "";
            }
            _Erreur.Text = "";

            // SelectedIndex is -1 when nothing is chosen; that is read as the first item.
            _Args.MethodeReappro = (ManageReappro.MethReappro)Math.Max(0, _Methode.SelectedIndex);
            _Args.TypePriorite = Math.Max(0, _Priorites.SelectedIndex);
            _Args.StockSecuType = (ManageReappro.StockSecu)Math.Max(0, _StockSecu.SelectedIndex);
            _Args.StockSecuValue = (int)_StockSecuValeur.Value;
            _Args.ForcedStockMini = (int)_StockMiniForce.Value;
            _Args.Franco = _Franco.Checked;
            _Args.ClotureAuto = _Cloture.Checked;
            _Args.DepotSpecial = _DepotSpecial.Checked;
            _Args.Lissage = _Lissage.Checked;
            _Args.SansMouvement = _SansMouvement.Checked;
            // Only the date part is kept.
            _Args.DatePrevLivraison = _Livraison.Value.Date;
            return _Args.ToXml();
        }

        public void PostData(string NoProfil)
        {
        }
    }
}
