namespace Listes
{
    public partial class BListViewItem
    {
        /// <summary>The look of the line (null: the alternate colours of its list).</summary>
        public BStyle Style;
    }
}
