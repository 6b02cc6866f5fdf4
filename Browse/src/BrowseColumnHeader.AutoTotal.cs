namespace Browse
{
    public partial class BrowseColumnHeader
    {
        /// <summary>The column shows a total line under its cells.</summary>
        public bool AutoTotal { get; set; }
    }
}
