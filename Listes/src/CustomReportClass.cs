using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace Listes
{
    /// <summary>
    /// The report a list prints for the line chosen (e.g. the reservation slip), stored in the
    /// definitions table (category Rapport, root tag <c>&lt;CustomReportClass</c>) under its
    /// number or UID (the list's grid id). It gives: the condition of its query (SQLWHERE, where
    /// the caller replaces the <c>&lt;%SQL.CODE:...%&gt;</c> placeholders; <c>{0}</c> is the key
    /// of the line), the header fields it shows as numbers and as texts (EntTableauNumeric,
    /// EntTableauVarChar: the columns of its master table), and its formatted fields (format
    /// name -> column written). MasterRow is the one row of the master table the caller fills
    /// before printing. A grid id with no readable report gives no lists, an empty condition and
    /// no master row.
    /// </summary>
    public partial class CustomReportClass
    {
        /// <summary>The stored description.</summary>
        [Serializable]
        [XmlRoot("CustomReportClass")]
        public class Definition
        {
            public string Titre = "";
            public string SQLWHERE = "";
            public List<string> EntTableauNumeric = new List<string>();
            public List<string> EntTableauVarChar = new List<string>();
            public List<ChampFormate> Formats = new List<ChampFormate>();
        }

        /// <summary>A formatted field: the format name and the column whose value is written.</summary>
        [Serializable]
        public class ChampFormate
        {
            [XmlAttribute] public string Format = "";
            [XmlAttribute] public string Colonne = "";
        }

        private DataRow _MasterRow;

        public readonly string GrilleID;

        /// <summary>The description read (null when the grid has no report).</summary>
        public readonly Definition Desc;

        /// <summary>Formatters of the report by format name: the text of a row of a table.</summary>
        public readonly Dictionary<string, Func<DataTable, int, string>> TableauChampForm = new Dictionary<string, Func<DataTable, int, string>>();

        public List<string> EntTableauNumeric;
        public List<string> EntTableauVarChar;
        public string SQLWHERE = "";

        /// <summary>Reads the report of the grid (on the program's connection).</summary>
        public CustomReportClass(string GrilleID)
        {
            this.GrilleID = GrilleID ?? "";
            string xml = null;
            if (this.GrilleID.Trim() != "")
                using (var ctx = new RepGestionBase.ContexteMetier(new TemplateObjet.ProgressTraitment()))
                {
                    var defs = ctx.SqlList<string>("SELECT def FROM definitions WHERE (no_definitions::text = {0} OR uid = {0}) AND category = 8 AND quarantaine = 0 ORDER BY revision DESC LIMIT 1", this.GrilleID.Trim());
                    xml = defs.Count > 0 ? defs[0] : null;
                }
            Desc = Lire(xml);
            if (Desc == null)
                return;
            SQLWHERE = Desc.SQLWHERE ?? "";
            EntTableauNumeric = new List<string>(Desc.EntTableauNumeric);
            EntTableauVarChar = new List<string>(Desc.EntTableauVarChar);
            foreach (var f in Desc.Formats)
            {
                string colonne = f.Colonne;
                TableauChampForm[f.Format] = (DataTable t, int r) => Convert.ToString(t.Rows[r][colonne]);
            }
        }

        /// <summary>A description stored; null when empty, of another kind or unreadable.</summary>
        public static Definition Lire(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml) || !xml.Contains("<CustomReportClass"))
                return null;
            try
            {
                using (var r = new StringReader(xml))
                    return (Definition)new XmlSerializer(typeof(Definition)).Deserialize(r);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// The row of the master table (made at first use): one text column per header field of
        /// the report (numbers then texts, each name once). Null when the grid has no report.
        /// </summary>
        public DataRow MasterRow
        {
            get
            {
                if (_MasterRow == null && Desc != null)
                {
                    var t = new DataTable("Master");
                    foreach (var n in (EntTableauNumeric ?? new List<string>()))
                        if (!t.Columns.Contains(n)) t.Columns.Add(n, typeof(string));
                    foreach (var n in (EntTableauVarChar ?? new List<string>()))
                        if (!t.Columns.Contains(n)) t.Columns.Add(n, typeof(string));
                    _MasterRow = t.NewRow();
                    t.Rows.Add(_MasterRow);
                }
                return _MasterRow;
            }
        }
    }
}
