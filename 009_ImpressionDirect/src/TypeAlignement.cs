namespace ImpressionDirect
{
    /// <summary>Alignment of a printed line.</summary>
    public enum TypeAlignement
    {
        Gauche,
        Centre,
        Droite,
    }
}
