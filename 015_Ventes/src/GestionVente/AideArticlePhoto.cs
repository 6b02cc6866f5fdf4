using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;

namespace Ventes.GestionVente
{
    /// <summary>
    /// F7 help of the till when the user works with photos (ParamsRechercheArticlePhoto): the
    /// article help with the first photo of the colour line selected beside the list; only the
    /// articles with a photo unless ParamPhotoArticleVide. Ret as the article help.
    /// </summary>
    public class AideArticlePhoto : AideArticle
    {
        private readonly bool _PhotoArticleVide;
        private readonly PictureBox vPhoto = new PictureBox();

        public AideArticlePhoto(bool ParamListeDesMagasin, bool ParamLigneCommande, bool ParamLigneDateCommande, bool ParamLigneVente, bool ParamPhotoArticleVide, DateTime ParamDateMvt, string ParamMonnaieVente, string NoMagasin)
            : base("Aide article (photos)", ParamListeDesMagasin, ParamLigneCommande, ParamLigneDateCommande, ParamLigneVente, ParamDateMvt, ParamMonnaieVente, NoMagasin)
        {
            _PhotoArticleVide = ParamPhotoArticleVide;
            ClientSize = new Size(900, 400);
            vPhoto.SetBounds(640, 42, 248, 300);
            vPhoto.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            vPhoto.SizeMode = PictureBoxSizeMode.Zoom;
            vPhoto.BorderStyle = BorderStyle.FixedSingle;
            vListe.Width = 616;
            vListe.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(vPhoto);
            vListe.SelectedIndexChanged += delegate { AffichePhoto(); };
        }

        protected override bool SansPhoto => _PhotoArticleVide;

        void AffichePhoto()
        {
            var old = vPhoto.Image;
            vPhoto.Image = null;
            old?.Dispose();
            if (!(Selection is Article a) || a.No_SequencePhoto == null)
                return;
            byte[] image = null;
            SGBDM.Action(this, c => image = c.SqlList<byte[]>("SELECT p.image FROM listesequencephoto AS l JOIN photo AS p ON (p.no_photo = l.no_photo) "
                + "WHERE l.no_sequencephoto = {0} AND p.image IS NOT NULL ORDER BY l.index LIMIT 1", a.No_SequencePhoto.Value).FirstOrDefault());
            if (image == null || image.Length == 0)
                return;
            try
            {
                using (var ms = new MemoryStream(image))
                    vPhoto.Image = new Bitmap(Image.FromStream(ms));
            }
            catch (ArgumentException)
            {
                // Not an image the program can read: nothing is shown.
            }
        }
    }
}
