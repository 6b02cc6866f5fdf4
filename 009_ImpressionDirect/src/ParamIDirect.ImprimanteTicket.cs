using System;

namespace ImpressionDirect
{
    public partial class ParamIDirect
    {
        /// <summary>Characteristics of the Epson receipt printer (widths, line heights, feed before the cut).</summary>
        public InformationEpson InformationEpson = new InformationEpson();

        /// <summary>
        /// Port of the receipt printer: a file or device path, or tcp://host:port (see
        /// stubs/raw_printer.py); env POLARIS_PORT_TICKET gives the default.
        /// </summary>
        public PortImprimante PortTicket = Environment.GetEnvironmentVariable("POLARIS_PORT_TICKET") ?? "";
    }
}
