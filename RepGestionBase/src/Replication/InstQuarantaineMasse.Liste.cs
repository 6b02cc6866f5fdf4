using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    public partial class InstQuarantaineMasse
    {
        /// <summary>Mise en quarantaine des lignes de ces numéros.</summary>
        public InstQuarantaineMasse(string Table, IEnumerable<string> Liste, object Quarantaine)
            : this(Table, string.Join(",", Liste ?? new string[0]), Quarantaine)
        {
        }
    }
}
