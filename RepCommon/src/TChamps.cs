namespace RepCommon
{
    /// <summary>
    /// A collection of named items of the schema (the tables of InfoTables, the fields of a
    /// table's DescriptionChamps): the item of a name, found without case (null when absent).
    /// </summary>
    public interface TChamps<T>
    {
        T ReturnObject(string name);
    }
}
