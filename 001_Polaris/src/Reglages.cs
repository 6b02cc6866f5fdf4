using System;
using System.Configuration;
using System.Linq;

namespace Polaris
{
    /// <summary>
    /// Settings of the program: Polaris.exe.config beside the program (appSettings), each value
    /// overridable by an environment variable (POLARIS_DB_HOST/PORT/NAME/USER/PASSWORD, POLARIS_USER,
    /// POLARIS_SPECIFICS, POLARIS_UPDATE_URL).
    /// </summary>
    public class Reglages
    {
        public string DbHost = "127.0.0.1";
        public int DbPort = 5432;
        public string DbName = "polaris";
        public string DbUser = "polaris";
        public string DbPassword = "polaris";
        public string Utilisateur = "admin";
        public string[] SpecificsNeeds = new string[0];
        public string UpdateServerURL = "";
        public string ShowroomCCVURL = "";

        public static Reglages Load()
        {
            Reglages r = new Reglages();
            r.DbHost = Get("DbHost", "POLARIS_DB_HOST", r.DbHost);
            r.DbPort = int.Parse(Get("DbPort", "POLARIS_DB_PORT", r.DbPort.ToString()));
            r.DbName = Get("DbName", "POLARIS_DB_NAME", r.DbName);
            r.DbUser = Get("DbUser", "POLARIS_DB_USER", r.DbUser);
            r.DbPassword = Get("DbPassword", "POLARIS_DB_PASSWORD", r.DbPassword);
            r.Utilisateur = Get("Utilisateur", "POLARIS_USER", r.Utilisateur);
            r.SpecificsNeeds = Get("SpecificsNeeds", "POLARIS_SPECIFICS", "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            r.UpdateServerURL = Get("UpdateServerURL", "POLARIS_UPDATE_URL", r.UpdateServerURL);
            r.ShowroomCCVURL = Get("ShowroomCCVURL", "POLARIS_SHOWROOMCCV_URL", r.ShowroomCCVURL);
            return r;
        }

        private static string Get(string key, string env, string def)
        {
            string e = Environment.GetEnvironmentVariable(env);
            if (!string.IsNullOrEmpty(e))
                return e;
            string v = null;
            try { v = ConfigurationManager.AppSettings[key]; } catch (ConfigurationErrorsException) { }
            return v ?? def;
        }

        /// <summary>Npgsql connection string of the settings.</summary>
        public string ConnectionString
        {
            get { return "Host=" + DbHost + ";Port=" + DbPort + ";Database=" + DbName + ";Username=" + DbUser + ";Password=" + DbPassword + ";Pooling=true"; }
        }
    }
}
