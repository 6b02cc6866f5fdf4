namespace Ventes
{
    /// <summary>An edit box of the sale lists that can be put back to its default value (after an abandon).</summary>
    public interface iDefaut
    {
        void Defaut();
    }
}
