using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace LoadResources
{
    // The photo helpers of the imports (012): resize to a largest side, save as bytes.
    public static partial class LoadPack
    {
        /// <summary>
        /// The image brought down so that its largest side is at most MaxSize pixels (ratio kept);
        /// the image itself when it is already small enough or MaxSize is 0 or less.
        /// </summary>
        public static Image RetailImg(Image Image, int MaxSize)
        {
            if (Image == null || MaxSize <= 0 || Math.Max(Image.Width, Image.Height) <= MaxSize)
                return Image;
            double ratio = (double)MaxSize / Math.Max(Image.Width, Image.Height);
            int w = Math.Max(1, (int)Math.Round(Image.Width * ratio));
            int h = Math.Max(1, (int)Math.Round(Image.Height * ratio));
            var retour = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(retour))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(Image, 0, 0, w, h);
            }
            return retour;
        }

        /// <summary>
        /// The bytes of the image saved in Format; JPEG is saved at high quality (95) unless
        /// Parametres gives the encoder's settings.
        /// </summary>
        public static byte[] HiResSaveImg(Image Image, ImageFormat Format, EncoderParameters Parametres = null)
        {
            if (Image == null)
                return null;
            Format = Format ?? ImageFormat.Jpeg;
            using (var ms = new MemoryStream())
            {
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == Format.Guid);
                if (codec != null && Format.Guid == ImageFormat.Jpeg.Guid && Parametres == null)
                {
                    using (var p = new EncoderParameters(1))
                    {
                        p.Param[0] = new EncoderParameter(Encoder.Quality, 95L);
                        Image.Save(ms, codec, p);
                    }
                }
                else if (codec != null && Parametres != null)
                    Image.Save(ms, codec, Parametres);
                else
                    Image.Save(ms, Format);
                return ms.ToArray();
            }
        }
    }
}
