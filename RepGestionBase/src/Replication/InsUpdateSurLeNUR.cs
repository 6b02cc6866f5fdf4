using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour d'une ligne faite par le site (NUR) qui la possède ; sur une base seule, la
    /// ligne de la clé donnée est mise à jour.
    /// </summary>
    public partial class InsUpdateSurLeNUR : InsUpdateMagic
    {
        public InsUpdateSurLeNUR(string Table, IEnumerable<Field> Fields, object Where) : base(Table, Fields, Where) { }
    }
}
