using System;
using Filters;

namespace EditionsSpec.Etiquettes
{
    /// <summary>Settings of a label print that depend on the sheet.</summary>
    public static partial class ConfigurationPlanche
    {
        /// <summary>
        /// Adapts the user's filter to a print of labels of this sheet from documents of this kind
        /// of movement: labels are never printed for rows in quarantine (articles, models,
        /// documents), whatever the filter says.
        /// </summary>
        public static void AlterFilter(FilterComponent Filtre, PlancheEtiquettes.TypePlanche Type, Enum TypeMvt)
        {
            if (Filtre == null) return;
            Filtre.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.No;
        }
    }
}
