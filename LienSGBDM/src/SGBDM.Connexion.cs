using System;
using System.Data.Common;
using TemplateObjet;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>The program's connection pool (part 013), set by the program's start.</summary>
        public static RepGestionSQL.ISqlConnectionsPool ListeConnexions { get; set; }

        /// <summary>
        /// Gives a connection to the program's database (set by the program's start from its
        /// connection pool); the caller hands it back with RendreConnexion.
        /// </summary>
        public static Func<ProgressTraitment, DbConnection> FournisseurConnexion { get; set; }

        /// <summary>Takes a connection back (set with FournisseurConnexion; default: closes it).</summary>
        public static Action<DbConnection> RetourConnexion { get; set; }

        public static DbConnection GetConnexion(ProgressTraitment traitment)
        {
            if (FournisseurConnexion == null)
                throw new InvalidOperationException(LoadResources.LoadPack.Translate("Aucune connexion à la base de données"));
            return FournisseurConnexion(traitment);
        }

        public static void RendreConnexion(DbConnection connexion)
        {
            if (connexion == null)
                return;
            if (RetourConnexion != null)
                RetourConnexion(connexion);
            else
                connexion.Dispose();
        }

        /// <summary>Adds a parameter @name to the command.</summary>
        public static void AddParam(DbCommand cmd, string name, object value)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }
    }
}
