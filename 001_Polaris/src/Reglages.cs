using System;
using System.Configuration;
using System.Linq;

namespace Polaris
{
    /// <summary>
    /// Settings of the program: Polaris.exe.config beside the program (appSettings), each value
    /// overridable by an environment variable (database: see SqlConnectionSettings; POLARIS_USER,
    /// POLARIS_SPECIFICS, POLARIS_UPDATE_URL, POLARIS_DEMON_*, POLARIS_WEBSERVICE_URL).
    /// </summary>
    public class Reglages
    {
        /// <summary>Where the database is (keys db.*, read by part 013).</summary>
        public RepGestionSQL.SqlConnectionSettings Base;
        public string Utilisateur = "admin";
        public string[] SpecificsNeeds = new string[0];
        public string UpdateServerURL = "";
        public string ShowroomCCVURL = "";
        /// <summary>Daemon (--daemon): seconds between two ticks (hourly by default; env
        /// POLARIS_DEMON_INTERVALLE) and ticks before it ends (0: until stopped; env POLARIS_DEMON_TOURS).</summary>
        public int DemonIntervalle = 3600;
        public int DemonTours = 0;
        /// <summary>Address of the program's web API (dematerialised receipts: its route /api/Ticket).</summary>
        public string WebServiceURL = "";

        public static Reglages Load()
        {
            Reglages r = new Reglages();
            r.Base = RepGestionSQL.SqlConnectionSettings.Load();
            r.Utilisateur = Get("Utilisateur", "POLARIS_USER", r.Utilisateur);
            r.SpecificsNeeds = Get("SpecificsNeeds", "POLARIS_SPECIFICS", "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            r.UpdateServerURL = Get("UpdateServerURL", "POLARIS_UPDATE_URL", r.UpdateServerURL);
            r.ShowroomCCVURL = Get("ShowroomCCVURL", "POLARIS_SHOWROOMCCV_URL", r.ShowroomCCVURL);
            r.DemonIntervalle = int.Parse(Get("DemonIntervalle", "POLARIS_DEMON_INTERVALLE", r.DemonIntervalle.ToString()));
            r.DemonTours = int.Parse(Get("DemonTours", "POLARIS_DEMON_TOURS", r.DemonTours.ToString()));
            r.WebServiceURL = Get("WebServiceURL", "POLARIS_WEBSERVICE_URL", r.WebServiceURL);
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
    }
}
