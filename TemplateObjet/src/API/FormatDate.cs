using System;
using System.Globalization;

namespace TemplateObjet.API
{
    /// <summary>Date helpers.</summary>
    public static partial class FormatDate
    {
        static readonly string[] _Formats = {
            "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yy", "dd-MM-yyyy", "dd.MM.yyyy", "yyyy-MM-dd", "yyyyMMdd", "ddMMyyyy", "ddMMyy",
            "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyyMMddHHmmss"
        };

        /// <summary>
        /// Reads a date written day first (31/12/2024, 31122024...) or year first (2024-12-31,
        /// 20241231). Throws FormatException when the text is no date.
        /// </summary>
        public static DateTime GetDate(string text)
        {
            string t = (text ?? "").Trim();
            if (DateTime.TryParseExact(t, _Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime d))
                return d;
            return DateTime.Parse(t, CultureInfo.GetCultureInfo("fr-FR"));
        }

        /// <summary>
        /// First day (at midnight) of the week holding the date, weeks starting on PremierJour
        /// (0 = Sunday ... 6 = Saturday, as DayOfWeek).
        /// </summary>
        public static DateTime DebutSemaine(DateTime Date, int PremierJour)
        {
            int Premier = ((PremierJour % 7) + 7) % 7;
            int Ecart = ((int)Date.DayOfWeek - Premier + 7) % 7;
            return Date.Date.AddDays(-Ecart);
        }

        /// <summary>
        /// Age today in whole years of a person born on day/month/year; 0 when the date is
        /// incomplete or not a date, or in the future.
        /// </summary>
        public static int CalculAge(int jour, int mois, int annee)
        {
            if (jour <= 0 || mois <= 0 || mois > 12 || annee <= 0 || jour > DateTime.DaysInMonth(annee, mois))
                return 0;
            DateTime naissance = new DateTime(annee, mois, jour);
            DateTime today = DateTime.Today;
            if (naissance > today) return 0;
            int age = today.Year - annee;
            if (today < naissance.AddYears(age)) age--;
            return age;
        }
        public static int CalculAge(int jour, int? mois, int annee) => CalculAge(jour, mois ?? 0, annee);
    }
}
