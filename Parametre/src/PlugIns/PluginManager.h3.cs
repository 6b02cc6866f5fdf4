using System.Collections.Generic;

namespace PlugIns
{
    public static partial class PluginManager
    {
        /// <summary>
        /// The loaded plug-ins, in loading order (what the filter catalogue walks through).
        /// </summary>
        public static IEnumerable<Plugin> DefaultManager
        {
            get { return Plugins; }
        }
    }
}
