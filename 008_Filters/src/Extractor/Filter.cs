/*
 * Declares the enumerations that list the choices for each kind of filter, one member per option,
 * with a Description attribute that holds its French label. Each member has an explicit value, so
 * its integer stays the same whatever the member order. In the code shown, DateComplexe switches
 * on FilterDateData to compute day ranges and shows the lowercased Description of the chosen
 * member in its readable text.
 */
using System.ComponentModel;
using System.Data.SqlClient;
using Filters.Data;
using logger;
using LoadResources;
using RepClient;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;

/// <summary>
///     Déclaration des types de filtre
/// </summary>
namespace Filters.Extractor
{
    /// <summary>
    /// Each member maps to a day range in DateComplexe.CalculDateDebut and CalculDateFin; NoFilter
    /// and SansDate produce no range condition in CalculFiltreSQL.
    /// </summary>
    public enum FilterDateData
    {
        [Description("Aucun filtre")] NoFilter = 0,
        [Description("Intervalle personnalisé")] Personalized = 1,
        [Description("L'année dernière")] LastYear = 2,
        [Description("Le mois dernier")] LastMonth = 3,
        [Description("La semaine dernière")] LastWeek = 4,
        [Description("Avant-veille")] CurrentDayMinus2 = 5,
        [Description("Veille")] CurrentDayMinus1 = 6,
        [Description("Aujourd'hui")] CurrentDay = 7,
        [Description("Cette semaine")] CurrentWeek = 8,
        [Description("Ce mois-ci")] CurrentMonth = 9,
        [Description("Cette année")] CurrentYear = 10,
        [Description("Douze derniers mois")] Last12Month = 11,
        [Description("Six derniers mois")] Last6Month = 12,
        [Description("Trois derniers mois")] Last3Month = 13,
        [Description("Deux derniers mois")] Last2Month = 14,
        [Description("30 derniers jours")] Last30days = 15,
        [Description("Trois dernières semaines")] Last3Week = 16,
        [Description("Deux dernières semaines")] Last2Week = 17,
        /// <summary>
        /// In DateComplexe, LastDay runs from yesterday through today, while CurrentDayMinus1 and
        /// LastDayAbsolue both cover yesterday alone.
        /// </summary>
        [Description("Hier et aujourd'hui")] LastDay = 18,
        [Description("Prochaine semaine")] NextWeek = 19,
        [Description("Deux prochaines semaines")] NextTwoWeeks = 20,
        [Description("Prochain mois")] NextMonth = 21,
        [Description("Trois prochains mois")] Next3Months = 22,
        [Description("Six prochains mois")] Next6Months = 23,
        [Description("Douze prochains mois")] Next12Months = 24,
        /// <summary>
        /// With AnneeX at zero this gives today alone; with a year shift it picks the same weekday
        /// inside the week of the same number in the shifted year.
        /// </summary>
        [Description("Aujourd'hui ou même jour de la semaine")] CurrentDayWeek = 25,
        [Description("Hier ou même jour de la semaine")] LastDayWeek = 26,
        [Description("Hier")] LastDayAbsolue = 27,
        /// <summary>
        /// Runs from today to a fixed far-future day, so it acts as an open end.
        /// </summary>
        [Description("Aujourd'hui et plus tard")] CurrentDayAndNext = 28,
        /// <summary>
        /// Has no range: CalculFiltreSQL only tests the field against null, and the readable text
        /// is a fixed sentence.
        /// </summary>
        [Description("Sans aucune date")] SansDate = 29,
        /// <summary>
        /// moisahier and jan01hier both end yesterday and start on the first day of yesterday's
        /// month or year, so on the first day of a month or year they span the whole previous one.
        /// </summary>
        [Description("Du 1er jour du mois à hier")] moisahier = 30,
        [Description("Du 1er janvier à hier")] jan01hier = 31,
        /// <summary>
        /// Takes its start from DatePersoDebut and ends today, moved by AnneeX.
        /// </summary>
        [Description("De x à aujourd'hui")] deaaujourdhui = 32
    }

    public enum FilterDatePeriodeData
    {
        [Description("Aucun filtre")] NoFilter = 0,
        [Description("Intervalle personnalisé")] Personalized = 1,
        [Description("A ce matin")] ACeMatin = 2,
        [Description("En début de semaine")] DebutSemaine = 3,
        [Description("En début du mois")] DebutMois = 4,
        [Description("En début du mois dernier")] DebutMoisDer = 5,
        /// <summary>
        /// Members 6 to 17 follow the months in order, so each value is the month number plus 5.
        /// </summary>
        [Description("01 Janvier (Valorisation au 1er au matin du dernier mois de Janvier passé)")] Janvier = 6,
        [Description("02 Février (Valorisation au 1er au matin du dernier mois de Février passé)")] Fevrier = 7,
        [Description("03 Mars (Valorisation au 1er au matin du dernier mois de Mars passé)")] Mars = 8,
        [Description("04 Avril (Valorisation au 1er au matin du dernier mois de Avril passé)")] Avril = 9,
        [Description("05 Mai (Valorisation au 1er au matin du dernier mois de Mai passé)")] Mai = 10,
        [Description("06 Juin (Valorisation au 1er au matin du dernier mois de Juin passé)")] Juin = 11,
        [Description("07 Juillet (Valorisation au 1er au matin du dernier mois de Juillet passé)")] Juillet = 12,
        [Description("08 Août (Valorisation au 1er au matin du dernier mois de Août passé)")] Aout = 13,
        [Description("09 Septembre (Valorisation au 1er au matin du dernier mois de Septembre passé)")] Septembre = 14,
        [Description("10 Octobre (Valorisation au 1er au matin du dernier mois de Octobre passé)")] Octobre = 15,
        [Description("11 Novembre (Valorisation au 1er au matin du dernier mois de Novembre passé)")] Novembre = 16,
        [Description("12 Décembre (Valorisation au 1er au matin du dernier mois de Décembre passé)")] Decembre = 17
    }

    public enum FilterNumData
    {
        [Description("Aucun filtre")] NoFilter = 0,
        [Description("Intervalle")] Intervalle = 1,
        [Description("Supérieur ou égal")] Superieur = 2,
        [Description("Inférieur ou égal")] Inferieur = 3,
        [Description("Supérieur à zéro")] Superieur0 = 4,
        [Description("Inférieur à zéro")] Inferieur0 = 5
    }

    public enum FilterTimeData
    {
        [Description("Aucun filtre")] NoFilter = 0,
        [Description("Intervalle personnalisé")] Personalized = 1,
        [Description("Matinée")] Matin = 2,
        [Description("l'après midi")] ApreMidi = 3
    }
}
