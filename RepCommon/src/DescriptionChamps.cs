using System;
using System.Collections.Generic;

namespace RepCommon
{
    /// <summary>Les champs d'une table dans l'ordre de la table</summary>
    public partial class DescriptionChamps : List<DescriptionChamp>
    {
        /// <summary>The field named (without case), or null.</summary>
        public DescriptionChamp ReturnObject(string name)
        {
            int i = ReturnPos(name);
            return i >= 0 ? this[i] : null;
        }

        /// <summary>Position of the field named (without case), -1 when absent.</summary>
        public int ReturnPos(string name)
        {
            if (name == null) return -1;
            string n = name.Trim();
            return FindIndex(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase));
        }
    }
}
