using System.Collections.Generic;
using System.Linq;

namespace PlugIns
{
    // The scheduled tasks and update treatments of the loaded plug-ins.
    public static partial class PluginManager
    {
        /// <summary>Adds a plug-in built by the caller (after LoadFromFolder).</summary>
        public static void Register(Plugin Plugin)
        {
            lock (_Plugins)
                if (!_Plugins.Contains(Plugin)) _Plugins.Add(Plugin);
            PluginEntry[] unused = Plugin.Entries;
        }
    }
}
