using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace LoadResources
{
    /// <summary>
    /// Product texts and images of the program (h2 part: the members the start and the About
    /// window read).
    /// </summary>
    public static partial class LoadPack
    {
        /// <summary>Texts are written in French in the code; no other language pack is shipped,
        /// so the text is returned as it is.</summary>
        public static string Translate(string texte)
        {
            return texte;
        }

        /// <summary>Translate, then string.Format with the values.</summary>
        public static string StringFormat(string format, params object[] valeurs)
        {
            return string.Format(Translate(format), valeurs);
        }

        private static Assembly ProductAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(LoadPack).Assembly; }
        }

        private static T Attr<T>() where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(ProductAssembly, typeof(T));
        }

        /// <summary>Folder of the program (where Polaris.exe and its plug-ins lie).</summary>
        public static string ProgramFolder
        {
            get { return Path.GetDirectoryName(typeof(LoadPack).Assembly.Location); }
        }

        public static string ProductName
        {
            get { AssemblyProductAttribute a = Attr<AssemblyProductAttribute>(); return a != null && a.Product != "" ? a.Product : "Polaris"; }
        }

        public static string PublisherName
        {
            get { AssemblyCompanyAttribute a = Attr<AssemblyCompanyAttribute>(); return a != null ? a.Company : ""; }
        }

        public static Version ProductVersion
        {
            get { return ProductAssembly.GetName().Version; }
        }

        /// <summary>A release candidate build: the informational version carries "-rc" or "beta".</summary>
        public static bool Beta
        {
            get
            {
                AssemblyInformationalVersionAttribute a = Attr<AssemblyInformationalVersionAttribute>();
                string v = a == null ? "" : a.InformationalVersion.ToLowerInvariant();
                return v.Contains("rc") || v.Contains("beta");
            }
        }

        /// <summary>Category of the NF525 certificate, from the program's metadata (empty if none).</summary>
        public static string Categorie
        {
            get { return Metadata("Categorie"); }
        }

        /// <summary>Number of the NF525 certificate, from the program's metadata (empty if none).</summary>
        public static string Certificat
        {
            get { return Metadata("Certificat"); }
        }

        private static string Metadata(string key)
        {
            foreach (AssemblyMetadataAttribute a in ProductAssembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
                if (a.Key == key) return a.Value;
            return "";
        }

        /// <summary>"major.minor.build.revision" with the minor on two digits (5.01.0.00000 style).</summary>
        public static string VersionToString(Version v)
        {
            if (v == null) return "";
            return v.Major + "." + v.Minor.ToString("00") + "." + Math.Max(v.Build, 0) + "." + Math.Max(v.Revision, 0).ToString("00000");
        }

        public static string ProductVersionToString()
        {
            return VersionToString(ProductVersion);
        }

        /// <summary>
        /// The image NAME from the images folder beside the program (NAME.png, .jpg or .bmp).
        /// Throws FileNotFoundException when it is absent (callers fall back to a plain background).
        /// </summary>
        public static Image GetImage(string name)
        {
            foreach (string ext in new string[] { ".png", ".jpg", ".bmp" })
            {
                string f = Path.Combine(Path.Combine(ProgramFolder, "images"), name + ext);
                if (File.Exists(f))
                    using (Image img = Image.FromFile(f))
                        return new Bitmap(img);
            }
            throw new FileNotFoundException("Image absente : " + name);
        }
    }
}
