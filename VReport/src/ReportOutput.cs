// STAND-IN for the maker's report engine (VReport / ManagedReports / CustomReports), which is not
// rebuilt. A report here is only what the program gives it (title, keys, rows read by the
// report's queries) written as plain text to a file of the report folder; no layout, no PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VReport
{
    /// <summary>
    /// Writes what a report is given to a text file of the report folder: setting
    /// <c>ReportsFolder</c> of Polaris.exe.config, env POLARIS_REPORTS_DIR, default
    /// <c>reports/</c> beside the program.
    /// </summary>
    public static class ReportOutput
    {
        static string _Folder;

        /// <summary>Folder the report files go to (created on first use).</summary>
        public static string Folder
        {
            get
            {
                if (_Folder == null)
                {
                    string f = Environment.GetEnvironmentVariable("POLARIS_REPORTS_DIR");
                    if (string.IsNullOrEmpty(f))
                        f = System.Configuration.ConfigurationManager.AppSettings["ReportsFolder"];
                    if (string.IsNullOrEmpty(f))
                        f = Path.Combine(LoadResources.LoadPack.ProgramFolder, "reports");
                    _Folder = f;
                }
                Directory.CreateDirectory(_Folder);
                return _Folder;
            }
            set { _Folder = value; }
        }

        /// <summary>
        /// Writes the report text to a new file named after the report (a number is added when the
        /// name is taken); returns the path.
        /// </summary>
        public static string Write(string Name, string Text, string Extension = ".txt")
        {
            string baseName = SafeName(string.IsNullOrEmpty(Name) ? "rapport" : Name);
            string path = Path.Combine(Folder, baseName + Extension);
            for (int i = 2; File.Exists(path); i++)
                path = Path.Combine(Folder, baseName + "-" + i + Extension);
            File.WriteAllText(path, Text, Encoding.UTF8);
            return path;
        }

        /// <summary>The header line every stand-in report file starts with.</summary>
        public static string Header(string Title)
        {
            return "# Rapport (moteur d'édition non reconstruit : contenu brut) : " + (Title ?? "") + Environment.NewLine;
        }

        /// <summary>Rows as text: one line of column names then one line per row, tab-separated.</summary>
        public static void AppendRows(StringBuilder sb, IList<string> Columns, IEnumerable<object[]> Rows)
        {
            sb.AppendLine(string.Join("\t", Columns));
            foreach (var r in Rows)
            {
                var cells = new string[r.Length];
                for (int i = 0; i < r.Length; i++)
                    cells[i] = r[i] == null || r[i] is DBNull ? "" : Convert.ToString(r[i], System.Globalization.CultureInfo.InvariantCulture);
                sb.AppendLine(string.Join("\t", cells));
            }
        }

        static string SafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }
}
