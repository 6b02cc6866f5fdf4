using System;
using RepGestionBase;

namespace ImpressionDirect
{
    /// <summary>
    /// The cash drawer of the till. It is wired to the kick connector of the receipt
    /// printer: opening it is the ESC/POS pulse (ESC p 0, 50 ms on, 500 ms off) sent to the
    /// printer's port, or to a port of its own when one is set (env POLARIS_PORT_TIROIR gives the
    /// default; a file or device path, or tcp://host:port as the printers).
    /// </summary>
    public partial class PortTiroir
    {
        public static readonly byte[] Impulsion = { 0x1B, 0x70, 0x00, 0x19, 0xFA };

        /// <summary>Port of the drawer; empty: the receipt printer's.</summary>
        public string Port = Environment.GetEnvironmentVariable("POLARIS_PORT_TIROIR") ?? "";

        /// <summary>
        /// Opens the drawer. A port that fails is only logged: the receipt printed next still
        /// tries its printer (and writes its failure to the NF525 trail, event 150).
        /// </summary>
        public void OpenTiroir(ContexteMetier ContexteMetier)
        {
            string port = !string.IsNullOrWhiteSpace(Port) ? Port : (string)ParamIDirect.OptionIDirect.PortTicket;
            try { ParamIDirect.EnvoiPort(port, Impulsion); }
            catch (Exception e) { ContexteMetier.Logs.Warning(e, "Tiroir {0}", port); }
        }
    }
}
