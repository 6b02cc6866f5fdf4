using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InstInsertLienMagic
    {
        /// <summary>
        /// A link row between two rows is inserted only when the rows it links exist: a key
        /// bound to a row of the batch that was not written (no key allotted, nothing to link) skips
        /// the link.
        /// </summary>
        public override void Appliquer(ExecutionReplication X)
        {
            string pk = X.Schema.ClePrimaire(Table);
            if (Fields.OfType<MagicField>().Any(f => f.Name != pk && f.IsNew && (f.Value == null || f.Value as string == "")))
                return;
            base.Appliquer(X);
        }
    }
}
