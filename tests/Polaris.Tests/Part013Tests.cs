/*
 * Exercises the SQL layer against the shared test database. It covers the two connection pools
 * (connecting, loading the schema, counting slots, the exclusive maintenance lock, a refused
 * login) and settings read from a configuration file. It runs query batches through
 * SQLDirectReader, whose callback receives each result, and builds SELECTs with their totals. It
 * also splits long value lists into several WHERE queries, maps rows to objects through [AutoSql]
 * attributes and round-trips the RGPD value types as JSON. Every connection taken from a pool is
 * given back with Delock, and several tests assert NbUsedConnections is 0 afterwards to show that
 * readers return theirs. Tests that write rows first delete their own keys so a rerun starts from
 * the same state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using logger;
using Newtonsoft.Json;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using RepGestionSQL.Rgpd;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 013_RepGestionSQL: pools, queries, AutoSql, RGPD types (jobs R1-R4).</summary>
    public class Part013Tests
    {
        // R1: the program's pool connects, checks the link, reads the server version and schema,
        // records a table version, and holds the base exclusively for a maintenance.
        [Fact]
        public void R1_PoolConnectsAndHoldsMaintenanceLock()
        {
            // A pool of its own, built from the shared settings, so that taking the exclusive lock
            // and closing its connections at the end act on this pool and not on TestDb.Pool.
            SqlConnectionsPool pool = TestDb.Settings.CreatePool();
            using (var tt = new ProgressTraitment())
            {
                DbConnection cnx = pool.GetConnection(tt);
                try
                {
                    Assert.True(pool.Connected);
                    Assert.True(pool.TestConnector(tt, cnx));
                    Assert.True(pool.VersionSGBDM.Major >= 10);
                    Assert.NotNull(pool.BaseSchema.ReturnObject("TableVersion").Champs.ReturnObject("nomtable"));

                    // Recording the same table twice and reading 4.5 back shows that the second
                    // version replaces the first (3.25).
                    pool.ForceRemiseAJour(tt, cnx, "r1_fichier", 3.25m);
                    pool.ForceRemiseAJour(tt, cnx, "r1_fichier", 4.5m);
                    Assert.Equal(4.5m, Convert.ToDecimal(TestDb.Scalar("SELECT version FROM tableversion WHERE nomtable = 'r1_fichier'")));

                    // The lock is taken with the connection the test already holds and is released
                    // in finally, so a failing assertion cannot leave this pool locked.
                    SqlAccessLockContext lck = pool.ObtainExclusiveAccess(tt, cnx, SqlMaintenanceOperation.Maintenance, null);
                    try
                    {
                        Assert.Equal(SqlMaintenanceOperation.Maintenance, pool.ExclusiveLockReason);
                        Assert.Equal("Maintenance de la base de données", lck.LockExplain);
                        // Another thread waits for the lock and gives up after its time-out.
                        Exception other = Task.Run(() =>
                        {
                            // 1200 ms time-out; .Result blocks the test thread until the other
                            // thread has given up, and the exception is returned rather than
                            // thrown so its type can be checked here.
                            try { pool.GetConnection(null, 1200); return null; }
                            catch (Exception e) { return e; }
                        }).Result;
                        Assert.IsType<TimeoutException>(other);
                    }
                    finally
                    {
                        pool.ReleaseExclusiveAccess(lck);
                    }
                    // Once released, the reason is back to None and another thread gets a
                    // connection within 5000 ms; that second connection must be delocked on its
                    // own.
                    Assert.Equal(SqlMaintenanceOperation.None, pool.ExclusiveLockReason);
                    DbConnection c2 = Task.Run(() => pool.GetConnection(null, 5000)).Result;
                    Assert.True(pool.TestConnector(tt, c2));
                    pool.Delock(c2);
                }
                finally
                {
                    // Delock comes before CloseConnections; after closing, Connected reads false.
                    pool.Delock(cnx);
                    pool.CloseConnections(tt);
                }
                Assert.False(pool.Connected);
            }
        }

        [Fact]
        public void R1_Pool2ConnectsAndLoadsSchema()
        {
            // This pool is not made by CreatePool: its target comes from DbURL, built from the
            // same settings.
            var pool = new SqlConnectionsPool2();
            pool.DbURL = TestDb.Settings.ToURL();
            using (var tt = new ProgressTraitment())
            {
                DbConnection cnx = pool.GetConnection(tt);
                try
                {
                    Assert.True(pool.Connected);
                    Assert.True(pool.VersionSGBDM.Major >= 10);
                    Assert.False(pool.State.HasFlag(PoolerState.LostConnetion));
                    Assert.NotNull(pool.BaseSchema.ReturnObject("listesequencephoto"));
                    Assert.Equal(1, pool.NbUsedConnections);
                    // The one slot is taken: a second caller gives up after its time-out.
                    Assert.Throws<UEG_Exception>(() => pool.GetConnection(null, 300));
                    // After the failed wait the count is still 1, so a caller that timed out keeps
                    // no slot.
                    Assert.Equal(1, pool.NbUsedConnections);
                }
                finally
                {
                    pool.Delock(cnx);
                }
                // Delock frees the only slot, bringing the count back to 0.
                Assert.Equal(0, pool.NbUsedConnections);
                pool.CloseConnections(tt);
            }
        }

        [Fact]
        public void R1_WrongPasswordIsAConnectionFailure()
        {
            var s = TestDb.Settings;
            // The password is changed before CreatePool, so the pool is built with a login the
            // server refuses.
            s.Password = "not-the-password";
            SqlConnectionsPool pool = s.CreatePool();
            var ex = Assert.Throws<UEG_Exception>(() => pool.GetConnection(new ProgressTraitment(), 5000));
            // A refused login comes out as DbCnxUnavailable, names host:port in its message, still
            // carries the server's error (found by ContainsDbError) and leaves no connection open.
            Assert.Equal(ErrorsLibrary.DbCnxUnavailable, ex.UError.IdErr);
            Assert.Contains(s.Host + ":" + s.Port, ex.Message);
            Assert.NotNull(UEG_Exception.ContainsDbError(ex));
            Assert.False(pool.Connected);
            Assert.Equal(0, pool.NbActiveConnections);
        }

        // The settings file beside the program gives the values that the environment leaves unset.
        [Fact]
        public void R1_SettingsFileOverriddenByEnvironment()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                // Two appSettings keys: the database name and the connection limit.
                System.IO.File.WriteAllText(file,
                    "<configuration><appSettings><add key=\"db.name\" value=\"autre_base\" /><add key=\"db.maxconnections\" value=\"3\" /></appSettings></configuration>");
                SqlConnectionSettings s = SqlConnectionSettings.Load(file);
                Assert.Equal(file, s.ConfigFile);
                Assert.Equal(3, s.MaxConnections);
                // POLARIS_DB_NAME, when set, wins over the file's db.name; when unset or empty the
                // file's value is used.
                string envName = Environment.GetEnvironmentVariable("POLARIS_DB_NAME");
                Assert.Equal(string.IsNullOrEmpty(envName) ? "autre_base" : envName, s.Database);
                Assert.Equal("postgresql", s.ToURL().Protocol);
                // ToString masks the password as ****.
                Assert.Contains(":****@", s.ToString());
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // R2: queries of several kinds on one pooled connection, then a SELECT built from fields
        // with its GROUP BY and its totals query.
        [Fact]
        public void R2_QueriesAndTotals()
        {
            // Rows left by an earlier run are removed so that the counts below are exactly 3.
            TestDb.Exec("DELETE FROM tableversion WHERE nomtable LIKE 'r2%'");
            var got = new Dictionary<int, object>();
            var rows = new List<string>();
            var reader = new SQLDirectReader(TestDb.Pool, new[]
            {
                new SQLQuery(1, TypeQuery.NonQuery, "INSERT INTO tableversion (nomtable, version) VALUES ('r2a_1', 1.5), ('r2a_2', 2.5), ('r2b_1', 4)"),
                new SQLQuery(2, TypeQuery.Scalar, "SELECT count(*) FROM tableversion WHERE nomtable LIKE 'r2%'"),
                new SQLQuery(3, TypeQuery.Query, "SELECT nomtable, version FROM tableversion WHERE nomtable LIKE 'r2%' ORDER BY nomtable"),
            });
            // Called once per query result; the kind of query decides what it holds: rows altered
            // for NonQuery, the value for Scalar, an open DataReader to read inside the callback
            // for Query.
            reader.DatasTraitment += (r, res) =>
            {
                switch (res.Query.Type)
                {
                    case TypeQuery.NonQuery: got[res.Query.UID] = res.SqlNbRowAltered; break;
                    case TypeQuery.Scalar: got[res.Query.UID] = res.ScalarResult; break;
                    default:
                        while (res.DataReader.Read())
                            rows.Add(res.DataReader.GetString(0) + "=" + res.DataReader.GetDecimal(1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                }
            };
            reader.Execute(new ProgressTraitment());
            Assert.Equal(3, got[1]);
            Assert.Equal(3L, Convert.ToInt64(got[2]));
            Assert.Equal(new[] { "r2a_1=1.5000", "r2a_2=2.5000", "r2b_1=4.0000" }, rows);
            // Execute has given its connection back to the pool.
            Assert.Equal(0, TestDb.Pool.NbUsedConnections);

            var sel = new SQLSelectQuery(4);
            // Three fields: a plain expression, an aggregate and a constant.
            sel.AddSelectField("substr(t.nomtable, 1, 3)", "sum(t.version)", "'total'");
            sel.FromClause = "tableversion t";
            sel.WhereClause = "t.nomtable LIKE 'r2%'";
            // The GROUP BY is derived from the fields and keeps only the plain expression, not the
            // aggregate or the constant.
            Assert.Equal("substr(t.nomtable, 1, 3)", sel.GroupByClause);
            var groups = new List<string>();
            new SQLDirectReader(TestDb.Pool, sel).OnData((r, res) =>
            {
                while (res.DataReader.Read())
                    groups.Add(res.DataReader.GetString(0) + ":" + res.DataReader.GetDecimal(1).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
            }).Execute(new ProgressTraitment());
            // The query has no ORDER BY, so the groups are sorted before comparing; r2a sums 1.5 +
            // 2.5 = 4.0 and r2b holds 4.0 alone.
            groups.Sort();
            Assert.Equal(new[] { "r2a:4.0", "r2b:4.0" }, groups);

            // The totals keep only the aggregates, other columns stay in place as null.
            SQLSelectQuery tot = sel.MakeTotalizationQuery(true);
            Assert.Equal("", tot.GroupByClause);
            Assert.Equal(3, tot.FieldCounts);
            // Starting values that the row must overwrite, so the asserts prove that a row was
            // read.
            decimal total = -1;
            object first = "x";
            int nbRows = 0;
            new SQLDirectReader(TestDb.Pool, tot).OnData((r, res) =>
            {
                while (res.DataReader.Read())
                {
                    nbRows++;
                    first = res.DataReader.GetValue(0);
                    total = res.DataReader.GetDecimal(1);
                }
            }).Execute(new ProgressTraitment());
            Assert.Equal(1, nbRows);
            // One row summing all three versions: 1.5 + 2.5 + 4 = 8.
            Assert.Equal(8m, total);
            Assert.Equal(DBNull.Value, first);
        }

        [Fact]
        public void R2_DirectConnectionKeepsSessionSettings()
        {
            using (var tt = new ProgressTraitment())
            {
                DbConnection cnx = TestDb.Pool.GetConnection(tt);
                try
                {
                    var direct = new SqlDirectConnection(TestDb.Pool, cnx);
                    // A session setting, changed on the connection the direct wrapper holds.
                    new SQLDirectReader(direct, TypeQuery.NonQuery, "SET geqo_threshold = 21").Execute(tt);
                    // The direct connection never gives its link back: the next reader runs on the same session.
                    Assert.Equal("21", Convert.ToString(SQLDirectReader.Scalar(tt, direct, "SHOW geqo_threshold")));
                    // Only cnx is counted: the direct connection takes no slot of its own.
                    Assert.Equal(1, TestDb.Pool.NbUsedConnections);
                    // After RestaureOptimisation the same session no longer shows 21.
                    TestDb.Pool.RestaureOptimisation(tt, cnx);
                    Assert.NotEqual("21", Convert.ToString(SQLDirectReader.Scalar(tt, cnx, "SHOW geqo_threshold")));
                }
                finally
                {
                    TestDb.Pool.Delock(cnx);
                }
            }
        }

        [Fact]
        public void R2_FaultyQueryRaisesItsErrorAndMissingTableIsSkipped()
        {
            // A syntax error raises UEG_Exception with RequeteSqlDysfonctionnelle, and the message
            // quotes the faulty query.
            var ex = Assert.Throws<UEG_Exception>(() =>
                new SQLDirectReader(TestDb.Pool, "SELECT nomtable FROM tableversion WHERE").Execute(new ProgressTraitment()));
            Assert.Equal(UEG_Error.RequeteSqlDysfonctionnelle, ex.UError.IdErr);
            Assert.Contains("SELECT nomtable FROM tableversion WHERE", ex.Message);

            bool called = false;
            // A query on a table that does not exist throws nothing and never calls the callback,
            // and its connection is still given back.
            new SQLDirectReader(TestDb.Pool, "SELECT * FROM table_absente_r2").OnData((r, res) => called = true).Execute(new ProgressTraitment());
            Assert.False(called);
            Assert.Equal(0, TestDb.Pool.NbUsedConnections);
        }

        [Fact]
        public void R2_QueriesForWhereSplitLongValueLists()
        {
            TestDb.Exec("DELETE FROM listesequencephoto WHERE no_sequencephoto = 990001");
            // 3000 rows, photos 1 to 3000, under one sequence key deleted just before.
            TestDb.Exec("INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) SELECT 990001, g, g FROM generate_series(1, 3000) g");
            // The value with an apostrophe must not break the generated SQL; it matches no row,
            // since no_photo::text is always a number here.
            var values = Enumerable.Range(1, 3000).Select(i => (object)i).Concat(new object[] { "O'Brien" });
            SQLQuery[] queries = SQLQuery.GetQueriesForWhere(
                "SELECT count(*) FROM listesequencephoto WHERE no_sequencephoto = 990001 AND {0}", "no_photo::text", values);
            Assert.True(queries.Length > 1);
            long n = 0;
            new SQLDirectReader(TestDb.Pool, queries).OnData((r, res) =>
            {
                while (res.DataReader.Read()) n += res.DataReader.GetInt64(0);
            }).Execute(new ProgressTraitment());
            // The slices' counts add up to 3000, so each stored photo is counted exactly once
            // across the queries.
            Assert.Equal(3000, n);
            // An empty value list gives no query at all.
            Assert.Empty(SQLQuery.GetQueriesForWhere("SELECT 1 WHERE {0}", "x", new object[0]));
        }

        public class SequencePhotos : IAutoSql, IAutoSqlFillExt
        {
            [AutoSql("{listesequencephoto}.no_sequencephoto", PK = true)]
            public long NoSequence;
            [AutoSql("@photos({listesequencephoto}.no_sequencephoto)")]
            public List<long> Photos;
            [AutoSql("@photo({listesequencephoto}.no_sequencephoto)")]
            public long? Premiere { get; set; }
            public int NbPhotos;
            public void PostFill() { NbPhotos = Photos.Count; }
        }

        /// <summary>
        /// The aggregate field is declared before the key, which the last assert of the next test
        /// relies on.
        /// </summary>
        public class DernierIndex : IAutoSql
        {
            [AutoSql("MAX({listesequencephoto}.index)", Aggregate = true)]
            public int Dernier;
            [AutoSql("{listesequencephoto}.no_sequencephoto", PK = true)]
            public long NoSequence;
        }

        // R3: a SELECT built from the [AutoSql] fields (aliases, macros) and rows mapped to objects.
        [Fact]
        public void R3_AutoSqlQueryBuildsAndMaps()
        {
            TestDb.Exec("DELETE FROM listesequencephoto WHERE no_sequencephoto IN (990101, 990102)");
            // Sequence 990101 holds photo 101 at index 1 and photo 100 at index 2; sequence 990102
            // holds photo 200.
            TestDb.Exec("INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) VALUES (990101, 100, 2), (990101, 101, 1), (990102, 200, 0)");
            var q = new AutoSqlQuery<SequencePhotos>("listesequencephoto AS s",
                where: "{listesequencephoto}.no_sequencephoto IN (990101, 990102)",
                orderBy: "{listesequencephoto}.no_sequencephoto", distinct: "");
            Assert.Equal(new[] { "NoSequence" }, q.PrimaryKey);
            string sql = q.BuildQuery();
            Assert.StartsWith("SELECT DISTINCT ", sql);
            Assert.Contains("s.no_sequencephoto AS NoSequence", sql);
            Assert.DoesNotContain("{", sql);

            var list = new List<SequencePhotos>();
            // Fetch maps the reader's current row to a new SequencePhotos.
            new SQLDirectReader(TestDb.Pool, sql).OnData((r, res) =>
            {
                while (res.DataReader.Read()) list.Add(q.Fetch(res.DataReader));
            }).Execute(new ProgressTraitment());
            Assert.Equal(2, list.Count);
            Assert.Equal(990101, list[0].NoSequence);
            // Photos come in index order (101 at index 1, then 100 at index 2), and Premiere is
            // 101, the first of them.
            Assert.Equal(new List<long> { 101, 100 }, list[0].Photos);
            Assert.Equal(101, list[0].Premiere);
            Assert.Equal(2, list[0].NbPhotos);
            Assert.Equal(new List<long> { 200 }, list[1].Photos);
            Assert.IsAssignableFrom<AutoSqlIMapper<SequencePhotos>>(MapperCollection.GetMapper(typeof(SequencePhotos)));
            // A key declared after an aggregate is a key all the same.
            Assert.Equal(new[] { "NoSequence" }, new AutoSqlQuery<DernierIndex>("listesequencephoto AS s").PrimaryKey);
        }

        // R4: a phone number and a recurring date with their allowed uses, kept and read back.
        [Fact]
        public void R4_RgpdValuesKeepTheirUses()
        {
            var tel = new Telephone("0612345678") { Usages = { 1, 3 } };
            var anniv = new DateEvenement(14, 7, null) { Usages = { 3 } };
            string json = JsonConvert.SerializeObject(new object[] { tel, anniv });
            // Passing the JSON through a jsonb cast, which keeps neither whitespace nor key order,
            // checks that both types read back from the server's form of the text.
            object back = TestDb.Scalar("SELECT '" + json.Replace("'", "''") + "'::jsonb::text");
            var arr = Newtonsoft.Json.Linq.JArray.Parse((string)back);
            var tel2 = arr[0].ToObject<Telephone>();
            var anniv2 = arr[1].ToObject<DateEvenement>();
            Assert.Equal("0612345678", tel2.Numero);
            Assert.Equal(new List<long> { 1, 3 }, tel2.Usages);
            Assert.Equal(14, anniv2.Jour);
            Assert.Equal(7, anniv2.Mois);
            // A recurring date created without a year reads back with Annee null.
            Assert.Null(anniv2.Annee);
            Assert.Equal(new List<long> { 3 }, anniv2.Usages);
        }
    }
}
