namespace RepMetier
{
    /// <summary>
    /// Objet typé au-dessus d'une ligne d'un objet métier.
    /// </summary>
    public partial interface IMetierData
    {
        TClassTable ClassTable { get; }
    }
}
