using System.ComponentModel;

namespace mellaNia.Common
{
    /// <summary>
    /// Form of the dates of an import file (option TypeDate): Standard is the culture's own form
    /// (Convert.ToDateTime), the others are fixed digit layouts.
    /// </summary>
    public enum TDate
    {
        [Description("Standard")] Standard = 0,
        [Description("AAAAMMJJ")] YYYYMMDD = 1,
        [Description("AAAA-MM-JJ")] YYYY_MM_DD = 2,
        [Description("AAMMJJ")] YYMMDD = 3,
    }
}
