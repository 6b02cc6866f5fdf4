/*
 * Grouping settings for a mini fiche field: a query, a where clause, aliases for label, data,
 * format and reference, and a diff-only flag.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class GroupsChampMiniFiche
    {
        public string Requete { get; set; }
        public string Where { get; set; }
        public string AliasLibelle { get; set; }
        public string AliasData { get; set; }
        public string AliasFormat { get; set; }
        public bool IsDiffOnly { get; set; }
        public string AliasReference { get; set; }
    }
}
