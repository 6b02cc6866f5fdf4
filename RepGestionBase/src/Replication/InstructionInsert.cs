using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion simple ; une clé primaire vide ("") est allouée.
    /// </summary>
    public partial class InstructionInsert : InsInsertMagic
    {
        public InstructionInsert(string Table, params Field[] Fields) : base(Table, Fields) { }

        public InstructionInsert(string Table, IEnumerable<Field> Fields) : base(Table, Fields.ToArray()) { }
    }
}
