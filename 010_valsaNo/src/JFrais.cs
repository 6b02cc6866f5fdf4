/*
 * Exports the fees journal. The query keeps closed, non-quarantined sale payments whose payment
 * flag matches, and sums them per day, store, till, sale, payment type and account, and per debit
 * unless EntVte is set. Each row becomes a semicolon line, an EBP comma line or a fixed-width
 * QuadraCOMPTA record. Row columns: 0 type, 1 date, 2 store code, 3 till, 4 debit or 0, 5
 * "account|label", 6 summed amount, 7 sale id, 8 payment type, 9 payment label, 10 store account.
 * Each writer also records the sale id in _Data.DicEnt.
 */
using LoadResources;
using logger;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace valsaNo
{
    internal class JFrais : ExportJournal
    {
        protected override JournauxCompta JournauxCompta { get { return JournauxCompta.Frais; } }
        public JFrais(Data Data) : base(Data) { }
        protected override string SQLLecture()
        {
            StringBuilder SQL = new StringBuilder();
            SQL.Append("SELECT ");
            SQL.Append("'1' As type, ");
            SQL.Append("e.date_vte, ");
            SQL.Append("m.code_magasin, ");
            SQL.Append("e.caisse % 100 as caisse, ");
            // With EntVte the debit column is the constant 0 and is left out of the grouping, so
            // amounts are summed per sale instead of per debit.
            if (!_Data.CronArgsCompta.EntVte) SQL.Append("l.n_debit, ");
            else SQL.Append("0, ");
            // Account lookup order: account for this payment at store level, then at company
            // level, then the generic lien = 2 account at store level, then at company level, else
            // ''. addstr joins account and label with '|'.
            SQL.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            SQL.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            SQL.Append("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = 2 AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ");
            SQL.Append("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = 2 AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ");
            SQL.Append("SUM(mr.rg), ");
            SQL.Append("e.no_entvte, ");
            SQL.Append("r.type_reg, ");
            SQL.Append("r.libelle, ");
            // Column 10: the store's account with lien = 0, or '' when there is none.
            SQL.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            SQL.Append("FROM modreg AS mr ");
            SQL.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            SQL.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            SQL.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            SQL.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            // Only closed sales are read, and only rows whose sale and payment are both out of
            // quarantine.
            SQL.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            SQL.Append($"AND e.no_magasin IN({RepCommon.StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin)}) ");
            // ForceExport exports the given date range whatever the compta flag; otherwise every
            // sale not yet flagged is taken, with no date limit.
            if (_Data.CronArgsCompta.ForceExport)
                SQL.Append($"AND e.date_vte >= '{RepCommon.StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb)}' AND e.date_vte <= '{RepCommon.StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin)}' ");
            else
                SQL.Append("AND e.compta = false ");
            // Keeps payments whose flag bits under the mask equal the given value exactly, so the
            // other masked bits must be clear.
            SQL.Append("AND r.flag & 133693440 = 1048576 ");
            if (!_Data.CronArgsCompta.EntVte)
                SQL.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, r.type_reg, r.libelle, ");
            else
                SQL.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, r.type_reg, r.libelle, ");

            // The account expression is repeated in GROUP BY because it is selected without being
            // aggregated.
            SQL.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            SQL.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            SQL.Append("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = 2 AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ");
            SQL.Append("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = 2 AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))");
            
            return (SQL.ToString());
        }
		protected override List<string> SQLWriteNormal(IDataReader Reader, string Journal)
		{
			List<string> Retour = new List<string>();

			StringBuilder Texte = new StringBuilder();
            // The query always returns '1' here, so the amount branches below always run.
            string type = Reader.GetString(0);

            Texte.Append(Journal.ToUpper());
            Texte.Append(";");
            Texte.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            Texte.Append(";");
            // The day of the month follows the formatted date, then comes an empty field.
            Texte.Append(Reader.GetDateTime(1).Day.ToString());
            Texte.Append(";");
            Texte.Append(";");
            string Libelle = "";
            if (!_Data.CronArgsCompta.EntVte)
                Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9));
            else
                Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9));
            // An empty account is an error only for type "1" rows; the message includes the sale
            // label.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "") { if (type == "1") throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte règlement du ") + Libelle); }
            // "ABC|Some label" gives account "ABC" and label "Some label"; without '|', the label
            // stays empty.
            string[] CompteLibelle = Reader.GetString(5).Split('|');
            string Compte = CompteLibelle[0].Trim().ToUpper();
            string LibelleCompte = "";
            if (CompteLibelle.Length > 1) LibelleCompte = CompteLibelle[1].Trim();
            Texte.Append(Libelle);
            if (Libelle != "") Texte.Append(", ");
            Texte.Append(TemplateObjet.API.FormatString.Style(LibelleCompte));
            Texte.Append(";");
            Texte.Append(Compte);
            Texte.Append(";");
            decimal Montant = Reader.GetDecimal(6);
            if (type == "1")
            {
                // The amount fills one of two columns: negative amounts become "0;value" with the
                // sign dropped, and positive ones become "value;0". With 2 decimals and "." as
                // separator, -12.5 gives "0;12.50".
                if (Montant < 0) Texte.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -Montant);
                else Texte.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", Montant);
            }
            Texte.Append(";");
            Texte.Append(Reader.GetInt32(2));
            Texte.Append(";");
            Texte.Append(Reader.GetInt16(3));
            Texte.Append(";");
            // The debit is formatted with PCode, the same helper the long label uses.
            Texte.Append(RepCommon.ProcedureFormatage.PCode(null, null, Reader.GetInt64(4)));
            Texte.Append(";");
            Texte.Append(Reader.GetString(8));
            Texte.Append(";");
            Texte.Append(Reader.GetString(9));
            Texte.Append(";");
            Texte.Append(Reader.GetString(10));
            Retour.Add(Texte.ToString());

			// Each sale id is recorded once under the key "v-" plus the id, however many of its
			// rows are written.
			if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7))) _Data.DicEnt.Add("v-" + Reader.GetString(7), true);

			return Retour;
		}
		protected override List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<string> Retour = new List<string>();

			StringBuilder Texte = new StringBuilder();

			string type = Reader.GetString(0);
			// The counter restarts at 1 when the row type sorts before the previous one. MaxType
			// starts at "", so the first row never triggers a restart.
			if (type.CompareTo(this.MaxType) < 0) CptLine = 1;
			this.MaxType = type;

			string Libelle = "";
			if (!_Data.CronArgsCompta.EntVte)
				Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9));
			else
				Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9));

			// The line number comes first, then the date and the upper-cased journal.
			Texte.Append(CptLine.ToString());
			Texte.Append(",");
			Texte.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
			Texte.Append(",");
			Texte.Append(Journal.ToUpper());
			Texte.Append(",");

			if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "") { if (type == "1") throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte règlement du ") + Libelle); }
			string[] CompteLibelle = Reader.GetString(5).Split('|');
			string Compte = CompteLibelle[0].Trim().ToUpper();
			string LibelleCompte = "";
			if (CompteLibelle.Length > 1) LibelleCompte = CompteLibelle[1].Trim();

			Texte.Append(Compte);
			Texte.Append(",");
			Texte.Append(",");
			// The label is quoted, then an empty quoted field follows.
			Texte.Append("\"");
			Texte.Append(Libelle);
			if (Libelle != "") Texte.Append(", ");
			Texte.Append(TemplateObjet.API.FormatString.Style(LibelleCompte));
			Texte.Append("\"");
			Texte.Append(",");
			Texte.Append("\"\"");
			Texte.Append(",");

			decimal Montant = Reader.GetDecimal(6);
			if (type == "1")
			{
				// The sign becomes a D or C suffix: -12.5 gives "12.50,D" and 12.5 gives "12.50,C"
				// with 2 decimals.
				if (Montant < 0) Texte.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", -Montant);
				else Texte.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", Montant);
			}

			Texte.Append(",");
			Texte.Append(",");
			// The currency code is taken from the Monnaies setting (default "E").
			Texte.Append(_Data.CronArgsCompta.Monnaies);
			Texte.Append(",");
			Texte.Append(Reader.GetString(8));
			Texte.Append(",");
			Texte.Append(Reader.GetString(9));
			Texte.Append(",");
			Texte.Append(Reader.GetString(10));
			// The line ends with a trailing comma after the store account.
			Texte.Append(",");

			Retour.Add(Texte.ToString());

			if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7))) _Data.DicEnt.Add("v-" + Reader.GetString(7), true);

			return Retour;
		}
		protected override List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<string> Retour = new List<string>();

			StringBuilder Texte = new StringBuilder();

			string Libelle = "";
			if (!_Data.CronArgsCompta.EntVte)
				Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9));
			else
				Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9));

			string type = Reader.GetString(0);

			if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "") { if (type == "1") throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte règlement du ") + Libelle); }
			string[] CompteLibelle = Reader.GetString(5).Split('|');
			string Compte = CompteLibelle[0].Trim().ToUpper();
			string LibelleCompte = "";
			if (CompteLibelle.Length > 1) LibelleCompte = CompteLibelle[1].Trim();

			// Combines the sale label and the account label into the single text field of the
			// record.
			if (Libelle != "") Libelle += ", ";
			Libelle += TemplateObjet.API.FormatString.Style(LibelleCompte);

			// Record start: "M", the account padded to 8, the first two journal characters and
			// "000"; the date then follows as zero-padded day, month and two-digit year.
			Texte.Append("M");
			Texte.Append(String.Format("{0}", Compte.PadRight(8)));
			Texte.Append(Journal.ToUpper().Substring(0, 2));
			Texte.Append("000");
			// Date
			Texte.AppendFormat("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100);
			Texte.Append(" ");
			Texte.Append("".PadLeft(20));
			decimal Montant = Reader.GetDecimal(6);
			// The amount is written in hundredths, in 13 positions after "C": 12.5 gives
			// "C0000000001250", and -12.5 gives "C-000000001250".
			if (type == "1") Texte.AppendFormat(_Format, "C{0:0000000000000;-000000000000;0000000000000}", Montant * 100);
			// Blank fillers keep every later field at its fixed column.
			Texte.Append("".PadLeft(8));
			Texte.Append("".PadLeft(6));
			Texte.Append("".PadLeft(2));
			Texte.Append("".PadLeft(3));
			Texte.Append("".PadLeft(5));
			Texte.Append("".PadLeft(10));
			Texte.Append("".PadLeft(10));
			Texte.Append("".PadLeft(8));
			// The currency is written here as "EUR", independent of the Monnaies setting.
			Texte.Append("EUR");
			// Three journal characters, available because Export padded the journal to at least
			// three.
			Texte.Append(Journal.ToUpper().Substring(0, 3));
			Texte.Append(" ");
			Texte.Append(" ");
			Texte.Append(" ");
			// The label is padded or cut to exactly 30 characters.
			Texte.Append(Libelle.PadRight(30).Substring(0, 30));
			Texte.Append("".PadLeft(2));
			Texte.Append("".PadLeft(10));
			Texte.Append("".PadLeft(10));
			Texte.Append("".PadLeft(13));
			Texte.Append("".PadLeft(12));
			Texte.Append("".PadLeft(10));
			Texte.Append("".PadLeft(10));
			Texte.Append("".PadLeft(4));
			Texte.Append("".PadLeft(14));

			Retour.Add(Texte.ToString());

			if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7))) _Data.DicEnt.Add("v-" + Reader.GetString(7), true);

			return Retour;
		}
	}
}
