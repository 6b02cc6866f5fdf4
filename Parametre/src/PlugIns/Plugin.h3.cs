using System.Reflection;

namespace PlugIns
{
    // Declared here, below 008_Filters, because the filter catalogue of 008 asks every plug-in for
    // its filter categories (FilterComponent.ReconstructBuildinCategories). The rest of Plugin
    // belongs with it in this assembly.
    public abstract partial class Plugin
    {
        /// <summary>
        /// Filter categories (Filters.Extractor.ExtractCategory) that this plug-in adds to the
        /// catalogue; null when it adds none.
        /// </summary>
        public virtual object[] GetFiltersCategories()
        {
            return null;
        }

        /// <summary>
        /// Names of the dynamic-filter resources of this plug-in's assembly, comma separated; null
        /// when it has none.
        /// </summary>
        public virtual string GetFiltersDynamiqueCategories()
        {
            return null;
        }

        /// <summary>
        /// Assembly holding the plug-in (its resources are read from it).
        /// </summary>
        public Assembly Assembly
        {
            get { return GetType().Assembly; }
        }
    }
}
