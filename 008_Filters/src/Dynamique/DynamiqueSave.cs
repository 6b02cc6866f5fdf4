/*
 * Stores dynamic filters: DynamiqueSave pairs an identifier with the filter's XML text, and
 * DynamiqueSaves keys such entries by string, adding a name, a numeric id and an
 * include-or-exclude mode for the whole set.
 */
using System;
using Filters.Extractor;
using TemplateObjet;
using logger;

namespace Filters.Dynamique
{
    [Serializable]
    public class DynamiqueSave 
    {
        /// <summary>
        /// Identifiant du filtre dynamique dans le ficheir dynamique.xml
        /// </summary>
        public String Id = "";
        public String XMLFilter = "";

        public DynamiqueSave()
        {
        }

        public DynamiqueSave(String Id, String XMLFilter)
        {
            this.Id = Id;
            this.XMLFilter = XMLFilter;
        }
    }
    
    [Serializable]
    public class DynamiqueSaves : DictionaryBis<string, DynamiqueSave>
    {
        /// <summary>Filtre Inclusif ou Exclusif</summary>
        public Filter.FilterMode FilterMode;
        public int Id;
        public string Name = "";

        public DynamiqueSaves()
        {
        }

        /// <summary>
        /// FilterMode keeps its default value here; only Name and Id are set.
        /// </summary>
        public DynamiqueSaves(string Name, Int32 Id)
        {
            this.Id = Id;
            this.Name = Name;
        }
    }
}
