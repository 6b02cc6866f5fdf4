namespace RepGestionBase.Replication
{
    public partial class Field
    {
        /// <summary>
        /// True: the value is an SQL expression (a number, a computation on the row's
        /// columns) written as it is, not a value passed as a parameter.
        /// </summary>
        public bool IsNumeric;
    }
}
