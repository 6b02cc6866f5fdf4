using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InstInsertLienMagic
    {
        /// <summary>
        /// Link row of the two values given; a value left empty is the key of the insert this link
        /// is attached to (Instruction.Instructions), given to it when that insert is applied.
        /// </summary>
        public InstInsertLienMagic(string Table, Field Lien, Field Valeur, bool ForceUpdateMaster)
            : base(Table, new[] { Lien, Valeur }.Where(f => f != null && !(f.Value == null || f.Value is string s && s == "")).ToArray(), ForceUpdateMaster) { }
    }
}
