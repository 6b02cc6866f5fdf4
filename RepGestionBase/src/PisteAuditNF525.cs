using System;
using System.Data.Common;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Keeper of the NF525 audit trail in the program's database (table audit_nf525): once
    /// plugged in (Brancher, at the program's start), every ULog.NF525.AuditNNN_ event is written
    /// there with its date, number, name, description and the log (task) that recorded it.
    /// </summary>
    public partial class PisteAuditNF525
    {
        /// <summary>Plugs the keeper on this pool (replaces the one plugged before).</summary>
        public static void Brancher(ISqlConnectionsPool Pool)
        {
            logger.AuditNF525.Enregistreur = (Code, Evenement, Descriptif, Source) => Enregistrer(Pool, Code, Evenement, Descriptif, Source);
        }

        /// <summary>Writes one event of the trail.</summary>
        public static void Enregistrer(ISqlConnectionsPool Pool, int Code, string Evenement, string Descriptif, string Source)
        {
            var traitment = new ProgressTraitment();
            DbConnection cnx = Pool.GetConnection(traitment);
            try
            {
                using (DbCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO audit_nf525 (date_audit, code, evenement, descriptif, source) VALUES (now(), @code, @evenement, @descriptif, @source)";
                    Param(cmd, "code", Code);
                    Param(cmd, "evenement", Evenement ?? "");
                    Param(cmd, "descriptif", Descriptif ?? "");
                    Param(cmd, "source", Source ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                Pool.Delock(cnx);
            }
        }

        static void Param(DbCommand cmd, string Name, object Value)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = Name;
            p.Value = Value;
            cmd.Parameters.Add(p);
        }
    }
}
