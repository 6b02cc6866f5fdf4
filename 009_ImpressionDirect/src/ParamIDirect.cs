using System;
using System.IO;
using System.Net.Sockets;

namespace ImpressionDirect
{
    /// <summary>
    /// The direct-print settings of the station (printers' ports, label layouts, automatic
    /// prints). OptionIDirect holds the values in force.
    /// </summary>
    public partial class ParamIDirect
    {
        public static ParamIDirect OptionIDirect = new ParamIDirect();

        /// <summary>Print the loyalty card of a member as soon as he is created.</summary>
        public bool EltronAutoCli;

        /// <summary>Cards are printed on the Eltron card printer (and with its narrow layout).</summary>
        public bool EltronCarte;

        /// <summary>
        /// Port of the Eltron card printer: a file or device path, or tcp://host:port for a
        /// network printer (see stubs/raw_printer.py).
        /// </summary>
        public PortImprimante PortEltronCarte = "";

        /// <summary>Port of the Eltron/Zebra label printer (price labels, EltronBon).</summary>
        public PortImprimante PortEltron = "";

        /// <summary>Reads the settings from the station's parameter values.</summary>
        public void Appliquer(TemplateObjet.ParamsControl.IParamsValues Valeurs)
        {
            EltronAutoCli = Valeurs.GetBool("EltronAutoCli");
            EltronCarte = Valeurs.GetBool("EltronCarte");
            PortEltronCarte = Valeurs.GetString("PortEltronCarte") ?? "";
            PortEltron = Valeurs.GetString("PortEltron") ?? "";
            PortTicket = PortDe(Valeurs, "PortTicket", "POLARIS_PORT_TICKET");
            AppliquerEdition(Valeurs);
            AppliquerCaisse(Valeurs);
        }

        /// <summary>Sends raw bytes to a printer port; an empty port is an error.</summary>
        public static void EnvoiPort(string Port, byte[] Octets)
        {
            if (string.IsNullOrWhiteSpace(Port))
                throw new InvalidOperationException("Port d'imprimante non paramétré");
            if (Port.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
            {
                var u = new Uri(Port);
                using (var c = new TcpClient(u.Host, u.Port > 0 ? u.Port : 9100))
                using (var s = c.GetStream())
                    s.Write(Octets, 0, Octets.Length);
                return;
            }
            using (var f = new FileStream(Port, FileMode.Append, FileAccess.Write))
                f.Write(Octets, 0, Octets.Length);
        }
    }
}
