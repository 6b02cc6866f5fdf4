using System;

namespace TemplateObjet.API
{
    /// <summary>
    /// The address of a page of the web client (the receipt, a prepaid card, a service voucher...
    /// the customer opens online). An absolute address is kept as it is; a relative one is placed
    /// under the web client's address: env POLARIS_WEBCLIENT_URL, else appSettings WebClientURL.
    /// </summary>
    public class AdresseWebClient
    {
        readonly string _Adresse;

        public AdresseWebClient(string Adresse)
        {
            _Adresse = (Adresse ?? "").Trim();
        }

        public static string Base
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("POLARIS_WEBCLIENT_URL");
                if (string.IsNullOrEmpty(v))
                {
                    try { v = System.Configuration.ConfigurationManager.AppSettings["WebClientURL"]; }
                    catch (System.Configuration.ConfigurationErrorsException) { v = null; }
                }
                return (v ?? "").TrimEnd('/');
            }
        }

        /// <summary>The full address of the page ("" when there is none).</summary>
        public string ToURL()
        {
            if (_Adresse == "")
                return "";
            Uri absolu;
            if (Uri.TryCreate(_Adresse, UriKind.Absolute, out absolu) && (absolu.Scheme == Uri.UriSchemeHttp || absolu.Scheme == Uri.UriSchemeHttps))
                return absolu.ToString();
            string b = Base;
            return b == "" ? _Adresse : b + "/" + _Adresse.TrimStart('/');
        }

        public override string ToString() => ToURL();
    }
}
