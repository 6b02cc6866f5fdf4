namespace RepMetier
{
    /// <summary>
    /// Reading context of an object: the root row whose rows are already read, so that a partial
    /// read (TClassTable.Read with a context) completes that object.
    /// </summary>
    public partial class ContexteDeLecture
    {
        public readonly TClassTable Racine;

        ContexteDeLecture(TClassTable Racine)
        {
            this.Racine = Racine;
        }

        public static ContexteDeLecture ReBuildContexteDeLecture(TClassTable Racine)
        {
            return new ContexteDeLecture(Racine);
        }
    }
}
