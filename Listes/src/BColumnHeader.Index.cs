namespace Listes
{
    public partial class BColumnHeader
    {
        /// <summary>Position of the column in its list's columns (-1: in no list); the index of its
        /// cell in a line's data.</summary>
        public int Index => ListView == null ? -1 : ListView.Columns.IndexOf(this);
    }
}
