/*
 * Gives importers access to the database and logs of a server task. It keeps the task's progress
 * object, connection and environment, and builds each ContexteReplicateur from them, passing along
 * the log set by SetLog. Message, Warning, Debug and WriteException write to that log, or to the
 * progress object's Logs when none was set. Contexts made for a single lookup or write are
 * disposed as soon as the call returns.
 */
using System;
using System.Data.Common;
using System.IO;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace mellaNia.Utilitaire
{
    /// <summary>
    /// IExtracteur of the scheduled tasks (server side): the task's connection and environment,
    /// its messages written in the task's log.
    /// </summary>
    public class IEReplicateur : IExtracteur
    {
        readonly ProgressTraitment _Source;
        readonly DbConnection _Connection;
        readonly RepEnvironment _Environnement;
        ULog _Log;
        InfoTables _InfoTables;

        public IEReplicateur(ProgressTraitment Source, DbConnection SqlConnection, RepEnvironment Environnement)
        {
            // A null progress object becomes a new one and a null environment becomes
            // RepEnvironment.Current, so later members use both without null checks.
            _Source = Source ?? new ProgressTraitment();
            _Connection = SqlConnection;
            _Environnement = Environnement ?? RepEnvironment.Current;
        }

        public bool Graphique => false;

        public string NomImportation => "ralrifen-Referencier";

        public string TmpPath
        {
            get
            {
                string p = Path.Combine(Path.GetTempPath(), "polaris-referencier");
                Directory.CreateDirectory(p);
                // The folder is created on every read. Trimming and then appending a single
                // separator ensures the path ends with exactly one, so callers can append a file
                // name directly.
                return p.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        public DbConnection SqlConnection => _Connection;

        public InfoTables InfoTables
        {
            get
            {
                if (_InfoTables == null)
                    _InfoTables = _Environnement?.Pool?.BaseSchema ?? InfoTables.GetShema(_Connection);
                return _InfoTables;
            }
        }

        public string DonneeMoiLeNoDe(ProgressTraitment Source, string Sql)
        {
            using (ContexteMetier ctx = CreateContexteMetier(Source))
            {
                object o = ctx.SQLReader(Sql);
                // NULL or no row gives ""; any other value is formatted with the invariant
                // culture, so 1234.5 becomes "1234.5" and never "1234,5".
                return o == null || o is DBNull ? "" : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public ContexteMetier CreateContexteMetier(ProgressTraitment Source)
        {
            // A null Source falls back to the progress object given to the constructor.
            var ctx = new ContexteReplicateur(Source ?? _Source, _Environnement, _Connection);
            if (_Log != null) ctx.SetLog(_Log);
            return ctx;
        }

        public ContexteMetier CreateContexteMetier()
        {
            return CreateContexteMetier(_Source);
        }

        public NoReturns SendToReplicateur(ProgressTraitment Source, Instruction Instruction)
        {
            using (ContexteMetier ctx = CreateContexteMetier(Source))
                return ctx.SendToReplicateur(Instruction);
        }

        /// <summary>
        /// A log set by SetLog takes precedence; IsLog reports only whether such a log is present.
        /// </summary>
        ULog Log => _Log ?? _Source.Logs;

        public void Message(string Msg) => Log.Info("{0}", Msg);

        public void Warning(string Msg) => Log.Warning("{0}", Msg);

        public void Debug(string Msg) => Log.Debug("{0}", Msg);

        public void WriteException(Exception e) => Log.Error(e);

        public bool IsLog() => _Log != null;

        public void SetLog(ULog Log) => _Log = Log;

        public ULog GetLog() => Log;
    }
}
