/*
 * Holds a search category definition: query, where and sub-where clauses, barcode and number
 * aliases, result fields and static filters. GetOptions expands a ';'-separated option string
 * through the InjectionsOption templates, and CollectDependencyUID reports only the GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using TemplateObjet.Interfaces;

namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public class CategorieRecherche : SerializableXml<CategorieRecherche>, IRemoteFileDesc
    {
        public List<string> CollectDependencyUID()
        {
            return new List<string> { GUID };
        }
        public string GUID { get; set; }
        public string Libelle { get; set; }
        public string Requete { get; set; }
        public string Where { get; set; }
        public string SousWhere { get; set; }
        public string[] InjectionsOption { get; set; }
        public string AliasCodeBarre { get; set; }
        public string AliasNo { get; set; }
        public bool OneSearch { get; set; }
        public string GetOptions(string option)
        {
            if (string.IsNullOrEmpty(option))
            {
                return "";
            }
            if (InjectionsOption == null || InjectionsOption.Length == 0)
            {
                return option;
            }
            // Values map by position. With templates ["AND x={0}"] and option "5;6", only " AND
            // x=5" is produced, because the second value has no template. An empty option gives
            // "", and with no templates the option is returned as is.
            StringBuilder sb = new StringBuilder();
            String[] opt = option.Split(';');
            for (int i = 0; i < opt.Length; i++)
            {
                if (i < InjectionsOption.Length)
                {
                    if (!string.IsNullOrEmpty(opt[i]))
                    {
                        sb.Append(' ');
                        sb.Append(InjectionsOption[i].Replace("{0}", opt[i]));
                    }
                }
            }
            return sb.ToString();
        }
        public List<ChampRecherche> Champs = new List<ChampRecherche>();
        public List<FiltreStatique> FiltresStatique = new List<FiltreStatique>();
    }
}
