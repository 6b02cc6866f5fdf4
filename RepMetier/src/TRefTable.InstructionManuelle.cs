using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TRefTable
    {
        /// <summary>
        /// Instruction written for a row of a table whose TypeInsWrite is TYPE_MANUAL: the table
        /// class gives its own instruction (Fields: the values to write; for a new row the key
        /// comes first as a MagicField on the row's magic number). Null: the row is written by
        /// the plain insert/update.
        /// </summary>
        public virtual Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
        {
            return null;
        }
    }
}
