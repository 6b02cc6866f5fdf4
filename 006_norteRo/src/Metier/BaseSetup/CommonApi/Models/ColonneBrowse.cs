/*
 * Describes one configurable browse column, read by CategorieBrowse's sort, cursor and page
 * builders.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class ColonneBrowse : iCondition
    {
        public string Titre { get; set; }
        public bool isTriable { get; set; }
        public string Alias { get; set; }
        public int? IndexAlias { get; set; } = -1;
        public string ClassEx { get; set; }
        /// <summary>
        /// Condition sous forme d’expression booléenne valable en C#
        /// </summary>
        public string Condition { get; set; }
        public string Sql { get; set; }
        /// <summary>
        /// An Index of zero or more marks a selected column; null or the default -1 counts as below
        /// zero.
        /// </summary>
        public int? Index { get; set; } = -1;
        public string Format { get; set; }
        public bool Visible { get; set; } = true;
        public string Option { get; set; }
        public bool ActifUser { get; set; } = true;
    }
}
