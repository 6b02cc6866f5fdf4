namespace RepCommon
{
    /// <summary>
    /// Constantes partagées des envois au réplicateur (RepPriorities, JobTypes).
    /// </summary>
    public static partial class Constantes
    {
    }
}
