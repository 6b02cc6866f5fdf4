using System;
using System.Collections.Generic;
using System.Text;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// A request sent to the replication server: a command name and its text parameters. Written
    /// on the wire as the command, then each parameter, separated by tabs (tabs and backslashes in
    /// values are escaped).
    /// </summary>
    [Serializable]
    public partial class VNWPacket
    {
        public readonly string Command;
        public readonly string[] Parameters;

        public VNWPacket(string Command, params string[] Parameters)
        {
            this.Command = Command ?? "";
            this.Parameters = Parameters ?? new string[0];
        }

        /// <summary>A query packet: the command named and its parameters.</summary>
        public static VNWPacket BuildQuery(string Command, params string[] Parameters) => new VNWPacket(Command, Parameters);

        static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            var parts = new List<string> { Escape(Command) };
            foreach (var p in Parameters) parts.Add(Escape(p));
            return string.Join("\t", parts);
        }

        /// <summary>Reads a packet written by ToString.</summary>
        public static VNWPacket Parse(string text)
        {
            string[] parts = (text ?? "").Split('\t');
            var prm = new string[Math.Max(0, parts.Length - 1)];
            for (int i = 1; i < parts.Length; i++) prm[i - 1] = Unescape(parts[i]);
            return new VNWPacket(Unescape(parts[0]), prm);
        }
    }
}
