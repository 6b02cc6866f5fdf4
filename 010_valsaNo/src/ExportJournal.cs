/*
 * Base for exporting one journal type to the accounting output. Traitement first loads the journal
 * codes for each store and till into _CodeJournal, then writes an audit entry, then calls Export.
 * Export runs the subclass query and passes each row to the writer for the configured format,
 * writing the returned lines to _Data.Flux. The label helpers turn the configured templates into
 * composite format strings, each cached on first use for the life of the instance. Subclasses
 * supply the journal type, the read query and the three row writers.
 */
namespace valsaNo
{
    using LoadResources;
    using logger;
    using RepCommon;
    using RepGestionSQL;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using TemplateObjet;

    internal abstract class ExportJournal
    {
        /// <summary>
        /// Tokens recognised in ScriptLibelleVte and ScriptLibelleBon.
        /// </summary>
        private const string Magasin = "<Magasin>";
        private const string Debit = "<Debit>";
        private const string Caisse = "<Caisse>";
        private const string Collection = "<Collection>";
        private const string Bon = "<Bon>";
        private const string TypeReg = "<TypeReg>";
        private const string LibReg = "<LibReg>";
        private const string LibCode = "<Code>";
        protected Data _Data;
        protected NumberFormatInfo _Format;
        protected abstract JournauxCompta JournauxCompta { get; }
        protected abstract string SQLLecture();
        protected abstract List<string> SQLWriteNormal(IDataReader Reader, string Journal);
        protected abstract List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine);
        protected abstract List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine);
        /// <summary>
        /// Keyed by "storecode-till". The first row read for a key is kept, and later rows with the
        /// same key are ignored.
        /// </summary>
        protected Dictionary<string, string> _CodeJournal = new Dictionary<string, string>();
        /// <summary>
        /// Last row type seen by the EBP writer, used to decide when its line counter restarts.
        /// </summary>
        protected string MaxType = "";
        public ExportJournal(Data Data)
        {
            _Data = Data;
            // InvariantInfo is read-only, so it is cloned before being changed; the empty group
            // separator makes "n" formats print 1234.50 rather than 1,234.50.
            _Format = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();
            _Format.NumberGroupSeparator = "";
            _Format.CurrencyDecimalDigits = _Data.UserParams.LocalComportement.TailleDecimal;
            _Format.NumberDecimalSeparator = _Data.CronArgsCompta.Decimal;
        }
        public void Traitement()
        {
            StringBuilder SQL = new StringBuilder();
            SQL.Append("SELECT cj1.codejournal, m.code_magasin, cj1.caisse % 100 as caisse ");
            SQL.Append("FROM magasin AS m ");
            // First half: journal codes of this type set on the store itself. Second half: codes
            // set on the store's company. "caisse % 100" keeps the last two digits of the till, so
            // till 305 becomes 5.
            SQL.Append($"LEFT JOIN cpt_journal AS cj1 ON(cj1.type = '{(int)this.JournauxCompta}' AND cj1.no_magasin = m.no_magasin AND cj1.quarantaine = 0) ");
            SQL.Append($"WHERE cj1.codejournal IS NOT NULL AND m.no_magasin IN({StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin)})");
            SQL.Append("UNION ALL ");
            SQL.Append("SELECT cj2.codejournal, m.code_magasin, cj2.caisse % 100 as caisse ");
            SQL.Append("FROM magasin AS m ");
            SQL.Append($"LEFT JOIN cpt_journal AS cj2 ON(cj2.type = '{(int)this.JournauxCompta}' AND cj2.no_societe = m.no_societe AND cj2.quarantaine = 0) ");
            SQL.Append($"WHERE cj2.codejournal IS NOT NULL AND m.no_magasin IN({StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin)})");

            SQLDirectReader SqlReader = new SQLDirectReader(_Data.SqlConnection, SQL.ToString());
            SqlReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
                delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        // A null journal code aborts the whole load with an error.
                        if (SqlDataResult.DataReader.IsDBNull(0)) throw new UEG_Exception(150995032);

                        // Column 1 is the store code and column 2 the reduced till, so store 12
                        // with till 3 gives the key "12-3".
                        string DicCle = $"{SqlDataResult.DataReader.GetInt32(1)}-{SqlDataResult.DataReader.GetInt32(2)}";
                        if (!_CodeJournal.ContainsKey(DicCle)) _CodeJournal.Add(DicCle, SqlDataResult.DataReader.GetString(0));
                    }
                });
            SqlReader.Execute(_Data.CronTraitment);

            // The audit entry is written after the codes are loaded and before any line is
            // exported.
            _Data.CronTraitment.Logs.NF525.Audit180_TransfertEnComptabilite(LoadPack.StringFormat("Journal de type {0}", JournauxCompta.ToString()));

            this.Export();
        }
        /// <summary>
        /// Tills outside -1..1000 are treated as -1. The exact key is tried first, then the
        /// store-wide key. For store 12 with till 3 and no "12-3" entry, "12--1" is tried. Returns
        /// "" when neither exists.
        /// </summary>
        public string GetCodeJournal(int Code_magasin, long Caisse)
        {
            if (Caisse < -1 || Caisse > 1000) Caisse = -1;

            string DicClef = $"{Code_magasin}-{Caisse}";
            if (_CodeJournal.ContainsKey(DicClef)) return _CodeJournal[DicClef];

            if (Caisse > -1)
            {
                DicClef = $"{Code_magasin}-{-1}";
                if (_CodeJournal.ContainsKey(DicClef)) return _CodeJournal[DicClef];
            }
            return "";
        }
        protected void Export()
        {
            SQLDirectReader SqlReader = new SQLDirectReader(_Data.SqlConnection, this.SQLLecture());
            SqlReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
                delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    // The counter restarts at 0 for each result set and is raised before each EBP
                    // or QuadraCOMPTA row, so the first row is numbered 1; writers may also change
                    // it through ref.
                    int CptLine = 0;
                    while (SqlDataResult.DataReader.Read())
                    {
                        ((TemplateObjet.ProgressTraitment)Reader).CancelCheck();

                        // Column 2 is the store code and column 3 the till, converted to long
                        // whatever its database type.
                        string Journal = GetCodeJournal(SqlDataResult.DataReader.GetInt32(2), Convert.ToInt64(SqlDataResult.DataReader.GetValue(3)));

                        // Rows with a zero amount are skipped before the journal check, so they
                        // never fail for a missing journal.
                        if (SqlDataResult.DataReader.GetDecimal(6) == 0) continue;

                        if (Journal == "") throw new UEG_Exception(150995031, LoadPack.Translate("Le code journal n'existe pas"));

                        List<string> es = null;
                        switch (_Data.CronArgsCompta.Format)
                        {
                            // PGI output uses the same writer as the normal format.
                            case FormatCompta.PGI:
                            case FormatCompta.Normal:
                                es = this.SQLWriteNormal(SqlDataResult.DataReader, Journal);
                                break;
                            case FormatCompta.EBP:
                                CptLine++;
                                es = this.SQLWriteEBP(SqlDataResult.DataReader, Journal, ref CptLine);
                                break;
                            case FormatCompta.QuadraCOMPTA:
                                // Padding with spaces brings the journal to at least three
                                // characters, e.g. "VT" becomes "VT "; the QuadraCOMPTA writer
                                // relies on this when it takes two and three characters.
                                Journal = Journal.PadRight(3);
                                if (Journal.Length < 3) throw new UEG_Exception(150995031, LoadPack.Translate("Le journal doit être sur 3 caractères"));
                                CptLine++;
                                es = this.SQLWriteQuadraCOMPTA(SqlDataResult.DataReader, Journal, ref CptLine);
                                break;
                        }
                        // Each returned line passes through Data.GetTextASCII before it is
                        // written.
                        foreach (string ds in es) _Data.Flux.WriteLine(Data.GetTextASCII(ds));
                    }
                });
            SqlReader.Execute(_Data.CronTraitment);
        }

        /// <summary>
        /// Format string built once from ScriptLibelleVte, then reused for every row.
        /// </summary>
        private string _GetLibelleVteLong = null;
        public string GetLibelleVteLong(int code_magasin, short codecaisse, long codedebit, string typereg, string libreg, string code = "")
        {
            // Tokens become placeholders: {0} store, {1} till, {2} debit, {3} payment type, {4}
            // payment label, {5} code; collection and bon tokens are removed. The default
            // "<Magasin>, <Caisse>, <Debit>" becomes "Magasin {0}, Caisse {1}, Débit {2}" before
            // translation.
            if (_GetLibelleVteLong == null)
                _GetLibelleVteLong = _Data.CronArgsCompta.ScriptLibelleVte.Replace(Magasin, LoadPack.Translate("Magasin {0}")).Replace(Caisse, LoadPack.Translate("Caisse {1}")).Replace(Debit, LoadPack.Translate("Débit {2}")).Replace(Collection, "").Replace(Bon, "").Replace(TypeReg, "{3}").Replace(LibReg, "{4}").Replace(LibCode, "{5}");

            return string.Format(_GetLibelleVteLong, code_magasin, codecaisse, ProcedureFormatage.PCode(null, null, codedebit), typereg, libreg, code);
        }
        private string _GetLibelleVteCourt = null;
        public string GetLibelleVteCourt(int code_magasin, short codecaisse, string typereg, string libreg, string code = "")
        {
            // The short form drops the debit token, so {2} is never referenced even though a value
            // is passed for it.
            if (_GetLibelleVteCourt == null)
                _GetLibelleVteCourt = _Data.CronArgsCompta.ScriptLibelleVte.Replace(Magasin, LoadPack.Translate("Magasin {0}")).Replace(Caisse, LoadPack.Translate("Caisse {1}")).Replace(Debit, "").Replace(Collection, "").Replace(Bon, "").Replace(TypeReg, "{3}").Replace(LibReg, "{4}").Replace(LibCode, "{5}");

            return string.Format(_GetLibelleVteCourt, code_magasin, codecaisse, ProcedureFormatage.PCode(null, null, 0), typereg, libreg, code);
        }
        private string _GetLibelleBon = null;
        public string GetLibelleBon(int code_magasin, string collection, long bon)
        {
            // Placeholders: {0} store, {1} collection, {2} voucher number; the sale-specific
            // tokens are removed.
            if (_GetLibelleBon == null)
                _GetLibelleBon = _Data.CronArgsCompta.ScriptLibelleBon.Replace(Magasin, LoadPack.Translate("Magasin {0}")).Replace(Caisse, "").Replace(Debit, "").Replace(Collection, "Collection {1}").Replace(Bon, "Numéro de bon {2}").Replace(TypeReg, "").Replace(LibReg, "");

            return string.Format(_GetLibelleBon, code_magasin, collection, ProcedureFormatage.PCode(null, null, bon));
        }
        public string GetLibelleBonQuadraCOMPTA(int code_magasin, string collection, long bon)
        {
            // This shares the _GetLibelleBon cache with GetLibelleBon, so whichever of the two
            // runs first in an instance fixes the template for both.
            if (_GetLibelleBon == null)
                _GetLibelleBon = _Data.CronArgsCompta.ScriptLibelleBon.Replace(Magasin, LoadPack.Translate("Mag {0}")).Replace(Caisse, "").Replace(Debit, "").Replace(Collection, "Col {1}").Replace(Bon, "N° {2}").Replace(TypeReg, "").Replace(LibReg, "");

            return string.Format(_GetLibelleBon, code_magasin, collection, ProcedureFormatage.PCode(null, null, bon));
        }
    }
}
