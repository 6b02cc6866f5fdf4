namespace Browse
{
    public partial class BrowseColumnHeader
    {
        /// <summary>The column is read (its ChampSQL) but not shown.</summary>
        public bool NonVisible { get; set; }

        /// <summary>The column shows a total line under its cells.</summary>
        public bool AutoTotal { get; set; }
    }
}
