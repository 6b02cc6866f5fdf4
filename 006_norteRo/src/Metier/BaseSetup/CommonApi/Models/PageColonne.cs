/*
 * Display-side copy of a ColonneBrowse without its SQL, condition or alias index. GetColonnePages
 * builds one per selected column, then overwrites Titre, Option and ActifUser.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class PageColonne
    {
        public string Titre { get; set; }
        public bool isTriable { get; set; }
        public string Alias { get; set; }
        public string ClassEx { get; set; }
        public int? Index { get; set; }
        public string Format { get; set; }
        public bool Visible { get; set; } = true;
        public string Option { get; set; }
        public PageColonne()
        {

        }

        public bool ActifUser { get; set; } = true;

        /// <summary>
        /// Copies every shared field, including Index and the configured ActifUser, so any value
        /// left untouched matches the source column.
        /// </summary>
        public PageColonne(ColonneBrowse colonneBrowse)
        {
            Titre = colonneBrowse.Titre;
            isTriable = colonneBrowse.isTriable;
            Alias = colonneBrowse.Alias;
            ClassEx = colonneBrowse.ClassEx;
            Index = colonneBrowse.Index;
            Format = colonneBrowse.Format;
            Visible = colonneBrowse.Visible;
            Option = colonneBrowse.Option;
            ActifUser = colonneBrowse.ActifUser;
        }
    }
}
