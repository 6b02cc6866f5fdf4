/*
 * Static filter definition: replacement token, filter, query text and excluded tables, empty by
 * default.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class FiltreStatique
    {
        public string Remplacer { get; set; }
        public string Filtre { get; set; }
        public string QueryFiltre { get; set; }
        public string[] FixExcludeTable { get; set; } = new string[0];
    }
}
