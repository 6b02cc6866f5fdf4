using System.Linq;

namespace PlugIns
{
    // The update treatments of the loaded plug-ins (PluginManager lives below, in Parametre, and
    // cannot see this type).
    public partial class PluginMAJTraitment
    {
        /// <summary>Every update treatment offered by the loaded plug-ins.</summary>
        public static PluginMAJTraitment[] Tous => PluginManager.EntriesOf<PluginMAJTraitment>();

        /// <summary>The update treatment of that name (case ignored; null if none).</summary>
        public static PluginMAJTraitment Trouver(string Nom) => Tous.FirstOrDefault(c => string.Equals(c.Nom, Nom, System.StringComparison.OrdinalIgnoreCase));
    }
}
