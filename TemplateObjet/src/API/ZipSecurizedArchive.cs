using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace TemplateObjet.API
{
    /// <summary>
    /// A zip archive written to a stream (SharpZipLib), protected by a password when one is given
    /// (AES 256); AddFile adds a file under the name given. The archive is finished at Dispose.
    /// </summary>
    public partial class ZipSecurizedArchive : IDisposable
    {
        readonly ZipOutputStream _Zip;
        bool _Ferme;

        public ZipSecurizedArchive(Stream Stream)
        {
            _Zip = new ZipOutputStream(Stream) { IsStreamOwner = false };
            _Zip.SetLevel(6);
        }

        /// <summary>Password of the entries (null or "": none).</summary>
        public string Password { get; set; }

        /// <summary>
        /// Adds the file under the name given (its own name when none); a file that is no longer
        /// there (an archive already expanded and removed) is skipped: false.
        /// </summary>
        public bool AddFile(string Chemin, string Nom = null)
        {
            var info = new FileInfo(Chemin);
            if (!info.Exists) return false;
            var entree = new ZipEntry(ZipEntry.CleanName(string.IsNullOrEmpty(Nom) ? info.Name : Nom))
            {
                DateTime = info.LastWriteTime,
                Size = info.Length,
            };
            if (!string.IsNullOrEmpty(Password))
            {
                _Zip.Password = Password;
                entree.AESKeySize = 256;
            }
            _Zip.PutNextEntry(entree);
            using (var fs = info.OpenRead())
                fs.CopyTo(_Zip);
            _Zip.CloseEntry();
            return true;
        }

        public void Dispose()
        {
            if (_Ferme) return;
            _Ferme = true;
            _Zip.Finish();
            _Zip.Dispose();
        }
    }
}
