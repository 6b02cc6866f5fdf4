using System;
using System.Configuration;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Addresses of the outside services that the business objects call, from the settings of
    /// the program (appSettings of Polaris.exe.config), overridden by environment variables:
    /// ViesURL / POLARIS_VIES_URL: base of the VAT-number check service (VIES REST API; the
    /// stand-in stubs/vies_server.py by default).
    /// </summary>
    public static class ServicesExterieurs
    {
        public static string ViesURL
        {
            get { return Get("ViesURL", "POLARIS_VIES_URL", "http://127.0.0.1:8766/taxation_customs/vies/rest-api").TrimEnd('/'); }
        }

        static string Get(string Cle, string Variable, string Defaut)
        {
            string v = Environment.GetEnvironmentVariable(Variable);
            if (!string.IsNullOrEmpty(v))
                return v;
            try { v = ConfigurationManager.AppSettings[Cle]; } catch (ConfigurationErrorsException) { v = null; }
            return string.IsNullOrEmpty(v) ? Defaut : v;
        }
    }
}
