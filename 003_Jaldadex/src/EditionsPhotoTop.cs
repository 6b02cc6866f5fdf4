/*
 * Ranks models by quantity sold over a period and shows each with a thumbnail. Calculer checks the
 * dates and runs one query that ranks the models and fetches one photo each. It turns each row
 * into a LigneTop (LitPhoto converting the photo bytes), then replaces Lignes and calls Affiche,
 * which rebuilds the image list and the list view from Lignes alone. Du, Au and Nombre expose the
 * input boxes, so the ranking can also be set up and run from code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AvForm;
using LoadResources;
using RepGestionBase;
using TemplateObjet;

namespace Jaldadex
{
    /// <summary>
    /// "Top photos" (Analyses menu, specific need "jaldadex"): the best-selling models of a period,
    /// by quantity sold (sale lines detvte of the sale days entvte dated in the period, the article
    /// giving the model), shown with the first photo of each model so that the shop can see what
    /// sells. A model without a photo shows a blank placeholder.
    /// </summary>
    public class EditionsPhotoTop : VForm
    {
        /// <summary>One model of the top: its rank, code, label, quantity and turnover.</summary>
        public class LigneTop
        {
            public int Rang;
            public long No_Modele;
            public string Code_Modele;
            public string Libelle;
            public decimal Quantite;
            public decimal ChiffreAffaires;
            /// <summary>
            /// Always set by LitPhoto, either to the model's photo scaled to a TaillePhoto square
            /// or to a white square.
            /// </summary>
            public Image Photo;
        }

        /// <summary>
        /// Side in pixels of every thumbnail, shared by the image list and LitPhoto so that each
        /// photo fills its slot exactly.
        /// </summary>
        const int TaillePhoto = 96;

        readonly DateTimePicker _Du = new DateTimePicker { Format = DateTimePickerFormat.Short, Name = "vDu" };
        readonly DateTimePicker _Au = new DateTimePicker { Format = DateTimePickerFormat.Short, Name = "vAu" };
        /// <summary>
        /// Bounds the size of the top to 1 to 500 models, 20 by default.
        /// </summary>
        readonly NumericUpDown _Nombre = new NumericUpDown { Minimum = 1, Maximum = 500, Value = 20, Name = "vNombre" };
        readonly Button _Calculer = new Button { Name = "vCalculer" };
        readonly ListView _Liste = new ListView { Name = "vListeTop", View = View.LargeIcon, Dock = DockStyle.Fill };
        readonly ImageList _Photos = new ImageList { ImageSize = new Size(TaillePhoto, TaillePhoto), ColorDepth = ColorDepth.Depth24Bit };

        public List<LigneTop> Lignes { get; private set; } = new List<LigneTop>();

        public EditionsPhotoTop()
        {
            Text = LoadPack.Translate("Top photos");
            Size = new Size(900, 650);
            _Au.Value = DateTime.Today;
            // The default period covers eight days, today included.
            _Du.Value = DateTime.Today.AddDays(-7);
            _Calculer.Text = LoadPack.Translate("Calculer");
            _Calculer.Click += (s, e) => Calculer();
            _Liste.LargeImageList = _Photos;

            var haut = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            haut.Controls.Add(new Label { Text = LoadPack.Translate("Du"), AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            haut.Controls.Add(_Du);
            haut.Controls.Add(new Label { Text = LoadPack.Translate("Au"), AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            haut.Controls.Add(_Au);
            haut.Controls.Add(new Label { Text = LoadPack.Translate("Nombre"), AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            haut.Controls.Add(_Nombre);
            haut.Controls.Add(_Calculer);
            Controls.Add(_Liste);
            Controls.Add(haut);
        }

        /// <summary>
        /// The time of day is dropped on both bounds, so the period is made of whole days.
        /// </summary>
        public DateTime Du { get { return _Du.Value.Date; } set { _Du.Value = value.Date; } }

        public DateTime Au { get { return _Au.Value.Date; } set { _Au.Value = value.Date; } }

        /// <summary>
        /// Setting a value outside 1 to 500 makes the NumericUpDown throw.
        /// </summary>
        public int Nombre { get { return (int)_Nombre.Value; } set { _Nombre.Value = value; } }

        /// <summary>
        /// Reads the top of the period (Du to Au included) and shows it; a reversed period is
        /// refused with a message.
        /// </summary>
        public void Calculer()
        {
            if (Au < Du)
            {
                MessageBox.Show(this, LoadPack.Translate("La date de fin précède la date de début"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var lignes = new List<LigneTop>();
            // The query parameters {0}, {1} and {2} take Du, Au plus one day, and Nombre. The day
            // after Au is an exclusive bound: a period from 1 to 7 March reads sales dated on or
            // after 1 March and before 8 March, so the whole last day counts.
            using (var ctx = new ContexteMetier(new ProgressTraitment()))
            {
                // The inner query keeps the first Nombre models with a positive total quantity,
                // breaking ties by code. The outer query adds, for those models only, the first
                // photo of the first live critmod (ordered by no_critmod, then by position in the
                // sequence). It sorts again because the inner order is not guaranteed to survive.
                ctx.SQLReader(@"SELECT t.no_modele, t.code_modele, t.libelle, t.qte, t.ca,
                        (SELECT p.image FROM critmod AS c2
                            JOIN listesequencephoto AS lsp ON (lsp.no_sequencephoto = c2.no_sequencephoto)
                            JOIN photo AS p ON (p.no_photo = lsp.no_photo)
                         WHERE c2.no_modele = t.no_modele AND c2.quarantaine = 0 AND p.image IS NOT NULL
                         ORDER BY c2.no_critmod, lsp.index LIMIT 1)
                    FROM (SELECT m.no_modele, m.code_modele, m.libelle, SUM(d.qt_vte) AS qte, SUM(d.pvt) AS ca
                          FROM detvte AS d
                          JOIN ligvte AS l ON (l.no_ligvte = d.no_ligvte)
                          JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
                          JOIN article AS a ON (a.no_article = d.no_article)
                          JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
                          JOIN modele AS m ON (m.no_modele = c.no_modele)
                          WHERE e.date_vte >= {0} AND e.date_vte < {1}
                            AND d.quarantaine = 0 AND l.quarantaine = 0 AND e.quarantaine = 0
                          GROUP BY m.no_modele, m.code_modele, m.libelle
                          HAVING SUM(d.qt_vte) > 0
                          ORDER BY SUM(d.qt_vte) DESC, m.code_modele
                          LIMIT {2}) AS t
                    ORDER BY t.qte DESC, t.code_modele",
                    res =>
                    {
                        var r = res.DataReader;
                        while (r.Read())
                        {
                            // Ranks follow reading order, one per row, so two models with the same
                            // quantity get consecutive ranks, the lower code first.
                            lignes.Add(new LigneTop
                            {
                                Rang = lignes.Count + 1,
                                No_Modele = r.GetInt64(0),
                                Code_Modele = r.GetString(1),
                                Libelle = r.GetString(2),
                                Quantite = r.GetDecimal(3),
                                ChiffreAffaires = r.GetDecimal(4),
                                Photo = LitPhoto(r.IsDBNull(5) ? null : r.GetValue(5) as byte[]),
                            });
                        }
                    }, Du, Au.AddDays(1), Nombre);
            }
            // Lignes is replaced only after the read has finished, so a read that throws leaves
            // the previous top on screen.
            Lignes = lignes;
            Affiche();
        }

        static Image LitPhoto(byte[] Donnees)
        {
            if (Donnees != null && Donnees.Length > 0)
            {
                try
                {
                    // Image.FromStream needs its stream for as long as the image lives, so the
                    // photo is copied into a new scaled Bitmap before both are disposed. Bytes
                    // that are not a readable image raise ArgumentException and fall through to
                    // the placeholder.
                    using (var ms = new MemoryStream(Donnees))
                    using (var img = Image.FromStream(ms))
                        return new Bitmap(img, TaillePhoto, TaillePhoto);
                }
                catch (ArgumentException) { }
            }
            // Blank placeholder for a model without a (readable) photo.
            var vide = new Bitmap(TaillePhoto, TaillePhoto);
            using (var g = Graphics.FromImage(vide)) g.Clear(Color.White);
            return vide;
        }

        void Affiche()
        {
            _Liste.BeginUpdate();
            _Liste.Items.Clear();
            // The images are cleared together with the items, so each item's image index (the
            // position its photo was just added at) stays in step with Lignes.
            _Photos.Images.Clear();
            foreach (var l in Lignes)
            {
                _Photos.Images.Add(l.Photo);
                // The caption shows rank, code, label and quantity with at most two decimals, for
                // example "3. M120 Robe (12)" or "(2.5)"; Tag keeps the whole LigneTop.
                _Liste.Items.Add(new ListViewItem(string.Format("{0}. {1} {2} ({3:0.##})", l.Rang, l.Code_Modele, l.Libelle, l.Quantite), _Photos.Images.Count - 1) { Tag = l });
            }
            _Liste.EndUpdate();
        }
    }
}
