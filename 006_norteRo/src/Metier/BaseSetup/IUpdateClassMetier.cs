/*
 * Contract to add or remove an entry identified by its internal number passed as a string.
 */
namespace norteRo.Metier.BaseSetup
{
    public interface IUpdateClassMetier
    {
        void Add(string No_Interne );
        void Remove(string No_Interne );
    }
}
