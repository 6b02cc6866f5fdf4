/*
 * Computes a reference date from a mode relative to the current clock, shifted by a number of
 * years: start of day, week or month, the previous month, the first of a named month, a fixed
 * date, or a far-past date when unfiltered. It turns that date into an SQL date literal, a >= or <
 * comparison on a column, or a localized sentence. CalculDate is the single source for the SQL and
 * text outputs, so all of them depend on the public fields being set first, either directly, by
 * DefinirDates or by CopieDepuis. EstLeMemeQue compares those same fields.
 */
using System;
using System.Text;
using RepCommon;
using TemplateObjet;
using LoadResources;

namespace Filters.Data
{
    public class DateComplexePeriode : SerializableXml<DateComplexePeriode>
    {
        /// <summary>
        /// Selects which rule CalculDate applies; NoFilter also changes what the SQL and text
        /// outputs write.
        /// </summary>
        public Extractor.FilterDatePeriodeData Mode;
        /// <summary>
        /// Fixed date used only when Mode is Personalized; it is not shifted by AnneeX.
        /// </summary>
        public DateTime DatePerso = DateTime.Now;
        public DayOfWeek PremierJourDeLaSemaine = DayOfWeek.Monday;
        /// <summary>
        /// Years added to the current date before most modes derive their date; for example -1 with
        /// DebutMois in May yields May 1 of the previous year.
        /// </summary>
        public Int32 AnneeX = 0;
        /// <summary>
        /// Include produces a &gt;= comparison in CalculFiltreSQL, any other value a &lt;
        /// comparison.
        /// </summary>
        public Extractor.Filter.FilterMode ModeInterpretation;

        /// <summary>
        /// Date returned by CalculDate for NoFilter; CalculFiltreSQL writes true or
        /// DateTime.MaxValue for that mode instead of this value.
        /// </summary>
        static DateTime MinDate = new DateTime(1800, 1, 1);

        public DateComplexePeriode()
        {

        }

        /// <summary>
        /// Steps back one day at a time until the weekday equals PremierJourDeLaSemaine, so at most
        /// six steps; a date already on that weekday comes back unchanged, time of day included.
        /// </summary>
        private DateTime DebutDeLaSemaine(DateTime Date)
        {
            DateTime Retour = Date;
            while (Retour.DayOfWeek != PremierJourDeLaSemaine)
                Retour = Retour.AddDays(-1);
            return Retour;
        }

        /// <summary>
        /// AnneeX is left as it is, but it has no effect in the Personalized mode.
        /// </summary>
        public void DefinirDates(DateTime Date)
        {
            this.Mode = Filters.Extractor.FilterDatePeriodeData.Personalized;
            this.DatePerso = Date;
        }

