using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ralrifen_Systeme.IMail
{
    /// <summary>
    /// Access to the SMS provider's REST API. The provider knows the customer by the licence's
    /// customer code and pass phrase (the maker's services credential); its address is the setting
    /// SmsApiURL (appSettings of Polaris.exe.config, overridden by POLARIS_SMS_URL; the stand-in
    /// stubs/sms_server.py). An unlicensed program has no SMS account.
    /// </summary>
    public static class UMessageSMS
    {
        /// <summary>The provider's address: POLARIS_SMS_URL or the setting SmsApiURL.</summary>
        public static string SmsApiURL
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("POLARIS_SMS_URL");
                if (string.IsNullOrWhiteSpace(url))
                {
                    try { url = ConfigurationManager.AppSettings["SmsApiURL"]; } catch (ConfigurationErrorsException) { url = null; }
                }
                return string.IsNullOrWhiteSpace(url) ? null : url.Trim();
            }
        }

        /// <summary>
        /// An HttpClient addressed to the provider with the account's credentials. Throws when the
        /// program has no licence (no customer code, hence no SMS account) or no provider is set.
        /// </summary>
        public static HttpClient CreateSmsApiHttpClient(IOLicence.IOLicence Licence)
        {
            if (Licence == null || string.IsNullOrEmpty(Licence.CustomerCode))
                throw new InvalidOperationException(LoadResources.LoadPack.Translate("Aucun compte SMS : le programme n'est pas licencié."));
            string url = SmsApiURL;
            if (url == null)
                throw new InvalidOperationException(LoadResources.LoadPack.Translate("Aucun service SMS n'est réglé (SmsApiURL)."));
            var client = new HttpClient { BaseAddress = new Uri(url.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(60) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(Licence.CustomerCode + ":" + (Licence.Passphrase ?? ""))));
            return client;
        }
    }
}
