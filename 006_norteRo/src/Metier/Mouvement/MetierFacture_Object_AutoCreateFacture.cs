/*
 * Creates and saves invoices from inputs the caller has already grouped, and computes billing
 * period bounds. GenerateFacturesMembre takes sale line numbers per (member, issuer) key.
 * GenerateFacturesTra takes one argument object per invoice with movement numbers as strings. Both
 * save an invoice only when at least one added item was accepted and return the saved numbers.
 * GetDatesWithIntervaleFacturation turns an interval kind and an end moment into a start at
 * midnight and an end one second before a midnight.
 */
using System;
using System.Collections.Generic;
using TemplateObjet.API;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : RepMetier.CMetier
    {
        /// <summary>
        /// Crée les factures membres.
        /// 
        /// Tras correspond à un couple (membre/magasin) pour chaque magasin emetteur par membre.
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="PaymentDelay"></param>
        /// <param name="Tras"></param>
        /// <param name="Mode">Type de facturation (par société ou par magasin)</param>
        /// <returns></returns>
        public static List<string> GenerateFacturesMembre(RepGestionBase.ContexteMetier Contexte, int PaymentDelay, Dictionary<Tuple<Int64, Int64>, List<Int64>> Tras, ModeFacturationTra Mode)
        {
            List<string> result = new List<string>();

            // Key.Item1 is the member, and Key.Item2 is the issuing store in Magasin mode or the
            // company otherwise. Each list holds sale line numbers passed to AddLigVte.
            foreach (var traForMembre in Tras)
            {
                MetierFacture metierFacture = new MetierFacture();

                metierFacture.SetFactureNoMembre(Contexte, traForMembre.Key.Item1);
                if (Mode == ModeFacturationTra.Magasin)
                    metierFacture.SetFactureNoMagasinE(traForMembre.Key.Item2);
                else
                    metierFacture.SetFactureNoSocieteE(traForMembre.Key.Item2);

                bool isInvoiced = false;

                foreach (var tra in traForMembre.Value)
                {
                    if (metierFacture.AddLigVte(Contexte, tra) != null)
                        isInvoiced = true;
                }
                if (isInvoiced)
                {
                    // The due date counts from the current time, not midnight, and no note is set.
                    // GenerateFacturesTra below truncates its due date to the date.
                    metierFacture.SetFactureDateExigibilite(DateTime.Now.AddDays(PaymentDelay));

                    metierFacture.Sauvegarde(Contexte, true);
                    result.Add(metierFacture.GetFactureNumero());
                }
            }

            return result;
        }

        /// <summary>
        /// Crée les factures société ou magasin sur des vente de biens et des transferts.
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="PaymentDelay"></param>
        /// <param name="Tras"></param>
        /// <param name="Mode">Type de facturation (par société ou par magasin)</param>
        /// <returns></returns>
        public static List<string> GenerateFacturesTra(RepGestionBase.ContexteMetier Contexte, int PaymentDelay, IEnumerable<SaisieFactureArgsTra> Tras, ModeFacturationTra Mode)
        {
            List<string> result = new List<string>();

            foreach (var tra in Tras)
            {
                MetierFacture metierFacture = new MetierFacture();

                // Store and company recipients get both parties set according to tra.ModeTra. Any
                // other type sets the issuer, then the recipient: a member for Client, a client
                // family for every remaining type.
                if (tra.Type == TypeRecepteurFacture.Magasin || tra.Type == TypeRecepteurFacture.Societe)
                {
                    if (tra.ModeTra == ModeFacturationTra.Societe)
                    {
                        metierFacture.SetFactureNoSociete(Contexte, tra.NoRecept);
                        metierFacture.SetFactureNoSocieteE(tra.NoEmet);
                    }
                    else
                    {
                        metierFacture.SetFactureNoMagasin(Contexte, tra.NoRecept);
                        metierFacture.SetFactureNoMagasinE(tra.NoEmet);
                    }
                }
                else
                {
                    if (tra.ModeTra == ModeFacturationTra.Societe)
                        metierFacture.SetFactureNoSocieteE(tra.NoEmet);
                    else
                        metierFacture.SetFactureNoMagasinE(tra.NoEmet);

                    if (tra.Type == TypeRecepteurFacture.Client)
                        metierFacture.SetFactureNoMembre(Contexte, tra.NoRecept);
                    else
                        metierFacture.SetFactureNoFamilleClient(Contexte, tra.NoRecept);
                }

                bool isInvoiced = false;

                // Nos holds strings, and Int64.Parse throws on a non-numeric entry. That ends the
                // run after the invoices already saved for earlier items.
                foreach (var no in tra.Nos)
                {
                    if (metierFacture.AddMvtMagasin(Contexte, Int64.Parse(no)) != null)
                        isInvoiced = true;
                }
                if (isInvoiced)
                {
                    metierFacture.SetFactureDateExigibilite(DateTime.Now.Date.AddDays(PaymentDelay));

                    metierFacture.Sauvegarde(Contexte, true);
                    result.Add(metierFacture.GetFactureNumero());
                }
            }

            return result;
        }

        /// <summary>
        /// Calcul les bornes d'une intervale de facturation
        /// </summary>
        /// <param name="Interval"></param>
        /// <param name="DoW">Jour de la semaine pour l'interval hebdomadaire</param>
        /// <param name="DayOfMonth">Jour du mois pour l'interval mensuel</param>
        /// <returns></returns>
        public static Tuple<DateTime, DateTime> GetDatesWithIntervaleFacturation(IntervaleFacturation Interval, DayOfWeek DoW, int DayOfMonth)
        {
            // Uses the current moment as the period end, so the result depends on the day the
            // method runs.
            return GetDatesWithIntervaleFacturation(Interval, DateTime.Now, DoW, DayOfMonth);
        }

        public static Tuple<DateTime, DateTime> GetDatesWithIntervaleFacturation(IntervaleFacturation Interval, DateTime PeriodEnd, DayOfWeek DoW, int DayOfMonth)
        {
            DateTime validityStart, validityEnd;
            // Both bounds start at midnight of PeriodEnd, so its time of day does not change the
            // result.
            validityStart = validityEnd = PeriodEnd.Date;

            switch (Interval)
            {
                case IntervaleFacturation.Hebdomadaire:
                    // Weekly: the end is the DoW found by GetPrevDateForDay, and the start is
                    // six days earlier. For a Monday 8 Jan end this gives 2 Jan 00:00 to 8 Jan
                    // 23:59:59, a seven-day span.
                    validityEnd = validityEnd.GetPrevDateForDay(DoW);
                    validityStart = validityEnd.AddDays(-6);
                    validityEnd = validityEnd.AddDays(1);
                    validityEnd = validityEnd.AddSeconds(-1);
                    break;
                // Daily gives the previous full day. For example, any PeriodEnd on day 10 gives
                // day 9 00:00:00 to day 9 23:59:59.
                case IntervaleFacturation.Journaliere:
                    validityEnd = validityEnd.AddSeconds(-1);
                    validityStart = validityStart.AddDays(-1);
                    break;
                case IntervaleFacturation.Mensuelle:
                    // When the billing day is later than today's day of month, the end moves back
                    // to the day before FirstDayOfMonth(), into the previous month, so the last
                    // completed period is used.
                    if (DayOfMonth > validityEnd.Day)
                    {
                        validityEnd = validityEnd.FirstDayOfMonth().AddDays(-1);
                    }
                    int nbjForThisMonth = DateTime.DaysInMonth(validityEnd.Year, validityEnd.Month);
                    // The billing day is clamped to the month length. For example, DayOfMonth 31
                    // in a 30-day month offsets by 30 days.
                    if (nbjForThisMonth < DayOfMonth)
                    {
                        validityEnd = validityEnd.FirstDayOfMonth().AddDays(nbjForThisMonth);
                    }
                    else
                    {
                        validityEnd = validityEnd.FirstDayOfMonth().AddDays(DayOfMonth);
                    }
                    // Example: PeriodEnd on day 20 with DayOfMonth 15 causes no step back. The end
                    // becomes FirstDayOfMonth() plus 15 days and the start is one month before it.
                    // The end then loses one second, closing the span just before that midnight.
                    validityStart = validityEnd.AddMonths(-1);
                    validityEnd = validityEnd.AddSeconds(-1);
                    break;
                // Any other interval value throws NotImplementedException.
                default:
                    throw new NotImplementedException();
            }

            return new Tuple<DateTime, DateTime>(validityStart, validityEnd);
        }
    }
}
