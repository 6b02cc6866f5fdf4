/*
 * Creates debit invoices for card sales in a closed period that have not yet been billed this way.
 * One SQL query returns the qualifying sale lines with a grouping key. Lines whose client family
 * has a positive flag go into the family dictionary and the rest into the member dictionary, each
 * keyed also by issuing store or company. Each dictionary entry then becomes one MetierFacture
 * that is filled with AddLigVte and saved only if at least one line was accepted. Family invoices
 * are built and listed before member invoices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : RepMetier.CMetier
    {
        /// <summary>
        /// Returns the numbers of the saved invoices. It returns an empty list in an isolated or
        /// ModeEcoleCaisse context, or when Fin lies after the current time, so a period that is
        /// still running is not billed.
        /// </summary>
        public static List<string> AutoCreateFactDebits(
            RepGestionBase.ContexteMetier Contexte,
            DateTime Debut,
            DateTime Fin,
            bool OnlyCredit,
            ModeFacturationMembre Mode,
            int PaymentDelay)
        {
            if (Contexte.IsolatedMode || Contexte.ModeEcoleCaisse)
            {
                return new List<string>();
            }

            // Taken once, so the open-period check and the member due dates below use the same
            // instant.
            DateTime traitmentStart = DateTime.Now;

            if (Fin > traitmentStart)
                return new List<string>();

            // Both maps are keyed by a Tuple of (family or member number, store or company
            // number). Tuple compares by value, so rows with the same pair share one list and
            // yield one invoice.
            Dictionary<Tuple<Int64, Int64>, List<Int64>> debitsForFamille = new Dictionary<Tuple<Int64, Int64>, List<Int64>>();
            Dictionary<Tuple<Int64, Int64>, List<Int64>> debitsForMembre = new Dictionary<Tuple<Int64, Int64>, List<Int64>>();

            StringBuilder sb = new StringBuilder();
            // The column order is read by index in the handler: 0 sale line, 1 member, 2 client
            // family, 3 the boolean family test, 4 the grouping number.
            sb.Append("SELECT l.no_ligvte, me.no_membre, me.no_familleclient, f.flag > 0, ");

            if (Mode == ModeFacturationMembre.Magasin)
                sb.Append("e.no_magasin ");
            else
                sb.Append("mag.no_societe ");

            sb.Append(@"FROM entvte AS e LEFT JOIN ligvte AS l ON (l.no_entvte = e.no_entvte) LEFT JOIN carte AS c ON (l.no_carte = c.no_carte) 
                        LEFT JOIN detvte AS d ON (l.no_ligvte = d.no_ligvte)");

            // Company mode needs the magasin join because column 4 and the GROUP BY read
            // mag.no_societe.
            if (Mode == ModeFacturationMembre.Societe)
                sb.Append("LEFT JOIN magasin AS mag ON (e.no_magasin = mag.no_magasin) ");
            sb.Append("LEFT JOIN membre AS me ON (c.no_membre = me.no_membre) LEFT JOIN familleclient AS f ON (me.no_familleclient = f.no_familleclient) ");

            // The modreg and reglement joins serve only the OnlyCredit filter on r.flag. That
            // condition is appended under the same test so the alias r exists whenever it is used.
            if (OnlyCredit)
                sb.Append("LEFT JOIN modreg AS m ON (l.no_ligvte = m.no_ligvte) LEFT JOIN reglement AS r ON (m.no_reglement = r.no_reglement)");

            //sélection de txs non facturés  (Pas certains de vouloir qu'on facture que les annulations ou extournes _sans retour_)
            //la condition "(not l.annulation and l.no_ligvteann is null)" a pour effet de sélecionner que les tx NON ANNULES et SANS EXTOURNE
            //et les tx EXTOURNES SANS RETOUR (ce qui est aussi possible)

            sb.AppendFormat(@" WHERE (not l.annulation and l.no_ligvteann is null) and e.date_vte >= '{0}' AND e.date_vte <= '{1}' AND c.no_carte IS NOT NULL AND l.flag & {2} != {2} ",
                            RepCommon.StringSQL.FormatSQLDate(Debut), RepCommon.StringSQL.FormatSQLDate(Fin),
                            (int)fr.obrora.piece.EFlagLigVente.FacturationDebit);

            if (OnlyCredit)
                sb.AppendFormat("AND r.flag & {0} = {0} ", (int)fr.obrora.reglement.EFlagReglement.AccueilCollectif);

            // The one-to-many joins on detvte and modreg can repeat a sale line. Grouping on its
            // number returns it once, so AddLigVte receives each line only once per run.
            sb.Append("GROUP BY l.no_ligvte, me.no_membre, me.no_familleclient, f.flag > 0");

            if (Mode == ModeFacturationMembre.Magasin)
                sb.Append(", e.no_magasin ");
            else
                sb.Append(", mag.no_societe ");

            RepGestionSQL.SQLDirectReader sqlReader = new RepGestionSQL.SQLDirectReader(Contexte.Pool, sb.ToString());

            // The handler fills the two dictionaries captured here. It is attached before Execute
            // so the rows of the query reach them.
            sqlReader.DatasTraitment += (RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    bool isEntity = SqlDataResult.DataReader.GetBoolean(3);
                    Int64 noLigne = SqlDataResult.DataReader.GetInt64(0);

                    Int64 noRegroupement = SqlDataResult.DataReader.GetInt64(4);

                    // Example: a row with column 3 true, family 12 and store 4 is filed under key
                    // (12, 4) in debitsForFamille. With column 3 false it goes under (member, 4)
                    // in debitsForMembre.
                    if (isEntity)
                    {
                        Tuple<Int64, Int64> key = new Tuple<Int64, Int64>(SqlDataResult.DataReader.GetInt64(2), noRegroupement);
                        if (debitsForFamille.ContainsKey(key))
                        {
                            debitsForFamille[key].Add(noLigne);
                        }
                        else
                        {
                            List<Int64> lignes = new List<Int64>();
                            lignes.Add(noLigne);
                            debitsForFamille.Add(key, lignes);
                        }
                    }
                    else
                    {
                        Tuple<Int64, Int64> key = new Tuple<Int64, Int64>(SqlDataResult.DataReader.GetInt64(1), noRegroupement);
                        if (debitsForMembre.ContainsKey(key))
                        {
                            debitsForMembre[key].Add(noLigne);
                        }
                        else
                        {
                            List<Int64> lignes = new List<Int64>();
                            lignes.Add(noLigne);
                            debitsForMembre.Add(key, lignes);
                        }
                    }
                }
            };

            sqlReader.Execute(Contexte.ProgressTraitment);

            List<string> result = new List<string>();

            //en premier les tx de facturation pour les famillles clientes.
            foreach (var factDeb in debitsForFamille)
            {
                // Set when AddLigVte returns a non-null value for at least one line. Otherwise the
                // invoice object is dropped without being saved.
                bool islateinvoiced = false;

                MetierFacture metierFact = new MetierFacture();
                metierFact.SetFactureNoFamilleClient(Contexte, factDeb.Key.Item1);

                if (Mode == ModeFacturationMembre.Magasin)
                    metierFact.SetFactureNoMagasinE(factDeb.Key.Item2);
                else
                    metierFact.SetFactureNoSocieteE(factDeb.Key.Item2);

                foreach (var ligne in factDeb.Value)
                {
                    if (metierFact.AddLigVte(Contexte, ligne) != null)
                        islateinvoiced = true;
                }
                if (islateinvoiced)
                {
                    // Family invoices fall due PaymentDelay days after Fin, for example Fin plus
                    // 30 days with PaymentDelay 30.
                    metierFact.SetFactureDateExigibilite(Fin.AddDays(PaymentDelay));

                    metierFact.SetFactureNote(Contexte.UserParams.GetString("FactDebitNote"));
                    metierFact.Sauvegarde(Contexte, true);
                    result.Add(metierFact.GetFactureNumero());
                }
            }

            //ensuite les tx de facturation pour les membres.
            foreach (var factDeb in debitsForMembre)
            {
                bool isInvoiced = false;

                MetierFacture metierFact = new MetierFacture();
                metierFact.SetFactureNoMembre(Contexte, factDeb.Key.Item1);

                if (Mode == ModeFacturationMembre.Magasin)
                    metierFact.SetFactureNoMagasinE(factDeb.Key.Item2);
                else
                    metierFact.SetFactureNoSocieteE(factDeb.Key.Item2);

                foreach (var ligne in factDeb.Value)
                {
                    if (metierFact.AddLigVte(Contexte, ligne) != null)
                        isInvoiced = true;
                }
                if (isInvoiced)
                {
                    // Member due dates count from the run start with its time of day kept. A run
                    // started at 14:05 with PaymentDelay 15 is due 15 days later at 14:05.
                    metierFact.SetFactureDateExigibilite(traitmentStart.AddDays(PaymentDelay));

                    metierFact.SetFactureNote(Contexte.UserParams.GetString("FactDebitNote"));
                    metierFact.Sauvegarde(Contexte, true);
                    result.Add(metierFact.GetFactureNumero());
                }
            }

            // Family invoice numbers come first, then member ones, each in dictionary enumeration
            // order.
            return result;
        }
    }
}
