/*
 * Describes one search result field: alias, ClassEx and condition text.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class ChampRecherche : iCondition
    {
        public string Alias { get; set; }
        public string ClassEx { get; set; }
        public string Condition { get; set; }
    }
}
