using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    public partial class InstructionDeleteMasse
    {
        /// <summary>Suppression par liste de valeurs (jointes par des virgules en {0}).</summary>
        public InstructionDeleteMasse(string Table, IEnumerable<string> Liste, string Condition, params Field[] Valeurs)
            : this(Table, string.Join(",", Liste ?? new string[0]), Condition, Valeurs)
        {
        }
    }
}
