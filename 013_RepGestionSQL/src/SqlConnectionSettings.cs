using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using NetworkLayer.Utilitaires;

namespace RepGestionSQL
{
    /// <summary>
    /// Where the program's database is: read from the appSettings of Polaris.exe.config beside the
    /// program (keys db.host, db.port, db.name, db.user, db.password, db.maxconnections), each
    /// overridden by the environment variable POLARIS_DB_HOST, _PORT, _NAME, _USER, _PASSWORD,
    /// _MAXCONNECTIONS. Defaults: 127.0.0.1, 5432, polaris, polaris, polaris, 10.
    /// </summary>
    public partial class SqlConnectionSettings
    {
        public const string ConfigFileName = "Polaris.exe.config";

        public string Host = "127.0.0.1";
        public int Port = 5432;
        public string Database = "polaris";
        public string User = "polaris";
        public string Password = "polaris";
        /// <summary>Connexions simultanées au plus (0 : sans limite)</summary>
        public int MaxConnections = 10;

        /// <summary>The file read, null when none was found</summary>
        public string ConfigFile { get; private set; }

        /// <summary>
        /// Reads the settings: the given file, else Polaris.exe.config in the program's folder (or
        /// beside this assembly), then the environment.
        /// </summary>
        public static SqlConnectionSettings Load(string configFile = null)
        {
            var s = new SqlConnectionSettings();
            string file = configFile ?? FindConfigFile();
            if (file != null && File.Exists(file))
            {
                s.ConfigFile = file;
                var doc = XDocument.Load(file);
                var app = doc.Root?.Element("appSettings");
                if (app != null)
                    foreach (var add in app.Elements("add"))
                        s.Set((string)add.Attribute("key"), (string)add.Attribute("value"));
            }
            s.Set("db.host", Environment.GetEnvironmentVariable("POLARIS_DB_HOST"));
            s.Set("db.port", Environment.GetEnvironmentVariable("POLARIS_DB_PORT"));
            s.Set("db.name", Environment.GetEnvironmentVariable("POLARIS_DB_NAME"));
            s.Set("db.user", Environment.GetEnvironmentVariable("POLARIS_DB_USER"));
            s.Set("db.password", Environment.GetEnvironmentVariable("POLARIS_DB_PASSWORD"));
            s.Set("db.maxconnections", Environment.GetEnvironmentVariable("POLARIS_DB_MAXCONNECTIONS"));
            return s;
        }

        static string FindConfigFile()
        {
            string[] dirs = {
                AppDomain.CurrentDomain.BaseDirectory,
                Path.GetDirectoryName(typeof(SqlConnectionSettings).Assembly.Location)
            };
            foreach (var d in dirs)
            {
                if (string.IsNullOrEmpty(d)) continue;
                string f = Path.Combine(d, ConfigFileName);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        /// <summary>Sets one setting by its key; an empty or null value leaves it as it is.</summary>
        void Set(string key, string value)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                return;
            switch (key.Trim().ToLowerInvariant())
            {
                case "db.host": Host = value.Trim(); break;
                case "db.port": Port = int.Parse(value.Trim(), CultureInfo.InvariantCulture); break;
                case "db.name": Database = value.Trim(); break;
                case "db.user": User = value.Trim(); break;
                case "db.password": Password = value; break;
                case "db.maxconnections": MaxConnections = int.Parse(value.Trim(), CultureInfo.InvariantCulture); break;
            }
        }

        /// <summary>Address of the database (protocol postgresql, path = database name)</summary>
        public VNWURL ToURL() => new VNWURL("postgresql", Host, Port, User, Password, Database);

        /// <summary>
        /// The program's connection pool on this database: a <see cref="SqlConnectionsPool"/> with
        /// at most <see cref="MaxConnections"/> connections. Nothing is opened yet; the first
        /// GetConnection connects, reads the server version and the schema.
        /// </summary>
        public SqlConnectionsPool CreatePool()
        {
            var pool = new SqlConnectionsPool();
            pool.MaxConcurrentConnect = MaxConnections;
            pool.DbURL = ToURL();
            return pool;
        }

        public override string ToString() => ToURL().ToSecureString();
    }
}
