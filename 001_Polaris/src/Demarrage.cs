using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using IOLicence;
using LienSGBDM;
using RepGestionSQL;
using PlugIns;
using RepClient;

namespace Polaris
{
    /// <summary>
    /// The steps of the program's start: connection to the database, the connected user and its
    /// rights, the plug-ins of the program's folder.
    /// </summary>
    public static class Demarrage
    {
        public static Reglages Reglages { get; private set; }

        /// <summary>The program's connection pool (part 013).</summary>
        public static SqlConnectionsPool Pool { get; private set; }

        /// <summary>Connects the program to its database (the settings' one).</summary>
        public static void Connecter(Reglages reglages)
        {
            Reglages = reglages;
            // The connection pool of part 013 on PostgreSQL.
            SqlConnectionsPool pool = reglages.Base.CreatePool();
            Pool = pool;
            // The NF525 audit trail is kept in the database (table audit_nf525).
            RepGestionBase.PisteAuditNF525.Brancher(pool);
            SGBDM.ListeConnexions = pool;
            SGBDM.FournisseurConnexion = delegate (TemplateObjet.ProgressTraitment t)
            {
                return pool.GetConnection(t ?? new TemplateObjet.ProgressTraitment());
            };
            SGBDM.RetourConnexion = delegate (DbConnection c) { pool.Close(c); };
            // Checks the database answers now rather than at the first screen.
            DbConnection test = SGBDM.GetConnexion(null);
            SGBDM.RendreConnexion(test);
            GestionMiseAJour.UpdateServerURL = reglages.UpdateServerURL;
            Polaris.WebAppShowroomCCV.Adresse = reglages.ShowroomCCVURL;
            SGBDM.Replicateur.WebAPI.WebServiceURI = reglages.WebServiceURL;
        }

        /// <summary>
        /// Reads the user LOGIN and the rights of its profile; they become the connected user
        /// (SGBDM.Replicateur.CurrentUser / CurrentRights). Throws when the user is unknown or off.
        /// </summary>
        public static RepUser ChargerUtilisateur(string login)
        {
            RepUser user = null;
            List<string> droits = new List<string>();
            DbConnection cnx = SGBDM.GetConnexion(null);
            try
            {
                using (DbCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = "SELECT u.no_utilisateur, u.login, u.nom, u.no_profil FROM utilisateur u WHERE u.login = @login AND u.actif";
                    SGBDM.AddParam(cmd, "login", login);
                    using (DbDataReader r = cmd.ExecuteReader())
                        if (r.Read())
                            user = new RepUser { No = r.GetInt64(0), Login = r.GetString(1), Nom = r.GetString(2), NoProfil = r.GetInt64(3), ProfilToken = r.GetInt64(3).ToString() };
                }
                if (user == null)
                    throw new Exception(LoadResources.LoadPack.StringFormat("Utilisateur inconnu ou inactif : {0}", login));
                using (DbCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = "SELECT droit FROM profil_droit WHERE no_profil = @p";
                    SGBDM.AddParam(cmd, "p", user.NoProfil);
                    using (DbDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            droits.Add(r.GetString(0));
                }
            }
            finally
            {
                SGBDM.RendreConnexion(cnx);
            }
            SGBDM.Replicateur.CurrentUser = user;
            SGBDM.Replicateur.CurrentRights = IORights.FromNames(droits);
            return user;
        }

        /// <summary>Folder of the program (its plug-ins lie beside it).</summary>
        public static string DossierProgramme
        {
            get { return Path.GetDirectoryName(typeof(Demarrage).Assembly.Location); }
        }

        /// <summary>
        /// Loads the plug-ins of the program's folder (specific needs from the settings, licence in
        /// force) and tells each name as it loads.
        /// </summary>
        public static Plugin[] ChargerPlugins(Reglages reglages, Action<string> onLoading)
        {
            Plugin[] plugins = PluginManager.LoadFromFolder(DossierProgramme, reglages.SpecificsNeeds, SGBDM.Replicateur.CurrentLicence, onLoading);
            // Parameters (SetParamsList, stored values, ApplyParams) and the business environment
            // come next, with EnvironnementProgramme.Preparer.
            return plugins;
        }
    }
}
