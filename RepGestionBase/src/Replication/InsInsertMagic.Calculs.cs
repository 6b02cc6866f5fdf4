using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InsInsertMagic
    {
        /// <summary>Insert of the fields, with columns computed when the row is written (AutoCode...).</summary>
        public InsInsertMagic(string Table, Field[] Fields, AutoCalcul[] Calculs)
            : this(Table, (Fields ?? new Field[0]).Concat((Calculs ?? new AutoCalcul[0]).Cast<Field>()).ToArray()) { }
    }
}
