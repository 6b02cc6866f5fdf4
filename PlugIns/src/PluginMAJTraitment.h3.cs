using System.Linq;

namespace PlugIns
{
    // The update treatments of the loaded plug-ins (PluginManager lies under 008_Filters, in
    // Parametre, and cannot name this class: these lookups stand here).
    public partial class PluginMAJTraitment
    {
        /// <summary>Every update treatment offered by the plug-ins.</summary>
        public static PluginMAJTraitment[] MAJTraitments => PluginManager.Entries.OfType<PluginMAJTraitment>().ToArray();

        /// <summary>The update treatment of that name (case ignored; null if none).</summary>
        public static PluginMAJTraitment FindMAJTraitment(string Nom) => MAJTraitments.FirstOrDefault(c => string.Equals(c.Nom, Nom, System.StringComparison.OrdinalIgnoreCase));
    }
}
