using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Number shared by the rows written together that belong to one document spread over several
    /// rows (ligmulti, entmulti): a new key of the base, the same for every row that holds this
    /// AutoMulti.
    /// </summary>
    public partial class AutoMulti : AutoCalcul
    {
        public AutoMulti(string Name) : base(Name) { }

        public override object Calculer(ExecutionReplication X, string Table, IList<Field> Champs)
        {
            if (Calcule == null) Calcule = X.AlloueCle();
            return Calcule;
        }
    }
}
