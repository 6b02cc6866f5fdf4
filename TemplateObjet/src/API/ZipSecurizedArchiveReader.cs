using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace TemplateObjet.API
{
    /// <summary>
    /// Reads a zip archive from a stream (SharpZipLib) and expands it to a folder, with the
    /// archive's password when it has one; SansDossier puts every file directly in the folder
    /// (the folders of the archive are dropped). An entry is never written outside the folder.
    /// </summary>
    public partial class ZipSecurizedArchiveReader : IDisposable
    {
        readonly ZipFile _Zip;

        public ZipSecurizedArchiveReader(Stream Stream)
        {
            _Zip = new ZipFile(Stream) { IsStreamOwner = false };
        }

        public string Password { get; set; }

        /// <summary>Files are expanded without the archive's folders.</summary>
        public bool SansDossier { get; set; }

        /// <summary>Expands every file of the archive to the folder; rends their paths.</summary>
        public string[] ExpandTo(string Dossier)
        {
            if (!string.IsNullOrEmpty(Password)) _Zip.Password = Password;
            string racine = Path.GetFullPath(Dossier);
            Directory.CreateDirectory(racine);
            var faits = new System.Collections.Generic.List<string>();
            foreach (ZipEntry e in _Zip)
            {
                if (!e.IsFile) continue;
                string nom = SansDossier ? Path.GetFileName(e.Name) : e.Name.Replace('/', Path.DirectorySeparatorChar);
                string cible = Path.GetFullPath(Path.Combine(racine, nom));
                if (!cible.StartsWith(racine.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    throw new IOException("Entrée d'archive hors du dossier : " + e.Name);
                Directory.CreateDirectory(Path.GetDirectoryName(cible));
                using (var s = _Zip.GetInputStream(e))
                using (var f = File.Create(cible))
                    s.CopyTo(f);
                faits.Add(cible);
            }
            return faits.ToArray();
        }

        public void Dispose()
        {
            ((IDisposable)_Zip).Dispose();
        }
    }
}
