/*
 * Builds the customer-payment journal export from closed sale tickets with one query that returns,
 * per ticket or per debit line, a customer-account total (type '1') and payment-mode totals (type
 * '2'), each already resolved to an accounting account. Every writer reads the query's twelve
 * columns by position, so a change to the select list must be carried into SQLWriteNormal,
 * SQLWriteEBP and SQLWriteQuadraCOMPTA. CronArgsCompta.EntVte switches both the query and the
 * label between debit-line detail and one entry per ticket. Each writer records the ticket id in
 * the shared DicEnt dictionary. The EBP and Quadra writers restart the caller's line counter
 * through the shared MaxType field.
 */
using System.Collections.Generic;
using RepCommon;
using TemplateObjet.API;
using System.Data;
using System.Text;
using logger;
using TemplateObjet.ParamsControl;
using LoadResources;

namespace valsaNo
{
    class JReglementClient : ExportJournal
    {
        /// <summary>
        /// Overrides the base member so this exporter is identified as the ReglementClient journal.
        /// </summary>
        protected override JournauxCompta JournauxCompta
        {
            get
            {
                return JournauxCompta.ReglementClient;
            }
        }

        /// <summary>
        /// Only hands Data to ExportJournal; the _Data used below is inherited from it.
        /// </summary>
        public JReglementClient(Data Data)
            : base(Data)
        { }

