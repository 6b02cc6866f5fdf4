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

        /// <summary>The query the list runs.</summary>
        public string Requete
        {
            get
            {
                var champs = new List<string> { SqlChampDeReference };
                champs.AddRange(Columns.OfType<BrowseColumnHeader>().Select(c => string.IsNullOrEmpty(c.ChampSQL) ? "NULL" : c.ChampSQL));
                return "SELECT " + string.Join(", ", champs) + " FROM " + SqlAddTable
                    + (string.IsNullOrWhiteSpace(SqlAddWhere) ? "" : " WHERE " + SqlAddWhere);
            }
        }

        /// <summary>Reads the rows from the database.</summary>
        public void GeneListe(ContexteMetier Contexte)
        {
            var lignes = new List<BListViewItem>();
            _References.Clear();
            Contexte.SQLReader(Requete, r =>
            {
                var l = new BListViewItem(Columns.Count);
                for (int i = 0; i < Columns.Count; i++)
                {
                    object v = r.DataReader.GetValue(i + 1);
                    l.data[i].donnee = v is DBNull ? null : v;
                }
                object cle = r.DataReader.GetValue(0);
                _References.Add(cle is DBNull ? null : cle);
                lignes.Add(l);
            });
            SetLignes(lignes);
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
