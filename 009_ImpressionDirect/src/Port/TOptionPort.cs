using System;
using System.Text.RegularExpressions;

namespace Port
{
    /// <summary>
    /// The port of a device of the till as set in the parameters (a serial device, a file or
    /// device path, or tcp://host:port, as the printers; see stubs/raw_printer.py): its kind
    /// follows from its name, an empty name meaning no device.
    /// </summary>
    public partial class TOptionPort
    {
        public string Nom { get; set; } = "";

        public TOptionPort(string Nom) { this.Nom = Nom ?? ""; }

        public TypeDePort TypeDePort
        {
            get
            {
                string n = (Nom ?? "").Trim();
                if (n == "") return TypeDePort.DP_PasDeProt;
                if (n.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase)) return TypeDePort.DP_Reseau;
                if (n.StartsWith("/dev/tty", StringComparison.Ordinal) || Regex.IsMatch(n, @"^COM\d+$", RegexOptions.IgnoreCase)) return TypeDePort.DP_Serie;
                return TypeDePort.DP_Fichier;
            }
        }

        /// <summary>Sends raw bytes to the port (nothing when no port is set).</summary>
        public void Envoi(byte[] Octets)
        {
            if (TypeDePort == TypeDePort.DP_PasDeProt)
                return;
            ImpressionDirect.ParamIDirect.EnvoiPort(Nom.Trim(), Octets);
        }

        public override string ToString() => Nom;

        public static implicit operator TOptionPort(string Nom) => new TOptionPort(Nom);
    }
}
