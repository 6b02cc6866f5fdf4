using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InsUpdateMagic
    {
        /// <summary>The keys of the rows to update, given by AddFilter (null: Where).</summary>
        public List<object> Filtres;

        /// <summary>
        /// The update is made on the rows whose key is one of these values (null values
        /// left out; none left: nothing is updated).
        /// </summary>
        public InsUpdateMagic AddFilter(params object[] Cles)
        {
            (Filtres = Filtres ?? new List<object>()).AddRange(Cles.Where(c => c != null));
            return this;
        }
    }
}
