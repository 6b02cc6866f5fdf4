/*
 * Maps a JSON alias to a type name and an SQL alias.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class ClassJson
    {
        public string Alias { get; set; }
        public string Type { get; set; }
        public string AliasSql { get; set; }
    }
}
