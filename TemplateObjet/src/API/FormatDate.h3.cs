using System;

namespace TemplateObjet.API
{
    public static partial class FormatDate
    {
        /// <summary>
        /// First day (midnight) of the week holding Date, weeks starting on PremierJour
        /// (0 = Sunday ... 6 = Saturday, any other value taken modulo 7).
        /// </summary>
        public static DateTime DebutSemaine(DateTime Date, int PremierJour)
        {
            int Premier = ((PremierJour % 7) + 7) % 7;
            int Ecart = ((int)Date.DayOfWeek - Premier + 7) % 7;
            return Date.Date.AddDays(-Ecart);
        }
    }
}
