namespace RepGestionBase.Replication
{
    public partial class InsUpdateMagic
    {
        /// <summary>Update of two columns of the row of this key.</summary>
        public InsUpdateMagic(string Table, Field Field1, Field Field2, string Where) : this(Table, new[] { Field1, Field2 })
        {
            this.Where = Where;
        }
    }
}
