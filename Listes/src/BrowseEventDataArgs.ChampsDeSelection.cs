namespace Listes
{
    public partial class BrowseEventDataArgs
    {
        /// <summary>The keys of the rows chosen: those of a multiple selection, or the single one.</summary>
        public object[] ChampsDeSelection => ChampDeSelection as object[] ?? (ChampDeSelection == null ? new object[0] : new[] { ChampDeSelection });
    }
}
