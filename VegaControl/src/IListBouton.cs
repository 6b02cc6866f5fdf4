namespace VegaControl
{
    /// <summary>
    /// A button a list drives (create, modify, select, clone, delete): the list enables it when
    /// its action applies to the current row.
    /// </summary>
    public interface IListBouton
    {
        bool Enabled { get; set; }
    }
}
