/*
 * Builds invoices from validated, non-cancelled stock movements (mvtmagasin) in a closed period,
 * either for members or between companies or stores. AutoCreateFactTra composes a query whose
 * filters depend on Membre, Mode and the two AutoFact flags. It then files each returned movement
 * under an (invoiced party, issuing party) key, in an invoice map or a credit map chosen from its
 * soustype. CreateFacture turns each map entry into one saved invoice, invoice map first, then
 * credit map. RetourSQlMvtBon only builds a related SQL string of movement numbers and does not
 * run it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : RepMetier.CMetier
    {
        /// <summary>
        /// Crée les factures de transaction pour une période donnée.
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="Debut"></param>
        /// <param name="Fin"></param>
        /// <param name="Mode">Type de facturation (par société ou par magasin)</param>
        /// <param name="PaymentDelay">Nombre de jours avant la date d'exigibilité</param>
        /// <param name="Membre">Fait apparaître le membre sur la facture si True</param>
        /// <param name="AutoFactVteInt">Fait apparaître les tx de vente interne sur la facture si True</param>
        /// <param name="AutoFactTraNoCoef">Fait appparaître les tx de sociétés non coefficient sur la facture si True. </param>
        /// <returns></returns>
        public static List<string> AutoCreateFactTra(
            RepGestionBase.ContexteMetier Contexte,
            DateTime Debut,
            DateTime Fin,
            ModeFacturationTra Mode,
            int PaymentDelay,
            bool Membre,
            bool AutoFactVteInt = false,
            bool AutoFactTraNoCoef = false)
        {
            if (Contexte.IsolatedMode || Contexte.ModeEcoleCaisse)
            {
                return new List<string>();
            }

            // Without this return, the last else branch below (the internal-sale filter) would run
            // even though every switch is off.
            if (!Membre && !AutoFactTraNoCoef && !AutoFactVteInt)
                return new List<string>();

            DateTime traitmentStart = DateTime.Now;

            // A period ending after now is still open and is left unbilled.
            if (Fin > traitmentStart)
                return new List<string>();

            // Keys are (Item1, Item2). Item1 goes to SetFactureNoSociete, SetFactureNoMagasin or
            // SetFactureNoMembre in CreateFacture, and Item2 goes to the matching E setter.
            // Movements classed as credits go to traForEntityAvoir, so one pair can yield two
            // invoices.
            Dictionary<Tuple<Int64, Int64>, List<Int64>> traForEntityFacture = new Dictionary<Tuple<Int64, Int64>, List<Int64>>();
            Dictionary<Tuple<Int64, Int64>, List<Int64>> traForEntityAvoir = new Dictionary<Tuple<Int64, Int64>, List<Int64>>();
            StringBuilder select = new StringBuilder();

            // Column 0 is the invoiced party and column 1 the issuer. In company mode these are
            // the companies of m.no_magasinlien and of m.no_magasin, via the two magasin joins. In
            // store mode they are the two store numbers directly. In member mode column 0 is the
            // member from mvtent.
            if (!Membre)
            {
                if (Mode == ModeFacturationTra.Societe)
                {
                    select.AppendFormat("SELECT mag.no_societe, mage.no_societe ",
                                        (int)MetierMvt.TypeUniversalMvt.EmissionRet);
                }
                else
                {
                    select.AppendFormat("SELECT m.no_magasinlien, m.no_magasin ",
                                        (int)MetierMvt.TypeUniversalMvt.EmissionRet);
                }
            }
            else
            {
                if (Mode == ModeFacturationTra.Societe)
                {
                    select.Append("SELECT me.no_membre, mag.no_societe");
                }
                else
                {
                    select.Append("SELECT me.no_membre, m.no_magasin");
                }
            }

            // Columns 2 to 4 are the movement number, soustype and typeent, read by index in the
            // row callback, so this order must stay in step with it.
            select.Append(", m.no_mvtmagasin, m.soustype, m.typeent  ");

            select.Append(@"FROM mvtmagasin AS m ");
            if (Membre)
            {
                select.Append(@"LEFT JOIN mvtent AS me ON (m.no_mvtent = me.no_mvtent) ");
                if (Mode == ModeFacturationTra.Societe)
                    select.Append("LEFT JOIN magasin AS mag ON (m.no_magasin = mag.no_magasin) ");
            }
            else
            {
                if (Mode == ModeFacturationTra.Societe)
                {
                    select.Append("LEFT JOIN magasin AS mag ON (m.no_magasinlien = mag.no_magasin) ");
                    select.Append("LEFT JOIN magasin AS mage ON (m.no_magasin = mage.no_magasin) ");
                }
            }
            select.Append(" LEFT JOIN mvtmagasinfacture AS mmf ON(mmf.no_mvtmagasin = m.no_mvtmagasin) LEFT JOIN facture AS f ON(mmf.no_facture = f.no_facture) ");

            // Only movements dated in [Debut, Fin], with maj equal to Valid and not cancelled, are
            // read.
            select.AppendFormat(@"WHERE datevaleur >= '{0}' AND datevaleur <= '{1}' AND maj = {2} AND annulation = false ",
                                            RepCommon.StringSQL.FormatSQLDate(Debut), RepCommon.StringSQL.FormatSQLDate(Fin),
                                            (int)MetierMvt.TypeMajMvtMagasin.Valid);

            if (Membre)
            {
                // The first count subquery drops movements already linked to an invoice that is
                // not cancelled and has no no_last_facture. The soustype test keeps a row whose
                // soustype low byte is 0xFF only when the correlated count over mvtmagasinlien
                // equals exactly 1.
                select.AppendFormat("AND typeent = {0} ", (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Maj);

                select.Append("AND (SELECT COUNT(*) FROM facture LEFT JOIN mvtmagasinfacture USING(no_facture) WHERE facture.t_annulation = false  and facture.no_last_facture is null AND mvtmagasinfacture.no_mvtmagasin = m.no_mvtmagasin) = 0 " +
                    //on met quand meme les avoirs uniquement s'il y a plus d'une ligne 
                    "AND ((soustype & x'FF'::integer) <> x'FF'::integer OR ((soustype & x'FF'::integer) = x'FF'::integer AND (SELECT count(*) FROM mvtmagasinlien AS maglien LEFT JOIN mvtmagasin AS m1  ON (m1.no_mvtmagasin = maglien.no_mvtmagasinvers and m1.annulation) LEFT JOIN mvtmagasinfacture ON (mvtmagasinfacture.no_mvtmagasin = m1.no_mvtmagasin) LEFT JOIN facture ON(facture.no_facture = mvtmagasinfacture.no_facture) WHERE m.no_mvtmagasin = maglien.no_mvtmagasinref and facture.t_annulation = false) = 1))");
            }
            else
            {
                // All three non-member branches share the already-invoiced test and the 0xFF test.
                // Each keeps Sortie movements whose soustype is not Respo, plus every
                // AvoirRetourMaj movement. They differ on bit 0x1000 of soustype: it is not tested
                // when both flags are set, must be clear with AutoFactTraNoCoef alone, and must be
                // set otherwise. The 0xFF test in this first branch also requires t_no_new_facture
                // to be null.
                if (AutoFactVteInt && AutoFactTraNoCoef)
                {
                    //avec tx vente interne et tx non coef (all)

                    select.AppendFormat(" AND (SELECT COUNT(*) FROM facture LEFT JOIN mvtmagasinfacture USING(no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null AND mvtmagasinfacture.no_mvtmagasin = m.no_mvtmagasin) = 0 " +
                        "AND ((m.typeent = {0} and m.soustype <> {1}) or (m.soustype = {2})) " +
                    //pas le  magasin p/r
                    "AND ((m.typeent = {0} and m.soustype <> {1}) or (m.soustype = {2})) " +
                    //on met quand meme les avoirs uniquement s'il y a plus d'une ligne 
                    "AND ((soustype & x'FF'::integer) <> x'FF'::integer OR ((soustype & x'FF'::integer) = x'FF'::integer AND (SELECT count(*) FROM mvtmagasinlien AS maglien LEFT JOIN mvtmagasin AS m1 ON (m1.no_mvtmagasin = maglien.no_mvtmagasinref and m1.annulation) LEFT JOIN mvtmagasinfacture ON (mvtmagasinfacture.no_mvtmagasin = m1.no_mvtmagasin) LEFT JOIN facture ON(facture.no_facture = mvtmagasinfacture.no_facture) WHERE m.no_mvtmagasin = maglien.no_mvtmagasinvers and facture.t_annulation = false and facture.t_no_new_facture is null) = 1))",
                        (int)fr.obrora.divers.EFlagTypeEntreeMvt.Sortie, (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Respo, (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.AvoirRetourMaj);

                }
                else if (AutoFactTraNoCoef)
                {
                    //avec tx non coef (emet ou recept) (no_coef)

                    select.AppendFormat(" AND (SELECT COUNT(*) FROM facture LEFT JOIN mvtmagasinfacture USING(no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null AND mvtmagasinfacture.no_mvtmagasin = m.no_mvtmagasin) = 0 " +
                        "AND ((m.typeent = {0} and m.soustype <> {1} and (soustype & x'1000'::integer) <> x'1000'::integer) or (m.soustype = {2})) " +
                        //pas le  magasin p/r
                    "AND ((m.typeent = {0} and m.soustype <> {1}) or (m.soustype = {2})) " +
                    //on met quand meme les avoirs uniquement s'il y a plus d'une ligne 
                    "AND ((soustype & x'FF'::integer) <> x'FF'::integer OR ((soustype & x'FF'::integer) = x'FF'::integer AND (SELECT count(*) FROM mvtmagasinlien AS maglien LEFT JOIN mvtmagasin AS m1 ON (m1.no_mvtmagasin = maglien.no_mvtmagasinref and m1.annulation) LEFT JOIN mvtmagasinfacture ON (mvtmagasinfacture.no_mvtmagasin = m1.no_mvtmagasin) LEFT JOIN facture ON(facture.no_facture = mvtmagasinfacture.no_facture) WHERE m.no_mvtmagasin = maglien.no_mvtmagasinvers and facture.t_annulation = false) = 1))",
                        (int)fr.obrora.divers.EFlagTypeEntreeMvt.Sortie, (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Respo, (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.AvoirRetourMaj);

                }
                else
                {
                    //avec tx vente interne(all)

                    select.AppendFormat(" AND (SELECT COUNT(*) FROM facture LEFT JOIN mvtmagasinfacture USING(no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null AND mvtmagasinfacture.no_mvtmagasin = m.no_mvtmagasin) = 0 " +
                        "AND ((m.typeent = {0} and m.soustype <> {1} and (soustype & x'1000'::integer) = x'1000'::integer) or (m.soustype = {2})) " +
                        //pas le  magasin p/r
                    "AND ((m.typeent = {0} and m.soustype <> {1}) or (m.soustype = {2})) " +
                    //on met quand meme les avoirs uniquement s'il y a plus d'une ligne 
                    "AND ((soustype & x'FF'::integer) <> x'FF'::integer OR ((soustype & x'FF'::integer) = x'FF'::integer AND (SELECT count(*) FROM mvtmagasinlien AS maglien LEFT JOIN mvtmagasin AS m1 ON (m1.no_mvtmagasin = maglien.no_mvtmagasinref and m1.annulation) LEFT JOIN mvtmagasinfacture ON (mvtmagasinfacture.no_mvtmagasin = m1.no_mvtmagasin) LEFT JOIN facture ON(facture.no_facture = mvtmagasinfacture.no_facture) WHERE m.no_mvtmagasin = maglien.no_mvtmagasinvers and facture.t_annulation = false) = 1))",
                        (int)fr.obrora.divers.EFlagTypeEntreeMvt.Sortie, (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Respo, (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.AvoirRetourMaj);

                }
            }

            // The callback reads the current row's columns by index. Rows are only sorted into
            // maps here, and invoices are created after the query.
            Contexte.SQLReader(select.ToString(), SqlDataResult =>
            {
                Int64 emetteur = SqlDataResult.DataReader.GetInt64(0);
                Int64 recepteur = SqlDataResult.DataReader.GetInt64(1);

                // Outside member mode a movement whose two parties are equal is skipped. For
                // example, in company mode a transfer between two stores of company 7 gives (7, 7)
                // and is not invoiced. In member mode every row is kept.
                if (emetteur != recepteur || Membre)
                {
                    Tuple<Int64, Int64> key = new Tuple<Int64, Int64>(emetteur, recepteur);
                    // filtre holds soustype, which alone decides between the credit map and the
                    // invoice map.
                    int filtre = SqlDataResult.DataReader.GetInt32(3);
                    int flag_entmvt = SqlDataResult.DataReader.GetInt32(4);

                    // A movement goes to the credit map when the soustype low byte is 0xFF, or
                    // soustype equals AvoirRetourMaj, Respo, or both OR-ed together. Any other
                    // value goes to the invoice map. Example: soustype 0x10FF has low byte 0xFF
                    // and is filed as a credit.
                    if ((filtre & 0x000000FF) == 0xFF || filtre == (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.AvoirRetourMaj
                        || filtre == (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Respo
                        || filtre == ((int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.AvoirRetourMaj | (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Respo))
                    {
                        // Accumulate-or-create pattern: Tuple value equality collects every
                        // movement of one pair into one list.
                        if (traForEntityAvoir.ContainsKey(key))
                        {
                            traForEntityAvoir[key].Add(SqlDataResult.DataReader.GetInt64(2));
                        }
                        else
                        {
                            List<Int64> mvts = new List<Int64>();
                            mvts.Add(SqlDataResult.DataReader.GetInt64(2));
                            traForEntityAvoir.Add(key, mvts);
                        }
                    }
                    else
                    {
                        if (traForEntityFacture.ContainsKey(key))
                        {
                            traForEntityFacture[key].Add(SqlDataResult.DataReader.GetInt64(2));
                        }
                        else
                        {
                            List<Int64> mvts = new List<Int64>();
                            mvts.Add(SqlDataResult.DataReader.GetInt64(2));
                            traForEntityFacture.Add(key, mvts);
                        }
                    }
                }
            });

            List<string> result = new List<string>();

            // Invoice numbers come before credit numbers. Each call saves its own invoices, so an
            // exception in the second call leaves those of the first already saved.
            result.AddRange(CreateFacture(Contexte, Membre, Mode, traitmentStart, PaymentDelay, traForEntityFacture));
            result.AddRange(CreateFacture(Contexte, Membre, Mode, traitmentStart, PaymentDelay, traForEntityAvoir));

            return result;
        }

        /// <summary>
        /// Creates one MetierFacture per map entry. The recipient comes from Item1 (the member in
        /// member mode, otherwise a company or store by Mode) and the issuer from Item2 by Mode.
        /// Each movement is added with AddMvtMagasin. The invoice is saved and its number returned
        /// only when at least one AddMvtMagasin call returned non-null.
        /// </summary>
        private static List<string> CreateFacture(RepGestionBase.ContexteMetier Contexte, bool Membre, ModeFacturationTra Mode, DateTime traitmentStart, int PaymentDelay, Dictionary<Tuple<Int64, Int64>, List<Int64>> traForEntity)
        {
            List<string> result = new List<string>();

            foreach (var factTra in traForEntity)
            {
                MetierFacture metierFact = new MetierFacture();

                if (!Membre)
                {
                    if (Mode == ModeFacturationTra.Societe)
                        metierFact.SetFactureNoSociete(Contexte, factTra.Key.Item1);
                    else
                        metierFact.SetFactureNoMagasin(Contexte, factTra.Key.Item1);
                }
                else
                {
                    metierFact.SetFactureNoMembre(Contexte, factTra.Key.Item1);
                }

                if (Mode == ModeFacturationTra.Societe)
                    metierFact.SetFactureNoSocieteE(factTra.Key.Item2);
                else
                    metierFact.SetFactureNoMagasinE(factTra.Key.Item2);

                bool isInvoiced = false;

                foreach (var mvt in factTra.Value)
                {
                    if (metierFact.AddMvtMagasin(Contexte, mvt) != null)
                        isInvoiced = true;
                }

                if (isInvoiced)
                {
                    // The due date counts from midnight of the run day. A run at 16:30 with
                    // PaymentDelay 30 is due at 00:00 thirty days later.
                    metierFact.SetFactureDateExigibilite(traitmentStart.Date.AddDays(PaymentDelay));

                    // The note text comes from the user parameter FactTraMembreNote for member
                    // invoices and from FactTraNote otherwise.
                    if (Membre)
                        metierFact.SetFactureNote(Contexte.UserParams.GetString("FactTraMembreNote"));
                    else
                        metierFact.SetFactureNote(Contexte.UserParams.GetString("FactTraNote"));

                    metierFact.Sauvegarde(Contexte, true);
                    result.Add(metierFact.GetFactureNumero());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns, without running it, a SELECT of no_mvtmagasin for validated, non-cancelled
        /// movements dated in [Debut, Fin]. Its typeent and soustype filters are chosen by the same
        /// three switches as AutoCreateFactTra.
        /// </summary>
        public static string RetourSQlMvtBon(DateTime Debut, DateTime Fin, bool Membre, bool AutoFactVteInt, bool AutoFactTraNoCoef)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT no_mvtmagasin ");
            sb.Append("FROM mvtmagasin ");
            sb.AppendFormat("WHERE maj = {0} AND annulation = false ", (int)MetierMvt.TypeMajMvtMagasin.Valid);
            sb.AppendFormat("AND datevaleur >= '{0}' AND datevaleur <= '{1}' ",
                RepCommon.StringSQL.FormatSQLDate(Debut), RepCommon.StringSQL.FormatSQLDate(Fin));

            if (Membre)
            {
                // Member mode keeps movements of typeent Maj whose soustype has bit 0x2000 clear.
                // A row whose soustype low byte is 0xFF also needs maglien.no_mvtmagasinref to be
                // among movements linked to an invoice that is not cancelled and has no
                // no_last_facture.
                sb.AppendFormat("AND typeent = {0} AND (soustype & x'2000') <> x'2000' ",
                    (int)fr.obrora.divers.EFlagSoustTypeEntreeMvt.Maj);
                //on met quand meme les avoirs uniquement s'il y a plus d'une ligne
                sb.Append("AND ((soustype & x'FF') <> x'FF' OR ((soustype & x'FF') = x'FF' AND maglien.no_mvtmagasinref IS NOT NULL " +
                    "AND maglien.no_mvtmagasinref IN (SELECT no_mvtmagasin FROM facture LEFT JOIN mvtmagasinfacture ON (facture.no_facture = mvtmagasinfacture.no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null)))");
            }
            else
            {
                // cond is used only in the else branch, which always fills it.
                string cond = "";

                // With both flags set, the 0x1000 bit is not tested, and bit 0x2000 must be clear
                // as in member mode.
                if (AutoFactVteInt && AutoFactTraNoCoef)
                {
                    //avec tx vente interne et tx non coef (all)
                    sb.AppendFormat("AND typeent = {0} AND (soustype & x'2000') <> x'2000' ",
                        (int)fr.obrora.divers.EFlagTypeEntreeMvt.Sortie);
                    //on met quand meme les avoirs uniquement s'il y a plus d'une ligne
                    sb.Append("AND ((soustype & x'FF') <> x'FF' OR ((soustype & x'FF') = x'FF' AND maglien.no_mvtmagasinref IS NOT NULL " +
                        "AND maglien.no_mvtmagasinref IN (SELECT no_mvtmagasin FROM facture LEFT JOIN mvtmagasinfacture ON (facture.no_facture = mvtmagasinfacture.no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null)))");
                }
                else
                {
                    // AutoFactTraNoCoef alone keeps movements with bit 0x1000 of soustype clear;
                    // otherwise they must have it set. In both cases a 0xFF movement tied to an
                    // invoiced reference movement passes whatever that bit is.
                    if (AutoFactTraNoCoef)
                        cond = string.Format("((soustype & x'1000') <> x'1000' OR ((soustype & x'FF') = x'FF' AND maglien.no_mvtmagasinref IS NOT NULL " +
                                "AND maglien.no_mvtmagasinref IN (SELECT no_mvtmagasin FROM facture LEFT JOIN mvtmagasinfacture ON (facture.no_facture = mvtmagasinfacture.no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null))) ");
                    else
                        cond = string.Format("((soustype & x'1000') = x'1000' OR ((soustype & x'FF') = x'FF' AND maglien.no_mvtmagasinref IS NOT NULL " +
                                "AND maglien.no_mvtmagasinref IN (SELECT no_mvtmagasin FROM facture LEFT JOIN mvtmagasinfacture ON (facture.no_facture = mvtmagasinfacture.no_facture) WHERE facture.t_annulation = false and facture.no_last_facture is null))) ");

                    //avec tx non coef (emet ou recept) (no_coef)
                    sb.AppendFormat(" AND typeent = {0} AND {1} ",
                        (int)fr.obrora.divers.EFlagTypeEntreeMvt.Sortie,
                        //on met quand meme les avoirs uniquement s'il y a plus d'une ligne
                        cond);
                }
            }

            // The string holds the maj, annulation and date filters followed by the typeent filter
            // of the branch taken.
            return sb.ToString();
        }
    }
}
