/*
 * Turns closed sales into bank remittance ("Remise") accounting lines, with one SQL read and three
 * line writers that each produce a different output layout. SQLLecture returns two kinds of rows.
 * Type 1 rows hold payment sums per sale header, and also per debit number unless EntVte is set.
 * Type 2 rows hold the day-total sums. Each row carries an account found through a four-step
 * fallback. Each writer reads one row by column position, so the SELECT column order and the
 * reader indexes must change together. The comma-separated and fixed-width writers share the
 * inherited MaxType field and a caller-owned CptLine counter across rows, so they depend on the
 * query's ORDER BY.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using logger;
using RepCommon;
using RepGestionSQL;
using System;
using LoadResources;



namespace valsaNo
{
	internal class JRemise : ExportJournal
	{
		/// <summary>
		/// Tells the inherited export that the rows produced here belong to the Remise journal.
		/// </summary>
		protected override JournauxCompta JournauxCompta { get { return JournauxCompta.Remise; } }

		public JRemise(Data Data) : base(Data) {}
		
		/// <summary>
		/// Builds "(type 1 SELECT UNION ALL type 2 SELECT) ORDER BY …". Both halves keep the same
		/// column order, which the writers read by index: 0 type, 1 date, 2 store code, 3 till, 4
		/// debit number, 5 "account|label", 6 amount, 7 sale header id, 8 empty string, 9 payment
		/// type, 10 payment label, 11 store account with lien 0.
		/// </summary>
		protected override string SQLLecture()
		{
			StringBuilder strSql = new StringBuilder();
			//Remise en banque sans règlement
			strSql.Append("("); 
			strSql.Append("SELECT ");
			strSql.Append("'1' As type, ");
			strSql.Append("e.date_vte, ");
			strSql.Append("m.code_magasin, ");
			// Keeps the till number's last two digits, so 312 gives 12. The same expression builds
			// the r1 join key and the grouping, so all of them must change together.
			strSql.Append("e.caisse % 100 as caisse, ");
			// With EntVte this column is a bare 0 instead of l.n_debit, so rows are not split by
			// debit number. The union takes its column names from this first SELECT, so the final
			// ORDER BY cannot name n_debit in that case.
			if (!_Data.CronArgsCompta.EntVte) { strSql.Append("l.n_debit, "); }
			else { strSql.Append("0, "); }
			// Resolves "compte|libelle" by trying, in order: the payment's account for this store,
			// then the payment's account for the store's company, then the COMPTE_REM-linked
			// account without a payment for the store, then the same for the company, and finally
			// ''. The payment is the till-specific r1 when one is found, otherwise the line's own
			// payment r.
			strSql.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			strSql.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
			strSql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTE_REM);
			strSql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", CptCompte.Liens.COMPTE_REM);
			// Adds up the payment lines that share the grouping key. The sign is kept, and the
			// writers use it to choose the debit or credit side.
			strSql.Append("SUM(mr.rg), ");
			strSql.Append("e.no_entvte,'', ");
			strSql.Append("COALESCE(r1.type_reg, r.type_reg), ");
			strSql.Append("COALESCE(r1.libelle, r.libelle), ");
			strSql.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
			//SqlFromRemWithoutBordereauRem
			strSql.Append("FROM modreg AS mr ");
			strSql.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
			strSql.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			strSql.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			// Matches a payment whose lowercased type_reg is 'y' followed by the till suffix, e.g.
			// 'y12' for till 312. When no such payment exists, r1 is null and the COALESCE calls
			// fall back to r.
			strSql.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'y' || (e.caisse % 100)) ");
			strSql.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
			// Only closed, non-quarantined sale headers with non-quarantined payment lines are
			// read.
			strSql.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			strSql.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			// With ForceExport, every sale in the inclusive date range is read again, whether or
			// not it was already exported. Otherwise only headers with compta = false are taken,
			// whatever their date.
			if (_Data.CronArgsCompta.ForceExport) { strSql.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin)); }
			else { strSql.Append("AND e.compta = false "); }
			// Skips sale lines whose typevente has its lowest bit set.
			strSql.Append("AND (l.typevente & 1) != 1 ");
			// Keeps payments whose flag, masked by ReglementUtils.Tout, equals
			// ReglementUtils.Tiers, or whose flag has every ReglementUtils.Acompte bit set. A row
			// with no matched r has a null flag, so it fails both tests and is dropped.
			strSql.AppendFormat("AND (r.flag & {0} = {1} or r.flag & {2} = {2}) ", (int)ReglementUtils.Tout, (int)ReglementUtils.Tiers, (int)ReglementUtils.Acompte);
			// The grouping repeats every non-aggregated SELECT expression, including the whole
			// account subquery chain, so any edit to the SELECT list must be mirrored here.
			// n_debit is grouped only when it is selected.
			if (!_Data.CronArgsCompta.EntVte) { strSql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), "); }
			else { strSql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), "); }
			strSql.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			strSql.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE COALESCE(r1.no_reglement, r.no_reglement) = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
			strSql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTE_REM);
			strSql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTE_REM);

			strSql.Append(" UNION ALL ");

			//Remise et total remise du jour avec ou sans règlement
			strSql.Append("SELECT ");
			strSql.Append("'2' As type, ");
			strSql.Append("e.date_vte, ");
			strSql.Append("m.code_magasin, ");
			strSql.Append("e.caisse % 100 as caisse, ");
			// Type 2 rows put Int64.MaxValue in the debit-number column. Because type is ordered
			// before n_debit, these rows still follow the type 1 rows of the same date, store and
			// till.
			strSql.AppendFormat("{0}, ", Int64.MaxValue);
			// Unlike type 1, the payment-based lookups here use r1 alone. Without a 'w' payment
			// for the till, the account comes from the COMPTE_REM-linked fallbacks.
			strSql.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE r1.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			strSql.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE r1.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
			strSql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTE_REM);
			strSql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", CptCompte.Liens.COMPTE_REM);
			strSql.Append(", SUM(mr.rg), ");
			strSql.Append("e.no_entvte,'', ");
			strSql.Append("COALESCE(r1.type_reg, r.type_reg), ");
			strSql.Append("COALESCE(r1.libelle, r.libelle), ");
			strSql.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '') ");
			//_SqlTotalRem
			strSql.Append("FROM modreg AS mr ");
			strSql.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
			strSql.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			strSql.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			// 'w' plus the till suffix, e.g. 'w12', picks the payment whose accounts are used for
			// the day total.
			strSql.Append("LEFT JOIN reglement AS r1 ON(lower(r1.type_reg) = 'w' || (e.caisse % 100)) ");
			strSql.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
			strSql.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			strSql.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			if (_Data.CronArgsCompta.ForceExport) { strSql.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin)); }
			else { strSql.Append("AND e.compta = false "); }
			strSql.Append("AND (l.typevente & 1) != 1 ");
			strSql.AppendFormat("AND (r.flag & {0} = {1} or r.flag & {2} = {2}) ", (int)ReglementUtils.Tout, (int)ReglementUtils.Tiers, (int)ReglementUtils.Acompte);
			// Type 2 is never split by debit number, so it yields one row per sale header and
			// payment type.
			strSql.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, COALESCE(r1.type_reg, r.type_reg), COALESCE(r1.libelle, r.libelle), ");
			strSql.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE r1.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			strSql.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE r1.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
			strSql.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", CptCompte.Liens.COMPTE_REM);
			strSql.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))) ", CptCompte.Liens.COMPTE_REM);

			// The parenthesis closes the group opened before the first SELECT, so the ordering
			// covers the combined rows. For each date, store and till, type 1 rows come before
			// type 2 rows because the text '1' sorts before '2'.
			if (!_Data.CronArgsCompta.EntVte) { strSql.Append(") ORDER BY date_vte, code_magasin, caisse, type, n_debit"); }
			else { strSql.Append(") ORDER BY date_vte, code_magasin, caisse, type"); }
			return strSql.ToString(); 
		}
		
		/// <summary>
		/// Writes one semicolon-separated line in this order: journal, date, day number as piece
		/// number, empty reference, label, account, debit;credit, store, till, column 8, payment
		/// type and payment label. The returned list holds that single line.
		/// </summary>
		protected override List<string> SQLWriteNormal(IDataReader Reader, string Journal)
		{
			List<string> LigneToAdd = new List<string>();
			StringBuilder Ligne = new StringBuilder();
			// The type is the literal '1' or '2' from the query. It selects the label suffix, the
			// error text and the amount side below.
			string TypeLigne = Reader.GetString(0);

			Ligne.Append(Journal.ToUpper()); Ligne.Append(";"); //CODEJOURNAL
			Ligne.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1)); Ligne.Append(";"); //DATECOMPTABLE
			// The piece number is the day of the month, e.g. 7 for the 7th, so all rows of one day
			// share it.
			Ligne.Append(Reader.GetDateTime(1).Day.ToString()); Ligne.Append(";");	//NUMEROPIECE
			Ligne.Append(";"); //REFERENCEPIECE

			//Libellé ecriture 
			string LibelleLigne = ""; 
			// Only type 1 rows get the long label, which includes the debit number from column 4.
			// Type 2 rows carry Int64.MaxValue in that column, and with EntVte it is 0.
			if (!_Data.CronArgsCompta.EntVte && (TypeLigne == "1" || TypeLigne == "3"))
				LibelleLigne = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), (Int64)Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), "");
			else
				LibelleLigne = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), "");
			Ligne.Append(LibelleLigne); 
			// The separator is added only when a label exists, so an empty label gives just the
			// translated "Remise".
			if (LibelleLigne != "") { Ligne.Append(", "); }
			switch(TypeLigne)
			{
				case "1": Ligne.Append(LoadPack.Translate("Remise")); break;
				case "2": Ligne.Append(LoadPack.Translate("Total remise du jour")); break;
			}
			Ligne.Append(";"); 

			// A missing or blank account stops the export with error 150995031 and names the row
			// through its label. Type 1 rows get the cash-account message and type 2 rows get the
			// payment-total message.
			if(Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
			{
				switch(TypeLigne)
				{
					case "4": 
					case "1": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte espèce du ") + LibelleLigne);
					case "2": 
					case "5": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte total règlement du ") + LibelleLigne);
					case "3": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte frais de caisse du ") + LibelleLigne);
				}
			}
			// Only the part before '|' becomes the account, trimmed and uppercased, so " 512000
			// |Banque" gives "512000".
			string[] tabCptLib = Reader.GetString(5).Split('|');
			string Compte = tabCptLib[0].Trim().ToUpper();
			string Libelle = (tabCptLib.Length > 1) ? tabCptLib[1].Trim() : "";

			Ligne.Append(Compte); Ligne.Append(";"); //GENACCOUNT
			// _Format is passed as the format provider, and TailleDecimal sets the decimals of the
			// n format.
			decimal valeur = Reader.GetDecimal(6);
			switch(TypeLigne)
			{
				// With 2 decimals, 150 gives "150.00;0" and -20 gives "0;20.00"; the separators
				// depend on _Format.
				case "1": 
					//Pour une remise => AnouveauTTC > 0 => debit = TTC, credit = 0.00
					//Pour un remboursement => AnouveauTTC < 0 => debit = 0.00, credit = -TTC 
					if (valeur < 0) { Ligne.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -1 * valeur); }
					else { Ligne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", valeur); }
					break;
				// Type 2 uses the opposite sides from type 1: 150 gives "0;150.00" and -20 gives
				// "20.00;0".
				case "2":
					//TTC = TTA = sum(total_modreg.rg)
                    if (valeur >= 0) { Ligne.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", valeur); }
					else { Ligne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", -1 * valeur); }
					break;
			}
            Ligne.Append(";"); 
			Ligne.Append(Reader.GetInt32(2));	Ligne.Append(";");
			Ligne.Append(Reader.GetInt16(3));	Ligne.Append(";");
			Ligne.Append(Reader.GetString(8));	Ligne.Append(";");
			Ligne.Append(Reader.GetString(9));	Ligne.Append(";");
			// The payment label ends the line, with no trailing separator.
			Ligne.Append(Reader.GetString(10));	

			LigneToAdd.Add(Ligne.ToString());
			// Records the sale header in the shared _Data.DicEnt under "v-" plus its id. The
			// ContainsKey test lets several rows of the same sale pass without adding the key
			// twice.
			if ( ! _Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)) ) _Data.DicEnt.Add("v-" + Reader.GetString(7), true);
			return LigneToAdd;
		}
		
		/// <summary>
		/// Writes one comma-separated line in this order: line counter, date, journal, account,
		/// empty auxiliary account, quoted label, empty quoted reference, amount with D or C, empty
		/// rate and lettering fields, currency, then columns 8 to 10. CptLine belongs to the caller
		/// and is only reset here.
		/// </summary>
		protected override List<string> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<string> LigneToAdd = new List<string>();
			StringBuilder Ligne = new StringBuilder();
			string TypeLigne = Reader.GetString(0);
			// MaxType holds the previous row's type. If a row's type sorts below it after a type 1
			// or 2 row, a new group starts: the sequence 1, 1, 2, then 1 for the next date, store
			// or till resets CptLine to 1.
			if (TypeLigne.CompareTo(MaxType) < 0) { if ((MaxType == "2" || MaxType == "1")) { CptLine = 1; } }
			MaxType = TypeLigne;
			
			//Libellé de l'ecriture 
			string LibelleLigne = "";
			// Only type 1 rows get the long label here; the other two writers also give it to type
			// 3.
			if (!_Data.CronArgsCompta.EntVte && TypeLigne == "1")
				LibelleLigne = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), (Int64)Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), "");
			else
				LibelleLigne = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), "");
   
            Ligne.Append(CptLine.ToString()); Ligne.Append(",");	//ECRITURE
			Ligne.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1)); Ligne.Append(",");	//DATECOMPTABLE
			Ligne.Append(Journal.ToUpper()); Ligne.Append(",");	//CODEJOURNAL

			// This is the same account check as in the semicolon writer, made before any amount is
			// written.
			if(Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
			{
				switch(TypeLigne)
				{
					case "4": 
					case "1": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte espèce du ") + LibelleLigne);
					case "2": 
					case "5": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte total règlement du ") + LibelleLigne);
					case "3": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte frais de caisse du ") + LibelleLigne);
				}
			}
			string[] tabCptLib = Reader.GetString(5).Split('|');
			string Compte = tabCptLib[0].Trim().ToUpper();
			string Libelle = (tabCptLib.Length > 1) ? tabCptLib[1].Trim() : "";

			Ligne.Append(Compte); Ligne.Append(",");	//COMPTECENTRALISATEUR
			Ligne.Append(","); //COMPTEAUXILIAIRE
			// Double quotes keep any commas in the label inside one field. A non-empty label is
			// followed by ". " before the translated suffix.
			Ligne.Append("\""); Ligne.Append(LibelleLigne);
			if(LibelleLigne != "") { Ligne.Append(". ");	}
			switch(TypeLigne)
			{
				case "1": Ligne.Append(LoadPack.Translate("Espèce")); break;
				case "2": Ligne.Append(LoadPack.Translate("Total espèce du jour")); break;
				case "5": Ligne.Append(LoadPack.Translate("Total dépenses du jour")); break;
				case "3": 
					Ligne.Append(LoadPack.Translate("Frais de caisse : ")); 
					Ligne.Append(Reader.GetString(8)); //Numéro de l'article
					break;
				case "4": Ligne.Append(LoadPack.Translate("Remise en banque")); break;
			}
			Ligne.Append("\"");	Ligne.Append(",");	Ligne.Append("\"\"");	Ligne.Append(",");	//LIBELLETEXT,REFINTERNE

			decimal valeur = Reader.GetDecimal(6);
			switch(TypeLigne)
			{
				// Type 1 writes a positive amount with C and a negative one as its absolute value
				// with D. With 2 decimals, 150 gives "150.00,C" and -20 gives "20.00,D".
				case "1": 
					if (valeur < 0) { Ligne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", -1 * valeur); }
					else { Ligne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", valeur); }
					break;
				// Type 2 uses the opposite letters: 150 gives "150.00,D" and -20 gives "20.00,C".
				case "2":
					//TTC = TTA = sum(total_modreg.rg)
					//Pour une remise du jour => TTC > 0 => debit = TTC, credit = 0.00
					//Pour un remboursement => TTC < 0 => debit = 0.00, credit = -TTC
                    if (valeur >= 0) { Ligne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", valeur); }
					else { Ligne.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", -1 * valeur); }
					break;
			}
			Ligne.Append(",");	//TAUXREEL,TAUXBARREM

			Ligne.Append(",");	//REFLETTRAGE
			// The currency code comes from the run arguments. It is followed by columns 8, 9 and
			// 10, each ending with a comma, including the last.
			Ligne.Append(_Data.CronArgsCompta.Monnaies);	Ligne.Append(",");
			Ligne.Append(Reader.GetString(8));				Ligne.Append(",");
			Ligne.Append(Reader.GetString(9));				Ligne.Append(",");
			Ligne.Append(Reader.GetString(10));				Ligne.Append(",");
			LigneToAdd.Add(Ligne.ToString());

			if ( ! _Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)) ) _Data.DicEnt.Add("v-" + Reader.GetString(7), true);
			return LigneToAdd;
		}

		/// <summary>
		/// Writes one fixed-width line: "M", the account padded to 8, the first 2 letters of the
		/// journal, "000", the date as ddMMyy, blanks, a signed 13-digit amount in cents after C or
		/// D, blank fields, "EUR", the first 3 letters of the journal, a 30-character label and
		/// trailing blanks.
		/// </summary>
		protected override List<string> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<string> LigneToAdd = new List<string>();
			StringBuilder Ligne = new StringBuilder();
			string TypeLigne = Reader.GetString(0);
			// CptLine restarts at 1 when the type sorts below the previous one, or when a type 3,
			// 4 or 5 row follows a type 1 or 2 row.
			if (TypeLigne.CompareTo(MaxType) < 0 || ((TypeLigne == "3" || TypeLigne == "4" || TypeLigne == "5") && (MaxType == "2" || MaxType == "1"))) { CptLine = 1; }
			MaxType = TypeLigne;
			
			//Libellé de l'ecriture 
			string LibelleLigne = "";
			if (!_Data.CronArgsCompta.EntVte && (TypeLigne == "1" || TypeLigne == "3"))
				LibelleLigne = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), (Int64)Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), "");
			else
				LibelleLigne = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), "");


			// Here only types 1 and 2 throw error 150995031 for a missing or blank account.
			if(Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
			{
				switch(TypeLigne)
				{
					case "1": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte espèce du ") + LibelleLigne);
					case "2": throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte total règlement du ") + LibelleLigne);
				}
			}
			string[] tabCptLib = Reader.GetString(5).Split('|');
			string Compte = tabCptLib[0].Trim().ToUpper();
			string Libelle = (tabCptLib.Length > 1) ? tabCptLib[1].Trim() : "";
			// The suffix is added before the label is cut to 30 characters further down, so a long
			// label can push the suffix out.
			if(LibelleLigne != "") { LibelleLigne += ". ";	}
			switch(TypeLigne)
			{
				case "1": LibelleLigne += LoadPack.Translate("Remise"); break;
				case "2": LibelleLigne += LoadPack.Translate("Total remise du jour"); break;
			}

            Ligne.Append("M");
            // PadRight never truncates, so an account longer than 8 characters widens the line and
            // shifts every later field.
            Ligne.Append($"{Compte.PadRight(8)}");
			Ligne.Append(Journal.ToUpper().Substring(0, 2));
			Ligne.Append("000");
			// Two-digit day, month and year: day 5 of month 3 gives "0503", followed by the year
			// modulo 100.
			Ligne.AppendFormat("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100);
			Ligne.Append(" ");
			Ligne.Append("".PadLeft(20));//Contrepartie

			decimal valeur = Reader.GetDecimal(6);
			switch(TypeLigne)
			{
				case "1":
                    // Type 1 is marked C and type 2 is marked D, and the sign stays in the number.
                    // The amount is written in cents over 13 characters: 12.34 gives
                    // "C0000000001234", -12.34 gives "C-000000001234" (a minus and 12 digits), and
                    // zero gives 13 zeros.
                    Ligne.AppendFormat(_Format,"C{0:0000000000000;-000000000000;0000000000000}",valeur*100);
                    break;
				case "2":
					//TTC = TTA = sum(total_modreg.rg)
                    Ligne.AppendFormat(_Format, "D{0:0000000000000;-000000000000;0000000000000}", valeur * 100); break;
			}
			Ligne.Append("".PadLeft(8));//Date échéance
			Ligne.Append("".PadLeft(6));//N pointage
			Ligne.Append("".PadLeft(2));//N axe
			Ligne.Append("".PadLeft(3));//Unite
			Ligne.Append("".PadLeft(5));//Taux devise
			Ligne.Append("".PadLeft(10));//Qte
			Ligne.Append("".PadLeft(10));//Prix unitaire
			Ligne.Append("".PadLeft(8)); //Date échéance session
			Ligne.Append("EUR");                             //Devise saisie
			// The nature code takes the journal's first three characters, so a journal shorter
			// than 3 characters makes Substring throw.
			Ligne.Append(Journal.ToUpper().Substring(0, 3)); //Code Nature session
			Ligne.Append(" ");//Statut session
			Ligne.Append(" ");//Code Affaire session
			Ligne.Append(" ");//Code piece session
			// The label is padded and then cut to exactly 30 characters, so the fields after it
			// keep their positions.
			Ligne.Append(LibelleLigne.PadRight(30).Substring(0, 30));//Libelle session
			Ligne.Append("".PadLeft(2));//Nature tva
			Ligne.Append("".PadLeft(10));//Num tva
			Ligne.Append("".PadLeft(10));//Montant tva
			Ligne.Append("".PadLeft(13));//Contrepartie tva
			Ligne.Append("".PadLeft(12));//Montant ressource non comptabilisé
			Ligne.Append("".PadLeft(10));//Montant tva ressource
			Ligne.Append("".PadLeft(10));//Base de calcul tva
			Ligne.Append("".PadLeft(4));//Blocage tva
			Ligne.Append("".PadLeft(14));//Montant solde tva
			LigneToAdd.Add(Ligne.ToString());

			// This records the sale header in _Data.DicEnt, just as the other writers do.
			if ( ! _Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)) ) _Data.DicEnt.Add("v-" + Reader.GetString(7), true);
			return LigneToAdd;
		}
	}
}
