namespace Listes
{
    /// <summary>
    /// An editor of a list cell that can go back to its empty entry (after an abandoned entry,
    /// "AB" typed in the cell).
    /// </summary>
    public interface iDefaut
    {
        void Defaut();
    }
}
