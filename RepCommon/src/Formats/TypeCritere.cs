namespace RepCommon.Formats
{
    /// <summary>How the lists show a criterion (niveau1, niveau2...; parameter "TypeCritere"): Libellé, by its label.</summary>
    public enum TypeCritere
    {
        Libellé,
    }
}
