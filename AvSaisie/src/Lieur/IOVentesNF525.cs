namespace AvSaisie.Lieur
{
    /// <summary>
    /// The controller of the NF525 sale screen (Ventes.OVentesNF525), as the binder of
    /// the screens knows it: the screens of other assemblies hold it through this interface
    /// without referencing the sale assembly. The first commit names it three ways
    /// (IOVentesNF525, AvSaisie.Lieur.IOVentesNF525, Lieur.IOVentesNF525): this one interface.
    /// No member of it is called outside the sale assembly.
    /// </summary>
    public interface IOVentesNF525
    {
    }
}
