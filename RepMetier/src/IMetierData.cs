namespace RepMetier
{
    /// <summary>
    /// Marque les objets typés au-dessus des lignes d'un objet métier (lignes, détails, périodes...).
    /// </summary>
    public partial interface IMetierData
    {
    }
}
