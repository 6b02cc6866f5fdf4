using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RepGestionSQL;
using TemplateObjet;

namespace Polaris.Tests
{
    /// <summary>
    /// The scratch database of the tests, reached the way the program reaches its database:
    /// settings from Polaris.exe.config and the POLARIS_DB_* variables (set by tests/run.sh),
    /// and one connection pool of part 013 shared by every test.
    /// </summary>
    public static class TestDb
    {
        static readonly object _Sync = new object();
        static SqlConnectionsPool _Pool;

        public static SqlConnectionSettings Settings => SqlConnectionSettings.Load();

        /// <summary>The shared pool (created on first use)</summary>
        public static SqlConnectionsPool Pool
        {
            get
            {
                lock (_Sync)
                {
                    if (_Pool == null)
                    {
                        // As the program does at start, every assembly beside the tests is loaded
                        // before the first query (AutoSql maps the types of the loaded assemblies).
                        foreach (string dll in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                            try { System.Reflection.Assembly.LoadFrom(dll); } catch { }
                        _Pool = Settings.CreatePool();
                    }
                    return _Pool;
                }
            }
        }

        /// <summary>Runs a statement, returns the rows changed</summary>
        public static int Exec(string sql)
        {
            int n = 0;
            var r = new SQLDirectReader(Pool, TypeQuery.NonQuery, sql);
            r.DatasTraitment += (rd, res) => n = res.SqlNbRowAltered;
            r.Execute(new ProgressTraitment());
            return n;
        }

        /// <summary>Runs Action while the message boxes it shows are read and closed; gives their texts.</summary>
        public static List<string> Messages(Action Action)
        {
            var messages = new List<string>();
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    messages.Add(f.Text + "|" + string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text)));
                    f.Close();
                }
            };
            t.Start();
            try { Action(); }
            finally { t.Dispose(); }
            return messages;
        }

        /// <summary>A store code free in the base now, in De-A (1000-7999 by default: the fixed test codes stay outside),
        /// from the key: for a store that the program finds by its code, which two stores must not share.</summary>
        public static int CodeMagasinLibre(long No, int De = 1000, int A = 7999) => Convert.ToInt32(Scalar($"SELECT min(c) FROM generate_series({De + No / 16384 % (A - De)}, {A}) c WHERE NOT EXISTS (SELECT 1 FROM magasin WHERE code_magasin = c)"));

        /// <summary>First column of the last row of a query, null when no row</summary>
        public static object Scalar(string sql)
        {
            object v = SQLDirectReader.Scalar(new ProgressTraitment(), Pool, sql);
            return v is DBNull ? null : v;
        }
    }
}
