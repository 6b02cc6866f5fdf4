using System;
using RepGestionBase;

namespace piu_ClientApi
{
    /// <summary>Links to pages of the program's web API that the till gives to its customers.</summary>
    public static class URLAPI
    {
        /// <summary>
        /// The link of the page listing the service tickets of the store (method ListTicketService
        /// of the web API, WebAPI.WebServiceURI): handed to Lien, which is not called when the
        /// environment has no web API address.
        /// </summary>
        public static void ListLinkTicketService(RepEnvironment Environnement, Action<string> Lien)
        {
            if (Environnement == null || Environnement.WebAPI == null || string.IsNullOrEmpty(Environnement.WebAPI.WebServiceURI))
                return;
            Uri uri = Environnement.WebAPI.CreateURI("method=ListTicketService&magasin=" + Environnement.NoMagasin);
            if (uri != null && uri.IsAbsoluteUri)
                Lien?.Invoke(uri.ToString());
        }
    }
}
