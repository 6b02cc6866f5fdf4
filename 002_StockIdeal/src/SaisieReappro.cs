using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using Listes;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using StockIdeal.TransfertsAuto;
using TemplateObjet;

namespace StockIdeal
{
    /// <summary>
    /// "Réapprovisionnement": the models with the replenishment priority code saved for each
    /// (prioreappro.code_reappro: store codes joined by dots, in the order the stores are
    /// served by the replenishment task). "Priorités..." opens SaisiePrioReapro, where the code of
    /// a model is typed or proposed by CalculPrioReapro; the list is read again when it closes.
    /// </summary>
    public class SaisieReappro : AvForm.VForm
    {
        readonly TextBox _Criteres = new TextBox();
        readonly Button _Rechercher = new Button();
        readonly Button _Priorites = new Button();
        public readonly BListView ListeModeles = new BListView();

        public SaisieReappro()
        {
            Text = LoadPack.Translate("Réapprovisionnement");
            ClientSize = new Size(700, 450);
            var haut = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            _Criteres.Width = 250;
            _Rechercher.Text = LoadPack.Translate("Rechercher");
            _Priorites.Text = LoadPack.Translate("Priorités...");
            _Priorites.AutoSize = _Rechercher.AutoSize = true;
            haut.Controls.AddRange(new Control[] { _Criteres, _Rechercher, _Priorites });
            ListeModeles.Dock = DockStyle.Fill;
            ListeModeles.Columns.AddRange(new[] {
                new BColumnHeader { Text = LoadPack.Translate("Modèle"), Width = 120 },
                new BColumnHeader { Text = LoadPack.Translate("Libellé"), Width = 250 },
                new BColumnHeader { Text = LoadPack.Translate("Code réapprovisionnement"), Width = 200 } });
            Controls.Add(ListeModeles);
            Controls.Add(haut);
            _Rechercher.Click += (s, e) => Charger(_Criteres.Text);
            _Priorites.Click += (s, e) => OuvrirPriorites();
            Load += (s, e) => Charger("");
        }

        /// <summary>Lists the models whose code or label contains Criteres, with their saved code.</summary>
        public void Charger(string Criteres)
        {
            string c = (Criteres ?? "").Trim().ToLower();
            string sql = "SELECT c.no_critmod, COALESCE(m.code_modele, ''), COALESCE(m.libelle, ''), COALESCE(pr.code_reappro, '') FROM critmod AS c " +
                "LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) LEFT JOIN prioreappro AS pr ON (c.no_critmod = pr.no_critmod) " +
                "WHERE c.quarantaine = 0" +
                (c == "" ? "" : " AND (strpos(lower(COALESCE(m.code_modele, '')), {0}) > 0 OR strpos(lower(COALESCE(m.libelle, '')), {0}) > 0)") +
                " ORDER BY 2, 1";
            ListeModeles.BeginUpdate();
            ListeModeles.Items.Clear();
            try
            {
                using (var ctx = new ContexteMetier(new Traitment(LoadPack.Translate("Lecture des codes de réapprovisionnement"))))
                    ctx.SQLReader(sql, R =>
                    {
                        while (R.DataReader.Read())
                        {
                            var l = new BListViewItem(3);
                            l.data[0].donnee = R.DataReader.GetString(1);
                            l.data[1].donnee = R.DataReader.GetString(2);
                            l.data[2].donnee = R.DataReader.GetString(3);
                            l.data[3].donnee = Convert.ToString(R.DataReader.GetValue(0));
                            ListeModeles.Items.Add(l);
                        }
                    }, c);
            }
            finally
            {
                ListeModeles.EndUpdate();
            }
        }

        /// <summary>Opens the priority entry; the list is read again once it is closed.</summary>
        public SaisiePrioReapro OuvrirPriorites()
        {
            var f = new SaisiePrioReapro();
            f.FormClosed += (s, e) => Charger(_Criteres.Text);
            f.Show(this);
            return f;
        }
    }
}
