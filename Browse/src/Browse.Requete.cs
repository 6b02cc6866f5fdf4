using System;
using System.Collections.Generic;
using System.Linq;
using Listes;
using RepGestionBase;

namespace Browse
{
    /// <summary>
    /// A list filled from the database: one row per line of
    /// SELECT (SqlChampDeReference, each column's ChampSQL) FROM SqlAddTable WHERE SqlAddWhere.
    /// The selected row's reference value is ChampDeReference.
    /// </summary>
    public partial class Browse : BListView
    {
        readonly List<object> _References = new List<object>();

        public string SqlAddTable { get; set; } = "";
        public string SqlAddWhere { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string SQLLien { get; set; } = "";
        public string GuidBrowse { get; set; } = "";
        public string TypeFormSaisie { get; set; } = "";
        public bool SupportLocalization { get; set; }
        public bool FenetrePop { get; set; }
        public bool ActiveSelection { get; set; }
        public Browse BLien { get; set; }
        public AvForm.FormFlottante.ConteneurTabForm LinkedTabForms { get; set; }
        public VegaControl.IListBouton BClone { get; set; }
        public VegaControl.IListBouton BCreer { get; set; }
        public VegaControl.IListBouton BModifier { get; set; }
        public VegaControl.IListBouton BSelect { get; set; }
        public VegaControl.IListBouton BSupprimer { get; set; }

        /// <summary>The query the list runs: the reference, every field of each column (a column
        /// may read several), the extra fields of SqlAddColSelect, grouped by SqlGroupBy.</summary>
        public string Requete
        {
            get
            {
                var champs = new List<string> { string.IsNullOrEmpty(SqlChampDeReference) ? "NULL" : SqlChampDeReference };
                champs.AddRange(Columns.Select(c => c is BrowseColumnHeader b && !string.IsNullOrEmpty(b.ChampSQL) ? b.ChampSQL : "NULL"));
                string sup = ChampsSup();
                if (sup != "") champs.Add(sup);
                return "SELECT " + string.Join(", ", champs) + " FROM " + SqlAddTable
                    + (string.IsNullOrWhiteSpace(SqlAddWhere) ? "" : " WHERE " + SqlAddWhere)
                    + (string.IsNullOrWhiteSpace(SqlGroupBy) ? "" : " GROUP BY " + SqlGroupBy);
            }
        }

        /// <summary>Reads the rows from the database (EventAvantGesliste first, then the lines,
        /// the total line and the selection of the first line).</summary>
        public void GeneListe(ContexteMetier Contexte)
        {
            EventAvantGesliste?.Invoke(this, EventArgs.Empty);
            var colonnes = Columns.ToList();
            int[] nb = colonnes.Select(c => c is BrowseColumnHeader b ? NbChamps(b.ChampSQL) : 1).ToArray();
            int nbSup = NbChamps(ChampsSup());
            var lignes = new List<BListViewItem>();
            _References.Clear();
            _CustomData.Clear();
            Contexte.SQLReader(Requete, r =>
            {
                var l = new BListViewItem(colonnes.Count);
                int k = 1;
                for (int i = 0; i < colonnes.Count; i++)
                {
                    if (nb[i] == 1)
                        l.data[i].donnee = Valeur(r.DataReader.GetValue(k));
                    else
                    {
                        var v = new object[nb[i]];
                        for (int j = 0; j < nb[i]; j++) v[j] = Valeur(r.DataReader.GetValue(k + j));
                        l.data[i].donnee = v;
                    }
                    k += nb[i];
                }
                var sup = new object[nbSup];
                for (int j = 0; j < nbSup; j++) sup[j] = Valeur(r.DataReader.GetValue(k + j));
                _CustomData.Add(sup);
                object cle = r.DataReader.GetValue(0);
                _References.Add(cle is DBNull ? null : cle);
                lignes.Add(l);
            });
            Totaliser(lignes);
            SetLignes(lignes);
            Items.Clear();
            Items.AddRange(lignes);
            Rafraichir();
            if (lignes.Count > 0)
            {
                SelectedIndex = 0;
                OnSelectedIndexChanged(EventArgs.Empty);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DesignMode && SqlAddTable != "" && SqlChampDeReference != "")
                LienSGBDM.SGBDM.Action(FindForm(), c => GeneListe(c));
        }

        /// <summary>True when a row is selected.</summary>
        public bool SelectValide() => SelectedIndex >= 0 && SelectedIndex < _References.Count;

        /// <summary>The reference value (SqlChampDeReference) of the selected row.</summary>
        public object ChampDeReference => SelectValide() ? _References[SelectedIndex] : null;
    }
}
