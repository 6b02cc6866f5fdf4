using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LienSGBDM;

namespace SqlPhotosCollection
{
    /// <summary>
    /// A slideshow of the photos of a photo sequence (NoDiaporama: no_sequencephoto; the photos
    /// of listesequencephoto in their order): each photo is shown SlideTime milliseconds, fitted
    /// to the control. With no sequence or no photo, the control shows TitleDiaporamaByDefault.
    /// </summary>
    public partial class Diaporama : Control
    {
        readonly List<Image> _Photos = new List<Image>();
        readonly Timer _Timer = new Timer();
        long _NoDiaporama;
        int _Index;

        public Diaporama()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            _Timer.Interval = 2000;
            _Timer.Tick += (s, e) =>
            {
                if (_Photos.Count < 2) return;
                _Index = (_Index + 1) % _Photos.Count;
                Invalidate();
            };
        }

        /// <summary>Whether the user may change the photos.</summary>
        public DiaporamaModifiableState Modifiable { get; set; }

        /// <summary>Largest side, in pixels, a photo is shown at (0: as large as the control).</summary>
        public int PhotosSizeMax { get; set; }

        /// <summary>Priority of the replication of changes to the photos.</summary>
        public RepCommon.Constantes.RepPriorities RepPriorities { get; set; }

        /// <summary>Milliseconds each photo stays on screen.</summary>
        [DefaultValue(2000)]
        public int SlideTime
        {
            get { return _Timer.Interval; }
            set { _Timer.Interval = Math.Max(1, value); }
        }

        /// <summary>Text shown when there is no photo to show.</summary>
        public string TitleDiaporamaByDefault { get; set; } = "";

        /// <summary>The photo sequence shown (0: none); setting it reads its photos.</summary>
        [DefaultValue(0L)]
        public long NoDiaporama
        {
            get { return _NoDiaporama; }
            set
            {
                _NoDiaporama = value;
                LirePhotos();
            }
        }

        /// <summary>Number of photos of the sequence shown.</summary>
        [Browsable(false)]
        public int NombrePhotos => _Photos.Count;

        void LirePhotos()
        {
            _Timer.Stop();
            foreach (Image i in _Photos) i.Dispose();
            _Photos.Clear();
            _Index = 0;
            if (_NoDiaporama != 0 && !DesignMode)
            {
                var images = new List<byte[]>();
                SGBDM.Action(FindForm(), c =>
                {
                    c.SQLReader("SELECT p.image FROM listesequencephoto AS l JOIN photo AS p ON p.no_photo = l.no_photo WHERE l.no_sequencephoto = {0} AND p.image IS NOT NULL ORDER BY l.index, l.no_photo", data =>
                    {
                        while (data.DataReader.Read())
                            images.Add((byte[])data.DataReader.GetValue(0));
                    }, _NoDiaporama);
                });
                foreach (byte[] b in images)
                {
                    try
                    {
                        using (var ms = new MemoryStream(b))
                        using (var i = Image.FromStream(ms))
                            _Photos.Add(new Bitmap(i));
                    }
                    catch (ArgumentException)
                    {
                        // Not an image (another kind of media of the sequence): not shown.
                    }
                }
            }
            if (_Photos.Count > 1)
                _Timer.Start();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            if (_Photos.Count == 0)
            {
                TextRenderer.DrawText(e.Graphics, TitleDiaporamaByDefault ?? "", Font, ClientRectangle, SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                return;
            }
            Image photo = _Photos[_Index % _Photos.Count];
            int largeur = ClientSize.Width, hauteur = ClientSize.Height;
            if (PhotosSizeMax > 0)
            {
                largeur = Math.Min(largeur, PhotosSizeMax);
                hauteur = Math.Min(hauteur, PhotosSizeMax);
            }
            float echelle = Math.Min((float)largeur / photo.Width, (float)hauteur / photo.Height);
            int w = Math.Max(1, (int)(photo.Width * echelle)), h = Math.Max(1, (int)(photo.Height * echelle));
            e.Graphics.DrawImage(photo, (ClientSize.Width - w) / 2, (ClientSize.Height - h) / 2, w, h);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Timer.Dispose();
                foreach (Image i in _Photos) i.Dispose();
                _Photos.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
