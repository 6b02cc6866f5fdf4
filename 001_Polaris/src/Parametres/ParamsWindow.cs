/*
 * Shows every parameter category as a tree and, for the selected one, a three-column grid of
 * label, editor and help text. Editors are rebuilt on each selection and record edits in a
 * pending-change dictionary keyed by parameter name, ignoring case. Those edits survive a change
 * of category and are read before the stored values, both to fill an editor and to decide which
 * editors are enabled. Enregistrer hands a copy of the pending edits to
 * GestionParametres.Enregistrer, which stores, reloads and reapplies them, then clears them and
 * shows the outcome.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LoadResources;
using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace Polaris.Parametres
{
    /// <summary>
    /// L'écran des paramètres : l'arbre des catégories de tous les plug-ins, les paramètres de la
    /// catégorie choisie avec leur valeur pour ce poste ; Enregistrer garde les valeurs changées à
    /// leur lieu (global, magasin, poste) puis les applique aux plug-ins.
    /// </summary>
    public class ParamsWindow : Form
    {
        /// <summary>
        /// Passed to GestionParametres.Enregistrer when the changes are saved.
        /// </summary>
        readonly RepEnvironment _Environnement;
        readonly TreeView _Arbre = new TreeView { Dock = DockStyle.Left, Width = 260, HideSelection = false };
        readonly TableLayoutPanel _Page = new TableLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, ColumnCount = 3, Padding = new Padding(8) };
        readonly Button _Enregistrer = new Button { Text = LoadPack.Translate("Enregistrer"), Width = 110 };
        readonly Button _Fermer = new Button { Text = LoadPack.Translate("Fermer"), Width = 110 };
        readonly Label _Etat = new Label { AutoSize = true, Padding = new Padding(6) };
        /// <summary>
        /// Holds only the editors of the category on show; it is emptied at each rebuild.
        /// </summary>
        readonly Dictionary<string, Control> _Editeurs = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cleared only after a save, so edits made in one category are still shown when it is
        /// selected again.
        /// </summary>
        readonly Dictionary<string, object> _Changements = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// While true, Changer ignores any editor event, so rebuilding the grid records no change.
        /// </summary>
        bool _Remplissage;

        public ParamsWindow() : this(RepEnvironment.Current) { }

        public ParamsWindow(RepEnvironment Environnement)
        {
            _Environnement = Environnement ?? RepEnvironment.Current;
            Text = LoadPack.Translate("Paramètres");
            Size = new Size(980, 640);
            StartPosition = FormStartPosition.CenterParent;
            // Right-to-left flow: Fermer is added first and sits at the far right, then
            // Enregistrer, then the status label to their left.
            var bas = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            bas.Controls.Add(_Fermer);
            bas.Controls.Add(_Enregistrer);
            bas.Controls.Add(_Etat);
            _Page.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 320));
            _Page.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260));
            _Page.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The fill panel is added first, so it docks last and takes the space left by the tree
            // and the bottom bar.
            Controls.Add(_Page);
            Controls.Add(_Arbre);
            Controls.Add(bas);
            _Arbre.AfterSelect += (s, e) => AfficherCategorie(e.Node?.Name);
            _Enregistrer.Click += (s, e) => Enregistrer();
            _Fermer.Click += (s, e) => Close();
            // The tree is built once, from the set as it stands when the window opens.
            RemplirArbre();
        }

        /// <summary>
        /// Valeurs changées et pas encore enregistrées (nom -> valeur).
        /// </summary>
        public IReadOnlyDictionary<string, object> Changements => _Changements;

        public TreeView Arbre => _Arbre;

        void RemplirArbre()
        {
            _Arbre.Nodes.Clear();
            var set = GestionParametres.Set;
            // The lambda is declared null first so that its body can call itself for each child
            // category.
            Action<TreeNodeCollection, string> ajoute = null;
            ajoute = (noeuds, parent) =>
            {
                foreach (ParamCategory c in set.GetChildren(parent))
                {
                    // The node key is the category name, which Find searches; the text falls back
                    // to that name when there is no label.
                    var n = noeuds.Add(c.Name, string.IsNullOrEmpty(c.Label) ? c.Name : c.Label);
                    ajoute(n.Nodes, c.Name);
                }
            };
            ajoute(_Arbre.Nodes, "");
        }

        /// <summary>
        /// Montre les paramètres d'une catégorie.
        /// </summary>
        public void AfficherCategorie(string Categorie)
        {
            // Selecting a node that is not yet selected raises AfterSelect, which calls back with
            // the same name, so the grid is built only once. An unknown name still builds the
            // grid, with no node selected.
            var n = _Arbre.Nodes.Find(Categorie ?? "", true).FirstOrDefault();
            if (n != null && _Arbre.SelectedNode != n) { _Arbre.SelectedNode = n; return; }
            _Remplissage = true;
            _Page.SuspendLayout();
            _Page.Controls.Clear();
            _Page.RowStyles.Clear();
            _Editeurs.Clear();
            int ligne = 0;
            foreach (Param p in GestionParametres.Set.GetParams(Categorie))
            {
                var l = new Label { Text = p.Label, AutoSize = true, MaximumSize = new Size(310, 0), Padding = new Padding(0, 4, 0, 0) };
                Control ed = CreerEditeur(p);
                // For example, a location X and a description D give "X — D"; the description is
                // left out when it is empty or equal to the label.
                var aide = new Label { Text = p.Location + (string.IsNullOrEmpty(p.Description) || p.Description == p.Label ? "" : " — " + p.Description), AutoSize = true, MaximumSize = new Size(380, 0), ForeColor = SystemColors.GrayText };
                _Page.Controls.Add(l, 0, ligne);
                _Page.Controls.Add(ed, 1, ligne);
                _Page.Controls.Add(aide, 2, ligne);
                _Editeurs[p.Name] = ed;
                ligne++;
            }
            _Page.ResumeLayout();
            _Remplissage = false;
            // Editors are enabled or disabled only once all of them exist, since a dependency may
            // name a later parameter.
            MajDependances();
        }

        /// <summary>
        /// L'éditeur d'un paramètre de la catégorie affichée (null s'il n'est pas affiché).
        /// </summary>
        public Control Editeur(string Nom) => _Editeurs.TryGetValue(Nom, out var c) ? c : null;

        /// <summary>
        /// A pending edit wins over the stored value.
        /// </summary>
        object ValeurCourante(Param p) => _Changements.TryGetValue(p.Name, out object v) ? v : GestionParametres.Valeurs.GetValue(p.Name);

        Control CreerEditeur(Param p)
        {
            object v = ValeurCourante(p);
            Type enumType = p.DefaultValue?.GetType();
            // A non-bool value is checked only when its text is "true" in any case; null gives
            // unchecked.
            if (p.Type == ParamType.Boolean || p.Type == ParamType.BoolCheck || p.DefaultValue is bool)
            {
                var cb = new CheckBox { Checked = v is bool b ? b : Convert.ToString(v).Equals("true", StringComparison.OrdinalIgnoreCase), AutoSize = true };
                cb.CheckedChanged += (s, e) => Changer(p, cb.Checked);
                return cb;
            }
            // An enum default gives every member of its type; nothing is selected when v is not
            // equal to one of them.
            if (enumType != null && enumType.IsEnum)
            {
                var co = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
                foreach (object e in Enum.GetValues(enumType)) co.Items.Add(e);
                co.SelectedItem = v;
                co.SelectedIndexChanged += (s, e) => Changer(p, co.SelectedItem);
                return co;
            }
            // Array entries are flattened and plain strings skipped: Datas { "x", new object[] {
            // 1, 2 }, 3 } gives [1, 2, 3].
            var choix = p.Datas.OfType<object[]>().SelectMany(x => x).Concat(p.Datas.Where(x => !(x is object[]) && !(x is string))).ToList();
            if (p.Type == ParamType.Enum && choix.Count > 0)
            {
                var co = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
                foreach (object e in choix) co.Items.Add(e);
                // The comparison goes through Param.ToStored, so a value read back from storage
                // matches the choice with the same stored text.
                co.SelectedItem = choix.FirstOrDefault(c => Param.ToStored(c) == Param.ToStored(v));
                co.SelectedIndexChanged += (s, e) => Changer(p, co.SelectedItem);
                return co;
            }
            // A date at midnight shows as a short date, any other date in the general format, and
            // null as an empty box.
            var tb = new TextBox { Text = v is DateTime dt ? dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "d" : null) : v == null ? "" : Param.ToStored(v), Width = 240, UseSystemPasswordChar = p.Type == ParamType.Password, Multiline = p.Type == ParamType.Text, Height = p.Type == ParamType.Text ? 60 : 22 };
            // A date is read as typed (the program's culture, day first) and kept as a date, so that
            // it is stored in the one format Param.FromStored reads.
            bool date = p.Type == ParamType.DATE || p.Type == ParamType.DateTime;
            // Text that does not parse as a date is kept as plain text.
            tb.TextChanged += (s, e) => Changer(p, date && DateTime.TryParse(tb.Text, out DateTime d) ? (object)d : tb.Text);
            return tb;
        }

        void Changer(Param p, object Valeur)
        {
            if (_Remplissage) return;
            // The last edit of a name wins, so the count is that of distinct parameters.
            _Changements[p.Name] = Valeur;
            _Etat.Text = LoadPack.StringFormat("{0} modification(s)", _Changements.Count);
            // A change may enable or disable other editors that depend on this parameter.
            MajDependances();
        }

        void MajDependances()
        {
            foreach (var kv in _Editeurs)
                kv.Value.Enabled = GestionParametres.Set.IsEnabled(kv.Key, n =>
                {
                    // Unknown names resolve to null; known ones resolve to their current value,
                    // unsaved edits included.
                    Param d = GestionParametres.Set.GetParam(n);
                    return d == null ? null : ValeurCourante(d);
                });
        }

        /// <summary>
        /// Garde les valeurs changées et les applique aux plug-ins.
        /// </summary>
        public void Enregistrer()
        {
            // With no edits there is no database call and the status text stays as it is.
            if (_Changements.Count == 0) return;
            // A copy is passed, so clearing the pending edits afterwards cannot alter what is
            // saved; if saving throws, the clear is skipped and the edits remain.
            GestionParametres.Enregistrer(_Environnement, new Dictionary<string, object>(_Changements));
            _Changements.Clear();
            // Shows the plug-in errors from the last apply, joined by "; ".
            _Etat.Text = GestionParametres.Erreurs.Count == 0 ? LoadPack.Translate("Paramètres enregistrés") : string.Join("; ", GestionParametres.Erreurs);
        }
    }
}
