using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion changée en mise à jour quand une ligne a déjà la valeur du premier champ (la clé
    /// de la ligne, ex. no_critmod de prioreappro, md5 de filecontrol).
    /// </summary>
    public partial class InstInsToUpdate : InstInsertToUpdateMagic
    {
        public InstInsToUpdate(string Table, params Field[] Fields) : base(Table, new[] { Fields.First(f => f != null).Name }, Fields) { }

        public InstInsToUpdate(string Table, IEnumerable<Field> Fields) : this(Table, Fields.ToArray()) { }
    }
}
