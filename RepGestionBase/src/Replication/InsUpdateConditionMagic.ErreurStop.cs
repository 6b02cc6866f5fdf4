using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    public partial class InsUpdateConditionMagic
    {
        /// <summary>
        /// Update of the rows meeting Condition; ErreurStop false: a failure of this update does
        /// not stop the rest of the send.
        /// </summary>
        public InsUpdateConditionMagic(string Table, IEnumerable<Field> Fields, string Condition, bool ErreurStop) : base(Table, Fields, Condition)
        {
            this.ErreurStop = ErreurStop;
        }
    }
}
