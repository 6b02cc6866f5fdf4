using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insert of a store (table magasin, key allotted as for InsInsertMagic); the copies the store
    /// keeps of its company's name and of its currency's symbol (t_nomsociete, t_symbole, read by
    /// the store lists) are then filled from societe and monnaies.
    /// </summary>
    public partial class InstInsertMagasin : InsInsertMagic
    {
        public InstInsertMagasin(IEnumerable<Field> Fields) : base("magasin", Fields) { }

        public override void Appliquer(ExecutionReplication X)
        {
            base.Appliquer(X);
            InstUpdateMagasin.Copies(X, Cle);
        }
    }
}