        public DateTime CalculDate()
        {
            // Every mode starts from the current clock shifted by AnneeX; NoFilter and
            // Personalized discard it, and a Mode value with no case keeps it, truncated to the
            // date on return.
            DateTime Resultat = DateTime.Now;
            Resultat = Resultat.AddYears(AnneeX);

            switch (this.Mode)
            {
                case Filters.Extractor.FilterDatePeriodeData.NoFilter:
                    Resultat = MinDate;
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Personalized:
                    Resultat = this.DatePerso;
                    break;
                case Filters.Extractor.FilterDatePeriodeData.ACeMatin:
                    Resultat = Resultat.Date;
                    break;
                // Centres on today, applies the year shift, then walks back to the first day of
                // the week, because the shift can change the weekday. Example with Monday first on
                // a Sunday: the centring moves back 4 days to Wednesday, and the walk ends on the
                // Monday six days before that Sunday.
                case Filters.Extractor.FilterDatePeriodeData.DebutSemaine:
                    Resultat = this.CentrageDateWeek(DateTime.Now);
                    Resultat = Resultat.AddYears(AnneeX);
                    Resultat = this.DebutDeLaSemaine(Resultat);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.DebutMois:
                    Resultat = new DateTime(Resultat.Year, Resultat.Month, 1);
                    break;
                // In January, AddMonths rolls the first of the month back to December 1 of the
                // previous year.
                case Filters.Extractor.FilterDatePeriodeData.DebutMoisDer:
                    Resultat = new DateTime(Resultat.Year, Resultat.Month, 1).AddMonths(-1);
                    break;
                // Each month case takes the first of that month in the shifted year and adds a
                // year when the current month is earlier. Example: in March, Juin gives June 1 of
                // next year and Fevrier gives February 1 of this year; Janvier never moves, since
                // Month - 1 is never negative.
                case Filters.Extractor.FilterDatePeriodeData.Janvier:
                    Resultat = new DateTime(Resultat.Year, 1, 1).AddYears((Resultat.Month-1) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Fevrier:
                    Resultat = new DateTime(Resultat.Year, 2, 1).AddYears((Resultat.Month - 2) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Mars:
                    Resultat = new DateTime(Resultat.Year, 3, 1).AddYears((Resultat.Month - 3) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Avril:
                    Resultat = new DateTime(Resultat.Year, 4, 1).AddYears((Resultat.Month - 4) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Mai:
                    Resultat = new DateTime(Resultat.Year, 5, 1).AddYears((Resultat.Month - 5) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Juin:
                    Resultat = new DateTime(Resultat.Year, 6, 1).AddYears((Resultat.Month - 6) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Juillet:
                    Resultat = new DateTime(Resultat.Year, 7, 1).AddYears((Resultat.Month - 7) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Aout:
                    Resultat = new DateTime(Resultat.Year, 8, 1).AddYears((Resultat.Month - 8) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Septembre:
                    Resultat = new DateTime(Resultat.Year, 9, 1).AddYears((Resultat.Month - 9) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Octobre:
                    Resultat = new DateTime(Resultat.Year, 10, 1).AddYears((Resultat.Month - 10) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Novembre:
                    Resultat = new DateTime(Resultat.Year, 11, 1).AddYears((Resultat.Month - 11) < 0 ? 1 : 0);
                    break;
                case Filters.Extractor.FilterDatePeriodeData.Decembre:
                    Resultat = new DateTime(Resultat.Year, 12, 1).AddYears((Resultat.Month - 12) < 0 ? 1 : 0);
                    break;
            }
            // Dropping the time part means every mode, Personalized included, yields midnight.
            return Resultat.Date;
        }

        /// <summary>
        /// Moves the date by plus or minus 4 minus today's weekday number plus the first day's
        /// number minus 1 (Sunday is 0), with the sign of the 4 depending on whether today comes
        /// before the first day of the week. Example: on a
        /// Wednesday (3) with Monday first, the shift is +1 day.
        /// </summary>
        private DateTime CentrageDateWeek(DateTime date)
        {
            // The weekday used in the shift comes from DateTime.Now; the argument only supplies
            // the date being moved, with its time dropped. Example with Monday first on a Sunday:
            // 0 is below 1, so the shift is -4 - 0 + 1 - 1 = -4 days.
            DateTime Res = DateTime.Now;
            if (Res.DayOfWeek < PremierJourDeLaSemaine)
            {
                Res = date.Date;
                return Res.AddDays(-4 - (int)DateTime.Now.DayOfWeek + (int)PremierJourDeLaSemaine - 1);
            }
            else
            {
                Res = date.Date;
                return Res.AddDays(4 - (int)DateTime.Now.DayOfWeek + (int)PremierJourDeLaSemaine - 1);
            }
        }

        /// <summary>
        /// Construit la date sur base de la date stocké dans le filtre.
        /// </summary>
        public void CalculFiltreSQL(String champSQL, StringBuilder resultat)
        {
            // Text is appended to resultat without clearing it. With no column name, only a quoted
            // date literal is written, and NoFilter uses DateTime.MaxValue there rather than the
            // computed date.
            DateTime Date = CalculDate();
            if (champSQL == null)
            {
                if (this.Mode == Extractor.FilterDatePeriodeData.NoFilter)
                    resultat.Append("'" + StringSQL.FormatSQLDate(DateTime.MaxValue) + "'");
                else
                    resultat.Append("'" + StringSQL.FormatSQLDate(Date) + "'");
            }
            else
            {
                // With a column, NoFilter writes true, so the condition restricts nothing.
                // Otherwise the output looks like (col>='date 00:00:00' ) for Include or
                // (col<'date 00:00:00' ) for other modes, with the date text coming from
                // StringSQL.FormatSQLDate.
                if (this.Mode == Extractor.FilterDatePeriodeData.NoFilter)
                    resultat.Append("true");
                else
                {
                    resultat.Append("(");

                    if (this.ModeInterpretation == Extractor.Filter.FilterMode.Include)
                    {
                        resultat.Append(champSQL);
                        resultat.Append(">='");
                        resultat.Append(StringSQL.FormatSQLDate(Date));
                        resultat.Append(" 00:00:00' ");
                    }
                    else
                    {
                        resultat.Append(champSQL);
                        resultat.Append("<'");
                        resultat.Append(StringSQL.FormatSQLDate(Date));
                        resultat.Append(" 00:00:00' ");
                    }

                    resultat.Append(")");
                }
            }
        }

        public string CalculFiltreSQL(String champSQL)
        {
            // A fresh builder makes the returned string hold only this filter's text.
            StringBuilder sb = new StringBuilder();
            this.CalculFiltreSQL(champSQL, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Test si un autre DateComplexePeriode est exactement pareil à celui ci-ci
        /// </summary>
        /// <param name="autreDateComplexePeriode"></param>
        /// <returns></returns>
        public Boolean EstLeMemeQue(DateComplexePeriode autreDateComplexePeriode)
        {
            // Compares all five public fields; DatePerso is compared by date only, so values
            // differing just in time of day count as equal.
            if (autreDateComplexePeriode == null)
                return false;
            if (autreDateComplexePeriode.Mode != this.Mode)
                return false;
            if (autreDateComplexePeriode.DatePerso.Date != this.DatePerso.Date)
                return false;
            if (autreDateComplexePeriode.PremierJourDeLaSemaine != this.PremierJourDeLaSemaine)
                return false;
            if (autreDateComplexePeriode.AnneeX != this.AnneeX)
                return false;
            if (autreDateComplexePeriode.ModeInterpretation != this.ModeInterpretation)
                return false;
            return true;
        }

        /// <summary>
        /// Construit la represéntation humaine de la date résultante
        /// </summary>
        public string CalculRepresentationHumaine(System.Globalization.CultureInfo renderCulture = null)
        {
            DateTime Date = CalculDate();
            // A null culture falls back to the current culture for both the message lookup and the
            // short date pattern.
            if (renderCulture == null)
                renderCulture = System.Globalization.CultureInfo.CurrentCulture;
            // NoFilter yields an empty description; other modes put the computed date, in the
            // culture's short date format, into the localized sentence.
            if (this.Mode == Extractor.FilterDatePeriodeData.NoFilter)
                return "";
            else
                return LoadPack.StringLangFormat(renderCulture, "La date de référence est le {0} au matin", new object[] {Date.ToString("d", renderCulture) });
        }

        /// <summary>
        /// Copie les paramentres depuis DateComplexePeriode vers celui ci.
        /// </summary>
        public void CopieDepuis(DateComplexePeriode autreDateComplexePeriode)
        {
            // A null source leaves this object unchanged.
            if (autreDateComplexePeriode == null)
                return;

            this.Mode = autreDateComplexePeriode.Mode;
            // DatePerso is truncated to its date, which EstLeMemeQue ignores anyway, so a copy
            // compares equal to its source.
            this.DatePerso = autreDateComplexePeriode.DatePerso.Date;
            this.PremierJourDeLaSemaine = autreDateComplexePeriode.PremierJourDeLaSemaine;
            this.AnneeX = autreDateComplexePeriode.AnneeX;
            this.ModeInterpretation = autreDateComplexePeriode.ModeInterpretation;
        }
    }
}
