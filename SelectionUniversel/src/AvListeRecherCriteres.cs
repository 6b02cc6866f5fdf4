using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LienSGBDM;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace SelectionUniversel
{
    /// <summary>
    /// Selection of models (critmod) by criteria: the text typed is looked for in the model code,
    /// the model label and the critmod number; the models found are listed, and one of them is the
    /// current choice (Choix, its critmod number). EvNewSelectModele is raised each time the
    /// current choice changes; OnSuivant moves to the next model of the list; ToArrayNo gives
    /// every model of the list (or only the ticked ones in MultiSelect when some are ticked).
    /// </summary>
    public partial class AvListeRecherCriteres : UserControl
    {
        readonly TextBox _Criteres = new TextBox();
        readonly Button _Rechercher = new Button();
        readonly CheckedListBox _Liste = new CheckedListBox();
        readonly List<string> _Nos = new List<string>();

        /// <summary>The current model changed.</summary>
        public event EventHandler EvNewSelectModele;

        /// <summary>Search mode: the list is only filled on demand (Rechercher).</summary>
        public bool ModeRecherche { get; set; }

        /// <summary>Several models can be ticked (ToArrayNo gives the ticked ones). A click shows a
        /// model; a click on the model shown (or the space bar) ticks it.</summary>
        public bool MultiSelect { get; set; }

        /// <summary>Size the selection is restricted to (0: every size).</summary>
        public long No_LibTaille { get; set; }

        public AvListeRecherCriteres()
        {
            _Criteres.Dock = DockStyle.Top;
            _Rechercher.Text = "Rechercher";
            _Rechercher.Dock = DockStyle.Top;
            _Liste.Dock = DockStyle.Fill;
            _Liste.IntegralHeight = false;
            Controls.Add(_Liste);
            Controls.Add(_Rechercher);
            Controls.Add(_Criteres);
            _Rechercher.Click += (s, e) => Rechercher(_Criteres.Text);
            _Criteres.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) Rechercher(_Criteres.Text); };
            _Liste.SelectedIndexChanged += (s, e) => EvNewSelectModele?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Critmod number of the current model, "" when none.</summary>
        public string Choix
        {
            get { return _Liste.SelectedIndex >= 0 && _Liste.SelectedIndex < _Nos.Count ? _Nos[_Liste.SelectedIndex] : ""; }
            set
            {
                int i = _Nos.IndexOf(value ?? "");
                _Liste.SelectedIndex = i;
            }
        }

        /// <summary>
        /// Lists the models whose code, label or critmod number contains Criteres (every model
        /// when empty), by model code; the first one becomes the current model.
        /// </summary>
        public void Rechercher(string Criteres)
        {
            string c = (Criteres ?? "").Trim().ToLower();
            string sql = "SELECT c.no_critmod, COALESCE(m.code_modele, ''), COALESCE(m.libelle, '') FROM critmod AS c " +
                "LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) WHERE COALESCE(c.quarantaine, 0) = 0";
            if (c != "")
                sql += " AND (strpos(lower(COALESCE(m.code_modele, '')), {0}) > 0 OR strpos(lower(COALESCE(m.libelle, '')), {0}) > 0" +
                    " OR c.no_critmod::text = {0})";
            sql += " ORDER BY 2, 1";
            var lignes = new List<KeyValuePair<string, string>>();
            using (var ctx = new ContexteMetier(new ProgressTraitment(LoadResources.LString.From("Recherche des modèles"))))
                ctx.SQLReader(sql, R =>
                {
                    while (R.DataReader.Read())
                        lignes.Add(new KeyValuePair<string, string>(Convert.ToString(R.DataReader.GetValue(0)),
                            R.DataReader.GetString(1) + " " + R.DataReader.GetString(2)));
                }, c);
            SetModeles(lignes);
        }

        /// <summary>Lists these models (critmod number, text shown); the first one becomes current.</summary>
        public void SetModeles(IEnumerable<KeyValuePair<string, string>> Modeles)
        {
            _Liste.BeginUpdate();
            _Liste.Items.Clear();
            _Nos.Clear();
            foreach (var m in Modeles)
            {
                _Nos.Add(m.Key);
                _Liste.Items.Add(m.Value);
            }
            _Liste.EndUpdate();
            if (_Nos.Count > 0) _Liste.SelectedIndex = 0;
            else EvNewSelectModele?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Moves to the next model of the list (stays on the last one).</summary>
        public void OnSuivant()
        {
            if (_Liste.SelectedIndex + 1 < _Nos.Count) _Liste.SelectedIndex++;
        }

        /// <summary>Critmod numbers of the ticked models (none ticked: empty).</summary>
        public List<string> Coches
        {
            get
            {
                var r = new List<string>();
                foreach (int i in _Liste.CheckedIndices) r.Add(_Nos[i]);
                return r;
            }
        }

        /// <summary>Critmod numbers of the ticked models, or of every listed model when none is ticked.</summary>
        public List<string> ToArrayNo()
        {
            var r = Coches;
            if (r.Count == 0) r.AddRange(_Nos);
            return r;
        }
    }
}
