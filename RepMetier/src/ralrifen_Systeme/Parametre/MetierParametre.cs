using System;
using RepGestionBase;

namespace ralrifen_Systeme.Parametre
{
    /// <summary>
    /// Parameters of the program kept in the base (per site, store, station).
    /// </summary>
    public partial class MetierParametre
    {
        /// <summary>
        /// Date of the financial year of the company (societe.date_exercice) of the store this
        /// program runs for; when that store has none, of the first company that has one; when no
        /// company has one, January 1st of this year.
        /// </summary>
        public static DateTime DateExercice(ContexteMetier ContexteMetier)
        {
            foreach (DateTime d in ContexteMetier.SqlList<DateTime>(
                "SELECT s.date_exercice FROM societe AS s JOIN magasin AS m ON (m.no_societe = s.no_societe) WHERE m.no_magasin = {0} AND s.date_exercice IS NOT NULL",
                Convert.ToInt64(ContexteMetier.RepNoMagasin)))
                return d;
            foreach (DateTime d in ContexteMetier.SqlList<DateTime>(
                "SELECT date_exercice FROM societe WHERE date_exercice IS NOT NULL ORDER BY no_societe LIMIT 1"))
                return d;
            return new DateTime(DateTime.Today.Year, 1, 1);
        }
    }
}
