/*
 * Exports sales tickets to an accounting journal. SQLLecture builds one query that unions three
 * row kinds per ticket: type '1' net product amounts, type '2' tax amounts and type '3' payment
 * amounts. Each row carries a 'compte|libelle' account string chosen through four fallback levels,
 * and the rows are sorted by date, store, till, n_debit and type. Each result row is then turned
 * into one line by one of three writers: semicolon-separated, EBP comma-separated with a line
 * counter, or QuadraCOMPTA fixed-width. All three writers read the same twelve-column layout,
 * throw when the account is empty, and record the ticket as 'v-' plus column 7 in the shared
 * DicEnt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using RepCommon;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using logger;

namespace valsaNo
{
    class JVenteSimple : ExportJournal
    {
        /// <summary>
        /// Reports JournauxCompta.VenteSimple as the journal handled by this exporter.
        /// </summary>
        protected override JournauxCompta JournauxCompta { get { return JournauxCompta.VenteSimple; } }

        /// <summary>
        /// Key of the last row handled by SQLWriteEBP or SQLWriteQuadraCOMPTA. Together with
        /// MaxType it tells when a new ticket starts, so that the line counter goes back to 1. The
        /// values persist from one row to the next for the lifetime of the instance.
        /// </summary>
        int code_magasin = 0;
        short caisse = 0;
        long n_debit = 0;
        DateTime date = DateTime.MinValue;

        public JVenteSimple(Data Data)
            : base(Data)
        { }

        /// <summary>
        /// Every branch of the union produces the same columns: 0 type, 1 date_vte, 2 code_magasin,
        /// 3 till modulo 100, 4 n_debit (0 when EntVte), 5 'compte|libelle' account, 6 summed
        /// amount, 7 no_entvte, 8 payment type, 9 payment label, 10 store account with lien = 0, 11
        /// code. Columns 8, 9 and 11 are '' for product and tax rows. The writers read these
        /// positions by index, so a change to one branch must keep the same order and count in all
        /// three.
        /// </summary>
        protected override string SQLLecture()
        {
            // The query is built fragment by fragment; the parenthesis opened before the first
            // SELECT is closed just before ORDER BY.
            var Sql = new StringBuilder();

            // sélection des ventes au produit
            Sql.Append("(");
            Sql.Append("SELECT ");
            Sql.Append("'1' As type, ");
            Sql.Append("e.date_vte, ");
            Sql.Append("m.code_magasin, ");
            // caisse en V9 avec argument supplémentaire de mise en concurrence
            Sql.Append("e.caisse % 100 as caisse, ");
            // With EntVte the per-line debit number is replaced by 0, so rows of one ticket are no
            // longer split by n_debit, and the GROUP BY below drops l.n_debit too.
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("l.n_debit, ");
            else
                Sql.Append("0, ");
            // Product account lookup, where the first non-null level wins: the account linked to
            // the detail's subfamily at store level, then the same at company level, then the
            // store's default product account (lien COMPTEPRODUIT linked to a null subfamily),
            // then the company's default, else ''. Only debit-sense accounts outside quarantine
            // qualify. An empty result makes the writers throw.
            Sql.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc1 ON(lc.no_cpt_compte = cc1.no_cpt_compte AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0) WHERE addstr(cc1.compte, '|', cc1.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc2 ON(lc.no_cpt_compte = cc2.no_cpt_compte AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0) WHERE addstr(cc2.compte, '|', cc2.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
            // Net amount before tax, summed over the group. Because d.taxe1 is part of the GROUP
            // BY, one ticket yields one product row per tax code and account; two details with
            // different tax codes give two rows.
            Sql.Append("SUM(d.pvtht),");
            Sql.Append("e.no_entvte, ");
            // Placeholders for payment type and label, which only payment rows fill.
            Sql.Append("'', ");
            Sql.Append("'', ");
            // Store account with lien = 0, returned as column 10 and appended at the end of each
            // written line; '' when there is none.
            Sql.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            Sql.AppendFormat(", '' ");
            Sql.Append("FROM detvte AS d ");
            Sql.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
            Sql.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Sql.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // Keeps only closed, non-quarantined tickets whose till number modulo 100 is not
            // negative. The conditions on e also discard details whose LEFT JOIN found no ticket.
            Sql.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            // Limited to the stores of ListeMagasin, turned into an IN list by GenerationIN.
            Sql.AppendFormat("AND e.no_magasin IN({0}) ", RepCommon.StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            // ForceExport takes every closed ticket dated from DateDeb to DateFin inclusive,
            // whatever its compta flag; otherwise only tickets with compta = false are taken.
            if (_Data.CronArgsCompta.ForceExport)
                Sql.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", RepCommon.StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                Sql.Append("AND e.compta = false ");
            // The GROUP BY repeats the account expression character for character because that
            // expression is selected without aggregation. Its terms must match the SELECT list,
            // including l.n_debit only when EntVte is false.
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, d.taxe1, ");
            else
                Sql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, d.taxe1, ");
            Sql.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc1 ON(lc.no_cpt_compte = cc1.no_cpt_compte AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0) WHERE addstr(cc1.compte, '|', cc1.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc2 ON(lc.no_cpt_compte = cc2.no_cpt_compte AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0) WHERE addstr(cc2.compte, '|', cc2.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);

            // sélection des ventes au prorata
            Sql.Append(" UNION ALL  ");
            Sql.Append("SELECT ");
            // Tax rows use the same ticket filters as product rows, but the amount is SUM(d.tva)
            // and the account comes from the tax group.
            Sql.Append("'2' As type, ");
            Sql.Append("e.date_vte, ");
            Sql.Append("m.code_magasin, ");
            // caisse en V9 avec argument supplémentaire de mise en concurrence
            Sql.Append("e.caisse % 100 as caisse, ");
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("l.n_debit, ");
            else
                Sql.Append("0, ");
            // Tax account lookup: the model's tax group, or the subfamily's when the model has
            // none, tried at store level and then at company level. Next come the default tax
            // accounts (lien COMPTETVA, no tax group) at store and then company level, else ''.
            Sql.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc1.no_groupe_taxe AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc2.no_groupe_taxe AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_groupe_taxe IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_groupe_taxe IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
            Sql.Append("SUM(d.tva), ");
            Sql.Append("e.no_entvte, ");
            Sql.Append("'', ");
            Sql.Append("'', ");
            Sql.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            Sql.AppendFormat(", '' ");

            Sql.Append("FROM detvte AS d ");
            Sql.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
            Sql.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Sql.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // The joins to critmod, modele and sous_famille only serve to reach the tax group used
            // by the account lookup.
            Sql.Append("LEFT JOIN critmod AS c ON(c.no_critmod = d.no_critmod) ");
            Sql.Append("LEFT JOIN modele AS mo ON(c.no_modele = mo.no_modele) ");
            Sql.Append("LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = d.no_sous_famille) ");
            Sql.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            Sql.AppendFormat("AND e.no_magasin IN({0}) ", RepCommon.StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            if (_Data.CronArgsCompta.ForceExport)
                Sql.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", RepCommon.StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                Sql.Append("AND e.compta = false ");
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, d.taxe1, ");
            else
                Sql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, d.taxe1, ");
            Sql.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc1.no_groupe_taxe AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc2.no_groupe_taxe AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_groupe_taxe IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_groupe_taxe IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
            Sql.Append(" UNION ALL ");

            // sélection des règlements
            Sql.Append("SELECT ");
            // Payment rows start from modreg lines rather than sale details.
            Sql.Append("'3' As type, ");
            Sql.Append("e.date_vte, ");
            Sql.Append("m.code_magasin, ");
            // caisse en V9 avec argument supplémentaire de mise en concurrence
            Sql.Append("e.caisse % 100 as caisse, ");
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("l.n_debit, ");
            else
                Sql.Append("0, ");
            // Payment account lookup by payment method, at store level and then company level.
            // Next come the default payment accounts (lien COMPTEREGLEMENT, no method) at store
            // and then company level, else ''. Unlike product and tax accounts, no sense condition
            // applies here.
            Sql.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Sql.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Sql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEREGLEMENT);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEREGLEMENT);
            // Payment amounts are summed per group; the writers treat a positive payment as a
            // debit.
            Sql.Append("SUM(mr.rg), ");
            Sql.Append("e.no_entvte, ");
            // Payment type and label fill columns 8 and 9, which the other branches leave empty.
            Sql.Append("r.type_reg, ");
            Sql.Append("r.libelle, ");
            Sql.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), ''), ");
            // Column 11 carries the code reached through the voucher only when EntVte is false. It
            // is also grouped on, so payments with different codes stay separate.
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("COALESCE(co.code, '') ");
            else
                Sql.Append("'' ");
            // modreg drives this branch; bon and code are joined through USING on no_bon and
            // no_code.
            Sql.Append("FROM modreg AS mr ");
            Sql.Append("LEFT JOIN bon AS b USING(no_bon) ");
            Sql.Append("LEFT JOIN code AS co USING(no_code) ");
            Sql.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            Sql.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Sql.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            Sql.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            Sql.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            Sql.AppendFormat("AND e.no_magasin IN({0}) ", RepCommon.StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            if (_Data.CronArgsCompta.ForceExport)
                Sql.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", RepCommon.StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                Sql.Append("AND e.compta = false ");
            // Unless IncludeFCJRegl is set, lines with bit 1 of typevente are excluded. The next
            // filter drops payments whose flag has every LocalEuro bit set. When RbRemise is on, a
            // payment dated on or after the activation date is kept only if its flag under the
            // mask 133693440 differs from RemiseLocal; payments dated before it are always kept.
            if (!_Data.CronArgsCompta.IncludeFCJRegl)
                Sql.Append("AND (l.typevente & 1)  != 1 ");
            //  Mantis #62799 : ne pas sélectionner les règlements émis en monnaie locale
            Sql.AppendFormat("AND r.flag & {0} != {1} ", (int)MonnaieLibelle.LocalEuro, (int)MonnaieLibelle.LocalEuro);
            // Mantis #62957 : ne pas sélectionner les remises dont la date du document est antérieure à la mise en service des changes
            if (_Data.UserParams.LocalComportement.RbRemise)
                Sql.AppendFormat(" AND (e.date_vte < '{0}' OR r.flag & {1} != {2})", RepCommon.StringSQL.FormatSQLDate(_Data.UserParams.LocalComportement.DateDActivation.Date), 133693440, (int)RG_Flag.RemiseLocal);
            // The space separates the last filter from GROUP BY, whichever filters were appended.
            Sql.Append(" ");
            // Without EntVte, payments are grouped per debit number and code; with EntVte they are
            // grouped per ticket, payment type and label only.
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, r.type_reg, r.libelle, COALESCE(co.code, ''), ");
            else
                Sql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, r.type_reg, r.libelle, ");
            // Payments whose masked flag differs from the Euro value are grouped per modreg line,
            // while the others get key 0 and merge. Two lines of 10 and 15 with the Euro value, on
            // one ticket with the same method, become one row of 25; two lines with other flags
            // stay two rows.
            if (!_Data.CronArgsCompta.EntVte)
                Sql.AppendFormat("CASE WHEN r.flag & {0} != {1} THEN mr.no_modreg ELSE 0 END, ", 133693440, (int)MonnaieLibelle.Euro);
            Sql.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Sql.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Sql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEREGLEMENT);
            Sql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEREGLEMENT);

            // on s'ordonne les exports
            if (!_Data.CronArgsCompta.EntVte)
                Sql.Append(") ORDER BY date_vte, code_magasin, caisse, n_debit, type");
            else
                Sql.Append(") ORDER BY date_vte, code_magasin, caisse, type");

            // The ORDER BY sorts the whole union. Because type is sorted last, each ticket's
            // product, tax and payment rows come in that order, and the counter reset in
            // SQLWriteEBP and SQLWriteQuadraCOMPTA depends on this.
            return Sql.ToString();
        }

        /// <summary>
        /// Writes one semicolon-separated line: journal, date, day of month, empty auxiliary
        /// account, label, account, debit and credit columns, store, till, ticket barcode, then
        /// columns 8, 9 and 10.
        /// </summary>
        protected override List<string> SQLWriteNormal(IDataReader Reader, string Journal)
        {
            var liste = new List<string>();
            var line = new StringBuilder();

            // Row type '1', '2' or '3' decides the error message and which column the amount goes
            // to.
            var type = Reader.GetString(0);

            // date journal
            line.Append(Journal.ToUpper());
            line.Append(";");
            // The date format comes from the cron arguments and is embedded into a composite
            // format string.
            line.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            line.Append(";");
            // numéro de période (TVA)
            line.Append(Reader.GetDateTime(1).Day.ToString());
            line.Append(";");
            // numéro de compte auxiliaire (mise en concurrence)
            line.Append(";");
            // libellé écriture (important, et utilisé en recherche en recherche manuelle pour savoir si c'est dans l'export)

            string GenLibelleVte = "";
            // The long label takes store, till, n_debit and columns 8, 9 and 11. The short one
            // omits n_debit, which is 0 when EntVte is set.
            if (!_Data.CronArgsCompta.EntVte)
                // Mantis #63289 le flag du règlement local est passé en paramètre pour être inclu dans les critères d'unicité lors du regroupement par montant
                GenLibelleVte = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            else
                GenLibelleVte = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));

            // A null or blank account string means every fallback level failed. The export then
            // stops with an error naming the ticket, and for products also the date.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (type)
                {
                    case "1":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.StringFormat("Erreur sur le compte produit du {0} à la date du {1:d}", GenLibelleVte, Reader.GetDateTime(1)));
                    case "2":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.Translate("Erreur sur le compte TVA du ") + GenLibelleVte);
                    case "3":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.Translate("Erreur sur le compte règlement du ") + GenLibelleVte);
                }
            }
            // Splits 'compte|libelle': '706100|Ventes' gives account '706100' and label 'Ventes'.
            // Without a '|' the label stays empty, and any parts after a second '|' are ignored.
            string[] DataCompte = Reader.GetString(5).Split('|');
            string CompteGenerique = DataCompte[0].Trim().ToUpper();
            string CompteGeneriqueLib = "";
            if (DataCompte.Length > 1)
                CompteGeneriqueLib = DataCompte[1].Trim();

            // The ', ' separator is written even when the ticket label is empty, but the account
            // label is added only when the ticket label is not empty.
            line.Append(GenLibelleVte);
            line.Append(", ");
            if (GenLibelleVte != "")
                line.Append(FormatString.Style(CompteGeneriqueLib));

            line.Append(";");
            // compte général du document
            line.Append(CompteGenerique);
            line.Append(";");

            decimal Montant = Reader.GetDecimal(6);
            // Products and taxes put a positive amount in the second column and a negative one,
            // negated, in the first; payments do the reverse. With TailleDecimal 2, a product row
            // of 12.5 gives '0;12.50' and a payment of 12.5 gives '12.50;0'; separators depend on
            // _Format.
            switch (type)
            {
                case "1":
                case "2":
                    if (Montant >= 0)
                        line.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", Montant);
                    else
                        line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", -Montant);
                    break;
                case "3":
                    if (Montant < 0)
                        line.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -Montant);
                    else
                        line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", Montant);
                    break;
            }

            line.Append(";");
            // n° magasin
            line.Append(Reader.GetInt32(2));
            line.Append(";");
            // n° caisse
            line.Append(Reader.GetInt16(3));
            line.Append(";");
            // n° ticket code-barre
            line.Append(RepCommon.ProcedureFormatage.PCode(null, null, Reader.GetInt64(4)));
            line.Append(";");
            // Mantis #63284 ajout du no_entvte et du type de règlement dans le groupby
            line.Append(Reader.GetString(8));
            line.Append(";");
            // Mantis #63284 ajout du no_entvte et du type de règlement dans le groupby
            line.Append(Reader.GetString(9));
            // Column 10 is the store account with lien = 0.
            line.Append(";");
            // Mantis #66565 libellé de règlement ajouté en dev
            line.Append(Reader.GetString(10));

            liste.Add(line.ToString());

            // Records the ticket once, under 'v-' plus no_entvte, in the shared DicEnt; later rows
            // of the same ticket find the key and add nothing.
            if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                _Data.DicEnt.Add("v-" + Reader.GetString(7), true);

            return liste;
        }

        /// <summary>
        /// Writes one EBP comma-separated line: counter, date, journal, account, empty field,
        /// quoted label, empty quoted field, amount with D or C, empty field, currency, columns 8,
        /// 9 and 10, and a trailing comma.
        /// </summary>
        protected override List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
        {
            var liste = new List<string>();
            var line = new StringBuilder();

            var type = Reader.GetString(0);

            // CptLine restarts at 1 when the type is lower than the previous row's MaxType, or
            // when the store, till, n_debit or date changes; otherwise it is left as passed. Since
            // rows are sorted by type within a ticket, a '1' after a '3' marks the next ticket
            // even when the key fields match, as under EntVte where n_debit is always 0.
            if (type.CompareTo(MaxType) < 0
               || code_magasin != Reader.GetInt32(2)
               || caisse != Reader.GetInt16(3)
               || n_debit != Reader.GetInt64(4)
               || date != Reader.GetDateTime(1))
                CptLine = 1;

            // Stores this row as the reference for the next call.
            MaxType = type;
            code_magasin = Reader.GetInt32(2);
            caisse = Reader.GetInt16(3);
            n_debit = Reader.GetInt64(4);
            date = Reader.GetDateTime(1);
            string GenLibelleVte = "";
            if (!_Data.CronArgsCompta.EntVte)
                // Mantis #63289 le flag du règlement local est passé en paramètre pour être inclu dans les critères d'unicité lors du regroupement par montant
                GenLibelleVte = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            else
                GenLibelleVte = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            // Counter first, then the date in FormatDate, then the journal in capitals.
            line.Append(CptLine.ToString());
            line.Append(",");
            line.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            line.Append(",");
            line.Append(Journal.ToUpper());
            line.Append(",");

            // Same empty-account check as in SQLWriteNormal.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (type)
                {
                    case "1":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.StringFormat("Erreur sur le compte produit du {0} à la date du {1:d}", GenLibelleVte, Reader.GetDateTime(1)));
                    case "2":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.Translate("Erreur sur le compte TVA du ") + GenLibelleVte);
                    case "3":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.Translate("Erreur sur le compte règlement du ") + GenLibelleVte);
                }
            }
            string[] DataCompte = Reader.GetString(5).Split('|');
            string CompteGenerique = DataCompte[0].Trim().ToUpper();
            string CompteGeneriqueLib = "";
            if (DataCompte.Length > 1)
                CompteGeneriqueLib = DataCompte[1].Trim();

            line.Append(CompteGenerique);
            line.Append(",");
            line.Append(",");
            // Label in double quotes: the ticket label, then ', ' only when that label is not
            // empty, then the styled account label.
            line.Append("\"");
            line.Append(GenLibelleVte);
            if (GenLibelleVte != "")
                line.Append(", ");
            line.Append(FormatString.Style(CompteGeneriqueLib));
            line.Append("\"");
            line.Append(",");
            line.Append("\"\"");
            line.Append(",");
            decimal Montant = Reader.GetDecimal(6);
            // D or C marks the side and the amount is written without a sign. Products and taxes
            // are C when positive and D when negative, and payments the reverse. With
            // TailleDecimal 2, a product of -5 gives '5.00,D' and a payment of -5 gives '5.00,C'.
            switch (type)
            {
                case "1":
                case "2":
                    if (Montant < 0)
                        line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", -Montant);
                    else
                        line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", Montant);
                    break;
                case "3":
                    if (Montant >= 0)
                        line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", Montant);
                    else
                        line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", -Montant);
                    break;
            }
            line.Append(",");
            line.Append(",");
            // The currency code comes from the cron arguments, unlike the fixed 'EUR' of the
            // QuadraCOMPTA format.
            line.Append(_Data.CronArgsCompta.Monnaies);
            line.Append(",");
            // Mantis #63284 ajout du no_entvte et du type de règlement dans l'éxport du journal comptable
            line.Append(Reader.GetString(8));
            line.Append(",");
            // Mantis #63284 ajout du no_entvte et du type de règlement dans l'éxport du journal comptable
            line.Append(Reader.GetString(9));
            line.Append(",");
            // Mantis #66565 libellé de règlement ajouté en dev
            line.Append(Reader.GetString(10));
            line.Append(",");

            liste.Add(line.ToString());

            // Same DicEnt record as in SQLWriteNormal.
            if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                _Data.DicEnt.Add("v-" + Reader.GetString(7), true);

            return liste;
        }

        /// <summary>
        /// Writes one fixed-width QuadraCOMPTA 'M' record whose fields are positioned by padding,
        /// so every append must keep its width. The journal needs at least three characters, since
        /// its first two and first three characters are cut from it.
        /// </summary>
        protected override List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
        {
            var liste = new List<string>();
            var line = new StringBuilder();

            var type = Reader.GetString(0);

            // Same counter reset as in SQLWriteEBP, although this format does not print CptLine.
            if (type.CompareTo(MaxType) < 0
               || code_magasin != Reader.GetInt32(2)
               || caisse != Reader.GetInt16(3)
               || n_debit != Reader.GetInt64(4)
               || date != Reader.GetDateTime(1))
                CptLine = 1;

            MaxType = type;
            code_magasin = Reader.GetInt32(2);
            caisse = Reader.GetInt16(3);
            n_debit = Reader.GetInt64(4);
            date = Reader.GetDateTime(1);

            string GenLibelleVte = "";
            if (!_Data.CronArgsCompta.EntVte)
                // Mantis #63289 le flag du règlement local est passé en paramètre pour être inclu dans les critères d'unicité lors du regroupement par montant
                GenLibelleVte = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
            else
                GenLibelleVte = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));

            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (type)
                {
                    case "1":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.StringFormat("Erreur sur le compte produit du {0} à la date du {1:d}", GenLibelleVte, Reader.GetDateTime(1)));
                    case "2":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.Translate("Erreur sur le compte TVA du ") + GenLibelleVte);
                    case "3":
                        throw new UEG_Exception(150995031, LoadResources.LoadPack.Translate("Erreur sur le compte règlement du ") + GenLibelleVte);
                }
            }
            string[] DataCompte = Reader.GetString(5).Split('|');
            string CompteGenerique = DataCompte[0].Trim().ToUpper();
            string CompteGeneriqueLib = "";
            if (DataCompte.Length > 1)
                CompteGeneriqueLib = DataCompte[1].Trim();

            // The full label is assembled first because it is cut to 30 characters further down.
            if (GenLibelleVte != "")
                GenLibelleVte = GenLibelleVte + ", ";
            GenLibelleVte = GenLibelleVte + FormatString.Style(CompteGeneriqueLib);

            line.Append("M");
            // The account is padded to 8 characters; a longer account is not cut and shifts every
            // following field.
            line.Append(String.Format("{0}", CompteGenerique.PadRight(8)));
            line.Append(Journal.ToUpper().Substring(0, 2));
            line.Append("000");
            // Day, month and two-digit year, each written on two digits (ddMMyy).
            line.AppendFormat("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100);
            line.Append(" ");
            // Twenty blank characters fill the fields before the amount.
            line.Append("".PadLeft(20));
            decimal Montant = Reader.GetDecimal(6);
            switch (type)
            {
                case "1":
                case "2":
                    // Sense letter, then the amount in cents on 13 characters: 12.34 gives
                    // 'C0000000001234', and -12.34 keeps the letter with a minus and 12 digits,
                    // giving 'C-000000001234'. Products and taxes always use C here and payments
                    // always use D.
                    line.AppendFormat(_Format, "C{0:0000000000000;-000000000000;0000000000000}", Montant * 100);
                    break;
                case "3":
                    line.AppendFormat(_Format, "D{0:0000000000000;-000000000000;0000000000000}", Montant * 100);
                    break;

            }
            // Blank fields of fixed widths before the currency; changing any width moves every
            // later position.
            line.Append("".PadLeft(8));
            line.Append("".PadLeft(6));
            line.Append("".PadLeft(2));
            line.Append("".PadLeft(3));
            line.Append("".PadLeft(5));
            line.Append("".PadLeft(10));
            line.Append("".PadLeft(10));
            line.Append("".PadLeft(8));
            // The currency is always written as 'EUR' whatever Monnaies holds, followed by the
            // first three journal characters.
            line.Append("EUR");
            line.Append(Journal.ToUpper().Substring(0, 3));
            line.Append(" ");
            line.Append(" ");
            line.Append(" ");
            // The label is padded or cut to exactly 30 characters.
            line.Append(GenLibelleVte.PadRight(30).Substring(0, 30));
            line.Append("".PadLeft(2));
            line.Append("".PadLeft(10));
            line.Append("".PadLeft(10));
            line.Append("".PadLeft(13));
            line.Append("".PadLeft(12));
            line.Append("".PadLeft(10));
            line.Append("".PadLeft(10));
            line.Append("".PadLeft(4));
            line.Append("".PadLeft(14));

            liste.Add(line.ToString());

            if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                _Data.DicEnt.Add("v-" + Reader.GetString(7), true);

            return liste;
        }
    }
}
