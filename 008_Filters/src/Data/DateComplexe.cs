/*
 * Turns a date filter setting into a concrete day range, an SQL condition on a date field and a
 * readable sentence. Mode picks either a period relative to today or the custom bounds
 * DatePersoDebut and DatePersoFin, and AnneeX moves today by whole years; week-based periods keep
 * the same week number in the shifted year through DebutDeLaSemaine and SemaineNumber.
 * CalculFiltreSQL and CalculRepresentationHumaine both call CalculDateDebut and CalculDateFin,
 * which read the clock at each call, so the range is never cached. ModeInterpretation chooses
 * between keeping and excluding the range, and InclureQuandPasDeDate adds rows whose date is null.
 * CopieDepuis and EstLeMemeQue copy and compare the same seven settings.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using RepClient;
using Filters.Extractor;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;
using LoadResources;
using logger;
using RepCommon;
using static Filters.Extractor.Filter;

namespace Filters.Data
{
    /// <summary>
    /// Settings are public fields; a new instance starts with Mode equal to NoFilter, because
    /// NoFilter is the zero value of FilterDateData.
    /// </summary>
    public class DateComplexe : SerializableXml<DateComplexe>
    {
        /// <summary>
        /// Lower bound used as the default custom start and as both bounds for NoFilter; being
        /// static, it is shared by every instance.
        /// </summary>
        private static DateTime MinDate = new DateTime(1800, 1, 1);
        public FilterDateData Mode;

        /// <summary>
        /// Custom bounds, read by Personalized (both) and by deaaujourdhui (start only); their time
        /// of day is dropped when the range is computed. DatePersoFin defaults to the clock at
        /// construction time.
        /// </summary>
        public DateTime DatePersoDebut = MinDate;
        public DateTime DatePersoFin = DateTime.Now;

        /// <summary>
        /// When true, the range condition built by CalculFiltreSQL is ORed with an IS null test on
        /// the field, in include and in exclude mode alike; SansDate does not read it.
        /// </summary>
        public bool InclureQuandPasDeDate;

        /// <summary>
        ///     Premier jour de la semaine
        /// </summary>
        public DayOfWeek PremierJourDeLaSemaine = DayOfWeek.Monday;

        /// <summary>
        ///     Décalage en années courantes (pour les fichier plusieurs années
        /// </summary>
        public int AnneeX;

        /// <summary>
        /// Include keeps rows inside the range and Exclude keeps those outside it; for SansDate it
        /// chooses between IS null and IS NOT null.
        /// </summary>
        public FilterMode ModeInterpretation;

        public DateComplexe()
        {
            // Field initializers run before this body, so the Monday default is always replaced by
            // the user's setting. Adding 7 before % 7 keeps the result in 0..6 for settings from
            // -7 upward: 1 gives Monday, 7 gives Sunday (0), -1 gives Saturday (6).
            PremierJourDeLaSemaine = (DayOfWeek)((7 + Parametre.CurrentUser.Params.LocalComportement.JourDebutSemaine) % 7);
        }

        /// <summary>
        /// Delegates to FormatDate.DebutSemaine, passing the configured first day of the week as
        /// its int value.
        /// </summary>
        private DateTime DebutDeLaSemaine(DateTime Date)
        {
            return FormatDate.DebutSemaine(Date, (int)PremierJourDeLaSemaine);
        }

        /// <summary>
        /// Finds the start of the week that has the same week number as Date's week, annee years
        /// away, so that "this week" in a shifted year lines up by week number rather than by
        /// calendar day.
        /// </summary>
        private DateTime DebutDeLaSemaine(DateTime Date, int annee)
        {
            // No shift: the plain week start is enough.
            if (annee == 0) return FormatDate.DebutSemaine(Date, (int)PremierJourDeLaSemaine);

            if (annee < -1)
            {
                // Shifts of two or more years back are done one year at a time, each step
                // realigned on the week number before the next: annee -3 runs the -1 case three
                // times.
                return DebutDeLaSemaine(DebutDeLaSemaine(Date, -1), annee + 1);
            }

            // The week number of the unshifted week is the target that the shifted week must
            // match.
            DateTime result = FormatDate.DebutSemaine(Date, (int)PremierJourDeLaSemaine);
            var ssAnnee = SemaineNumber(result);
            // Moving by whole years can land in a week whose number is one off the target, which
            // the checks below correct by one week.
            result = DebutDeLaSemaine(result.AddYears(annee));
            var ssNumero = SemaineNumber(result);
            // Equal numbers need no change; two weeks both numbered 52 or 53 also count as a
            // match, since years differ in how many weeks they have.
            if (ssAnnee == ssNumero || (ssAnnee >= 52 && ssNumero >= 52)) return result;
            // The shifted week is one number too low, so move forward; for example, target 10 and
            // shifted 9 gives +7 days. A target of week 1 that lands at 52 or above is also
            // treated as one week too early.
            if (ssAnnee > ssNumero || (ssAnnee == 1 && ssNumero >= 52))
                return result.AddDays(7);
            // The shifted week is one number too high, so move back a week.
            if (ssAnnee < ssNumero)
                return result.AddDays(-7);
            return result;
        }

        /// <summary>
        /// Switches to a custom interval and stores both bounds as given, time included;
        /// CalculDateDebut drops the start's time and CalculDateFin extends the end to the last
        /// instant of its day.
        /// </summary>
        public void DefinirDates(DateTime debut, DateTime fin)
        {
            Mode = FilterDateData.Personalized;
            DatePersoDebut = debut;
            DatePersoFin = fin;
        }


        public DateTime CalculDateDebut()
        {
            DateTime dateDepart = DateTime.Now;
            DateTime dt = DateTime.Now;

            // Today moved by AnneeX whole years; with AnneeX = -1, CurrentMonth and CurrentYear
            // describe the same month or year one year earlier.
            dt = dt.AddYears(AnneeX);

            switch (Mode)
            {
                case FilterDateData.NoFilter:
                    dateDepart = MinDate;
                    break;
                case FilterDateData.Personalized:
                // deaaujourdhui shares the custom start but ends today in CalculDateFin.
                case FilterDateData.deaaujourdhui:
                    dateDepart = DatePersoDebut;
                    break;
                case FilterDateData.CurrentDay:
                case FilterDateData.CurrentDayAndNext:
                    dateDepart = dt;
                    break;
                case FilterDateData.CurrentDayWeek:
                    // Week start aligned by week number in the shifted year, then moved to today's
                    // weekday within it. With Monday first and today a Thursday: (7 + 4 - 1) % 7 =
                    // 3, so three days after the week start.
                    DateTime semaine = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    // Undoes the year shift so that the weekday used is today's.
                    DateTime xDate = dt.AddYears(-AnneeX);
                    dateDepart = semaine.AddDays((7 + (int)xDate.DayOfWeek - (int)PremierJourDeLaSemaine) % 7);
                    break;
                case FilterDateData.CurrentDayMinus1:
                    dateDepart = dt.AddDays(-1);
                    break;
                case FilterDateData.CurrentDayMinus2:
                    dateDepart = dt.AddDays(-2);
                    break;
                case FilterDateData.CurrentMonth:
                    dateDepart = new DateTime(dt.Year, dt.Month, 1);
                    break;
                case FilterDateData.Last30days:
                    dateDepart = dt.AddDays(-30);
                    break;
                case FilterDateData.CurrentWeek:
                    // Week periods use the week-number alignment of DebutDeLaSemaine instead of
                    // dt, so the week matches by number, not by calendar day.
                    dateDepart = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    break;
                case FilterDateData.LastDay:
                    dateDepart = dt.AddDays(-1);
                    break;
                case FilterDateData.LastDayAbsolue:
                    dateDepart = dt.AddDays(-1);
                    break;
                case FilterDateData.LastDayWeek:
                    // The offset is taken from yesterday's weekday but inside the week that
                    // contains today; when today is the first day of the week, the offset is 6,
                    // the last day of that same week.
                    DateTime lastDaysemaine = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    DateTime xDate3 = dt.AddDays(-1);
                    xDate3 = xDate3.AddYears(-AnneeX);
                    dateDepart = lastDaysemaine.AddDays((7 + (int)xDate3.DayOfWeek - (int)PremierJourDeLaSemaine) % 7);
                    break;
                case FilterDateData.LastMonth:
                    // Month periods start on day 1, N months before the current month; AddMonths
                    // crosses the year, so month 1 with LastMonth gives day 1 of month 12 of the
                    // previous year.
                    DateTime premierJourMois = new DateTime(dt.Year, dt.Month, 1);
                    dateDepart = premierJourMois.AddMonths(-1);
                    break;
                case FilterDateData.LastWeek:
                    DateTime premierJourSemaine = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    dateDepart = premierJourSemaine.AddDays(-7);
                    break;
                case FilterDateData.CurrentYear:
                    dateDepart = new DateTime(dt.Year, 1, 1);
                    break;
                case FilterDateData.Last2Month:
                    // From any day of month 5, Last2Month starts on day 1 of month 3; the end is
                    // today in CalculDateFin.
                    DateTime premierJourMois2 = new DateTime(dt.Year, dt.Month, 1);
                    dateDepart = premierJourMois2.AddMonths(-2);
                    break;
                case FilterDateData.Last3Month:
                    DateTime premierJourMois3 = new DateTime(dt.Year, dt.Month, 1);
                    dateDepart = premierJourMois3.AddMonths(-3);
                    break;
                case FilterDateData.Last6Month:
                    DateTime premierJourMois6 = new DateTime(dt.Year, dt.Month, 1);
                    dateDepart = premierJourMois6.AddMonths(-6);
                    break;
                case FilterDateData.Last12Month:
                    DateTime premierJourMois12 = new DateTime(dt.Year, dt.Month, 1);
                    dateDepart = premierJourMois12.AddMonths(-12);
                    break;
                case FilterDateData.Last2Week:
                    DateTime tmpDate = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    dateDepart = tmpDate.AddDays(-14);
                    break;
                case FilterDateData.Last3Week:
                    DateTime tmpDate3 = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    dateDepart = tmpDate3.AddDays(-21);
                    break;
                case FilterDateData.LastYear:
                    // LastYear starts on 1 January of the year before the shifted year.
                    dateDepart = new DateTime(dt.Year - 1, 1, 1);
                    break;
                case FilterDateData.NextWeek:
                    DateTime premierJourSemaine2 = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    dateDepart = premierJourSemaine2.AddDays(7);
                    break;
                case FilterDateData.NextTwoWeeks:
                    DateTime premierJourSemaine3 = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    // NextTwoWeeks starts where NextWeek starts; only its end, seven days later,
                    // differs.
                    dateDepart = premierJourSemaine3.AddDays(7);
                    break;
                case FilterDateData.NextMonth:
                    // The Next... month periods start today; their end is the last day of a later
                    // month.
                    dateDepart = dt;
                    break;
                case FilterDateData.Next3Months:
                    dateDepart = dt;
                    break;
                case FilterDateData.Next6Months:
                    dateDepart = dt;
                    break;
                case FilterDateData.Next12Months:
                    dateDepart = dt;
                    break;
                case FilterDateData.moisahier:
                    // Stepping back to yesterday first means that on the first day of a month the
                    // range covers the whole previous month.
                    dt = dt.AddDays(-1);
                    dateDepart = new DateTime(dt.Year, dt.Month, 1);
                    break;
                case FilterDateData.jan01hier:
                    // Likewise, on 1 January this starts on 1 January of the previous year.
                    dt = dt.AddDays(-1);
                    dateDepart = new DateTime(dt.Year, 1, 1);
                    break;
                default:
                    // SansDate falls here; its bounds are not used in the SQL.
                    dateDepart = dt;
                    break;

            }

            // Only the day is kept, so the start is always midnight.
            return dateDepart.Date;
        }

        /// <summary>
        /// Mirror of CalculDateDebut for the same Mode and AnneeX, giving the last instant of the
        /// last day of the range.
        /// </summary>
        public DateTime CalculDateFin()
        {
            DateTime dateFin = DateTime.Now;
            DateTime dt = DateTime.Now;

            dt = dt.AddYears(AnneeX);

            switch (Mode)
            {
                case FilterDateData.NoFilter:
                    // NoFilter yields MinDate here too; CalculFiltreSQL writes a constant
                    // condition and CalculRepresentationHumaine returns an empty string for it, so
                    // neither uses these bounds.
                    dateFin = MinDate;
                    break;
                case FilterDateData.Personalized:
                    dateFin = DatePersoFin;
                    break;
                case FilterDateData.CurrentDay:
                    dateFin = dt;
                    break;
                case FilterDateData.CurrentDayAndNext:
                    // A fixed far-future day stands in for an open end.
                    var _dt = new DateTime(2999, 12, 31);
                    dateFin = _dt.Date;
                    break;
                case FilterDateData.CurrentDayWeek:
                    DateTime semaine = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    DateTime xDate = dt.AddYears(-AnneeX);
                    dateFin = semaine.AddDays((7 + (int)xDate.DayOfWeek - (int)PremierJourDeLaSemaine) % 7);
                    break;
                case FilterDateData.CurrentWeek:
                    DateTime premierJourSemaine = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    // Six days after the week start is its last day.
                    dateFin = premierJourSemaine.AddDays(6);
                    break;
                case FilterDateData.CurrentMonth:
                    // Day 1 of the next month minus one day gives the month's last day, whatever
                    // its length: 29 for month 2 of a leap year.
                    DateTime premierDuMois = new DateTime(dt.Year, dt.Month, 1);
                    premierDuMois = premierDuMois.AddMonths(1);
                    dateFin = premierDuMois.AddDays(-1);
                    break;
                case FilterDateData.CurrentYear:
                    DateTime premierJourAnnee = new DateTime(dt.Year, 1, 1);
                    premierJourAnnee = premierJourAnnee.AddYears(1);
                    dateFin = premierJourAnnee.AddDays(-1);
                    break;
                case FilterDateData.Last12Month:
                case FilterDateData.Last6Month:
                case FilterDateData.Last3Month:
                case FilterDateData.Last2Month:
                case FilterDateData.Last30days:
                case FilterDateData.LastDay:
                    // Rolling periods end today in the shifted year.
                    dateFin = dt;
                    break;
                case FilterDateData.Last3Week:
                case FilterDateData.Last2Week:
                    dateFin = dt;
                    break;
                case FilterDateData.LastDayAbsolue:
                    dateFin = dt.AddDays(-1);
                    break;
                case FilterDateData.LastDayWeek:
                    DateTime lastDaysemaine = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    DateTime xDate3 = dt.AddDays(-1);
                    xDate3 = xDate3.AddYears(-AnneeX);
                    // Same computation as the start, so LastDayWeek covers a single day.
                    dateFin = lastDaysemaine.AddDays((7 + (int)xDate3.DayOfWeek - (int)PremierJourDeLaSemaine) % 7);
                    break;
                case FilterDateData.LastMonth:
                    DateTime premierJourMois = new DateTime(dt.Year, dt.Month, 1);
                    // LastMonth ends on the day before day 1 of the current month.
                    dateFin = premierJourMois.AddDays(-1);
                    break;
                case FilterDateData.LastWeek:
                    DateTime premierJourSemaine2 = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    dateFin = premierJourSemaine2.AddDays(-1);
                    break;
                case FilterDateData.LastYear:
                    DateTime premierJourAnnee2 = new DateTime(dt.Year, 1, 1);
                    dateFin = premierJourAnnee2.AddDays(-1);
                    break;
                case FilterDateData.CurrentDayMinus1:
                    dateFin = dt.AddDays(-1);
                    break;
                case FilterDateData.CurrentDayMinus2:
                    dateFin = dt.AddDays(-2);
                    break;
                case FilterDateData.NextWeek:
                    DateTime premierJourSemaine3 = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    // Week start + 7 to + 13 is the whole next week; NextTwoWeeks ends at + 20,
                    // the last day of the week after that.
                    dateFin = premierJourSemaine3.AddDays(13);
                    break;
                case FilterDateData.NextTwoWeeks:
                    DateTime premierJourSemaine4 = DebutDeLaSemaine(DateTime.Now, AnneeX);
                    dateFin = premierJourSemaine4.AddDays(13 + 7);
                    break;
                case FilterDateData.NextMonth:
                    DateTime premierJourMois2 = new DateTime(dt.Year, dt.Month, 1);
                    // From month 5, NextMonth ends on day 1 of month 7 minus one, the last day of
                    // month 6; Next3Months adds 4 and ends on the last day of month 8.
                    premierJourMois2 = premierJourMois2.AddMonths(2);
                    dateFin = premierJourMois2.AddDays(-1);
                    break;
                case FilterDateData.Next3Months:
                    DateTime premierJourMois3 = new DateTime(dt.Year, dt.Month, 1);
                    premierJourMois3 = premierJourMois3.AddMonths(4);
                    dateFin = premierJourMois3.AddDays(-1);
                    break;
                case FilterDateData.Next6Months:
                    DateTime premierJourMois6 = new DateTime(dt.Year, dt.Month, 1);
                    premierJourMois6 = premierJourMois6.AddMonths(7);
                    dateFin = premierJourMois6.AddDays(-1);
                    break;
                case FilterDateData.Next12Months:
                    DateTime premierJourMois12 = new DateTime(dt.Year, dt.Month, 1);
                    premierJourMois12 = premierJourMois12.AddMonths(13);
                    dateFin = premierJourMois12.AddDays(-1);
                    break;
                case FilterDateData.moisahier:
                    dt = dt.AddDays(-1);
                    dateFin = dt;
                    break;
                case FilterDateData.jan01hier:
                    dt = dt.AddDays(-1);
                    dateFin = dt;
                    break;
                case FilterDateData.deaaujourdhui:
                    dateFin = dt;
                    break;
                default:
                    // Unlike every other case, this uses the unshifted clock; SansDate falls here.
                    dateFin = DateTime.Now;
                    break;
            }

            // Moves the end to the last millisecond of its day: a range ending on day D ends at D
            // 23:59:59.999, so a datetime on that day is inside it.
            dateFin = dateFin.Date;
            dateFin = dateFin.AddDays(1);
            dateFin = dateFin.AddMilliseconds(-1);
            return dateFin;
        }


        /// <summary>
        /// Week number of date under the rule that the first week has at least four days, starting
        /// on the configured first day.
        /// </summary>
        public int SemaineNumber(DateTime date)
        {
            var cal = new GregorianCalendar(GregorianCalendarTypes.Localized);
            // GetWeekOfYear numbers within the calendar year, so the last days of December can
            // come out as 53 while the following week is already week 2; the check below then
            // reports them as week 1.
            var val = cal.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, PremierJourDeLaSemaine);

            if (val == 53)
            {
                // if Week number of the next week is > 1 then 53, then is 1
                if (cal.GetWeekOfYear(date.AddDays(7), CalendarWeekRule.FirstFourDayWeek, PremierJourDeLaSemaine) >
                    1)
                    return 1;
            }
            return val;
        }



        /// <summary>
        /// Appends to resultat a condition on the SQL expression champSQL, which is inserted as
        /// given. With Include and InclureQuandPasDeDate set it writes ((F&gt;='start 00:00:00' AND
        /// F&lt;='end 23:59:59') OR F IS null); Exclude writes F&lt;'start 00:00:00' OR F&gt;'end
        /// 23:59:59' in the same frame.
        /// </summary>
        public void CalculFiltreSQL(string champSQL, StringBuilder resultat)
        {
            // Both bounds are computed for every mode, even those that do not use them.
            var debut = CalculDateDebut();
            var fin = CalculDateFin();

            switch (Mode)
            {
                case FilterDateData.NoFilter:
                    // A constant true condition keeps the output valid when it is combined with
                    // other conditions.
                    resultat.Append("true");
                    break;
                case FilterDateData.SansDate:
                    // Only Include and Exclude append anything here.
                    switch (ModeInterpretation)
                    {
                        case FilterMode.Include:
                            resultat.AppendFormat("{0} IS null", champSQL);
                            break;
                        case FilterMode.Exclude:
                            resultat.AppendFormat("{0} IS NOT null", champSQL);
                            break;
                    }
                    break;
                default:
                    // The outer parentheses keep any OR inside from mixing with operators around
                    // this condition.
                    resultat.Append("(");
                    switch (ModeInterpretation)
                    {
                        case FilterMode.Include:
                            if (InclureQuandPasDeDate)
                                resultat.Append("(");

                            resultat.Append(champSQL);
                            resultat.Append(">='");
                            // FormatSQLDate supplies the day and the time of day is written as a
                            // literal, so the bounds run from midnight to 23:59:59 of their days.
                            resultat.Append(StringSQL.FormatSQLDate(debut)); resultat.Append(" 00:00:00' AND ");

                            resultat.Append(champSQL);
                            resultat.Append("<=");
                            resultat.Append("'");
                            resultat.Append(StringSQL.FormatSQLDate(fin)); resultat.Append(" 23:59:59'");

                            if (InclureQuandPasDeDate)
                                resultat.AppendFormat(") OR {0} IS null", champSQL);

                            break;
                        case FilterMode.Exclude:
                            if (InclureQuandPasDeDate)
                                resultat.Append("(");

                            // Strict comparisons make the excluded range the exact complement of
                            // the included one, bounds included.
                            resultat.Append(champSQL);
                            resultat.Append("<'");
                            resultat.Append(StringSQL.FormatSQLDate(debut)); resultat.Append(" 00:00:00' OR ");

                            resultat.Append(champSQL);
                            resultat.Append(">'");
                            resultat.Append(StringSQL.FormatSQLDate(fin)); resultat.Append(" 23:59:59'");

                            if (InclureQuandPasDeDate)
                                resultat.AppendFormat(") OR {0} IS null", champSQL);
                            break;
                    }
                    resultat.Append(")");
                    break;
            }
        }

        /// <summary>
        ///     Génère la condition sql correspondant à ce filtre
        /// </summary>
        /// <returns>Condition sql</returns>
        public string CalculFiltreSQL(string champSQL)
        {
            // A fresh builder makes the returned string hold only this filter's condition.
            StringBuilder resultat = new StringBuilder();
            CalculFiltreSQL(champSQL, resultat);
            return resultat.ToString();
        }

        /// <summary>
        ///     Compare le paramétrage de l'autre filtre
        /// </summary>
        /// <param name="autreDateComplexe"></param>
        /// <returns></returns>
        public bool EstLeMemeQue(DateComplexe autreDateComplexe)
        {
            // A missing filter never matches.
            if (autreDateComplexe == null) return false;
            if (autreDateComplexe.Mode != Mode) return false;
            // Custom bounds are compared by day only, matching CopieDepuis, which stores them
            // without time.
            if (autreDateComplexe.DatePersoDebut.Date != DatePersoDebut.Date) return false;
            if (autreDateComplexe.DatePersoFin.Date != DatePersoFin.Date) return false;
            if (autreDateComplexe.InclureQuandPasDeDate != InclureQuandPasDeDate) return false;
            if (autreDateComplexe.PremierJourDeLaSemaine != PremierJourDeLaSemaine) return false;
            if (autreDateComplexe.AnneeX != AnneeX) return false;
            if (autreDateComplexe.ModeInterpretation != ModeInterpretation) return false;
            return true;
        }

        /// <summary>
        ///     Génère la représentation humaine de ce filtre
        /// </summary>
        /// <returns></returns>
        public string CalculRepresentationHumaine(CultureInfo renderCulture = null)
        {
            // The bounds are computed before the mode check, even for texts that do not show them.
            DateTime dateDebut = CalculDateDebut();
            DateTime dateFin = CalculDateFin();
            if (renderCulture == null)
                renderCulture = CultureInfo.CurrentCulture;
            switch (Mode)
            {

                // A custom interval shows its two days without a period name.
                case FilterDateData.Personalized:
                    switch (Mode)
                    {
                        case FilterDateData.NoFilter:
                            return "";
                        default:
                            switch (ModeInterpretation)
                            {
                                case FilterMode.Include:
                                    return LoadPack.StringLangFormat(renderCulture, "seules les données comprises entre le {0} et le {1} (inclus) sont prises en compte", dateDebut.ToString("d", renderCulture), dateFin.ToString("d", renderCulture));
                                case FilterMode.Exclude:
                                    return LoadPack.StringLangFormat(renderCulture, "les données comprises entre le {0} et le {1} inclus ne sont pas prises en compte", dateDebut.ToString("d", renderCulture), dateFin.ToString("d", renderCulture));
                            }
                            break;
                    }
                    break;
                case FilterDateData.SansDate:
                    // SansDate gives a fixed sentence without dates.
                    return LoadPack.StringLangFormat(renderCulture, "Seuls les enregistrements sans date définie");
                default:
                    switch (Mode)
                    {
                        case FilterDateData.NoFilter:
                            // NoFilter gives an empty string, so a caller can tell there is
                            // nothing to describe.
                            return "";
                        default:
                            switch (ModeInterpretation)
                            {
                                case FilterMode.Include:
                                    // Preset periods show their Description text, lowercased,
                                    // followed by the computed days.
                                    return LoadPack.StringLangFormat(renderCulture, "seules les données de «{0}» sont prises en compte (du {1} au {2})", EnumDescription.ReturnDescription(Mode).ToLower(), dateDebut.ToString("d", renderCulture), dateFin.ToString("d", renderCulture));
                                case FilterMode.Exclude:
                                    return LoadPack.StringLangFormat(renderCulture, "les données de «{0}» inclus ne sont pas prises en compte (du {1} au {2})", EnumDescription.ReturnDescription(Mode).ToLower(), dateDebut.ToString("d", renderCulture), dateFin.ToString("d", renderCulture));
                            }
                            break;
                    }
                    break;
            }

            // Reached when ModeInterpretation is neither Include nor Exclude.
            return "";
        }
        /// <summary>
        /// Copies the seven settings of the other filter; a null argument leaves this one
        /// unchanged. The custom bounds are stored as days, so a copy compares equal to its source
        /// under EstLeMemeQue.
        /// </summary>
        public void CopieDepuis(DateComplexe autreDateComplexe)
        {
            if (autreDateComplexe == null) return;
            this.Mode = autreDateComplexe.Mode;
            this.DatePersoDebut = autreDateComplexe.DatePersoDebut.Date;
            this.DatePersoFin = autreDateComplexe.DatePersoFin.Date;
            this.InclureQuandPasDeDate = autreDateComplexe.InclureQuandPasDeDate;
            this.PremierJourDeLaSemaine = autreDateComplexe.PremierJourDeLaSemaine;
            this.AnneeX = autreDateComplexe.AnneeX;
            this.ModeInterpretation = autreDateComplexe.ModeInterpretation;

        }
    }

}
