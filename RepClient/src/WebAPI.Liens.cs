using System;

namespace RepClient
{
    public partial class WebAPI
    {
        /// <summary>
        /// Address on the server's web API of a link made by the server (e.g. the page of a
        /// treatment's log, ULogInfo.GetLienURL): the link added to WebServiceURI, or the link
        /// alone (relative) when no address is set; null for no link.
        /// </summary>
        public Uri CreateURI(string Lien)
        {
            if (string.IsNullOrEmpty(Lien))
                return null;
            if (string.IsNullOrEmpty(WebServiceURI))
                return new Uri(Lien, UriKind.Relative);
            return new Uri(WebServiceURI + (WebServiceURI.Contains("?") ? "&" : "?") + Lien);
        }
    }
}
