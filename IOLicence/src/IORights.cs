using System;
using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>
    /// The rights of the connected user (from the rights of the user's profile).
    /// </summary>
    public partial class IORights
    {
        private CSTRights _Rights;

        public IORights(CSTRights rights)
        {
            _Rights = rights;
        }

        /// <summary>Rights from their names (as a profile stores them); unknown names are ignored.</summary>
        public static IORights FromNames(IEnumerable<string> noms)
        {
            CSTRights r = CSTRights.r_Default;
            foreach (string n in noms)
            {
                CSTRights one;
                if (n != null && Enum.TryParse(n.Trim(), out one) && Enum.IsDefined(typeof(CSTRights), one))
                    r |= one;
            }
            return new IORights(r);
        }

        public CSTRights Value
        {
            get { return _Rights; }
        }

        /// <summary>True when every right asked for is held (r_Default always is).</summary>
        public bool ContainsAll(params CSTRights[] rights)
        {
            if (rights == null) return true;
            foreach (CSTRights r in rights)
                if ((_Rights & r) != r) return false;
            return true;
        }
    }
}
