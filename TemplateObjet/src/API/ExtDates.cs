using System;

namespace TemplateObjet.API
{
    /// <summary>Dates of the billing periods (invoices made by period).</summary>
    public static class ExtDates
    {
        /// <summary>The latest date on or before this one that falls on that day of the week (time kept).</summary>
        public static DateTime GetPrevDateForDay(this DateTime Date, DayOfWeek Jour)
        {
            int ecart = ((int)Date.DayOfWeek - (int)Jour + 7) % 7;
            return Date.AddDays(-ecart);
        }

        /// <summary>The first day of the date's month, at midnight.</summary>
        public static DateTime FirstDayOfMonth(this DateTime Date)
        {
            return new DateTime(Date.Year, Date.Month, 1, 0, 0, 0, Date.Kind);
        }
    }
}
