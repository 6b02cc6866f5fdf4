/*
 * Shows the alert journal in a list. The constructor lays out a top strip (filter box and refresh
 * button) above the list, and hooks the form's opening, the button and the box to Charger. Charger
 * builds the query from the state of the box, empties the list and refills it row by row through
 * the reader's callback, with the list's updates suspended meanwhile.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using Listes;
using LoadResources;
using RepGestionSQL;

namespace StockIdeal.StockAlerte
{
    /// <summary>
    /// "Journal des alertes": the articles that the stock-alert scan (ScanStockIdealAlerts) put
    /// in alert (alerte_article), with the alert, the model, the size, the store, the stock and
    /// the dates; "Seulement en alerte" keeps only the articles still in alert.
    /// </summary>
    public class JournalAlertes : AvForm.VForm
    {
        public readonly BListView ListeJournal = new BListView();
        /// <summary>
        /// Checked at start, so the journal first opens on the articles still in alert; toggling it
        /// reloads at once through CheckedChanged.
        /// </summary>
        public readonly CheckBox vEnAlerte = new CheckBox { Text = "Seulement en alerte", Checked = true, AutoSize = true };
        readonly Button _Actualiser = new Button { Text = "Actualiser", AutoSize = true };

        public JournalAlertes()
        {
            Text = LoadPack.Translate("Journal des alertes");
            ClientSize = new Size(800, 450);
            var haut = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            haut.Controls.AddRange(new Control[] { vEnAlerte, _Actualiser });
            ListeJournal.Dock = DockStyle.Fill;
            ListeJournal.Columns.AddRange(new[] {
                new BColumnHeader { Text = LoadPack.Translate("Alerte"), Width = 180 },
                new BColumnHeader { Text = LoadPack.Translate("Modèle"), Width = 110 },
                new BColumnHeader { Text = LoadPack.Translate("Taille"), Width = 60 },
                new BColumnHeader { Text = LoadPack.Translate("Magasin"), Width = 140 },
                new BColumnHeader { Text = LoadPack.Translate("Stock"), Width = 60 },
                new BColumnHeader { Text = LoadPack.Translate("Début"), Width = 110 },
                new BColumnHeader { Text = LoadPack.Translate("Fin"), Width = 110 } });
            // The list is added before the top strip because WinForms docks the later-added
            // control first, so the strip takes the top and the list fills what remains.
            Controls.Add(ListeJournal);
            Controls.Add(haut);
            _Actualiser.Click += (s, e) => Charger();
            vEnAlerte.CheckedChanged += (s, e) => Charger();
            Load += (s, e) => Charger();
        }

        /// <summary>Reads the journal, latest first.</summary>
        public void Charger()
        {
            // The left joins keep an alert row whose article, model, size or store is gone, with
            // the COALESCE giving '' or 0 in its place. A NULL enalerte counts as not in alert.
            // Rows without a start date come last, and the row number breaks ties, newest first.
            string sql = "SELECT COALESCE(al.libelle, ''), COALESCE(m.code_modele, ''), COALESCE(lt.libelle, ''), COALESCE(mag.nom, ''), " +
                "COALESCE(a.stock, 0), aa.date_debut, aa.date_fin, aa.no_alerte_article FROM alerte_article AS aa " +
                "JOIN alerte AS al ON (al.no_alerte = aa.no_alerte) LEFT JOIN article AS a ON (a.no_article = aa.no_article) " +
                "LEFT JOIN critmod AS c ON (a.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) " +
                "LEFT JOIN libtaille AS lt ON (a.no_libtaille = lt.no_libtaille) LEFT JOIN magasin AS mag ON (a.no_magasin = mag.no_magasin) " +
                "WHERE aa.quarantaine = 0" + (vEnAlerte.Checked ? " AND COALESCE(aa.enalerte, false) = true" : "") +
                " ORDER BY aa.date_debut DESC NULLS LAST, aa.no_alerte_article DESC";
            // Updates stay suspended while the list is emptied and refilled; the finally below
            // resumes them even when the read fails.
            ListeJournal.BeginUpdate();
            ListeJournal.Items.Clear();
            var lecteur = new SQLDirectReader(SGBDM.ListeConnexions, sql);
            lecteur.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult R)
            {
                while (R.DataReader.Read())
                {
                    var l = new BListViewItem(7);
                    for (int i = 0; i < 4; i++) l.data[i].donnee = R.DataReader.GetString(i);
                    // The COALESCE in the query guarantees a value here, so a vanished article
                    // shows a stock of 0.
                    l.data[4].donnee = Convert.ToInt32(R.DataReader.GetValue(4));
                    // A missing date stays null rather than becoming a default date.
                    l.data[5].donnee = R.DataReader.IsDBNull(5) ? (object)null : R.DataReader.GetDateTime(5);
                    l.data[6].donnee = R.DataReader.IsDBNull(6) ? (object)null : R.DataReader.GetDateTime(6);
                    // The journal row number (query column 7) is kept as text in slot 7 of the
                    // line.
                    l.data[7].donnee = Convert.ToString(R.DataReader.GetValue(7));
                    ListeJournal.Items.Add(l);
                }
            };
            try { lecteur.Execute(new Traitment(LoadPack.Translate("Lecture du journal des alertes"))); }
            finally { ListeJournal.EndUpdate(); }
        }
    }
}
