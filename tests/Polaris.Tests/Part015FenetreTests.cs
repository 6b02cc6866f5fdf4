using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AvTextBox;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes: the controls of the sale window that read the database: the
    /// cashier box (AvRechFile on the cashiers, as the window's vCaissier) and the photos of the
    /// selected line (SqlPhotosCollection.Diaporama). The window itself lands with its controller.
    /// </summary>
    public class Part015FenetreTests : IDisposable
    {
        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        public Part015FenetreTests()
        {
            RepEnvironment.Current = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
        }

        public void Dispose()
        {
            foreach (var f in Application.OpenForms.OfType<Form>().ToList()) f.Dispose();
        }

        /// <summary>A form holding the control, shown, with a second box to leave it for.</summary>
        static Form Fenetre(Control c)
        {
            var f = new Form();
            f.Controls.Add(c);
            f.Controls.Add(new TextBox { Top = 40 });
            f.Show();
            return f;
        }

        // The cashier types his code and leaves the box: the box shows his name and its choice is
        // his number (the number the sale starts the debit with). A code of nobody leaves no
        // choice and lets the screen take the text some other way (AvNonValidated).
        [Fact]
        public void CaissierTapeSonCode_LaCaseDonneSonNumeroEtSonNom()
        {
            long no = No();
            int code = 100000 + (int)(no / 16384 % 800000);
            TestDb.Exec($"INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({no}, {code}, 'Morel', 'Jean')");
            var caissier = new AvRechFile { TableToUse = AvRechFile.table.Caissier };
            int trouve = 0, nonTrouve = 0, fin = 0;
            caissier.AvValidated += (s, e) => trouve++;
            caissier.AvNonValidated += (s, e) => nonTrouve++;
            caissier.EvFinRecherche += (s, e) => fin++;
            using (Form f = Fenetre(caissier))
            {
                caissier.Text = code.ToString();
                f.ValidateChildren();
                Assert.Equal(no.ToString(), caissier.Choix);
                Assert.Equal("Morel Jean", caissier.Text);
                Assert.Equal((1, 0, 1), (trouve, nonTrouve, fin));

                caissier.Text = "999999999";
                f.ValidateChildren();
                Assert.Equal("", caissier.Choix);
                Assert.Equal((1, 1, 2), (trouve, nonTrouve, fin));
            }
        }

        // The line's article has a photo sequence: the slideshow shows its images (a medium of
        // another kind in the sequence is not shown); no sequence, no photo.
        [Fact]
        public void Diaporama_MontreLesPhotosDeLaSequence()
        {
            long seq = No(), p1 = No(), p2 = No(), p3 = No();
            TestDb.Exec($"INSERT INTO photo (no_photo, md5, size, image) VALUES ({p1}, 'a', 1, decode('{Png(Color.Red)}', 'hex')), ({p2}, 'b', 1, decode('{Png(Color.Blue)}', 'hex')), ({p3}, 'c', 1, decode('00ff00', 'hex'))");
            TestDb.Exec($"INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) VALUES ({seq}, {p1}, 0), ({seq}, {p2}, 1), ({seq}, {p3}, 2)");
            var d = new SqlPhotosCollection.Diaporama();
            using (Fenetre(d))
            {
                d.NoDiaporama = seq;
                Assert.Equal(2, d.NombrePhotos);
                d.NoDiaporama = 0;
                Assert.Equal(0, d.NombrePhotos);
            }
        }

        static string Png(Color c)
        {
            using (var b = new Bitmap(4, 3))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(b)) g.Clear(c);
                b.Save(ms, ImageFormat.Png);
                return BitConverter.ToString(ms.ToArray()).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
