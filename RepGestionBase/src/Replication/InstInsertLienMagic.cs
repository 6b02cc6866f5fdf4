using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion d'une ligne de lien entre deux lignes désignées par leurs numéros magiques
    /// (résolus à l'application) ; la clé de la ligne de lien est allouée.
    /// </summary>
    public partial class InstInsertLienMagic : InsInsertMagic
    {
        public InstInsertLienMagic(string Table, IEnumerable<Field> Fields) : base(Table, Fields.ToArray()) { }

        public InstInsertLienMagic(string Table, IEnumerable<Field> Fields, bool ForceUpdateMaster) : base(Table, Fields.ToArray(), ForceUpdateMaster) { }
    }
}
