using System;
using System.IO;
using System.Net;

namespace RepGestionBase
{
    public partial class RepDaemon
    {
        /// <summary>
        /// Folders and network settings of the task host: TmpExePath holds the tasks' working
        /// folders (ends with a separator), ZonePath the folders they keep (archives); Proxy is
        /// the web proxy of outgoing connections (none by default). The folders can be set by
        /// the environment variables POLARIS_TMP and POLARIS_ZONE.
        /// </summary>
        public partial class DaemonConfig
        {
            readonly RepDaemon _Daemon;

            public DaemonConfig(RepDaemon Daemon)
            {
                _Daemon = Daemon;
            }

            string _TmpExePath;

            public string TmpExePath
            {
                get
                {
                    string p = _TmpExePath ?? Environment.GetEnvironmentVariable("POLARIS_TMP") ?? _Daemon.TmpFolder;
                    Directory.CreateDirectory(p);
                    return p.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                set { _TmpExePath = value; }
            }

            string _ZonePath;

            public string ZonePath
            {
                get
                {
                    string p = _ZonePath ?? Environment.GetEnvironmentVariable("POLARIS_ZONE")
                        ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zone");
                    Directory.CreateDirectory(p);
                    return p;
                }
                set { _ZonePath = value; }
            }

            public IWebProxy Proxy { get; set; }
        }

        DaemonConfig _Config;

        public DaemonConfig Config => _Config ?? (_Config = new DaemonConfig(this));

        IOLicence.IOLicence _Licence;

        /// <summary>The licence the host runs under (that of the current environment by default).</summary>
        public IOLicence.IOLicence Licence
        {
            get { return _Licence ?? RepEnvironment.Current?.IOLicence ?? (_Licence = IOLicence.IOLicence.NonLicencie()); }
            set { _Licence = value; }
        }
    }
}
