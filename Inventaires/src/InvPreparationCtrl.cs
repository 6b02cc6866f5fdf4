/*
 * Settings editor for a scheduled inventory-preparation task: LoadFromString parses the stored XML
 * into an Inventaire and fills the controls, and SaveToString writes the controls back into that
 * same object and serializes it. LoadFromString must run before SaveToString so that fields with
 * no control keep their read values.
 */
using System;
using System.Windows.Forms;
using LoadResources;
using norteRo.Utilitaire.Inventaires;
using RepGestionBase.Utilitaire.TacheCron;

namespace Inventaires
{
    /// <summary>
    /// Settings of the task "Préparation d'inventaire" (Inventaire): the count to prepare (its
    /// number, empty for a new count at each run), its name, date and state, whether the counted
    /// quantities are kept and whether each store gets its own count. The article filter is kept as
    /// it was read.
    /// </summary>
    public class InvPreparationCtrl : UserControl, ICronConfControl
    {
        /// <summary>
        /// Kept between load and save so fields not shown, such as the article filter, are written
        /// back as read; before any load it is a default Inventaire.
        /// </summary>
        Inventaire _Args = new Inventaire();

        readonly TextBox _NoInvent = new TextBox { Width = 140 };
        readonly TextBox _Nom = new TextBox { Width = 320 };
        readonly DateTimePicker _Date = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm", Width = 160 };
        readonly ComboBox _Etat = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        readonly CheckBox _KeepQty = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Garder les quantités comptées") };
        readonly CheckBox _UnInvParMagasin = new CheckBox { AutoSize = true, Text = LoadPack.Translate("Un inventaire par magasin") };

        /// <summary>
        /// Caption placed above each control; the top padding separates the groups in the top-down
        /// panel.
        /// </summary>
        static Label Titre(string Texte) => new Label { AutoSize = true, Text = Texte, Padding = new Padding(0, 6, 0, 0) };

        public InvPreparationCtrl()
        {
            // Items are the enum values themselves, so SelectedItem can be set from and cast back
            // to InventaireStates.
            foreach (InventaireStates e in Enum.GetValues(typeof(InventaireStates)))
                _Etat.Items.Add(e);
            FlowLayoutPanel p = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            p.Controls.AddRange(new Control[] { Titre(LoadPack.Translate("N° d'inventaire (vide : un nouveau à chaque exécution)")), _NoInvent,
                Titre(LoadPack.Translate("Libellé")), _Nom, Titre(LoadPack.Translate("Date du comptage")), _Date,
                Titre(LoadPack.Translate("État")), _Etat, _KeepQty, _UnInvParMagasin });
            Controls.Add(p);
        }

        public TextBox NoInvent => _NoInvent;
        public TextBox Nom => _Nom;
        public DateTimePicker Date => _Date;
        public ComboBox Etat => _Etat;
        public CheckBox KeepQty => _KeepQty;
        public CheckBox UnInvParMagasin => _UnInvParMagasin;

        public void LoadFromString(string XML)
        {
            _Args = Inventaire.LoadFromXML(XML);
            _NoInvent.Text = _Args.NoInvent ?? "";
            _Nom.Text = _Args.Name;
            // A date below the picker's MinDate would make setting Value throw, so an unset date
            // shows today instead.
            _Date.Value = _Args.Date < _Date.MinDate ? DateTime.Today : _Args.Date;
            _Etat.SelectedItem = _Args.State;
            _KeepQty.Checked = _Args.KeepQty;
            _UnInvParMagasin.Checked = _Args.UnInvParMagasin;
        }

        public string SaveToString()
        {
            // Trimmed so a blank entry saves as empty, which means a new count at each run.
            _Args.NoInvent = _NoInvent.Text.Trim();
            _Args.Name = _Nom.Text;
            _Args.Date = _Date.Value;
            // The unboxing cast needs a selected item; LoadFromString selects the read state.
            _Args.State = (InventaireStates)_Etat.SelectedItem;
            _Args.KeepQty = _KeepQty.Checked;
            _Args.UnInvParMagasin = _UnInvParMagasin.Checked;
            return _Args.ToXml();
        }

        public void PostData(string NoProfil)
        {
        }
    }
}
