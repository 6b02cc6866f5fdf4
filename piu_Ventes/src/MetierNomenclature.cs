using System.Globalization;

namespace piu_Ventes
{
    /// <summary>
    /// The codes of the kinds the database stores (CSTEnt_TypeEntree...) as the SQL of the reports
    /// writes them: the integer stored in the column.
    /// </summary>
    public partial class MetierNomenclature
    {
        /// <summary>The SQL literal of a code (e.g. 1 for CSTEnt_TypeEntree.EntreeReservation).</summary>
        public string GetSqlCode(int Code)
        {
            return Code.ToString(CultureInfo.InvariantCulture);
        }
    }
}
