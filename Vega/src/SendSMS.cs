using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralrifen_Systeme.IMail;
using RepGestionBase;

namespace Vega.PolarisMailing
{
    /// <summary>
    /// The SMS campaigns of the customer's account at the SMS provider (REST API reached through
    /// UMessageSMS.CreateSmsApiHttpClient): credit balance, creation of a campaign from a mail
    /// merge (header "Portable;Field..." then one line a recipient, the message holding #Field#),
    /// scheduling, cancellation, history and the numbers the provider refused or that answered STOP.
    /// </summary>
    public class SendSMS
    {
        /// <summary>Why the provider reports a number.</summary>
        public enum CodeDeRetour
        {
            /// <summary>The recipient answered STOP: no more SMS.</summary>
            Stop,
            /// <summary>The number is not a valid mobile number.</summary>
            NumeroInvalide,
        }

        /// <summary>A number reported by the provider for a campaign.</summary>
        public class AdresseInvalide
        {
            public string Tel = "";

            public CodeDeRetour CodeDeRetour;
        }

        readonly IOLicence.IOLicence _Licence;

        public SendSMS(ContexteMetier ContexteMetier)
        {
            _Licence = ContexteMetier?.IOLicence;
        }

        string Compte => "accounts/" + Uri.EscapeDataString(_Licence?.CustomerCode ?? "");

        /// <summary>Credits left on the account.</summary>
        public int GetSoldeSMS(ContexteMetier ContexteMetier)
        {
            JObject r = Appel(HttpMethod.Get, Compte + "/balance", null) as JObject;
            return r?.Value<int>("balance") ?? 0;
        }

        /// <summary>
        /// Creates the campaign of this mail merge, sent at ExpeditionDate. EnvoiAuto: scheduled at
        /// once; otherwise it waits as a draft for SetPlanifierEnvoi.
        /// </summary>
        public Campaign SetEnvoiPublicPostage(ContexteMetier ContexteMetier, string Libelle, string Corps, StringBuilder Publipostage, DateTime ExpeditionDate, bool EnvoiAuto)
        {
            var demande = new JObject
            {
                ["name"] = Libelle ?? "",
                ["message"] = Corps ?? "",
                ["mailmerge"] = Publipostage?.ToString() ?? "",
                ["sendDate"] = ExpeditionDate.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                ["auto"] = EnvoiAuto,
            };
            return Appel(HttpMethod.Post, Compte + "/campaigns", demande).ToObject<Campaign>();
        }

        /// <summary>Schedules a draft campaign for its send date.</summary>
        public Campaign SetPlanifierEnvoi(ContexteMetier ContexteMetier, int id_travail)
        {
            return Appel(HttpMethod.Post, Compte + "/campaigns/" + id_travail + "/schedule", new JObject()).ToObject<Campaign>();
        }

        /// <summary>Cancels a campaign not sent yet (its credits come back).</summary>
        public Campaign SetAnnulerEnvoi(ContexteMetier ContexteMetier, int id_travail)
        {
            return Appel(HttpMethod.Post, Compte + "/campaigns/" + id_travail + "/cancel", new JObject()).ToObject<Campaign>();
        }

        /// <summary>The campaigns created between the two dates (UTC).</summary>
        public List<Campaign> GetObtenirHistorique(ContexteMetier ContexteMetier, DateTime Debut, DateTime Fin)
        {
            string q = "?from=" + Uri.EscapeDataString(Debut.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture))
                     + "&to=" + Uri.EscapeDataString(Fin.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
            return Appel(HttpMethod.Get, Compte + "/campaigns" + q, null).ToObject<List<Campaign>>();
        }

        /// <summary>Adds to Adresses the numbers of the campaign refused or that answered STOP.</summary>
        public void GetAdressesInvalidesSMS(ContexteMetier ContexteMetier, int id_travail, List<AdresseInvalide> Adresses)
        {
            foreach (JToken t in Appel(HttpMethod.Get, Compte + "/campaigns/" + id_travail + "/invalid", null))
            {
                CodeDeRetour code;
                if (!Enum.TryParse((string)t["code"], true, out code)) continue;
                Adresses.Add(new AdresseInvalide { Tel = (string)t["tel"] ?? "", CodeDeRetour = code });
            }
        }

        JToken Appel(HttpMethod Methode, string Chemin, JObject Corps)
        {
            return Task.Run(async () =>
            {
                using (HttpClient client = UMessageSMS.CreateSmsApiHttpClient(_Licence))
                using (var request = new HttpRequestMessage(Methode, Chemin))
                {
                    if (Corps != null)
                        request.Content = new StringContent(Corps.ToString(Formatting.None), Encoding.UTF8, "application/json");
                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        ThrowIfError(response, body);
                        return string.IsNullOrWhiteSpace(body) ? (JToken)new JObject() : JToken.Parse(body);
                    }
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>An answer in error becomes an exception carrying the provider's message.</summary>
        internal static void ThrowIfError(HttpResponseMessage Response, string Body)
        {
            if (Response.IsSuccessStatusCode) return;
            string message = Body;
            try { message = (string)JObject.Parse(Body)["error"] ?? Body; } catch (JsonException) { }
            throw new InvalidOperationException(LoadResources.LoadPack.StringFormat("Service SMS : {0} ({1})", message, (int)Response.StatusCode));
        }
    }
}
