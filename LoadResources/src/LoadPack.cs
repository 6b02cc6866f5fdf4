using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace LoadResources
{
    /// <summary>
    /// The program's language pack and resources. The source texts are French and are shown as
    /// they are (no other language pack ships with the program). Images of the pack are not in the
    /// repository: every image asked for is a blank placeholder of its size.
    /// </summary>
    public static partial class LoadPack
    {
        static CultureInfo _CurrentCulture;

        /// <summary>Culture of the program (formats of numbers, dates, currency)</summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                if (_CurrentCulture == null)
                {
                    try { _CurrentCulture = new CultureInfo("fr-FR"); }
                    catch { _CurrentCulture = CultureInfo.InvariantCulture; }
                }
                return _CurrentCulture;
            }
            set { _CurrentCulture = value; }
        }

        /// <summary>
        /// Translation of a source text into the current language. Only the source language is
        /// available, so the text comes back unchanged (null gives "").
        /// </summary>
        public static string Translate(this string text) => text ?? "";

        /// <summary>Translation into the language of the culture (only the source language exists).</summary>
        public static string Translate(CultureInfo Culture, string Text) => Translate(Text);

        /// <summary>Folder of the program (where Polaris.exe and its plug-ins lie).</summary>
        public static string ProgramFolder => System.IO.Path.GetDirectoryName(typeof(LoadPack).Assembly.Location);

        /// <summary>string.Format of the translated format, with the current culture.</summary>
        public static string StringFormat(string format, params object[] args) => StringLangFormat(CurrentCulture, format, args);

        public static string StringLangFormat(IFormatProvider culture, string format, params object[] args)
        {
            string f = Translate(format);
            if (args == null || args.Length == 0)
                return f;
            return string.Format(culture, f, args);
        }

        static Assembly MainAssembly => Assembly.GetEntryAssembly() ?? typeof(LoadPack).Assembly;

        /// <summary>Nom du produit</summary>
        public static string ProductName
        {
            get
            {
                var a = MainAssembly.GetCustomAttribute<AssemblyProductAttribute>();
                return (a != null && a.Product != "") ? a.Product : "Polaris";
            }
        }

        /// <summary>Nom du logiciel écrit sur les documents</summary>
        public static string Nomlogiciel => ProductName;

        /// <summary>Editeur (attribut Company de l'exécutable)</summary>
        public static string PublisherName => MainAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";

        /// <summary>Version de l'exécutable</summary>
        public static Version ProductVersion => MainAssembly.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string ProductVersionToString() => VersionToString(ProductVersion);

        public static string VersionToString(Version v) => v == null ? "" : v.ToString();

        /// <summary>Version packed in one number, 16 bits per part.</summary>
        public static long GetVersionLong()
        {
            var v = ProductVersion;
            return ((long)Math.Max(v.Major, 0) << 48) + ((long)Math.Max(v.Minor, 0) << 32) + ((long)Math.Max(v.Build, 0) << 16) + Math.Max(v.Revision, 0);
        }

        public static Version GetVersion() => ProductVersion;

        /// <summary>Release candidate build (configuration attribute "Beta")</summary>
        public static bool Beta => string.Equals(MainAssembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration, "Beta", StringComparison.OrdinalIgnoreCase);

        /// <summary>Category of the build (configuration attribute of the executable)</summary>
        public static string Categorie => MainAssembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "";

        /// <summary>Certificate the build was signed with: none in this build.</summary>
        public static string Certificat => "";

        static readonly ConcurrentDictionary<string, Image> _Images = new ConcurrentDictionary<string, Image>();

        /// <summary>
        /// Image of the pack by name. The pack's images are absent, so a blank (transparent)
        /// placeholder is given; a name ending with a size ("commande32") gives that size, else 16.
        /// </summary>
        public static Image Images(string name)
        {
            return _Images.GetOrAdd(name ?? "", n =>
            {
                int size = 16;
                int i = n.Length;
                while (i > 0 && char.IsDigit(n[i - 1])) i--;
                if (i < n.Length && int.TryParse(n.Substring(i), out int s) && s > 0 && s <= 512)
                    size = s;
                return new Bitmap(size, size);
            });
        }

        /// <summary>Image of the pack by name (blank placeholder, see <see cref="Images"/>)</summary>
        public static Image GetImage(string name) => Images(name);
    }
}
