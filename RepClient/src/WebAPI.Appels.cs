using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Calls of the server's web API: GET WebServiceURI?method=NAME&amp;session=ID&amp;args.
    /// </summary>
    public partial class WebAPI
    {
        /// <summary>Address of the server's web API (from the settings); empty when none.</summary>
        public string WebServiceURI { get; set; } = "";

        /// <summary>Session of the connected user on the server.</summary>
        public string SessionID { get; set; } = "";

        /// <summary>The arguments as a URL query string (name=value&amp;...).</summary>
        public static string ToArgs(NameValueCollection nvc)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string k in nvc.AllKeys)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(HttpUtility.UrlEncode(k)).Append('=').Append(HttpUtility.UrlEncode(nvc[k] ?? ""));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Calls METHOD with the arguments and returns the server's answer (the caller disposes
        /// it). Throws when no web API address is set or the server answers an error.
        /// </summary>
        public HttpWebResponse Get(ProgressTraitment traitment, string method, string args)
        {
            if (string.IsNullOrEmpty(WebServiceURI))
                throw new InvalidOperationException("Aucune adresse d'API web du serveur n'est définie");
            string url = WebServiceURI + (WebServiceURI.Contains("?") ? "&" : "?") + "method=" + HttpUtility.UrlEncode(method)
                + "&session=" + HttpUtility.UrlEncode(SessionID ?? "") + (string.IsNullOrEmpty(args) ? "" : "&" + args);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            return (HttpWebResponse)req.GetResponse();
        }
    }
}
