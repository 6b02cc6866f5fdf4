namespace RepGestionBase.Replication
{
    public abstract partial class Instruction
    {
        /// <summary>
        /// The fields the instruction writes (insertions and updates; null for the others). The
        /// instructions that write fields give theirs.
        /// </summary>
        public Fields Fields => FieldsEcrits;

        protected virtual Fields FieldsEcrits => null;
    }

    public partial class InsInsertMagic
    {
        protected override Fields FieldsEcrits => Fields;
    }

    public partial class InsUpdateMagic
    {
        protected override Fields FieldsEcrits => Fields;
    }

    public partial class InstInsertToUpdateMagic
    {
        protected override Fields FieldsEcrits => Fields;
    }
}
