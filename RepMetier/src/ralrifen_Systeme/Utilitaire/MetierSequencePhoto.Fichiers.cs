using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace ralrifen_Systeme.Utilitaire
{
    // A sequence made of photo files (the model import of 012): the files added in
    // order make the list of the sequence when it is saved (each image stored once in photo).
    public partial class MetierSequencePhoto
    {
        List<Tuple<string, TypeMedia>> _Ajouts;

        /// <summary>The format to save an image in, from the extension of its file name (JPEG by default).</summary>
        public static ImageFormat GetImageFormat(string Fichier)
        {
            switch ((Path.GetExtension(Fichier ?? "") ?? "").ToLowerInvariant())
            {
                case ".png": return ImageFormat.Png;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Jpeg;
            }
        }

        /// <summary>The former sequence given by its number as text ("" or "0": none).</summary>
        public void SetOldNoSequencePhoto(string No_SequencePhoto)
        {
            SetOldNoSequencePhoto(string.IsNullOrEmpty(No_SequencePhoto) || No_SequencePhoto == "0" ? (long?)null : Convert.ToInt64(No_SequencePhoto));
        }

        /// <summary>
        /// Adds the image of this file at the end of the sequence. A sequence given photos is
        /// saved with exactly these photos, in the order added.
        /// </summary>
        public void AddPhoto(string Fichier, TypeMedia Type)
        {
            if (_Ajouts == null)
            {
                _Ajouts = new List<Tuple<string, TypeMedia>>();
                EvApresSauvegardeAvantCommit += (sender, e) => EcrirePhotos(e.ContexteMetier);
            }
            _Ajouts.Add(Tuple.Create(Fichier, Type));
        }

        static string Md5(byte[] Donnees)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Donnees)) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        void EcrirePhotos(ContexteMetier ctx)
        {
            long? no = NoSequence();
            if (no == null || _Ajouts == null) return;
            var ins = new Instructions();
            ins.Add(new InstructionDeleteWithCondition("listesequencephoto", "no_sequencephoto = {0}", new Field("no_sequencephoto", no.Value)));
            var dejaLa = new HashSet<long>();
            var nouvelles = new Dictionary<string, long>();
            int index = 0;
            foreach (var p in _Ajouts)
            {
                byte[] image = File.ReadAllBytes(p.Item1);
                string md5 = Md5(image);
                string cle = md5 + "/" + image.Length;
                long noPhoto;
                if (!nouvelles.TryGetValue(cle, out noPhoto))
                {
                    List<long> existe = ctx.SqlList<long>("SELECT no_photo FROM photo WHERE md5 = {0} AND size = {1} ORDER BY no_photo LIMIT 1", md5, (long)image.Length);
                    if (existe.Count > 0)
                        noPhoto = existe[0];
                    else
                    {
                        noPhoto = Convert.ToInt64(ctx.SQLReader("SELECT nextval('polaris_no')"));
                        ins.Add(new InstructionInsert("photo", new Field("no_photo", noPhoto), new Field("md5", md5),
                            new Field("size", (long)image.Length), new Field("image", image), new Field("typemedia", (int)p.Item2)));
                    }
                    nouvelles[cle] = noPhoto;
                }
                if (!dejaLa.Add(noPhoto)) continue;
                ins.Add(new InstructionInsert("listesequencephoto", new Field("no_sequencephoto", no.Value), new Field("no_photo", noPhoto), new Field("index", index++)));
            }
            ctx.SendToReplicateur(ins);
        }
    }
}
