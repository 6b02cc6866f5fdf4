using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Liste de champs d'une instruction.
    /// </summary>
    public partial class Fields : List<Field>
    {
        public Fields() { }

        public Fields(IEnumerable<Field> Fields) : base(Fields) { }

        public Field this[string Name] => this.FirstOrDefault(f => f.Name == Name);

        /// <summary>
        /// Le champ de ce nom (null s'il n'y est pas).
        /// </summary>
        public Field ReturnObject(string Name) => this[Name];

        public bool Contains(string Name) => this.Any(f => f.Name == Name);
    }
}
