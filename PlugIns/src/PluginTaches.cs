using System.Linq;

namespace PlugIns
{
    // The scheduled tasks and update treatments of the loaded plug-ins (PluginManager lives
    // below 008_Filters, these entry types above it).
    public static class PluginTaches
    {
        /// <summary>Every scheduled task offered by the plug-ins.</summary>
        public static PluginCronTache[] CronTaches => PluginManager.Entries.OfType<PluginCronTache>().ToArray();

        /// <summary>Every update treatment offered by the plug-ins.</summary>
        public static PluginMAJTraitment[] MAJTraitments => PluginManager.Entries.OfType<PluginMAJTraitment>().ToArray();

        /// <summary>The task of that label (null if none).</summary>
        public static PluginCronTache FindCronTache(string Label) => CronTaches.FirstOrDefault(c => c.Label == Label);

        /// <summary>The update treatment of that name (case ignored; null if none).</summary>
        public static PluginMAJTraitment FindMAJTraitment(string Nom) => MAJTraitments.FirstOrDefault(c => string.Equals(c.Nom, Nom, System.StringComparison.OrdinalIgnoreCase));
    }
}
