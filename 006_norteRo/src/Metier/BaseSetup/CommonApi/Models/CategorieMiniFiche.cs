/*
 * Holds a mini fiche definition: its query, where clause, key alias and ChampMiniFiche fields.
 * CollectDependencyUID reports only its own GUID as a dependency.
 */
using System.Collections.Generic;
using TemplateObjet;
using TemplateObjet.Interfaces;

namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class CategorieMiniFiche : SerializableXml<CategorieMiniFiche>, IRemoteFileDesc
    {
        public List<string> CollectDependencyUID()
        {
            return new List<string> { GUID };
        }
        public string GUID { get; set; }
        public string Libelle { get; set; }
        public string Requete { get; set; }
        public string Where { get; set; }
        public string AliasNo { get; set; }
        public List<ChampMiniFiche> Champs = new List<ChampMiniFiche>();
    }
}
