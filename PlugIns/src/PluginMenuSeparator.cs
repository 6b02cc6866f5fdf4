using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// A separator at the end of the menu named by the path ("&amp;Stock|": in the Stock menu).
    /// </summary>
    public partial class PluginMenuSeparator : PluginEntry
    {
        public PluginMenuSeparator(string path, params CSTRights[] rights) : base("", path, rights)
        {
        }

        public override bool IsMenuEntry
        {
            get { return true; }
        }

        /// <summary>The menu levels holding the separator (the path without its empty tail).</summary>
        public string[] MenuPath
        {
            get { return Label.TrimEnd('|').Split('|'); }
        }
    }
}
