using System;
using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InsUpdateConditionMagic
    {
        /// <summary>
        /// True (default): the updated rows are stamped as modified (t_lastmodif, when the
        /// table has it), so that the sites and caches that follow the changes see them.
        /// </summary>
        public bool MAJUpdate = true;

        public override void Appliquer(ExecutionReplication X)
        {
            if (MAJUpdate && X.Schema.ExisteColonne(Table, "t_lastmodif") && !Fields.Any(f => f.Name == "t_lastmodif"))
                Fields.Add(new Field("t_lastmodif", DateTime.Now));
            base.Appliquer(X);
        }
    }
}
