using System;
using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>The lists of a licence, by name.</summary>
    public partial class IOLicenceLists
    {
        readonly Dictionary<string, IOLicenceList> _Lists = new Dictionary<string, IOLicenceList>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The list named, null when the licence carries none.</summary>
        public IOLicenceList GetList(string Name)
        {
            if (Name == null) return null;
            _Lists.TryGetValue(Name, out IOLicenceList l);
            return l;
        }

        public int Count => _Lists.Count;
    }
}
