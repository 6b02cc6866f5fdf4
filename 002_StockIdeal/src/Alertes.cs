using System;
using System.Drawing;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using Listes;
using LoadResources;
using norteRo.StockMini;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace StockIdeal
{
    /// <summary>
    /// "Saisie dynamique": the stock alerts (table alerte) that the stock-alert scan
    /// (ScanStockIdealAlerts) checks: label, type (sales above / below a share of the available
    /// quantity), coefficient, start date, number of days it stays active (0: always) and the
    /// article filter (XML of the filter engine, empty: every article). An alert is created,
    /// modified or put in quarantine (deleted) here.
    /// </summary>
    public class Alertes : AvForm.VForm
    {
        public readonly BListView ListeAlertes = new BListView();
        public readonly TextBox vLibelle = new TextBox();
        public readonly ComboBox vType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The coefficient runs from 0 to 1000 in steps of 0.05, with two decimals.
        /// </summary>
        public readonly NumericUpDown vCoefficient = new NumericUpDown { DecimalPlaces = 2, Increment = 0.05m, Maximum = 1000 };
        public readonly DateTimePicker vDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
        public readonly NumericUpDown vJours = new NumericUpDown { Maximum = 3650 };
        public readonly TextBox vFiltre = new TextBox();
        readonly Button _Nouveau = new Button { Text = "Nouveau", AutoSize = true };
        readonly Button _Enregistrer = new Button { Text = "Enregistrer", AutoSize = true };
        readonly Button _Supprimer = new Button { Text = "Supprimer", AutoSize = true };

        /// <summary>Number of the alert being edited ("" for a new one).</summary>
        public string NoAlerte { get; private set; } = "";

        public Alertes()
        {
            Text = LoadPack.Translate("Saisie dynamique");
            ClientSize = new Size(720, 460);
            // Types are listed in enum order, so index 0 is the first declared value, also used by
            // Nouveau.
            foreach (TypeAlerte t in Enum.GetValues(typeof(TypeAlerte))) vType.Items.Add(t);
            vType.SelectedIndex = 0;
            var saisie = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 190, ColumnCount = 2 };
            // Each call fills one row of the two columns: translated label, then the 300-wide
            // field.
            void Ligne(string lib, Control c) { saisie.Controls.Add(new Label { Text = LoadPack.Translate(lib), AutoSize = true }); c.Width = 300; saisie.Controls.Add(c); }
            Ligne("Libellé", vLibelle);
            Ligne("Type", vType);
            Ligne("Coefficient", vCoefficient);
            Ligne("Date de début", vDate);
            Ligne("Nombre de jours", vJours);
            Ligne("Filtre", vFiltre);
            var boutons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            boutons.Controls.AddRange(new Control[] { _Nouveau, _Enregistrer, _Supprimer });
            ListeAlertes.Dock = DockStyle.Fill;
            ListeAlertes.Columns.AddRange(new[] {
                new BColumnHeader { Text = LoadPack.Translate("Libellé"), Width = 200 },
                new BColumnHeader { Text = LoadPack.Translate("Type"), Width = 150 },
                new BColumnHeader { Text = LoadPack.Translate("Coefficient"), Width = 80 },
                new BColumnHeader { Text = LoadPack.Translate("Date"), Width = 90 },
                new BColumnHeader { Text = LoadPack.Translate("Jours"), Width = 60 } });
            // The list is added first so it is docked last and fills what the buttons and fields
            // leave.
            Controls.Add(ListeAlertes);
            Controls.Add(boutons);
            Controls.Add(saisie);
            ListeAlertes.SelectedIndexChanged += (s, e) => Afficher(ListeAlertes.SelectedIndex);
            _Nouveau.Click += (s, e) => Nouveau();
            _Enregistrer.Click += (s, e) => Enregistrer();
            _Supprimer.Click += (s, e) => Supprimer();
            // Alerts are read when the window loads, not when it is built.
            Load += (s, e) => Charger();
        }

        /// <summary>Reads the alerts not in quarantine.</summary>
        public void Charger()
        {
            ListeAlertes.BeginUpdate();
            ListeAlertes.Items.Clear();
            // COALESCE keeps GetString from meeting NULL. The date is left nullable and tested
            // with IsDBNull, and the column order is the one the indexes below read.
            var lecteur = new SQLDirectReader(SGBDM.ListeConnexions,
                "SELECT no_alerte, COALESCE(libelle, ''), COALESCE(type_alerte, 0), COALESCE(valeur, ''), date, COALESCE(nb_jours, 0), COALESCE(filtre, '') FROM alerte WHERE quarantaine = 0 ORDER BY no_alerte");
            lecteur.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult R)
            {
                while (R.DataReader.Read())
                {
                    // The coefficient is kept only in the XML of valeur; an unreadable document
                    // shows 0.
                    ParamsAlerte p = ParamsAlerte.LoadFromXML(R.DataReader.GetString(3));
                    var l = new BListViewItem(5);
                    l.data[0].donnee = R.DataReader.GetString(1);
                    l.data[1].donnee = (TypeAlerte)Convert.ToInt32(R.DataReader.GetValue(2));
                    l.data[2].donnee = p?.Coefficient ?? 0m;
                    // An alert without a date shows today.
                    l.data[3].donnee = R.DataReader.IsDBNull(4) ? DateTime.Today : R.DataReader.GetDateTime(4);
                    l.data[4].donnee = Convert.ToInt32(R.DataReader.GetValue(5));
                    // The filter is not a column; it rides in the Tag of the first cell.
                    l.data[0].Tag = R.DataReader.GetString(6);
                    l.data[5].donnee = Convert.ToString(R.DataReader.GetValue(0));
                    ListeAlertes.Items.Add(l);
                }
            };
            // EndUpdate is in finally so the list is redrawn even when the read throws.
            try { lecteur.Execute(new Traitment(LoadPack.Translate("Lecture des alertes"))); }
            finally { ListeAlertes.EndUpdate(); }
            // The fields are emptied after every read, so a save or a delete leaves them ready for
            // a new alert.
            Nouveau();
        }

        void Afficher(int i)
        {
            if (i < 0 || i >= ListeAlertes.Items.Count) return;
            var l = ListeAlertes.Items[i];
            NoAlerte = (string)l.data[5].donnee;
            vLibelle.Text = (string)l.data[0].donnee;
            vType.SelectedItem = l.data[1].donnee;
            // Value throws above Maximum, so a stored coefficient over 1000 is shown as 1000.
            vCoefficient.Value = Math.Min(vCoefficient.Maximum, (decimal)l.data[2].donnee);
            vDate.Value = (DateTime)l.data[3].donnee;
            vJours.Value = (int)l.data[4].donnee;
            vFiltre.Text = (string)l.data[0].Tag;
        }

        /// <summary>Empties the fields for a new alert.</summary>
        public void Nouveau()
        {
            NoAlerte = "";
            vLibelle.Text = "";
            vType.SelectedIndex = 0;
            vCoefficient.Value = 0.5m;
            vDate.Value = DateTime.Today;
            vJours.Value = 0;
            vFiltre.Text = "";
        }

        /// <summary>
        /// Writes the alert of the fields (new or modified); a label is required and the
        /// coefficient must be above 0. Returns false, with the field marked, when refused.
        /// </summary>
        public bool Enregistrer()
        {
            // A label of spaces only is refused like an empty one.
            if (vLibelle.Text.Trim() == "")
            {
                new AvForm.VCtrlHotSpot(vLibelle, LoadPack.Translate("Le libellé de l'alerte est obligatoire."));
                return false;
            }
            if (vCoefficient.Value <= 0)
            {
                new AvForm.VCtrlHotSpot(vCoefficient, LoadPack.Translate("Le coefficient doit être supérieur à 0."));
                return false;
            }
            TypeAlerte type = (TypeAlerte)vType.SelectedItem;
            // The type is written both in its own column and in the XML, with the coefficient.
            var p = new ParamsAlerte { Coefficient = vCoefficient.Value, TypeAlerte = (int)type };
            var champs = new Field[] {
                new Field("libelle", vLibelle.Text.Trim()),
                new Field("type_alerte", (int)type),
                new Field("valeur", p.ToXml()),
                new Field("date", vDate.Value.Date),
                new Field("nb_jours", (int)vJours.Value),
                new Field("filtre", vFiltre.Text) };
            var inst = new Instructions();
            // No number means a new row; otherwise the row of NoAlerte is updated with every
            // field.
            if (NoAlerte == "") inst.Add(new InstructionInsert("alerte", champs));
            else inst.Add(new InstructionUpdate("alerte", champs, NoAlerte));
            Envoyer(inst);
            Charger();
            return true;
        }

        /// <summary>Puts the alert being edited in quarantine (it is no longer scanned).</summary>
        public void Supprimer()
        {
            if (NoAlerte == "") return;
            var inst = new Instructions();
            // The row is flagged, not deleted; Charger reads only quarantaine = 0.
            inst.Add(new InstructionUpdate("alerte", new Field("quarantaine", 1), NoAlerte));
            Envoyer(inst);
            Charger();
        }

        static void Envoyer(Instructions Inst)
        {
            var t = new Traitment(LoadPack.Translate("Enregistrement des alertes"));
            RepClient.RepMessage m = SGBDM.SendToReplicateur(t, Inst);
            // Any answer other than 250 throws, so the caller does not reach Charger and the
            // fields keep what was typed.
            if ((int)m.AnswerCode != 250)
                throw new RepGestionBase.RepException(m);
        }
    }
}
