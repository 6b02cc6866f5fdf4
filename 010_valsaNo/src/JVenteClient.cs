/*
 * Builds the client-sales journal export. One SQL query reads closed, non-quarantined sales of the
 * selected stores. For each group it returns a client row (type 1, tax-inclusive total), VAT rows
 * (type 2) and product rows (type 3, tax-exclusive), each with its accounting account already
 * resolved. Each row is then turned into a semicolon line, an EBP comma line or a fixed-width
 * QuadraCOMPTA record by one of three writers. The EBP and Quadra writers share the last-row key
 * fields and the base MaxType to restart CptLine at each new group. Every writer also records the
 * sale header in _Data.DicEnt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using RepCommon;
using LoadResources;

namespace valsaNo
{
	internal class JVenteClient : valsaNo.ExportJournal
	{
		/// <summary>
		/// Key of the last row written by the EBP and Quadra writers (store code, till, n_debit and
		/// the date below). A change in any of them restarts the line counter at 1.
		/// </summary>
		private Int32 code_magasin = 0;
		private Int16 caisse = 0;
		private Int64 n_debit = 0;
        /// <summary>
        /// Tells the base export which journal this class produces.
        /// </summary>
        protected override JournauxCompta JournauxCompta { get { return JournauxCompta.VenteClient; } }
		private DateTime date = DateTime.MinValue;

		public JVenteClient(Data Data) : base(Data)
		{}

		/// <summary>
		/// All three SELECTs return the same columns, which the writers read by index: 0 type, 1
		/// date_vte, 2 code_magasin, 3 till, 4 n_debit or 0, 5 'compte|libelle' or '', 6 amount, 7
		/// no_entvte, 8 store account with lien 0 or ''.
		/// </summary>
		protected override string SQLLecture()
		{
			System.Text.StringBuilder req = new StringBuilder();
			//-----------------------Client--------------------------------
			req.Append("(");
			req.Append("SELECT ");
			req.Append("'1' As type, ");
			req.Append("e.date_vte, ");
			req.Append("m.code_magasin, ");
			// Only the remainder modulo 100 of the till number is kept, so till 1203 reads as 3.
			req.Append("e.caisse % 100 as caisse, ");
			// With EntVte false, rows are split by the line's n_debit. With EntVte true, a literal
			// 0 fills this column, so column 4 still exists for the writers and each sale header
			// forms one group.
			if (_Data.CronArgsCompta.EntVte == false) req.Append("l.n_debit, ");
			else req.Append("0, ");
			// Client account cascade, where the first non-null value wins. It tries the member's
			// account for the store, then for the company, then the client family for the store,
			// then for the company. Next comes the default COMPTECLIENT account with no member or
			// family, for the store and then the company. Otherwise the result is ''. addstr joins
			// the code and label with '|', which the writers split.
			req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE me.no_membre = cc1.no_membre AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			req.Append("COALESCE((SELECT addstr(cc1_2.compte, '|', cc1_2.libelle) FROM cpt_compte AS cc1_2 WHERE me.no_membre = cc1_2.no_membre AND cc1_2.no_societe = m.no_societe AND cc1_2.quarantaine = 0), ");
			req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE me.no_familleclient = cc2.no_familleclient AND cc2.no_magasin = m.no_magasin AND cc2.quarantaine = 0), ");
			req.Append("COALESCE((SELECT addstr(cc2_2.compte, '|', cc2_2.libelle) FROM cpt_compte AS cc2_2 WHERE me.no_familleclient = cc2_2.no_familleclient AND cc2_2.no_societe = m.no_societe AND cc2_2.quarantaine = 0), ");
			req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_familleclient IS null AND cc3.no_membre IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTECLIENT);
			req.AppendFormat("COALESCE((SELECT addstr(cc3_2.compte, '|', cc3_2.libelle) FROM cpt_compte AS cc3_2 WHERE cc3_2.no_familleclient IS null AND cc3_2.no_membre IS null AND cc3_2.lien = {0} AND cc3_2.no_societe = m.no_societe AND cc3_2.quarantaine = 0), '')))))), ", CptCompte.Liens.COMPTECLIENT);
			// The client amount is the tax-inclusive total of the detail lines.
			req.Append("SUM(d.pvtttc), ");
			req.Append("e.no_entvte, ");
			// Column 8 is the store's account with lien 0, or '' when there is none.
			req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            req.Append("FROM detvte AS d ");
            req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
			req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			// The member is reached through the card on the sale line. A line without a card
			// leaves me null, so the cascade falls through to the default client accounts.
			req.Append("LEFT JOIN carte AS c ON(l.no_carte = c.no_carte) ");
            req.Append("LEFT JOIN membre AS me ON(me.no_membre = c.no_membre) ");
			// Only closed headers with non-quarantined headers and details are taken. A negative
			// till remainder is also excluded.
			req.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			// ForceExport takes every sale in the DateDeb–DateFin range whatever its compta flag.
			// Otherwise only headers whose compta flag is still false are read.
			if (_Data.CronArgsCompta.ForceExport == true)
				req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			else req.Append("AND e.compta = false ");
			// The account expression is repeated in GROUP BY so the correlated subqueries on me
			// and m are grouping keys, and sums split per resolved account. This text must stay
			// identical to the SELECT one.
			if (_Data.CronArgsCompta.EntVte == false) req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, ");
			else req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, ");
			req.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE me.no_membre = cc1.no_membre AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			req.Append("COALESCE((SELECT addstr(cc1_2.compte, '|', cc1_2.libelle) FROM cpt_compte AS cc1_2 WHERE me.no_membre = cc1_2.no_membre AND cc1_2.no_societe = m.no_societe AND cc1_2.quarantaine = 0), ");
			req.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE me.no_familleclient = cc2.no_familleclient AND cc2.no_magasin = m.no_magasin AND cc2.quarantaine = 0), ");
			req.Append("COALESCE((SELECT addstr(cc2_2.compte, '|', cc2_2.libelle) FROM cpt_compte AS cc2_2 WHERE me.no_familleclient = cc2_2.no_familleclient AND cc2_2.no_societe = m.no_societe AND cc2_2.quarantaine = 0), ");
			req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_familleclient IS null AND cc3.no_membre IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTECLIENT);
			req.AppendFormat("COALESCE((SELECT addstr(cc3_2.compte, '|', cc3_2.libelle) FROM cpt_compte AS cc3_2 WHERE cc3_2.no_familleclient IS null AND cc3_2.no_membre IS null AND cc3_2.lien = {0} AND cc3_2.no_societe = m.no_societe AND cc3_2.quarantaine = 0), ''))))))", CptCompte.Liens.COMPTECLIENT);
			req.Append(" UNION ALL ");
			//-----------------------Tva--------------------------------
			req.Append("SELECT ");
			req.Append("'2' As type, ");
			req.Append("e.date_vte, ");
			req.Append("m.code_magasin, ");
			req.Append("e.caisse % 100 as caisse, ");
			if (_Data.CronArgsCompta.EntVte == false) req.Append("l.n_debit, ");
			else req.Append("0, ");
			// VAT account cascade by tax group. The group comes from the article model when the
			// detail has a critmod, else from its sub-family. It tries the store, then the
			// company, then the default COMPTETVA account with no tax group for the store and then
			// the company, and falls back to ''. Every step requires the Debit sense.
			req.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc1.no_groupe_taxe AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc2.no_groupe_taxe AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_groupe_taxe IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_groupe_taxe IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
			// The VAT amount is the sum of the detail tva values.
			req.Append("SUM(d.tva),");
			req.Append("e.no_entvte, ");
			req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            req.Append("FROM detvte AS d ");
            req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
			req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			// critmod and modele only supply the model's tax group. sous_famille gives the
			// fallback group when the detail has no model.
			req.Append("LEFT JOIN critmod AS c ON(c.no_critmod = d.no_critmod) ");
			req.Append("LEFT JOIN modele AS mo ON(c.no_modele = mo.no_modele) ");
			req.Append("LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = d.no_sous_famille) ");
			req.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			if (_Data.CronArgsCompta.ForceExport == true)
				req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			else req.Append("AND e.compta = false ");
			// VAT and product rows are also grouped by d.taxe1, so each distinct value gives its
			// own row. One sale group can therefore hold several type 2 and type 3 rows.
			if (_Data.CronArgsCompta.EntVte == false) req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, d.taxe1, ");
			else req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, d.taxe1, ");
			req.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc1.no_groupe_taxe AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(mo.no_groupe_taxe, sf.no_groupe_taxe) = cc2.no_groupe_taxe AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_groupe_taxe IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_groupe_taxe IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTETVA, (int)CompteSens.Debit);
			req.Append(" UNION ALL ");
			//-----------------------Produit--------------------------------
			req.Append("SELECT ");
			req.Append("'3' As type, ");
			req.Append("e.date_vte, ");
			req.Append("m.code_magasin, ");
			req.Append("e.caisse % 100 as caisse, ");
			if (_Data.CronArgsCompta.EntVte == false) req.Append("l.n_debit, ");
			else req.Append("0, ");
			// Product account cascade. It first tries the account linked to the detail's
			// sub-family through cpt_liencomptarfs, for the store and then the company. Next it
			// tries a COMPTEPRODUIT account linked with no sub-family, for the store and then the
			// company. Otherwise the result is ''.
			req.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc1 ON(lc.no_cpt_compte = cc1.no_cpt_compte AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0) WHERE addstr(cc1.compte, '|', cc1.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc2 ON(lc.no_cpt_compte = cc2.no_cpt_compte AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0) WHERE addstr(cc2.compte, '|', cc2.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
			// The product amount is the tax-exclusive total.
			req.Append("SUM(d.pvtht), ");
			req.Append("e.no_entvte, ");
			req.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
            req.Append("FROM detvte AS d ");
            req.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
			req.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
            req.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			req.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			req.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			if (_Data.CronArgsCompta.ForceExport == true)
				req.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			else req.Append("AND e.compta = false ");
			if (_Data.CronArgsCompta.EntVte == false) req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, d.taxe1, ");
			else req.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, d.taxe1, ");
			req.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc1 ON(lc.no_cpt_compte = cc1.no_cpt_compte AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0) WHERE addstr(cc1.compte, '|', cc1.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_liencomptarfs AS lc LEFT JOIN cpt_compte AS cc2 ON(lc.no_cpt_compte = cc2.no_cpt_compte AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0) WHERE addstr(cc2.compte, '|', cc2.libelle) IS NOT NULL AND lc.no_sous_famille = d.no_sous_famille), ", (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
			req.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_cpt_compte IN(SELECT lc2.no_cpt_compte FROM cpt_liencomptarfs AS lc2 WHERE lc2.no_sous_famille IS null) AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTEPRODUIT, (int)CompteSens.Debit);
			// Sorting by type last keeps each group in the order 1, 2…, 3…. The EBP and Quadra
			// writers rely on that order to detect where a new group starts.
			if (_Data.CronArgsCompta.EntVte == false)
				req.Append(") ORDER BY date_vte, code_magasin, caisse, n_debit, type");
			else
				req.Append(") ORDER BY date_vte, code_magasin, caisse, no_entvte, type");
			return req.ToString();
		}

		/// <summary>
		/// Writes one semicolon line. The fields are: journal, formatted date, day of month, an
		/// empty field, label, account code, two amount fields, store code, till, PCode of n_debit,
		/// two empty fields and the store account.
		/// </summary>
		protected override List<string> SQLWriteNormal(IDataReader Reader, string Journal)
		{
			List<string> res = new List<string>();
			StringBuilder strLigne = new StringBuilder();
			string Type = Reader.GetString(0);

			strLigne.Append(Journal.ToUpper());
			strLigne.Append(";");
			// The date pattern comes from the export arguments, for example dd/MM/yyyy.
			strLigne.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
			strLigne.Append(";");
			strLigne.Append(Reader.GetDateTime(1).Day.ToString());
			strLigne.Append(";");
			strLigne.Append(";");
			string Libelle = "";
			// The label comes from the base helpers. The long form also uses n_debit, matching the
			// grouping chosen in the query.
			if (_Data.CronArgsCompta.EntVte == false)
				Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), "", "", "");
			else
				Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), "", "", "");
			// A null or blank account stops the export with an exception. Its message names the
			// client, VAT or product account according to the row type.
			if (Reader.IsDBNull(5) == true || Reader.GetString(5).Trim() == "")
			{
				switch (Type)
				{
					case ("1"):
						throw new logger.UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", Libelle, Reader.GetDateTime(1)));
					case ("2"):
						throw new logger.UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte TVA du ") + Libelle);
					case ("3"):
						throw new logger.UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte produit du {0} à la date du {1:d}", Libelle, Reader.GetDateTime(1)));
				}
			}
			// The code is the trimmed, upper-cased part before '|', and the label is optional. For
			// example, '411abc|Clients' gives 411ABC and Clients, while '411abc' alone gives an
			// empty label.
			string[] val = Reader.GetString(5).Split('|');
			string compte = val[0].Trim().ToUpper();
			string compte_libelle = "";
			if (val.Length > 1)
				compte_libelle = val[1].Trim();
			strLigne.Append(Libelle);
			// The separator is added only when a sales label exists, so the account label never
			// starts with ', '.
			if (Libelle != "")
				strLigne.Append(", ");
			strLigne.Append(TemplateObjet.API.FormatString.Style(compte_libelle));
			strLigne.Append(";");
			strLigne.Append(compte);
			strLigne.Append(";");
			decimal lMontant = Reader.GetDecimal(6);
			// A client amount goes in the second of the two fields and a VAT or product amount in
			// the first. A negative amount moves to the other field with its sign dropped. With
			// TailleDecimal 2, a client total of 12.5 gives '0;12.50', -3 gives '3.00;0', and a
			// VAT amount of 12.5 gives '12.50;0'.
			switch (Type)
			{
				case ("1"):
					if (lMontant >= 0)
						strLigne.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "}", lMontant);
					else
						strLigne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "};0", -lMontant);
					break;
				case ("2"):
				case ("3"):
					if (lMontant < 0)
						strLigne.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "}", -lMontant);
					else
						strLigne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "};0", lMontant);
					break;
			}
			strLigne.Append(";");
			strLigne.Append(Reader.GetInt32(2));
			strLigne.Append(";");
			strLigne.Append(Reader.GetInt16(3));
			strLigne.Append(";");
			strLigne.Append(ProcedureFormatage.PCode(null, null, Reader.GetInt64(4)));
			strLigne.Append(";");
			strLigne.Append(";");
			strLigne.Append(";");
			strLigne.Append(Reader.GetString(8));
			res.Add(strLigne.ToString());

			// Records the sale header in DicEnt under 'v-' + no_entvte. The check keeps a single
			// entry per header, which appears on several rows.
			if (_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)) == false)
				_Data.DicEnt.Add("v-" + Reader.GetString(7), true);

			return res;
		}

		/// <summary>
		/// Writes one comma line. The fields are: line number, date, journal, account, an empty
		/// field, quoted label, empty quoted reference, amount with C or D, an empty field,
		/// currency from Monnaies, two empty fields, store account and a trailing comma.
		/// </summary>
		protected override List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<string> res = new List<string>();
			StringBuilder strLigne = new StringBuilder();
			string Type = Reader.GetString(0);

			// CptLine restarts at 1 when the type goes back, as with '3' followed by the next
			// group's '1', or when any key field changes. Consecutive '2' or '3' rows keep the
			// caller's count. In EntVte mode n_debit is always 0, so a new header with the same
			// date, store and till is detected only by this type drop.
			if (String.Compare(Type, MaxType) < 0 || this.code_magasin != Reader.GetInt32(2) || 
				this.caisse != Reader.GetInt16(3) || this.n_debit != Reader.GetInt64(4) || this.date != Reader.GetDateTime(1))
				CptLine = 1;
			// Stores this row's type and key so the next row can be compared with them.
			MaxType = Type;
			this.code_magasin = Reader.GetInt32(2);
			this.caisse = Reader.GetInt16(3);
			this.n_debit = Reader.GetInt64(4);
			this.date = Reader.GetDateTime(1);

            string Libelle = "";
            if (_Data.CronArgsCompta.EntVte == false)
				Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), "", "", "");
			else
				Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), "", "", "");
			strLigne.Append(CptLine.ToString());
			strLigne.Append(",");
			strLigne.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));
			strLigne.Append(",");
			strLigne.Append(Journal.ToUpper());
			strLigne.Append(",");
			// Same check as in the semicolon writer. A missing account aborts with a message
			// naming the account type.
			if (Reader.IsDBNull(5) == true || Reader.GetString(5).Trim() == "")
			{
				switch (Type)
				{
					case ("1"):
						throw new logger.UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", Libelle, Reader.GetDateTime(1)));
					case ("2"):
						throw new logger.UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte TVA du ") + Libelle);
					case ("3"):
						throw new logger.UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte produit du {0} à la date du {1:d}", Libelle, Reader.GetDateTime(1)));
				}
			}
			string[] val = Reader.GetString(5).Split('|');
			string compte = val[0].Trim().ToUpper();
			string compte_libelle = "";
			if (val.Length > 1)
				compte_libelle = val[1].Trim();
			strLigne.Append(compte);
			strLigne.Append(",");
			strLigne.Append(",");
			// The label is wrapped in double quotes, with the sales label first and the account
			// label after it.
			strLigne.Append("\"");
            strLigne.Append(Libelle);
			if (Libelle != "")
				strLigne.Append(", ");
			strLigne.Append(TemplateObjet.API.FormatString.Style(compte_libelle));
			strLigne.Append("\"");
			strLigne.Append(",");
			strLigne.Append("\"\""); // référence
			strLigne.Append(",");
			decimal lMontant = Reader.GetDecimal(6);
			// A positive client amount is marked D, and a positive VAT or product amount is marked
			// C. A negative amount takes the other letter with its sign removed. For example, a
			// client total of -20 with TailleDecimal 2 gives '20.00,C'.
			switch (Type)
			{
				case ("1"):
					if (lMontant < 0)
						strLigne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "},C", -lMontant);
					else
						strLigne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "},D", lMontant);
					break;
				case ("2"):
				case ("3"):
					if (lMontant >= 0)
						strLigne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "},C", lMontant);
					else
						strLigne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal + "},D", -lMontant);
					break;
			}
			strLigne.Append(",");
			strLigne.Append(",");
			// Currency code taken from the export arguments.
			strLigne.Append(_Data.CronArgsCompta.Monnaies);
			strLigne.Append(",");
			strLigne.Append(",");
			strLigne.Append(",");
			strLigne.Append(Reader.GetString(8));
			strLigne.Append(",");
			res.Add(strLigne.ToString());

			if (_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)) == false)
				_Data.DicEnt.Add("v-" + Reader.GetString(7), true);

			return res;
		}

		/// <summary>
		/// Builds one fixed-width record. Fields are placed by position only, so changing any width
		/// or padding shifts every field after it.
		/// </summary>
		protected override List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<string> res = new List<string>();
			StringBuilder strLigne = new StringBuilder();
			string Type = Reader.GetString(0);

			// Same line counter reset as in the EBP writer.
			if (String.Compare(Type, MaxType) < 0 || this.code_magasin != Reader.GetInt32(2) || 
				this.caisse != Reader.GetInt16(3) || this.n_debit != Reader.GetInt64(4) || this.date != Reader.GetDateTime(1))
				CptLine = 1;
			MaxType = Type;
			this.code_magasin = Reader.GetInt32(2);
			this.caisse = Reader.GetInt16(3);
			this.n_debit = Reader.GetInt64(4);
			this.date = Reader.GetDateTime(1);

			string Libelle = "";
			if (this._Data.CronArgsCompta.EntVte == false)
				Libelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), "", "", "");
			else
				Libelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), "", "", "");
			if (Reader.IsDBNull(5) == true || Reader.GetString(5).Trim() == "")
			{
				switch (Type)
				{
					case ("1"):
						throw new logger.UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", Libelle, Reader.GetDateTime(1)));
					case ("2"):
						throw new logger.UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte TVA du ") + Libelle);
					case ("3"):
						throw new logger.UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte produit du {0} à la date du {1:d}", Libelle, Reader.GetDateTime(1)));
				}
			}
			string[] val = Reader.GetString(5).Split('|');
			string compte = val[0].Trim().ToUpper();
			string compte_libelle = "";
			if (val.Length > 1)
				compte_libelle = val[1].Trim();
			// The full label is composed here so it can be padded and cut as a single field below.
			if (Libelle != "")
				Libelle += ", ";
			Libelle += TemplateObjet.API.FormatString.Style(compte_libelle);

			strLigne.Append("M"); // Code opération "M" = mouvement
			// The account is padded to 8 characters. A longer code is kept whole, which pushes the
			// rest of the record to the right.
			strLigne.Append(string.Format("{0}", compte.PadRight(8))); // Code du compte à mouvementer
			// The journal code needs at least 2 characters here and 3 at the movement-journal
			// field, else Substring throws.
			strLigne.Append(Journal.ToUpper().Substring(0, 2)); // Code du journal
			strLigne.Append("000"); // Numéro de la pièce
			// Day, month and year modulo 100, each written as two digits.
			strLigne.AppendFormat("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100); // Date de saisie (JJMMAA)
			strLigne.Append(" "); // Code opération lettrage
			strLigne.Append("".PadLeft(20)); // N° de lettrage
			decimal lMontant = Reader.GetDecimal(6);
			// The letter is D for client rows and C for VAT and product rows whatever the sign;
			// the sign stays in the digits. The amount is written in cents: 123.45 gives
			// 0000000012345 and -5.10 gives -000000000510, both 13 characters long. Any fraction
			// beyond the cents is rounded by the format.
			switch (Type)
			{
				case ("1"):
					strLigne.AppendFormat(this._Format, "D{0:0000000000000;-000000000000;0000000000000}", (lMontant * 100));
					break;
				case ("2"):
				case ("3"):
					strLigne.AppendFormat(this._Format, "C{0:0000000000000;-000000000000;0000000000000}", (lMontant * 100));
					break;
			}
			strLigne.Append("".PadLeft(8)); // N° de commande
			strLigne.Append("".PadLeft(6)); // Code Affaire
			strLigne.Append("".PadLeft(2)); // Code Comptable
			strLigne.Append("".PadLeft(3)); // Code Profil
			strLigne.Append("".PadLeft(5)); // Civilité
			strLigne.Append("".PadLeft(10)); // Date de validation
			strLigne.Append("".PadLeft(10)); // Date d' échéance
			strLigne.Append("".PadLeft(8)); // Code Utilisateur
			// The currency is fixed to EUR here, unlike the EBP line, which uses Monnaies.
			strLigne.Append("EUR"); // Code Devise
			strLigne.Append(Journal.ToUpper().Substring(0, 3)); // Journal de mouvement
			strLigne.Append(" "); // Type de tiers
			strLigne.Append(" "); // Code tiers
			strLigne.Append(" "); // Affaire de l'écriture
			// The label is padded and then cut to exactly 30 characters.
			strLigne.Append(Libelle.PadRight(30).Substring(0, 30)); // Libellé de l'écriture
			strLigne.Append("".PadLeft(2)); // Numéro d'ordre de la TVA
			strLigne.Append("".PadLeft(10)); // Date valeur de l'écriture
			strLigne.Append("".PadLeft(10)); // Code régime de la TVA
			strLigne.Append("".PadLeft(13)); // Numéro pièce comptable
			strLigne.Append("".PadLeft(12)); // Montant base HT
			strLigne.Append("".PadLeft(10)); // Taux de TVA
			strLigne.Append("".PadLeft(10)); // TVA
			strLigne.Append("".PadLeft(4)); // Statut Durée immobilisation
			strLigne.Append("".PadLeft(14));
			res.Add(strLigne.ToString());

			if (_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)) == false)
				_Data.DicEnt.Add("v-" + Reader.GetString(7), true);

			return res;
		}
	}
}
