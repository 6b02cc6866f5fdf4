using AvForm;

namespace Ventes
{
    /// <summary>
    /// A sale window linked to an outside site (a sale integrated from another domain): the link
    /// (piu_ClientApi.ExternalApi.ConnectSiteExterieur) gives the copies of the receipt and the
    /// service ticket the site asked for.
    /// </summary>
    public class Vente : VForm
    {
        public object ObjConnectSiteExterieur { get; set; }
    }
}
