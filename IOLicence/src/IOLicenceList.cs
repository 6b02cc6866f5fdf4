using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>A named list of values carried by the licence (e.g. the approved "OPN-2001" serials).</summary>
    public partial class IOLicenceList
    {
        public readonly string Name;
        public readonly List<string> Values = new List<string>();

        public IOLicenceList(string Name)
        {
            this.Name = Name ?? "";
        }
    }
}
