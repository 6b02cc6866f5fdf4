using System;

namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    /// <summary>
    /// Field shown on the quick-detail card.
    /// </summary>
    public class ChampMiniFiche : iCondition
    {
        public string Alias { get; set; }
        public string AliasFormat { get; set; }
        public string Titre { get; set; }
        /// <summary>
        /// Condition sous forme d’expression booléenne valable en C#
        /// </summary>
        public string Condition { get; set; }
        public bool ForceAffichage { get; set; }
        /// <summary>
        /// Media type stored as an integer.
        /// </summary>
        public int TypeMedia { get; set; }
        public GroupsChampMiniFiche Groups { get; set; }
        /// <summary>
        /// Outrepasse le paramétrage dans les options (Affichage des infos complémentaires (?))
        /// Utilisé pour désactiver les champs d'affichage conditionné par une option (date barrée par exemple)
        /// </summary>
        public bool IgnoreLeParamtrageAffichage{ get; set; }
        /// <summary>
        /// Kept out of serialization. -1 by default.
        /// </summary>
        [NonSerialized]
        public int index = -1;
        [NonSerialized]
        public int indexFormat = -1;
    }
}
