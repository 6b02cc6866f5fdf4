using System.Collections.Generic;

namespace PlugIns
{
    // The list of loaded plug-ins. The loader of the program (PluginManager.LoadFromFolder) fills
    // it; until that loader is folded into this assembly, plug-ins are registered with Register.
    public static partial class PluginManager
    {
        private static readonly List<Plugin> _Plugins = new List<Plugin>();

        /// <summary>The loaded plug-ins, in loading order.</summary>
        public static Plugin[] Plugins
        {
            get { lock (_Plugins) return _Plugins.ToArray(); }
        }

        /// <summary>Adds a loaded plug-in (once).</summary>
        public static void Register(Plugin Plugin)
        {
            lock (_Plugins)
            {
                if (Plugin != null && !_Plugins.Contains(Plugin))
                    _Plugins.Add(Plugin);
            }
        }
    }
}
