using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Listes
{
    // For the sale screen's lines and payments: an entry led by the owner of the list.
    // CanEditLine may refuse a line, SelectEdit is raised when the editor of a cell took its
    // value, ValideEdit when the entry is validated: when ValideEdit has handlers, the owner
    // applies the value itself (to the object of the line) and rewrites the line; EvColonneEdit
    // is then raised before the entry to ask whether the column may be edited on that line.
    // Tab validates and goes on to the next editable cell (after e.Positionrelative), Enter
    // validates only.
    public partial class ListeAvecBouton
    {
        /// <summary>Raised before a line is edited (Valide false refuses the line).</summary>
        public event BListView.PEdit CanEditLine;

        /// <summary>Raised when the editor of a cell took the cell's value (ControlSaisie).</summary>
        public event BListView.PEdit SelectEdit;

        /// <summary>Raised to validate the entry of a cell; the handler applies it (Valide false
        /// keeps the entry open; Positionrelative: the position after which Tab goes on).</summary>
        public event BListView.PEdit ValideEdit;

        /// <summary>True while the entry being validated was ended by the Tab key.</summary>
        public bool TabPress { get; private set; }

        /// <summary>Column position (PosIndex) to edit on the selected line when the list next
        /// takes the focus or is built again with ActiveFocus (-1: none).</summary>
        public int ColSelect { get; set; } = -1;

        /// <summary>Off: the next generation of the lines starts no entry (set back on after it).</summary>
        public bool AutoFocus { get; set; } = true;

        /// <summary>Off: no entry starts by itself until the next generation of the lines.</summary>
        public bool CaseEditActivate { get; set; } = true;

        /// <summary>Several lines can be selected together (GetMultiSelect).</summary>
        public bool MultiSelect
        {
            get { return _Vue.MultiSelect; }
            set { _Vue.MultiSelect = value; }
        }

        /// <summary>A click on a column header sorts the list on it.</summary>
        public bool HeaderCliquable { get; set; }

        /// <summary>Enter on a line acts as the select button (BSelect).</summary>
        public bool ActionEnter { get; set; }

        /// <summary>The text searched is shown bold in the lines.</summary>
        public bool ActiveBoldRecherche { get; set; }

        /// <summary>Name under which the user's layout of the list is kept.</summary>
        public string NomDeSauveGarde { get; set; } = "";

        /// <summary>Counts the entries started and the generations (an entry moved by a handler is left).</summary>
        int _NoEdition;

        /// <summary>The lines selected (the selected one when the list selects one line only).</summary>
        public List<BListViewItem> GetMultiSelect()
        {
            var lignes = new List<BListViewItem>();
            foreach (ListViewItem item in _Vue.SelectedItems)
                if (item.Tag is BListViewItem l && Items.Contains(l)) lignes.Add(l);
            return lignes;
        }

        /// <summary>Ends the entry in progress without taking its value.</summary>
        public void AnnuleSaisie()
        {
            TerminerSaisie(false);
        }

        /// <summary>CanEditLine, then (when the owner validates the entries) EvColonneEdit.</summary>
        bool EditionPermise(int Ligne, int Colonne)
        {
            var e = new EventArgsEdit(Ligne, Colonne) { Positionrelative = Columns[Colonne].PosIndex };
            CanEditLine?.Invoke(this, e);
            if (e.Valide && ValideEdit != null) EvColonneEdit?.Invoke(this, e);
            return e.Valide;
        }

        /// <summary>
        /// ValideEdit: the owner applies the entry. Refused, the entry stays open; accepted, it
        /// ends and Tab goes on to the next editable cell (unless the handler moved the entry or
        /// built the lines again).
        /// </summary>
        bool ValiderParLeProprietaire(EventArgsEdit e)
        {
            int tour = _NoEdition;
            ValideEdit(this, e);
            if (tour != _NoEdition || _LigneEdition < 0) return e.Valide;
            if (!e.Valide)
            {
                var c = Editeur(_ColonneEdition).Control;
                if (c.Visible && c.CanFocus) c.Focus();
                return false;
            }
            Suite(e.Ligne, e.Positionrelative);
            return true;
        }

        /// <summary>The entry taken: it ends; Tab goes on to the next editable cell after Position.</summary>
        void Suite(int Ligne, int Position)
        {
            TerminerSaisie(true);
            if (TabPress && CaseEditActivate) CaseSuivante(Ligne, Position);
            else if (CanFocus) Focus();
        }

        /// <summary>Editable columns, in their order of position.</summary>
        List<BColumnHeader> ColonnesEditables()
        {
            return Columns.Where(c => c.ColonneEdit && !c.Cachee && !c.NonVisible && c.Width > 0).OrderBy(c => c.PosIndex).ToList();
        }

        /// <summary>Edits the next editable cell after position Position on the line (else the
        /// first of the next line; after the last line the list keeps the focus).</summary>
        void CaseSuivante(int Ligne, int Position)
        {
            var colonnes = ColonnesEditables();
            var suivante = colonnes.FirstOrDefault(c => c.PosIndex > Position);
            if (suivante != null && Ligne < Items.Count) EditCase(Ligne, Columns.IndexOf(suivante));
            else if (colonnes.Count > 0 && Ligne + 1 < Items.Count) EditCase(Ligne + 1, Columns.IndexOf(colonnes[0]));
            else if (CanFocus) Focus();
        }

        /// <summary>The column at position Position (PosIndex), -1 when none.</summary>
        int ColonneEnPosition(int Position)
        {
            for (int i = 0; i < Columns.Count; i++)
                if (Columns[i].PosIndex == Position) return i;
            return Position < Columns.Count ? Position : -1;
        }

        /// <summary>After a generation: the entry asked by ColSelect starts when the list took the focus.</summary>
        void ApresGeneration()
        {
            if (ActiveFocus && AutoFocus && CaseEditActivate) EntreeDemandee();
            AutoFocus = true;
            CaseEditActivate = true;
            OnApresGeneration();
        }

        /// <summary>Starts the entry of column ColSelect on the selected line, once.</summary>
        void EntreeDemandee()
        {
            if (ColSelect < 0 || !SaisieBox || !SelectValide() || EnSaisie) return;
            int colonne = ColonneEnPosition(ColSelect);
            ColSelect = -1;
            if (colonne >= 0) EditCase(Selected, colonne);
        }

        /// <summary>A list that raises more after each generation (BrowseMem: ApresConstructionListe).</summary>
        protected virtual void OnApresGeneration() { }

        /// <summary>Enter on a line (ActionEnter) and clicks on the headers (HeaderCliquable).</summary>
        void SuivreClavierEtEntetes()
        {
            _Vue.KeyDown += Vue_KeyDown;
            // A click on an editable cell starts its entry.
            _Vue.MouseUp += (s, e) =>
            {
                var hit = _Vue.HitTest(e.Location);
                // Once the list has ended its own handling of the click (it keeps the focus else).
                if (SaisieBox && e.Button == MouseButtons.Left && hit.SubItem != null)
                    BeginInvoke((Action)(() => EditCase(hit.Item.Index, hit.Item.SubItems.IndexOf(hit.SubItem))));
            };
            _Vue.ColumnClick += (s, e) =>
            {
                if (!HeaderCliquable || e.Column < 0 || e.Column >= Columns.Count) return;
                TriDescendant = ColonneTri == e.Column && !TriDescendant;
                ColonneTri = e.Column;
                TerminerSaisie(false);
                OrderList();
            };
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Focus coming by Tab from the search box: the entry asked starts.
            if (CaseEditActivate) EntreeDemandee();
        }

        void Vue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && ActionEnter && BSelect != null && BSelect.Enabled && SelectValide())
            {
                if (BSelect is Button b) b.PerformClick();
                e.Handled = true;
            }
        }
    }
}
