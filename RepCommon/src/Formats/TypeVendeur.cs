namespace RepCommon.Formats
{
    /// <summary>How the lists show a salesperson (parameter "TypeVendeur"): Libellé, by name.</summary>
    public enum TypeVendeur
    {
        Libellé,
    }
}
