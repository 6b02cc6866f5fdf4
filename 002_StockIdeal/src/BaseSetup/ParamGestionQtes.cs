using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using Listes;
using LoadResources;
using RepGestionSQL;

namespace StockIdeal.BaseSetup
{
    /// <summary>
    /// Choice of a quantity grid (grille_qte: a quantity per size order, liste_grille_qte) to
    /// apply to a row of the ideal stocks: lists the grids that fit the size grid given to
    /// Filtre (their orders are orders of that size grid); "Choisir" (or a double click) raises
    /// OnSelect with the number of the grid chosen and closes the window.
    /// </summary>
    public class ParamGestionQtes : AvForm.VForm
    {
        public delegate void PSelect(object source, BrowseEventDataArgs e);

        /// <summary>Raised with the chosen grid's number (ChampDeSelection).</summary>
        public event PSelect OnSelect;

        public readonly ListBox Grilles = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        readonly Button _Choisir = new Button { Text = "Choisir", AutoSize = true };
        readonly List<long> _Numeros = new List<long>();

        public ParamGestionQtes()
        {
            Text = LoadPack.Translate("Grilles quantitatives");
            ClientSize = new Size(360, 300);
            var bas = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            bas.Controls.Add(_Choisir);
            Controls.Add(Grilles);
            Controls.Add(bas);
            _Choisir.Click += (s, e) => Choisir();
            Grilles.DoubleClick += (s, e) => Choisir();
        }

        /// <summary>Numbers of the grids listed, in the order shown.</summary>
        public IReadOnlyList<long> Numeros => _Numeros;

        /// <summary>Lists the quantity grids that fit the size grid No_Grille_Taille.</summary>
        public void Filtre(string No_Grille_Taille)
        {
            long grille;
            long.TryParse(No_Grille_Taille, NumberStyles.Integer, CultureInfo.InvariantCulture, out grille);
            string sql = "SELECT g.no_grille_qte, COALESCE(g.libelle, '') FROM grille_qte AS g WHERE g.quarantaine = 0 "
                + "AND NOT EXISTS (SELECT 1 FROM liste_grille_qte AS l WHERE l.no_grille_qte = g.no_grille_qte AND l.quarantaine = 0 "
                + "AND l.ordre NOT IN (SELECT t.ordre FROM libtaille AS t WHERE t.no_grille_taille = " + grille + " AND t.quarantaine = 0)) "
                + "ORDER BY g.libelle, g.no_grille_qte";
            _Numeros.Clear();
            Grilles.Items.Clear();
            var lecteur = new SQLDirectReader(SGBDM.ListeConnexions, sql);
            lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult R) =>
            {
                while (R.DataReader.Read())
                {
                    _Numeros.Add(Convert.ToInt64(R.DataReader.GetValue(0)));
                    Grilles.Items.Add(Convert.ToString(R.DataReader.GetValue(1)));
                }
            };
            lecteur.Execute(new Traitment(LoadPack.Translate("Grilles quantitatives")));
            if (Grilles.Items.Count > 0) Grilles.SelectedIndex = 0;
        }

        /// <summary>Chooses the grid selected: OnSelect with its number, then the window closes.</summary>
        public void Choisir()
        {
            int i = Grilles.SelectedIndex;
            if (i < 0 || i >= _Numeros.Count) return;
            OnSelect?.Invoke(this, new BrowseEventDataArgs(_Numeros[i].ToString(CultureInfo.InvariantCulture)));
            Close();
        }
    }
}
