/*
 * Builds the cash-journal accounting export. SQLLecture returns a single UNION ALL query whose
 * rows carry a type code from '1' to '5' and share one column order: type, sale date, store code,
 * till, line key, 'account|label', amount, sale header id, line label, payment type, payment label
 * and store account. The rows are sorted by date, store, till and type. Each of the three writers
 * (SQLWriteNormal, SQLWriteEBP, SQLWriteQuadraCOMPTA) reads one row by column position and formats
 * it as one line. All three throw when the account is blank and record the header id in
 * _Data.DicEnt. The SQLWriteEBP and SQLWriteQuadraCOMPTA writers also share MaxType and CptLine
 * across consecutive rows, so their line numbering depends on rows arriving in the query's ORDER
 * BY order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using RepCommon;

namespace valsaNo
{
    /// <summary>
    /// Cash journal exporter. Every writer reads Reader columns by position, so a column added or
    /// moved in any of the five SELECT branches of SQLLecture must be matched in all five branches
    /// and in each writer.
    /// </summary>
    class JEspece : ExportJournal
    {
        /// <summary>
        /// Reports the Espece journal kind for this exporter.
        /// </summary>
        protected override JournauxCompta JournauxCompta
        {
            get { return JournauxCompta.Espece; }
        }

        #region Constructeur

        /// <summary>
        /// Only forwards Data to the base constructor; the _Data used by the methods below comes
        /// from there.
        /// </summary>
        public JEspece(Data Data)
            : base(Data)
        {
        }

        #endregion

        #region Fonctions

        /// <summary>
        /// The five branches are joined with UNION ALL, so duplicates are kept and every branch
        /// must yield the same number and kinds of columns. Branch '1' holds cash payment detail,
        /// '2' daily cash totals, '3' till costs, '4' bank deposits and '5' daily expense totals.
        /// The ForceExport, EntVte and store-list arguments are inlined as text, and the same
        /// filter block is repeated in each branch.
        /// </summary>
        protected override string SQLLecture()
        {
            StringBuilder Req = new StringBuilder();

            // This parenthesis is closed just before ORDER BY at the end, so the ordering applies
            // to the combined rows of all five branches rather than only to the last one.
            Req.Append("(");
            Req.Append("SELECT ");
            // Type '1' rows hold the payment amounts whose reglement flag marks them as the
            // PLUVIEUR kind. There is one row per header, payment type and account, and also one
            // per debit line (n_debit) when EntVte is false.
            Req.Append("'1' As type, ");
            Req.Append("e.date_vte, ");
            Req.Append("m.code_magasin, ");
            // Only the last two digits of the till number are kept, so till 103 becomes 3. The
            // same expression is used in the r1 joins and in GROUP BY, so they all agree.
            Req.Append("e.caisse % 100 as caisse, ");
            // With EntVte set, a constant 0 takes the place of n_debit and GROUP BY leaves n_debit
            // out, so the rows collapse to one per header instead of one per debit line.
            if (!_Data.CronArgsCompta.EntVte)
                Req.Append("l.n_debit, ");
            else
                Req.Append("0, ");
            // This nested COALESCE picks the first non-null 'compte|libelle' pair, trying in
            // order: the account tied to the payment at this store, the same payment at the
            // store's company, the generic COMPTEPLUVIEUR account of the store, and that of the
            // company. Otherwise it yields '', which the writers reject with an exception. Only
            // accounts with quarantaine = 0 are eligible.
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            // The third and fourth fallbacks match accounts having no reglement but the
            // COMPTEPLUVIEUR link, so any payment type lacking its own account still resolves to
            // the default account.
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPLUVIEUR);
            // Column 6 is the signed amount that the writers place on the debit or credit side
            // according to the row type.
            Req.Append("SUM(mr.rg), ");
            // Column 7 is the header id that the writers record in DicEnt. The empty string is
            // column 8, which keeps the place of the line label that branch '3' fills.
            Req.Append("e.no_entvte,'', ");
            // A till-specific reglement found through r1 overrides the payment's own reglement for
            // the type and label columns, and also for the account lookup above.
            Req.Append("COALESCE(r1.type_reg, r.type_reg), ");
            Req.Append("COALESCE(r1.libelle, r.libelle), ");
            // Column 11 is the store account linked with lien = 0, or '' when none exists.
            Req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            // The query starts from payment rows (modreg) and reaches the sale header and store
            // through LEFT JOINs. The WHERE conditions on e and mr then discard any row whose
            // header is missing, because comparisons with NULL are never true.
            Req.Append("FROM modreg AS mr ");
            Req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            Req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // This matches a reglement whose type code is 'y' followed by the till number,
            // compared in lower case. For example, till 103 looks for 'y3'. When nothing matches,
            // the r1 columns are NULL and every COALESCE falls back to r.
            Req.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'y' || (e.caisse % 100)) ");
            Req.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            // The query keeps only closed (cloture) headers that are not quarantined and whose
            // till number modulo 100 is not negative, and skips quarantined payment rows.
            Req.Append("WHERE (e.caisse % 100) >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            // Next comes the period choice. With ForceExport, headers dated from DateDeb to
            // DateFin inclusive are taken whether or not they were already exported. Otherwise
            // only headers still marked compta = false are taken.
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes temporaires
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            // Payment lines whose sale line has the lowest typevente bit set are left out.
            Req.Append("AND (l.typevente & 1) != 1 ");
            // Among the ESPECE, PLUVIEUR, WEB and CHQ bits of the reglement flag, only the
            // PLUVIEUR bit may be set. A payment also flagged ESPECE or CHQ, for instance, does
            // not qualify.
            Req.AppendFormat("AND r.flag & {0} = {1} ", (int)(ReglementModif.RG_ESPECE | ReglementModif.RG_PLUVIEUR | ReglementModif.RG_WEB | ReglementModif.RG_CHQ), (int)ReglementModif.RG_PLUVIEUR);
            // GROUP BY must list n_debit exactly when the select list does, which is why it
            // follows the same EntVte test.
            if (!_Data.CronArgsCompta.EntVte)
                Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), ");
            else
                Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), ");
            // The account expression in the select list refers to columns such as m.no_societe and
            // r1.no_reglement that are not grouped otherwise, so the identical expression is
            // repeated here. The two copies have to be changed together.
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEPLUVIEUR);
            // Type '2' rows select the same payment rows as branch '1' but group them per header
            // only, which gives the day's cash total per till.
            Req.Append(" UNION ALL ");
            Req.Append("SELECT ");
            Req.Append("'2' As type, ");
            Req.Append("e.date_vte, ");
            Req.Append("m.code_magasin, ");
            Req.Append("e.caisse % 100 as caisse, ");
            // There is no debit line here, so long.MaxValue fills column 4. This keeps the column
            // numeric, and the row takes the short label in the writers.
            Req.AppendFormat("{0}, ", long.MaxValue);
            // Unlike branch '1', the specific account here comes only from the till reglement r1
            // ('w' plus till). When there is none, the COMPTEPLUVIEUR defaults apply.
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE r1.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE r1.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.Append("SUM(mr.rg), ");
            Req.Append("e.no_entvte,'', ");
            Req.Append("COALESCE(r1.type_reg, r.type_reg), ");
            Req.Append("COALESCE(r1.libelle, r.libelle), ");
            Req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            Req.Append("FROM modreg AS mr ");
            Req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            Req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // The till-specific reglement for totals uses the prefix 'w'. For example, till 3
            // looks for 'w3'.
            Req.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'w' || (e.caisse % 100)) ");
            Req.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            Req.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            // The store, period, typevente and flag filters below repeat those of branch '1' word
            // for word.
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes non comptabilisées
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            Req.Append("AND (l.typevente & 1) != 1 ");
            Req.AppendFormat("AND r.flag & {0} = {1} ", (int)(ReglementModif.RG_ESPECE | ReglementModif.RG_PLUVIEUR | ReglementModif.RG_WEB | ReglementModif.RG_CHQ), (int)ReglementModif.RG_PLUVIEUR);
            // n_debit is never grouped here, since the branch sums across all debit lines of the
            // header.
            Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), ");
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE r1.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE r1.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))) ", CptCompte.Liens.COMPTEPLUVIEUR);

            // Type '3' rows hold till costs, meaning payments whose masked flag equals RG_FRAIS.
            // They are split per sale line label.
            Req.Append(" UNION ALL  ");
            Req.Append("SELECT ");
            Req.Append("'3' As type, ");
            Req.Append("e.date_vte, ");
            Req.Append("m.code_magasin, ");
            Req.Append("e.caisse % 100 as caisse, ");
            // As in branch '1', n_debit is selected and grouped only when EntVte is false.
            if (!_Data.CronArgsCompta.EntVte)
                Req.Append("l.n_debit, ");
            else
                Req.Append("0, ");
            // This branch has no r1 join, so the account chain starts from the payment's own
            // reglement.
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE r.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE r.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.Append("SUM(mr.rg), ");
            // Here column 8 is filled with the sale line label, which the writers print after
            // "Frais de caisse : ".
            Req.Append("e.no_entvte, ");
            Req.Append("l.libelle, ");
            Req.Append("r.type_reg, ");
            Req.Append("r.libelle, ");
            Req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            Req.Append("FROM modreg AS mr ");
            Req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            Req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // The reglement comes only from the payment row, so the type and label columns are
            // read directly from r.
            Req.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            Req.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes non comptabilisées
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            // The masked flag must equal RG_FRAIS instead of RG_PLUVIEUR. This branch has no
            // typevente condition.
            Req.AppendFormat("AND r.flag & {0} = {1} ", (int)(ReglementModif.RG_ESPECE | ReglementModif.RG_PLUVIEUR | ReglementModif.RG_WEB | ReglementModif.RG_CHQ),
                                        (int)ReglementModif.RG_FRAIS);
            // GROUP BY includes l.libelle, so costs with different line labels stay on separate
            // rows.
            if (!_Data.CronArgsCompta.EntVte)
                Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, l.libelle, r.type_reg, r.libelle, ");
            else
                Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, l.libelle, r.type_reg, r.libelle, ");
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE r.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE r.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEPLUVIEUR);

            // Type '4' rows hold the cash deposits recorded in gestioncaisse for each header.
            Req.Append(" UNION ALL  ");
            Req.Append("SELECT ");
            Req.Append("'4' As type, ");
            Req.Append("e.date_vte, ");
            Req.Append("m.code_magasin, ");
            Req.Append("e.caisse % 100 as caisse, ");
            // As in branch '2', a long.MaxValue placeholder fills column 4 and the writers use the
            // short label.
            Req.AppendFormat("{0}, ", long.MaxValue);
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPLUVIEUR);
            // The deposit amount is summed over the gestioncaisse rows of the header.
            Req.Append("SUM(gc.remiseespece), ");
            Req.Append("e.no_entvte, ");
            Req.Append("'', ");
            Req.Append("COALESCE(r1.type_reg, r.type_reg), ");
            Req.Append("COALESCE(r1.libelle, r.libelle), ");
            Req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            // This branch starts from the sale header itself, so headers are taken whether or not
            // they have payment rows.
            Req.Append("FROM entvte AS e ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // Only gestioncaisse rows in the store's own currency (m.no_monnaies) are counted.
            Req.Append("LEFT JOIN gestioncaisse AS gc ON(e.no_entvte = gc.no_entvte AND gc.no_monnaies = m.no_monnaies) ");
            // The till-specific reglement for deposits uses the prefix 'x'. For example, till 3
            // looks for 'x3'.
            Req.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'x' || (e.caisse % 100)) ");
            // The fallback reglement is the one whose type code is 'rbe'. It is not tied to the
            // header and supplies the default type, label and account.
            Req.Append("LEFT JOIN reglement AS r ON(lower(r.type_reg) = 'rbe') ");
            // There is no modreg table in this branch, so only the header's own flags are
            // filtered.
            Req.Append("WHERE e.caisse % 100 >= 0 and e.quarantaine = 0 AND e.cloture ");
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes non comptabilisées
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            // The grouping follows the select list, including the repeated account expression.
            Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), ");
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEPLUVIEUR);
            // Headers without a deposit sum to NULL or 0, and both cases fail this test, so those
            // rows are dropped.
            Req.Append(" HAVING SUM(gc.remiseespece) <> 0");

            // Type '5' rows hold the day's expense total per header. The amount comes from the
            // depence derived table built below.
            Req.Append(" UNION ALL ");
            Req.Append("SELECT ");
            Req.Append("'5' As type, ");
            Req.Append("e.date_vte, ");
            Req.Append("m.code_magasin, ");
            Req.Append("e.caisse % 100 as caisse, ");
            // A long.MaxValue placeholder is used again, so these rows take the short label.
            Req.AppendFormat("{0}, ", long.MaxValue);
            // The specific account is looked up with depence.no_reglement. The derived table fills
            // that column only from the till reglement r1, so otherwise the COMPTEPLUVIEUR
            // defaults apply.
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE depence.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE depence.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPLUVIEUR);
            // The sum covers both kinds of rows in depence: the cost payment amounts and the
            // gestioncaisse deposit amounts.
            Req.Append("SUM(depence.rg), ");
            Req.Append("e.no_entvte,'', ");
            Req.Append("depence.type_reg, ");
            Req.Append("depence.libelle, ");
            Req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            // The query starts from the header, and depence is joined to it by no_entvte.
            Req.Append("FROM entvte AS e ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // depence combines two row sets. Each set has the columns rg, no_entvte, type_reg,
            // libelle and no_reglement, in the same order.
            Req.Append("LEFT JOIN (");
            // The first set holds the payment rows of costs (masked flag equal to RG_FRAIS), like
            // branch '3' but without grouping.
            Req.Append("SELECT mr.rg, e.no_entvte, ");
            Req.Append("COALESCE(r1.type_reg, r.type_reg) As type_reg, ");
            Req.Append("COALESCE(r1.libelle, r.libelle) AS libelle, ");
            Req.Append("r1.no_reglement as no_reglement ");
            Req.Append("FROM modreg AS mr ");
            Req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
            Req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // Both sets of depence use the prefix 'z' for the till-specific reglement. For
            // example, till 3 looks for 'z3'.
            Req.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'z' || (e.caisse % 100)) ");
            Req.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
            Req.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
            // The inner sets repeat the store and period filters of the outer query. They must be
            // kept identical, or depence would bring in rows from headers that the outer query
            // drops.
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes temporaires
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            Req.AppendFormat("AND r.flag & {0} = {1} ", (int)(ReglementModif.RG_ESPECE | ReglementModif.RG_PLUVIEUR | ReglementModif.RG_WEB | ReglementModif.RG_CHQ), (int)ReglementModif.RG_FRAIS);
            // The second set adds the deposit amounts of gestioncaisse as rg. Deposits are
            // therefore counted in the expense total as well as in the type '4' rows.
            Req.Append(" UNION ALL ");
            Req.Append("SELECT ");
            Req.Append("gc.remiseespece AS rg, e.no_entvte, ");
            Req.Append("COALESCE(r1.type_reg, r.type_reg) As type_reg, ");
            Req.Append("COALESCE(r1.libelle, r.libelle) AS libelle, ");
            Req.Append("r1.no_reglement as no_reglement ");
            Req.Append("FROM entvte AS e ");
            Req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
            // As in branch '4', only deposit rows in the store's currency are joined.
            Req.Append("LEFT JOIN gestioncaisse AS gc ON(e.no_entvte = gc.no_entvte AND gc.no_monnaies = m.no_monnaies) ");
            Req.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'z' || (e.caisse % 100)) ");
            // The fallback reglement is any reglement whose masked flag equals RG_PLUVIEUR. It is
            // not tied to the header and only supplies the type and label when no 'z' reglement
            // exists.
            Req.AppendFormat("LEFT JOIN reglement AS r ON(r.flag & {0} = {1}) ", (int)(ReglementModif.RG_ESPECE | ReglementModif.RG_PLUVIEUR | ReglementModif.RG_WEB | ReglementModif.RG_CHQ),
                                        (int)ReglementModif.RG_PLUVIEUR);
            Req.Append("WHERE e.caisse % 100 >= 0 and e.quarantaine = 0 AND e.cloture ");
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes temporaires
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            // The derived table is joined to the outer header by its id.
            Req.Append(") AS depence ON(depence.no_entvte = e.no_entvte) ");
            // The outer query filters the header the same way as the inner sets do.
            Req.Append("WHERE e.caisse % 100 >= 0 and e.quarantaine = 0 AND e.cloture ");
            Req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
            //Chargement des entêtes temporaires
            if (_Data.CronArgsCompta.ForceExport)
                Req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
            else
                //Chargement des entêtes non comptabilisées
                Req.Append("AND e.compta = false ");
            // Grouping by the depence type and label gives one row per header and reglement pair.
            Req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, depence.type_reg, depence.libelle, ");
            Req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE depence.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
            Req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE depence.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
            Req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPLUVIEUR);
            Req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))) ", CptCompte.Liens.COMPTEPLUVIEUR);
            // Headers whose combined expense total is NULL or 0 are dropped.
            Req.Append(" HAVING SUM(depence.rg) <> 0");

            // A UNION takes its column names from its first branch. The first branch names column
            // 4 n_debit only when EntVte is false; otherwise it selects a bare 0 there. For this
            // reason n_debit can appear in ORDER BY only in that case. The type is a one-character
            // string, so '1' to '5' sort in numeric order.
            if (!_Data.CronArgsCompta.EntVte)
                Req.Append(") ORDER BY date_vte, code_magasin, caisse, type, n_debit");
            else
                Req.Append(") ORDER BY date_vte, code_magasin, caisse, type");
            // The query text is returned as a whole. The store list, dates and account link
            // constants were inlined while building it.
            return Req.ToString();
        }

        /// <summary>
        /// Produces one semicolon-separated line per row. The fields are journal, date, day, an
        /// empty piece number, label, account, two amount columns, store, till, line label, payment
        /// type and payment label.
        /// </summary>
        protected override List<string> SQLWriteNormal(IDataReader Reader, string Journal)
        {
            List<string> Resultat = new List<string>();

            StringBuilder SQLBalance = new StringBuilder();
            //Journal, date, jour, n° pièce
            string Type = Reader.GetString(0);
            // The journal name passed in is written in upper case as the first field.
            SQLBalance.Append(Journal.ToUpper());
            SQLBalance.Append(";");
            // The date format is taken from the export arguments at run time, so it must be a
            // valid .NET date format string.
            SQLBalance.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            SQLBalance.Append(";");
            // The day of the month comes next, without padding. The second ';' after it leaves the
            // piece number field empty.
            SQLBalance.Append(Reader.GetDateTime(1).Day.ToString());
            SQLBalance.Append(";");
            SQLBalance.Append(";");
            string Libelle = "";
            // The long label, which includes n_debit, is used only for types '1' and '3' when
            // EntVte is false, because only those rows carry a real debit line number. In the
            // other rows column 4 holds 0 or long.MaxValue.
            if (!_Data.CronArgsCompta.EntVte && ( Type == "1" || Type == "3"))
                Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), "");
            else
                Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), "");
            SQLBalance.Append(Libelle);
            // The separator is added only when the label has content, so an empty label does not
            // leave a dangling ", ".
            if (Libelle != "")
                SQLBalance.Append(", ");
            // The label ends with a translated text that names the kind of row.
            switch (Type)
            {
                case "1":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Espèce"));
                    break;
                case "2":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Total espèce du jour"));
                    break;
                case "5":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Total dépenses du jour"));
                    break;
                case "3":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Frais de caisse : "));
                    // For till costs, the sale line label from column 8 follows the translated
                    // prefix.
                    SQLBalance.Append(Reader.GetString(8));
                    break;
                case "4":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Remise en banque"));
                    break;
            }
            SQLBalance.Append(";");
            // A missing account, meaning the whole COALESCE chain gave '' or NULL, stops the
            // export with an error. The message depends on the type and ends with the row's label,
            // so it points to the store and till. These checks come before column 5 is read and
            // split.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (Type)
                {
                    case "4":
                    case "1":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte espèce du ") + Libelle);
                    case "2":
                    case "5":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte total règlement du ") + Libelle);
                    case "3":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte frais de caisse du ") + Libelle);
                }
            }
            // Column 5 has the form 'compte|libelle'. The first part, trimmed and upper-cased, is
            // the account code written into the line.
            string[] tabCpt = Reader.GetString(5).Split(new Char[] { '|' });
            string Compte = tabCpt[0].Trim().ToUpper();
            string LibCompte = "";
            if (tabCpt.Length > 1)
                LibCompte = tabCpt[1].Trim();

            SQLBalance.Append(Compte);
            SQLBalance.Append(";");
            // Column 6 is read as a decimal. It is a SUM, so a row whose source amounts are all
            // NULL would fail this read.
            decimal FGS = Reader.GetDecimal(6);
            // Of the two amount fields, the first is used for a non-negative type '2', '3' or '4'
            // amount and for a negative type '1' or '5' amount; the second in the other cases, and
            // the unused field gets 0. For example, a type '1' sum of 12.5 gives 0 then the
            // amount; a type '2' sum of 12.5 gives the amount then 0. A negative amount swaps the
            // sides and is written as an absolute value. The amounts use the "n" format with
            // TailleDecimal decimals through the _Format provider.
            switch (Type)
            {
                case "5":
                case "1":
                    if (FGS < 0)
                        SQLBalance.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -FGS);
                    else
                        SQLBalance.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", FGS);
                    break;
                case "4":
                case "3":
                case "2":
                    if (FGS >= 0)
                        SQLBalance.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", FGS);
                    else
                        SQLBalance.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", -FGS);
                    break;
            }
            // Store code, till, line label, payment type and payment label follow, in that order.
            SQLBalance.Append(";");
            SQLBalance.Append(Reader.GetInt32(2));
            SQLBalance.Append(";");
            SQLBalance.Append(Reader.GetInt16(3));
            SQLBalance.Append(";");
            SQLBalance.Append(Reader.GetString(8));
            SQLBalance.Append(";");
            SQLBalance.Append(Reader.GetString(9));
            SQLBalance.Append(";");
            SQLBalance.Append(Reader.GetString(10));
            Resultat.Add(SQLBalance.ToString());
            // The header id is recorded under the key "v-" plus the id. Several rows share a
            // header, so the check prevents the header from being added twice.
            if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                _Data.DicEnt.Add("v-" + Reader.GetString(7), true);
            return Resultat;
        }

        /// <summary>
        /// Produces one comma-separated line per row. The fields are line number, date, journal,
        /// account, an empty field, the quoted label, an empty quoted field, the amount with a D or
        /// C marker, two empty fields, the currency, the line label, the payment type and the
        /// payment label, followed by a trailing comma.
        /// </summary>
        protected override List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
        {
            List<string> Resultat = new List<string>();

            StringBuilder SQLBalance = new StringBuilder();
            //Journal, date, jour, n° pièce
            string Type = Reader.GetString(0);
            // CptLine is reset to 1 when the type is lower than the previous row's, which in the
            // sorted output means a new date, store or till group has begun. It is also reset when
            // the rows move from types '1' or '2' to types '3', '4' or '5'. For example, the
            // sequence 1, 1, 2, 3 resets at the 3, and 2 followed by 1 resets at the 1. When
            // MaxType is null, String.CompareTo returns a positive value, so there is no reset.
            if (Type.CompareTo(MaxType) < 0 || ((Type == "3" || Type == "4" || Type == "5") && (MaxType == "2" || MaxType == "1")))
                CptLine = 1;
            // The current type is stored so that the next row can be compared with it. When no
            // reset happens, CptLine is left as it was passed in.
            MaxType = Type;
            string Libelle = "";
            // The same rule as in SQLWriteNormal applies: only types '1' and '3' with EntVte false
            // have a real n_debit for the long label.
            if (!_Data.CronArgsCompta.EntVte && (Type == "1" || Type == "3"))
                Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), "");
            else
                Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), "");

            // The line number opens the record.
            SQLBalance.Append(CptLine.ToString());
            SQLBalance.Append(",");
            SQLBalance.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
            SQLBalance.Append(",");
            SQLBalance.Append(Journal.ToUpper());
            SQLBalance.Append(",");
            // A blank account throws before the split, with the same type-specific messages as in
            // SQLWriteNormal.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (Type)
                {
                    case "4":
                    case "1":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte espèce du ") + Libelle);
                    case "2":
                    case "5":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte total règlement du ") + Libelle);
                    case "3":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte frais de caisse du ") + Libelle);
                }
            }

            // Only the account code before the '|' is written. It is trimmed and upper-cased.
            string[] tabCpt = Reader.GetString(5).Split(new Char[] { '|' });
            string Compte = tabCpt[0].Trim().ToUpper();
            string LibCompte = "";
            if (tabCpt.Length > 1)
                LibCompte = tabCpt[1].Trim();

            SQLBalance.Append(Compte);
            SQLBalance.Append(",");
            // The second comma leaves an empty field after the account.
            SQLBalance.Append(",");
            // The label is enclosed in double quotes and joined to the translated type text with
            // ". ".
            SQLBalance.Append("\"");
            SQLBalance.Append(Libelle);
            if (Libelle != "")
                SQLBalance.Append(". ");
            switch (Type)
            {
                case "1":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Espèce"));
                    break;
                case "2":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Total espèce du jour"));
                    break;
                case "5":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Total dépenses du jour"));
                    break;
                case "3":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Frais de caisse : "));
                    // For till costs, the line label from column 8 follows the translated prefix.
                    SQLBalance.Append(Reader.GetString(8));
                    break;
                case "4":
                    SQLBalance.Append(LoadResources.LoadPack.Translate("Remise en banque"));
                    break;
            }
            SQLBalance.Append("\"");
            SQLBalance.Append(",");
            // An empty quoted field follows the label.
            SQLBalance.Append("\"\"");
            SQLBalance.Append(",");
            decimal FGS = Reader.GetDecimal(6);
            // The amount is always written as an absolute value followed by D or C. Types '1' and
            // '5' are D when negative and C otherwise; types '2', '3' and '4' are D when
            // non-negative and C otherwise. For example, a type '1' sum of 12.5 is written as the
            // amount followed by ",C", and a type '2' sum of 12.5 as the amount followed by ",D".
            switch (Type)
            {
                case "1":
                case "5":
                    if (FGS < 0)
                        SQLBalance.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", -FGS);
                    else
                        SQLBalance.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", FGS);
                    break;
                case "4":
                case "2":
                case "3":
                    if (FGS >= 0)
                        SQLBalance.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", FGS);
                    else
                        SQLBalance.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", -FGS);
                    break;
            }
            SQLBalance.Append(",");
            SQLBalance.Append(",");
            // The currency field takes Monnaies from the export arguments, after two empty fields.
            SQLBalance.Append(_Data.CronArgsCompta.Monnaies);
            SQLBalance.Append(",");
            SQLBalance.Append(Reader.GetString(8));
            SQLBalance.Append(",");
            SQLBalance.Append(Reader.GetString(9));
            SQLBalance.Append(",");
            // The record ends with the payment label and a trailing comma.
            SQLBalance.Append(Reader.GetString(10));
            SQLBalance.Append(",");
            Resultat.Add(SQLBalance.ToString());

            // The header id is recorded in DicEnt, with the same duplicate guard as the other
            // writers.
            if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                _Data.DicEnt.Add("v-" + Reader.GetString(7), true);
            return Resultat;
        }

        /// <summary>
        /// Produces one fixed-width record per row. The label is built first and then cut to 30
        /// characters. The amount is written in hundredths, with a C or D prefix chosen only by the
        /// row type.
        /// </summary>
        protected override List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
        {
            List<string> Resultat = new List<string>();

            StringBuilder SQLBalance = new StringBuilder();
            //Journal, date, jour, n° pièce
            string Type = Reader.GetString(0);
            // The CptLine and MaxType reset rules are the same as in SQLWriteEBP, with the same
            // examples.
            if (Type.CompareTo(MaxType) < 0 || ((Type == "3" || Type == "4" || Type == "5") && (MaxType == "2" || MaxType == "1")))
                CptLine = 1;
            MaxType = Type;
            string Libelle = "";
            // Types '1' and '3' take the long label only when EntVte is false, as in the other
            // writers.
            if (!_Data.CronArgsCompta.EntVte && (Type == "1" || Type == "3"))
                Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), "");
            else
                Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), "");
            // A blank account throws before the split, with the same type-specific messages.
            if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
            {
                switch (Type)
                {
                    case "4":
                    case "1":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte espèce du ") + Libelle);
                    case "2":
                    case "5":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte total règlement du ") + Libelle);
                    case "3":
                        throw new logger.UEG_Exception((int)logger.ProgErreur.AUTRE_ID, LoadResources.LoadPack.Translate("Erreur sur le compte frais de caisse du ") + Libelle);
                }
            }

            // Only the account code before the '|' is used, trimmed and upper-cased.
            string[] tabCpt = Reader.GetString(5).Split(new Char[] { '|' });
            string Compte = tabCpt[0].Trim().ToUpper();
            string LibCompte = "";
            if (tabCpt.Length > 1)
                LibCompte = tabCpt[1].Trim();


            // The full label, including the type text, is built before the record is composed,
            // because it is cut to a fixed width further down.
            if (Libelle != "")
                Libelle += ". ";
            switch (Type)
            {
                case "1":
                    Libelle += LoadResources.LoadPack.Translate("Espèce");
                    break;
                case "2":
                    Libelle += LoadResources.LoadPack.Translate("Total espèce du jour");
                    break;
                case "5":
                    Libelle += LoadResources.LoadPack.Translate("Total dépenses du jour");
                    break;
                case "3":
                    Libelle += LoadResources.LoadPack.Translate("Frais de caisse : ");
                    // For till costs, the line label from column 8 is added after the translated
                    // prefix.
                    Libelle += Reader.GetString(8);
                    break;
                case "4":
                    Libelle += LoadResources.LoadPack.Translate("Remise en banque");
                    break;
            }

            // The record starts with "M", followed by the account padded to 8 characters. PadRight
            // adds spaces but never shortens, so a longer account pushes every later field to the
            // right.
            SQLBalance.Append("M");
            SQLBalance.Append(string.Format("{0}", Compte.PadRight(8)));
            SQLBalance.Append(Journal.ToUpper().Substring(0, 2));
            SQLBalance.Append("000");
            // The date is written as two-digit day, two-digit month and the year modulo 100, with
            // six digits in all.
            SQLBalance.AppendFormat("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100);
            SQLBalance.Append(" ");
            SQLBalance.Append("".PadLeft(20));
            // The amount is taken from column 6 before the side is chosen.
            decimal FGS = Reader.GetDecimal(6);
            // The amount is multiplied by 100 and written with 13 digits for positive or zero
            // values, or a minus sign and 12 digits for negative ones. The prefix is C for types
            // '1' and '5' and D for types '2', '3' and '4', whatever the sign. For example, 12.34
            // gives 0000000001234 and -5 gives -000000000500.
            switch (Type)
            {
                case "1":
                case "5":
                    SQLBalance.AppendFormat(_Format, "C{0:0000000000000;-000000000000;0000000000000}", FGS * 100);
                    break;
                case "4":
                case "2":
                case "3":
                    SQLBalance.AppendFormat(_Format, "D{0:0000000000000;-000000000000;0000000000000}", FGS * 100);
                    break;
            }
            // These blank runs fill fixed-width fields with spaces. Their lengths must stay as
            // they are to keep the columns aligned.
            SQLBalance.Append("".PadLeft(8));
            SQLBalance.Append("".PadLeft(6));
            SQLBalance.Append("".PadLeft(2));
            SQLBalance.Append("".PadLeft(3));
            SQLBalance.Append("".PadLeft(5));
            SQLBalance.Append("".PadLeft(10));
            SQLBalance.Append("".PadLeft(10));
            SQLBalance.Append("".PadLeft(8));
            // The currency is the literal "EUR" here, unlike SQLWriteEBP, which writes Monnaies
            // from the arguments.
            SQLBalance.Append("EUR");
            // The first three characters of the journal name follow the currency.
            SQLBalance.Append(Journal.ToUpper().Substring(0, 3));
            SQLBalance.Append(" ");
            SQLBalance.Append(" ");
            SQLBalance.Append(" ");
            // The label is padded and then cut so that it takes exactly 30 characters.
            SQLBalance.Append(Libelle.PadRight(30).Substring(0, 30));
            // Further blank fields complete the fixed-width record.
            SQLBalance.Append("".PadLeft(2));
            SQLBalance.Append("".PadLeft(10));
            SQLBalance.Append("".PadLeft(10));
            SQLBalance.Append("".PadLeft(13));
            SQLBalance.Append("".PadLeft(12));
            SQLBalance.Append("".PadLeft(10));
            SQLBalance.Append("".PadLeft(10));
            SQLBalance.Append("".PadLeft(4));
            SQLBalance.Append("".PadLeft(14));
            Resultat.Add(SQLBalance.ToString());
            // The header id is recorded in DicEnt, with the same duplicate guard.
            if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
                _Data.DicEnt.Add("v-" + Reader.GetString(7), true);
            return Resultat;
        }

        #endregion
    }
}
