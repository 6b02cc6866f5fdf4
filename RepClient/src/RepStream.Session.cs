using IOLicence;

namespace RepClient
{
    // What the program's start sets after login and what the screens read.
    public partial class RepStream
    {
        /// <summary>Rights of the connected user (from the profile in the database).</summary>
        public IORights CurrentRights { get; set; } = new IORights(CSTRights.r_Default);

        /// <summary>The licence in force (unlicensed unless a signed licence was accepted).</summary>
        public IOLicence.IOLicence CurrentLicence { get; set; } = IOLicence.IOLicence.NonLicencie();

        /// <summary>The connected user.</summary>
        public RepUser CurrentUser { get; set; }

        private WebAPI _WebAPIH2;

        /// <summary>The server's web API (NF525 logs...).</summary>
        public WebAPI WebAPI
        {
            get { return _WebAPIH2 ?? (_WebAPIH2 = new WebAPI()); }
            set { _WebAPIH2 = value; }
        }
    }
}
