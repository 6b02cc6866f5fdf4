using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour de la ligne de numéro interne (clé primaire) donné.
    /// </summary>
    public partial class InstUpdateNoInterne : InsUpdateMagic
    {
        public InstUpdateNoInterne(string Table, IEnumerable<Field> Fields, object NoInterne) : base(Table, Fields, NoInterne) { }
    }
}
