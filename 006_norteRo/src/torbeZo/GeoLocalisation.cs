using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using RepGestionBase;

namespace torbeZo
{
    /// <summary>
    /// Geocoding of a town (postal code, name, country) through the geocoding service named by the
    /// setting GeocodingURL (appSettings of Polaris.exe.config, overridden by POLARIS_GEOCODING_URL).
    /// The service answers GET {url}/search?postalcode=..&amp;city=..&amp;country=..&amp;countrycodes=..&amp;format=json
    /// with a JSON list of places ({"lat": "..", "lon": ".."}), best first; an empty list: not found.
    /// </summary>
    public class GeoLocalisation
    {
        public readonly string CodePostal;

        public readonly string Ville;

        public readonly string Pays;

        public readonly string IsoPays;

        /// <summary>Address of the service (null: the setting is read).</summary>
        public static string ServiceURL;

        public GeoLocalisation(string CodePostal, string Ville, string Pays, string IsoPays)
        {
            this.CodePostal = (CodePostal ?? "").Trim();
            this.Ville = (Ville ?? "").Trim();
            this.Pays = (Pays ?? "").Trim();
            this.IsoPays = (IsoPays ?? "").Trim();
        }

        /// <summary>The service address: ServiceURL, POLARIS_GEOCODING_URL or the GeocodingURL setting.</summary>
        public static string GetServiceURL()
        {
            string url = ServiceURL;
            if (string.IsNullOrWhiteSpace(url)) url = Environment.GetEnvironmentVariable("POLARIS_GEOCODING_URL");
            if (string.IsNullOrWhiteSpace(url))
            {
                try { url = ConfigurationManager.AppSettings["GeocodingURL"]; } catch (ConfigurationErrorsException) { }
            }
            if (string.IsNullOrWhiteSpace(url)) throw new InvalidOperationException("Aucun service de géolocalisation n'est réglé (GeocodingURL).");
            return url.Trim().TrimEnd('/');
        }

        /// <summary>
        /// Asks the service for the town; 0,0 when the service knows no such place. A service that
        /// cannot be reached throws.
        /// </summary>
        public Localisation LocaliseVille(ContexteReplicateur ctx)
        {
            StringBuilder url = new StringBuilder(GetServiceURL());
            url.Append("/search?format=json&limit=1");
            url.Append("&postalcode=").Append(Uri.EscapeDataString(CodePostal));
            url.Append("&city=").Append(Uri.EscapeDataString(Ville));
            if (Pays != "") url.Append("&country=").Append(Uri.EscapeDataString(Pays));
            if (IsoPays != "") url.Append("&countrycodes=").Append(Uri.EscapeDataString(IsoPays.ToLowerInvariant()));

            string reponse;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                reponse = client.DownloadString(url.ToString());
            }

            JArray places = JArray.Parse(reponse);
            if (places.Count == 0) return new Localisation(0, 0);
            JToken p = places[0];
            return new Localisation(
                double.Parse((string)p["lat"], CultureInfo.InvariantCulture),
                double.Parse((string)(p["lon"] ?? p["lng"]), CultureInfo.InvariantCulture));
        }
    }
}
