using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour de la ligne de clé No.
    /// </summary>
    public partial class InstructionUpdate : InsUpdateMagic
    {
        public InstructionUpdate(string Table, IEnumerable<Field> Fields, string No) : base(Table, Fields, No) { }

        public InstructionUpdate(string Table, Field Field, string No) : base(Table, Field, No) { }

        public InstructionUpdate(string Table, IEnumerable<Field> Fields, long No) : base(Table, Fields, No) { }
    }
}
