using System;
using System.Text;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// An address "protocol://user:password@host:port/path" (database server, FTP server, file,
    /// e-mail...). For a database, Protocol names the server type ("postgresql") and Path the
    /// database. Public read/write members so that it serializes in XML settings.
    /// </summary>
    [Serializable]
    public partial class VNWURL
    {
        public string Protocol { get; set; } = "";
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        public string Host { get; set; } = "";
        /// <summary>Port, 0 for the protocol's default</summary>
        public int Port { get; set; } = 0;
        public string Path { get; set; } = "";

        public VNWURL() { }

        public VNWURL(string Protocol, string Host, int Port, string User, string Password, string Path)
        {
            this.Protocol = Protocol ?? "";
            this.Host = Host ?? "";
            this.Port = Port;
            this.User = User ?? "";
            this.Password = Password ?? "";
            this.Path = Path ?? "";
        }

        /// <summary>Reads an address written by <see cref="ToString"/>.</summary>
        public VNWURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            string rest = url;
            int i = rest.IndexOf("://", StringComparison.Ordinal);
            if (i >= 0)
            {
                Protocol = rest.Substring(0, i);
                rest = rest.Substring(i + 3);
            }
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                Path = Uri.UnescapeDataString(rest.Substring(slash + 1));
                rest = rest.Substring(0, slash);
            }
            int at = rest.LastIndexOf('@');
            if (at >= 0)
            {
                string cred = rest.Substring(0, at);
                rest = rest.Substring(at + 1);
                int c = cred.IndexOf(':');
                if (c >= 0)
                {
                    User = Uri.UnescapeDataString(cred.Substring(0, c));
                    Password = Uri.UnescapeDataString(cred.Substring(c + 1));
                }
                else
                    User = Uri.UnescapeDataString(cred);
            }
            int colon = rest.LastIndexOf(':');
            if (colon >= 0 && int.TryParse(rest.Substring(colon + 1), out int p))
            {
                Port = p;
                rest = rest.Substring(0, colon);
            }
            Host = rest;
        }

        public VNWURL Clone() => (VNWURL)MemberwiseClone();

        string Build(bool withPassword)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Protocol))
                sb.Append(Protocol).Append("://");
            if (!string.IsNullOrEmpty(User))
            {
                sb.Append(Uri.EscapeDataString(User));
                if (!string.IsNullOrEmpty(Password))
                    sb.Append(':').Append(withPassword ? Uri.EscapeDataString(Password) : "****");
                sb.Append('@');
            }
            sb.Append(Host);
            if (Port > 0)
                sb.Append(':').Append(Port);
            if (!string.IsNullOrEmpty(Path))
                sb.Append('/').Append(Uri.EscapeDataString(Path));
            return sb.ToString();
        }

        public override string ToString() => Build(true);

        /// <summary>The address with the password masked, for logs and screens.</summary>
        public string ToSecureString() => Build(false);
    }
}
