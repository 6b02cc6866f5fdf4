/*
 * Names a browse filter with its label, SQL text and GUID.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class FiltreBrowse
    {
        public string Libelle { get; set; }
        public string SQL { get; set; }
        public string GUID { get; set; }
    }
}
