namespace RepGestionSQL.ServerSide
{
    /// <summary>
    /// Rights of the user of a web service session (norteRo.Metier.IWebServiceSession.Rights).
    /// No caller reads a member of it yet: it only names the type.
    /// </summary>
    public partial class Rights
    {
    }
}
