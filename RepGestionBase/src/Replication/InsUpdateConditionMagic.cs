using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour sous condition dont les valeurs peuvent être des numéros magiques.
    /// </summary>
    public partial class InsUpdateConditionMagic : InstructionUpdateWithCondition
    {
        public InsUpdateConditionMagic(string Table, IEnumerable<Field> Fields, string Condition, params Field[] Valeurs) : base(Table, Fields, Condition, Valeurs) { }

        public InsUpdateConditionMagic(string Table, Field Field, string Condition, params Field[] Valeurs) : base(Table, Field, Condition, Valeurs) { }
    }
}
