namespace RepCommon
{
    /// <summary>Une table (ou vue) du schéma et ses champs</summary>
    public partial class InfoTable
    {
        public readonly string Name;
        public readonly bool IsView;
        public readonly DescriptionChamps Champs = new DescriptionChamps();

        public InfoTable(string Name, bool IsView = false)
        {
            this.Name = Name;
            this.IsView = IsView;
        }

        public override string ToString() => Name;
    }
}
