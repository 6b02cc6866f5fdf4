using System.Collections.Generic;

namespace TemplateObjet.Interfaces
{
    /// <summary>
    /// Description file that a remote screen (browse grid, search, mini-card) loads: it names the
    /// files (by GUID) it depends on, so that they are sent with it. (Declared in RepCommon, in its
    /// own namespace, so that the browse definitions of RepCommon implement it.)
    /// </summary>
    public interface IRemoteFileDesc
    {
        /// <summary>GUIDs of the description files this one needs (its own included).</summary>
        List<string> CollectDependencyUID();
    }
}
