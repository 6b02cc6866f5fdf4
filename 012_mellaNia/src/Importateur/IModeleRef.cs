namespace mellaNia.Importateur
{
    /// <summary>
    /// Mark of the importers of models and articles (IModele, IModeleNew), the importers whose
    /// rows the reference tables (ref_*) of a supplier map to the program's.
    /// </summary>
    public interface IModeleRef
    {
    }
}
