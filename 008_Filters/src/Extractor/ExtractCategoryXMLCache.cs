/*
 * Holds a string array and an ExtractItem array as public fields; XML handling comes from
 * SerializableXml, and the parameterless constructor leaves both null.
 */
using TemplateObjet;

namespace Filters.Extractor
{
    public class ExtractCategoryXMLCache : SerializableXml<ExtractCategoryXMLCache>
    {
        public string[] Branches;
        public ExtractItem[] ExtractItems;
        public ExtractCategoryXMLCache() { }
        public ExtractCategoryXMLCache(string[] Branches, ExtractItem[] Extracts)
        {
            this.Branches = Branches;
            ExtractItems = Extracts;
        }
    }
}
