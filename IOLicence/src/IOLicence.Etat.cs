using System;
using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>
    /// The licence in force (what the start and the licence screen read). Without a
    /// licence accepted by the maker's signature the program runs unlicensed: no option, release 0.
    /// </summary>
    public partial class IOLicence
    {
        private readonly List<IOLicenceOptions> _OptionsH2 = new List<IOLicenceOptions>();

        /// <summary>The state of a program with no accepted licence.</summary>
        public static IOLicence NonLicencie()
        {
            return new IOLicence();
        }

        /// <summary>True only for a licence whose signature was checked.</summary>
        public bool Valide { get; protected set; }

        /// <summary>Major release the licence covers (0: none).</summary>
        public int ReleaseInt { get; protected set; }

        public string LicenceID { get; protected set; } = "";

        public IOLicenceOptions[] Options
        {
            get { return _OptionsH2.ToArray(); }
        }

        public bool HaveOption(IOLicenceOptions option)
        {
            return Valide && _OptionsH2.Contains(option);
        }

        public bool ContainsAll(IOLicenceOptions[] options)
        {
            if (options == null) return true;
            foreach (IOLicenceOptions o in options)
                if (!HaveOption(o)) return false;
            return true;
        }
    }
}
