using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// A sequence of photos (sequencephoto, its ordered list listesequencephoto, the images in
    /// photo) being built: the photos added in order (files), saved as one sequence. An image
    /// already stored (same MD5 and size) is not stored twice.
    /// </summary>
    public class MetierSequencePhoto
    {
        readonly IParamsValues _UserParams;
        readonly List<Tuple<string, TypeMedia>> _Photos = new List<Tuple<string, TypeMedia>>();
        long? _OldNoSequencePhoto;
        long? _NoSequencePhoto;

        public MetierSequencePhoto(IParamsValues UserParams)
        {
            _UserParams = UserParams;
        }

        /// <summary>The sequence this one replaces ("", "%nil%" or null: none).</summary>
        public void SetOldNoSequencePhoto(string No)
        {
            _OldNoSequencePhoto = string.IsNullOrEmpty(No) || No == "%nil%" ? (long?)null : Convert.ToInt64(No);
        }

        public void SetOldNoSequencePhoto(long? No)
        {
            _OldNoSequencePhoto = No;
        }

        /// <summary>Adds the image of this file at the end of the sequence.</summary>
        public void AddPhoto(string Fichier, TypeMedia Type)
        {
            _Photos.Add(Tuple.Create(Fichier, Type));
        }

        public int Count => _Photos.Count;

        /// <summary>Number of the sequence saved (null before Sauvegarde).</summary>
        public long? GetSequencePhotoNoSequencePhoto()
        {
            return _NoSequencePhoto;
        }

        /// <summary>Image format of a file from its extension (JPEG when unknown).</summary>
        public static ImageFormat GetImageFormat(string Fichier)
        {
            switch ((Path.GetExtension(Fichier) ?? "").ToLowerInvariant())
            {
                case ".png": return ImageFormat.Png;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Jpeg;
            }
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

        /// <summary>
        /// Saves the sequence in one write: each image stored once (photo), the list in the order
        /// added. NouvelleSequence: a new sequence number (the former one stays to whatever else
        /// uses it); otherwise the former sequence, when there is one, gets the new list.
        /// </summary>
        public void Sauvegarde(ContexteMetier ctx, bool NouvelleSequence)
        {
            var ins = new Instructions();
            long no;
            if (!NouvelleSequence && _OldNoSequencePhoto.HasValue)
            {
                no = _OldNoSequencePhoto.Value;
                ins.Add(new InstructionDeleteWithCondition("listesequencephoto", "no_sequencephoto = {0}", new Field("no_sequencephoto", no)));
            }
            else
            {
                no = Convert.ToInt64(ctx.SQLReader("SELECT nextval('polaris_no')"));
                ins.Add(new InstructionInsert("sequencephoto", new Field("no_sequencephoto", no), new Field("quarantaine", 0)));
            }
            var dejaLa = new HashSet<long>();
            int index = 0;
            foreach (var p in _Photos)
            {
                byte[] image = File.ReadAllBytes(p.Item1);
                string md5 = Md5(image);
                long noPhoto;
                List<long> existe = ctx.SqlList<long>("SELECT no_photo FROM photo WHERE md5 = {0} AND size = {1} ORDER BY no_photo LIMIT 1", md5, (long)image.Length);
                if (existe.Count > 0)
                    noPhoto = existe[0];
                else
                {
                    noPhoto = Convert.ToInt64(ctx.SQLReader("SELECT nextval('polaris_no')"));
                    ins.Add(new InstructionInsert("photo", new Field("no_photo", noPhoto), new Field("md5", md5),
                        new Field("size", (long)image.Length), new Field("image", image), new Field("typemedia", (int)p.Item2)));
                }
                if (!dejaLa.Add(noPhoto)) continue;
                ins.Add(new InstructionInsert("listesequencephoto", new Field("no_sequencephoto", no), new Field("no_photo", noPhoto), new Field("index", index++)));
            }
            ctx.SendToReplicateur(ins);
            _NoSequencePhoto = no;
        }
    }
}