        /// <summary>
        /// Both halves of the UNION ALL return the same columns, read by index in the writers: 0
        /// type, 1 sale date, 2 store code, 3 till modulo 100, 4 debit line number (0 with EntVte),
        /// 5 account as 'compte|libelle', 6 summed amount, 7 ticket id, 8 payment type, 9 payment
        /// label, 10 store account, 11 code.
        /// </summary>
        protected override string SQLLecture()
        {
            StringBuilder SB = new StringBuilder();

            // This parenthesis wraps the whole union and is closed just before ORDER BY, so the
            // sort applies to both halves together.
            SB.Append("(");
            SB.Append("SELECT ");
            SB.Append("'1' As type, ");
            SB.Append("e.date_vte, ");
            SB.Append("m.code_magasin, ");
            // Keeps the remainder of the till number by 100, e.g. 1203 gives 3; the same
            // expression appears in WHERE, GROUP BY and the sort and must stay identical.
            SB.Append("e.caisse % 100 as caisse, ");
            // Without EntVte the debit line number is selected and grouped, giving one entry per
            // debit line; with EntVte a constant 0 fills the column and the ticket is summed as a
            // whole.
            if (!this._Data.CronArgsCompta.EntVte) SB.Append("l.n_debit, ");
            else SB.Append("0, ");
            // Customer account lookup, first non-null wins: member account for the store, member
            // for the company, customer family for the store, family for the company, generic
            // COMPTECLIENT account for the store, then for the company, finally '' which the
            // writers reject. Only rows with quarantaine = 0 count.
            SB.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE me.no_membre = cc1.no_membre AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc1_2.compte, '|', cc1_2.libelle) FROM cpt_compte AS cc1_2 WHERE me.no_membre = cc1_2.no_membre AND cc1_2.no_societe = m.no_societe AND cc1_2.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE me.no_familleclient = cc2.no_familleclient AND cc2.no_magasin = m.no_magasin AND cc2.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc2_2.compte, '|', cc2_2.libelle) FROM cpt_compte AS cc2_2 WHERE me.no_familleclient = cc2_2.no_familleclient AND cc2_2.no_societe = m.no_societe AND cc2_2.quarantaine = 0), ");
            SB.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_familleclient IS null AND cc3.no_membre IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTECLIENT);
            SB.AppendFormat("COALESCE((SELECT addstr(cc3_2.compte, '|', cc3_2.libelle) FROM cpt_compte AS cc3_2 WHERE cc3_2.no_familleclient IS null AND cc3_2.no_membre IS null AND cc3_2.lien = {0} AND cc3_2.no_societe = m.no_societe AND cc3_2.quarantaine = 0), '')))))), ", CptCompte.Liens.COMPTECLIENT);
            // Adds every payment row of the group, so the customer line carries the total for its
            // ticket or debit line.
            SB.Append("SUM(mr.rg), ");
            SB.Append("e.no_entvte, ");
            // Payment type, payment label and code stay blank on the customer side so that columns
            // 8, 9 and 11 line up with the payment half.
            SB.Append("'', ");
            SB.Append("'', ");
            // Store account with lien = 0, or '' when none; it becomes the last field of every
            // written line.
            SB.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '')");
            SB.AppendFormat(", '' ");

            SB.Append("FROM modreg AS mr ");
            // From each payment row the joins reach its sale line, ticket header, store, card,
            // card holder and payment mode.
            SB.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            SB.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            SB.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            SB.Append("LEFT JOIN carte AS c ON(l.no_carte = c.no_carte) ");
            SB.Append("LEFT JOIN membre AS me ON(me.no_membre = c.no_membre) ");
            SB.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            // Only closed, non-quarantined tickets and payment rows are kept, and a negative till
            // remainder is dropped.
            SB.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            SB.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(this._Data.CronArgsCompta.ListeMagasin));                       

            // ForceExport takes every ticket between DateDeb and DateFin whatever its compta flag;
            // otherwise only tickets with compta still false are taken, with no date bound.
            if (this._Data.CronArgsCompta.ForceExport) SB.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(this._Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(this._Data.CronArgsCompta.DateFin));
            else SB.Append("AND e.compta = false ");

            // Unless IncludeFCJRegl is set, sale lines with bit 1 of typevente set are left out.
            if (!this._Data.CronArgsCompta.IncludeFCJRegl) SB.Append("AND (l.typevente & 1) != 1 ");

            // Payment modes carrying the ModeRglvteGratuit bit are excluded.
            SB.AppendFormat("AND r.flag & {0} != {1} ", (int)ReglementFlag.ModeRglvteGratuit, (int)ReglementFlag.ModeRglvteGratuit);

            // With RbRemise on, tickets dated from DateDActivation onward drop the payments whose
            // flag, masked with the listed bits, equals exactly RNRElectronicVoucher | RNRConsent;
            // earlier tickets keep them.
            if (_Data.UserParams.LocalComportement.RbRemise)
            {
                SB.AppendFormat(" AND (e.date_vte < '{0}' OR r.flag & {1} != {2})",
                    StringSQL.FormatSQLDate(_Data.UserParams.LocalComportement.DateDActivation.Date),
                    (int)(ReglementFlag.ModeRglvteRemFidelite | ReglementFlag.ModeRglvteTicketRestaurant | ReglementFlag.ModeRglvteChequeVacance | ReglementFlag.ModeRglvteRemVoucher | ReglementFlag.RNRFidelity | ReglementFlag.RNRCesus | ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent),
                    (int)(ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent));
            }

            SB.Append(" ");

            // Grouping keys follow the selected non-aggregated columns, so l.n_debit is grouped
            // only when it is selected.
            if (!this._Data.CronArgsCompta.EntVte) SB.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, ");
            else SB.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, ");

            // Payment rows whose masked flag differs from ModeRglvteAutre keep their own modreg id
            // as key and stay separate entries; those equal to it share key 0 and are summed
            // together. The CASE is not selected, so it only splits groups.
            if (!this._Data.CronArgsCompta.EntVte) SB.AppendFormat("CASE WHEN r.flag & {0} != {1} THEN mr.no_modreg ELSE 0 END, ", (int)(ReglementFlag.ModeRglvteRemFidelite | ReglementFlag.ModeRglvteTicketRestaurant | ReglementFlag.ModeRglvteChequeVacance | ReglementFlag.ModeRglvteRemVoucher | ReglementFlag.RNRFidelity | ReglementFlag.RNRCesus | ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent), (int)ReglementFlag.ModeRglvteAutre);

            // The account expression is repeated because it is selected without aggregation; this
            // copy must match the one in the select list word for word.
            SB.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE me.no_membre = cc1.no_membre AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc1_2.compte, '|', cc1_2.libelle) FROM cpt_compte AS cc1_2 WHERE me.no_membre = cc1_2.no_membre AND cc1_2.no_societe = m.no_societe AND cc1_2.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE me.no_familleclient = cc2.no_familleclient AND cc2.no_magasin = m.no_magasin AND cc2.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc2_2.compte, '|', cc2_2.libelle) FROM cpt_compte AS cc2_2 WHERE me.no_familleclient = cc2_2.no_familleclient AND cc2_2.no_societe = m.no_societe AND cc2_2.quarantaine = 0), ");
            SB.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_familleclient IS null AND cc3.no_membre IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTECLIENT);
            SB.AppendFormat("COALESCE((SELECT addstr(cc3_2.compte, '|', cc3_2.libelle) FROM cpt_compte AS cc3_2 WHERE cc3_2.no_familleclient IS null AND cc3_2.no_membre IS null AND cc3_2.lien = {0} AND cc3_2.no_societe = m.no_societe AND cc3_2.quarantaine = 0), ''))))))", CptCompte.Liens.COMPTECLIENT);
            // UNION ALL keeps every row of both halves, including identical ones.
            SB.Append(" UNION ALL ");

            SB.Append("SELECT ");
            SB.Append("'2' As type, ");
            SB.Append("e.date_vte, ");
            SB.Append("m.code_magasin, ");
            SB.Append("e.caisse % 100 as caisse, ");
            if (!this._Data.CronArgsCompta.EntVte) SB.Append("l.n_debit, ");
            else SB.Append("0, ");
            // Payment account lookup, first non-null wins: account tied to the payment mode for
            // the store, for the company, generic COMPTEREGLEMENT account for the store, then for
            // the company, finally ''.
            SB.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            SB.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEREGLEMENT);
            SB.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEREGLEMENT);
            SB.Append("SUM(mr.rg), ");
            SB.Append("e.no_entvte, ");
            SB.Append("r.type_reg, ");
            SB.Append("r.libelle, ");
            SB.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), ''), ");
            // With EntVte the code is left blank and is also absent from GROUP BY.
            if (!this._Data.CronArgsCompta.EntVte) SB.Append("COALESCE(co.code, '') ");
            else SB.Append("'' ");
            SB.Append("FROM modreg AS mr ");
            // A payment without a matching bon or code leaves co.code null, which COALESCE turns
            // into ''.
            SB.Append("LEFT JOIN bon AS b USING(no_bon) ");
            SB.Append("LEFT JOIN code AS co USING(no_code) ");
            SB.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            SB.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            SB.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            SB.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            // These filters repeat those of the customer half; a change to one must be copied to
            // the other.
            SB.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            SB.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(this._Data.CronArgsCompta.ListeMagasin));

            if (this._Data.CronArgsCompta.ForceExport) SB.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(this._Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(this._Data.CronArgsCompta.DateFin));
            else SB.Append("AND e.compta = false ");

            if (!this._Data.CronArgsCompta.IncludeFCJRegl) SB.Append("AND (l.typevente & 1) != 1 ");

            SB.AppendFormat("AND r.flag & {0} != {1} ", (int)ReglementFlag.ModeRglvteGratuit, (int)ReglementFlag.ModeRglvteGratuit);

            if (_Data.UserParams.LocalComportement.RbRemise)
            {
                SB.AppendFormat(" AND (e.date_vte < '{0}' OR r.flag & {1} != {2})",
                    StringSQL.FormatSQLDate(_Data.UserParams.LocalComportement.DateDActivation.Date),
                    (int)(ReglementFlag.ModeRglvteRemFidelite | ReglementFlag.ModeRglvteTicketRestaurant | ReglementFlag.ModeRglvteChequeVacance | ReglementFlag.ModeRglvteRemVoucher | ReglementFlag.RNRFidelity | ReglementFlag.RNRCesus | ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent),
                    (int)(ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent));
            }
            SB.Append(" ");

            // Payment type and label are keys here, so each ticket or debit line yields one
            // payment entry per payment type and label.
            if (!this._Data.CronArgsCompta.EntVte) SB.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, r.type_reg, r.libelle, COALESCE(co.code, ''), ");
            else SB.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, r.type_reg, r.libelle, ");
            if (!this._Data.CronArgsCompta.EntVte) SB.AppendFormat("CASE WHEN r.flag & {0} != {1} THEN mr.no_modreg ELSE 0 END, ", (int)(ReglementFlag.ModeRglvteRemFidelite | ReglementFlag.ModeRglvteTicketRestaurant | ReglementFlag.ModeRglvteChequeVacance | ReglementFlag.ModeRglvteRemVoucher | ReglementFlag.RNRFidelity | ReglementFlag.RNRCesus | ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent), (int)ReglementFlag.ModeRglvteAutre);

            SB.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            SB.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            SB.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEREGLEMENT);
            SB.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEREGLEMENT);

            // Names come from the first half; sorting on type last puts the customer rows ('1') of
            // a key before its payment rows ('2'), which is the order the EBP and Quadra writers
            // watch to restart numbering.
            if (!this._Data.CronArgsCompta.EntVte) SB.Append(") ORDER BY date_vte, code_magasin, caisse, n_debit, type");
            else SB.Append(") ORDER BY date_vte, code_magasin, caisse, no_entvte, type");

            return SB.ToString();

        }

        /// <summary>
        /// Writes one semicolon-separated line: journal, formatted date, day of month, an empty
        /// field, label, account, two amount columns, store code, till, formatted debit number,
        /// payment type, payment label and store account.
        /// </summary>
        protected override List<string> SQLWriteNormal(IDataReader Reader, string Journal)
        {
            List<string> LineToWrite = new List<string>();
            StringBuilder SB = new StringBuilder();

            string Type = Reader.GetString(0);

            SB.Append(Journal.ToUpper());
            SB.Append(";");
            // The date pattern comes from CronArgsCompta.FormatDate and is inserted into a
            // composite format item.
            SB.AppendFormat("{0:" + this._Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            SB.Append(";");
            SB.Append(Reader.GetDateTime(1).Day.ToString());
            SB.Append(";");
            SB.Append(";");

            string Libelle = "";
            // The long label also receives the debit line number; the short one, used with EntVte,
            // does not.
            if (!this._Data.CronArgsCompta.EntVte) Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            else Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            // An empty or null account means every fallback in the query missed; the export stops
            // with a UEG_Exception naming the customer or payment context instead of writing a
            // line without an account.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (Type)
                {
                    case "1": throw new UEG_Exception(150995031, new object[] { LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", new object[] { Libelle, Reader.GetDateTime(1) }) });
                    case "2": throw new UEG_Exception(150995031, new object[] { LoadPack.Translate("Erreur sur le compte règlement du ") + Libelle });
                }
            }
            // A value such as '411000|Clients' splits into account 411000 and label Clients;
            // without a pipe the label stays empty.
            string[] split = Reader.GetString(5).Split(new char[] { '|' });
            string Compte = split[0].Trim().ToUpper();
            string CompteLib = "";
            if (split.Length > 1) CompteLib = split[1].Trim();

            SB.Append(Libelle);
            // The separator is added only when a sale label exists, so an empty label leaves just
            // the account label.
            if (Libelle != "") SB.Append(", ");
            SB.Append(FormatString.Style(CompteLib));

            SB.Append(";");
            SB.Append(Compte);
            SB.Append(";");

            decimal RG = Reader.GetDecimal(6);

            // The amount loses its sign and goes into one of two columns: a customer row of 25
            // fills the first column with 0 in the second, a customer row of -25 the reverse;
            // payment rows use the opposite columns.
            switch (Type)
            {
                case "1":
                    if (RG < 0) SB.AppendFormat(this._Format, "0;{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -RG);
                    else SB.AppendFormat(this._Format, "{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", RG);
                    break;
                case "2":
                    if (RG >= 0) SB.AppendFormat(this._Format, "0;{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", RG);
                    else SB.AppendFormat(this._Format, "{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", -RG);
                    break;
            }

            SB.Append(";");
            SB.Append(Reader.GetInt32(2));
            SB.Append(";");
            SB.Append(Reader.GetInt16(3));
            SB.Append(";");
            // Column 4 holds the debit line number, or 0 with EntVte.
            SB.Append(ProcedureFormatage.PCode(null, null, Reader.GetInt64(4)));
            SB.Append(";");
            SB.Append(Reader.GetString(8));
            SB.Append(";");
            SB.Append(Reader.GetString(9));
            SB.Append(";");
            SB.Append(Reader.GetString(10));
            LineToWrite.Add(SB.ToString());

            // Several rows share a ticket id, so the key is added only once.
            if (!this._Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                this._Data.DicEnt.Add("v-" + Reader.GetString(7), true);

            return LineToWrite;
        }



        /// <summary>
        /// Writes one comma-separated line: counter, date, journal, account, an empty field, quoted
        /// label, an empty quoted field, unsigned amount with D or C, two empty fields, currency,
        /// payment type, payment label, store account and a trailing comma.
        /// </summary>
        protected override List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
        {
            List<string> LineToWrite = new List<string>();
            StringBuilder SB = new StringBuilder();

            string Type = Reader.GetString(0);
            // MaxType holds the previous row's type; a lower type, '1' after '2', marks the next
            // key in the query's sort order, so the caller's counter, passed by ref, restarts at
            // 1.
            if (Type.CompareTo(MaxType) < 0)
                CptLine = 1;
            MaxType = Type;

            string Libelle = "";
            if (!this._Data.CronArgsCompta.EntVte) Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            else Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));

            SB.Append(CptLine.ToString());
            SB.Append(",");
            SB.AppendFormat("{0:" + this._Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            SB.Append(",");
            SB.Append(Journal.ToUpper());
            SB.Append(",");
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (Type)
                {
                    case "1": throw new UEG_Exception(150995031, new object[] { LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", new object[] { Libelle, Reader.GetDateTime(1) }) });
                    case "2": throw new UEG_Exception(150995031, new object[] { LoadPack.Translate("Erreur sur le compte règlement du ") + Libelle });
                }
            }
            string[] split = Reader.GetString(5).Split(new char[] { '|' });
            string Compte = split[0].Trim().ToUpper();
            string CompteLib = "";
            if (split.Length > 1) CompteLib = split[1].Trim();
            SB.Append(Compte);
            SB.Append(",");
            // Leaves an empty field between account and label.
            SB.Append(",");
            // The label is written between double quotes.
            SB.Append("\"");
            SB.Append(Libelle);
            if (Libelle != "") SB.Append(", ");
            SB.Append(FormatString.Style(CompteLib));
            SB.Append("\"");
            SB.Append(",");
            SB.Append("\"\"");
            SB.Append(",");

            decimal RG = Reader.GetDecimal(6);

            // Customer rows are C when positive and D when negative, payment rows the reverse,
            // with the sign removed: a 25 sale paid by card gives amount 25 then C on the customer
            // line and amount 25 then D on the payment line.
            switch (Type)
            {
                case "1":
                    if (RG < 0) SB.AppendFormat(this._Format, "{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", -RG);
                    else SB.AppendFormat(this._Format, "{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", RG);
                    break;
                case "2":
                    if (RG >= 0) SB.AppendFormat(this._Format, "{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", RG);
                    else SB.AppendFormat(this._Format, "{0:n" + this._Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", -RG);
                    break;
            }

            SB.Append(",");
            SB.Append(",");
            // Currency code comes from CronArgsCompta.Monnaies.
            SB.Append(this._Data.CronArgsCompta.Monnaies);
            SB.Append(",");
            SB.Append(Reader.GetString(8));
            SB.Append(",");
            SB.Append(Reader.GetString(9));
            SB.Append(",");
            SB.Append(Reader.GetString(10));
            SB.Append(",");

            LineToWrite.Add(SB.ToString());

            if (!this._Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                this._Data.DicEnt.Add("v-" + Reader.GetString(7), true);

            return LineToWrite;
        }

        /// <summary>
        /// Writes one fixed-width 'M' record where position carries meaning: account, journal
        /// prefix, date, signed amount in cents, blank fillers, currency, journal code and a
        /// 30-character label.
        /// </summary>
        protected override List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
        {
            List<string> LineToWrite = new List<string>();
            StringBuilder SB = new StringBuilder();

            string Type = Reader.GetString(0);
            // Same counter restart as the EBP writer; this layout does not print the counter.
            if (Type.CompareTo(MaxType) < 0)
                CptLine = 1;
            MaxType = Type;

            string Libelle = "";
            if (!this._Data.CronArgsCompta.EntVte) Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            else Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (Type)
                {
                    case "1": throw new UEG_Exception(150995031, new object[] { LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", new object[] { Libelle, Reader.GetDateTime(1) }) });
                    case "2": throw new UEG_Exception(150995031, new object[] { LoadPack.Translate("Erreur sur le compte règlement du ") + Libelle });
                }
            }
            string[] split = Reader.GetString(5).Split(new char[] { '|' });
            string Compte = split[0].Trim().ToUpper();
            string CompteLib = "";
            if (split.Length > 1) CompteLib = split[1].Trim();

            // The label is built before padding so that sale label and account label together are
            // cut to 30 characters.
            if (Libelle != "") Libelle += ", ";
            Libelle += FormatString.Style(CompteLib);

            SB.Append("M");
            // PadRight only pads: an account longer than 8 characters is kept whole and shifts
            // every later field.
            SB.Append(string.Format("{0}", Compte.PadRight(8)));
            // The journal code needs at least three characters: Substring(0, 2) here and
            // Substring(0, 3) further down throw otherwise.
            SB.Append(Journal.ToUpper().Substring(0, 2));
            SB.Append("000");
            // Day, month and two-digit year, each zero-padded to two digits, six characters in
            // all.
            SB.AppendFormat("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100);
            SB.Append(" ");
            SB.Append("".PadLeft(20));

            decimal RG = Reader.GetDecimal(6);

            // Here the sign is kept and the letter depends only on the type: C for customer rows,
            // D for payment rows. The amount is in cents on 13 characters, rounded to a whole cent
            // by the format: 25.50 gives C0000000002550 and -3.20 gives C-000000000320, the minus
            // taking the first position.
            switch (Type)
            {
                case "1":
                    SB.AppendFormat(this._Format, "C{0:0000000000000;-000000000000;0000000000000}", RG * 100);
                    break;
                case "2":
                    SB.AppendFormat(this._Format, "D{0:0000000000000;-000000000000;0000000000000}", RG * 100);
                    break;
            }

            // Blank fillers keep every later field at its fixed position.
            SB.Append("".PadLeft(8));
            SB.Append("".PadLeft(6));
            SB.Append("".PadLeft(2));
            SB.Append("".PadLeft(3));
            SB.Append("".PadLeft(5));
            SB.Append("".PadLeft(10));
            SB.Append("".PadLeft(10));
            SB.Append("".PadLeft(8));
            // Currency is fixed to EUR here, unlike the EBP layout which uses Monnaies.
            SB.Append("EUR");
            SB.Append(Journal.ToUpper().Substring(0, 3));
            SB.Append(" ");
            SB.Append(" ");
            SB.Append(" ");
            // The label is padded or cut to exactly 30 characters.
            SB.Append(Libelle.PadRight(30).Substring(0, 30));
            SB.Append("".PadLeft(2));
            SB.Append("".PadLeft(10));
            SB.Append("".PadLeft(10));
            SB.Append("".PadLeft(13));
            SB.Append("".PadLeft(12));
            SB.Append("".PadLeft(10));
            SB.Append("".PadLeft(10));
            SB.Append("".PadLeft(4));
            SB.Append("".PadLeft(14));

            LineToWrite.Add(SB.ToString());

            // Same once-per-ticket record as the other writers.
            if (!this._Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                this._Data.DicEnt.Add("v-" + Reader.GetString(7), true);

            return LineToWrite;
        }
    }
}
