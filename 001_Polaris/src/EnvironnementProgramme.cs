using System;
using System.Configuration;
using System.Linq;
using LienSGBDM;
using PlugIns;
using Polaris.Parametres;
using RepClient;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Polaris
{
    /// <summary>
    /// L'environnement des objets métier du programme (RepEnvironment.Current) : le pool de
    /// connexions, l'utilisateur connecté, son magasin, le poste, la licence, et les paramètres de
    /// tous les plug-ins (lus en base puis appliqués). Préparé après Demarrage.ChargerPlugins, pour
    /// la fenêtre principale comme pour les lancements sans fenêtre.
    /// </summary>
    public static class EnvironnementProgramme
    {
        /// <summary>
        /// Prépare l'environnement et applique les paramètres aux plug-ins chargés.
        /// Réglages lus (appSettings, remplacés par les variables d'environnement) : Poste
        /// (POLARIS_POSTE, nom de la machine par défaut), NUR (POLARIS_NUR, 0), TLR (POLARIS_TLR, vrai),
        /// Caisse (POLARIS_CAISSE, 1).
        /// </summary>
        public static RepEnvironment Preparer(ISqlConnectionsPool Pool)
        {
            RepUser user = SGBDM.Replicateur.CurrentUser;
            // The environment set up by Demarrage.Connecter is kept (its other settings stay).
            var env = RepEnvironment.Current ?? new RepEnvironment();
            env.Pool = Pool;
            env.IOLicence = SGBDM.Replicateur.CurrentLicence;
            env.NUR = long.TryParse(Reglage("NUR", "POLARIS_NUR", "0"), out long nur) ? nur : 0;
            // The site and the till the station works as (statistics screens filter on them).
            SGBDM.Replicateur.CurrentService.BaseNUR = env.NUR & 16383;
            SGBDM.Replicateur.CurrentToken.CodeCaisse = int.TryParse(Reglage("Caisse", "POLARIS_CAISSE", "1"), out int caisse) ? caisse : 1;
            env.IsAdmin = SGBDM.Replicateur.CurrentRights != null && SGBDM.Replicateur.CurrentRights.ContainsAll(new[] { IOLicence.CSTRights.ADMIN });
            env.IsTLR = !string.Equals(Reglage("TLR", "POLARIS_TLR", "true"), "false", StringComparison.OrdinalIgnoreCase);
            RepEnvironment.Current = env;
            long noProfil = user?.NoProfil ?? 16384;
            using (var ctx = new ContexteMetier(new ProgressTraitment(), env))
            {
                var l = ctx.SqlList<long?>("SELECT no_magasin FROM profil WHERE no_profil = {0}", noProfil);
                env.NoMagasin = l.FirstOrDefault() ?? 16384;
            }
            GestionParametres.Initialiser(env, env.NoMagasin, Reglage("Poste", "POLARIS_POSTE", Environment.MachineName), noProfil.ToString(), user?.Login ?? "");
            // The same values are the parameters of the session's user (Parametre.CurrentUser).
            Parametre.CurrentUser.Init(env.UserParams, user?.Nom ?? "");
            return env;
        }

        static string Reglage(string Cle, string Variable, string Defaut)
        {
            string e = Environment.GetEnvironmentVariable(Variable);
            if (!string.IsNullOrEmpty(e)) return e;
            string v = null;
            try { v = ConfigurationManager.AppSettings[Cle]; } catch (ConfigurationErrorsException) { }
            return string.IsNullOrEmpty(v) ? Defaut : v;
        }
    }
}
