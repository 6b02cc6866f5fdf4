namespace RepGestionBase.Replication
{
    public partial class Field
    {
        /// <summary>
        /// Nullable: the value may be null (NULL is written); isStringEval: the value is
        /// an SQL expression written as it is (IsNumeric).
        /// </summary>
        public Field(string Name, object Value, bool Nullable = false, bool isStringEval = false) : this(Name, Value)
        {
            IsNumeric = isStringEval;
        }
    }
}
