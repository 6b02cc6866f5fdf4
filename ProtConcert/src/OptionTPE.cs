using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

namespace ProtConcert
{
    /// <summary>The options of the card payment terminal of this till.</summary>
    public static class OptionTPE
    {
        public static OptionsTpe OptionTpe { get; } = new OptionsTpe();
    }

    public class OptionsTpe
    {
        /// <summary>A terminal is connected: card payments are sent to it.</summary>
        public bool Actif;
        /// <summary>ISO 4217 number of the currency sent to the terminal (978: euro).</summary>
        public string CodeMonnaie = "978";
        public TpePort TpePort { get; } = new TpePort();
        /// <summary>Seconds the till waits for the customer to pay on the terminal.</summary>
        public int DelaiReponse = 90;
    }

    /// <summary>
    /// The port of the terminal: a serial port name (COM1, /dev/ttyS0: 9600 bauds, 7 bits, even
    /// parity, 1 stop bit as Concert asks) or tcp://host:port (a terminal on the network, or the
    /// stand-in stubs/tpe_concert.py).
    /// </summary>
    public class TpePort
    {
        public string Port = "";

        public Stream CreatePort()
        {
            if (string.IsNullOrWhiteSpace(Port))
                throw new InvalidOperationException("Aucun port de TPE n'est paramétré");
            if (Port.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
            {
                var u = new Uri(Port);
                var tcp = new TcpClient(u.Host, u.Port);
                return tcp.GetStream();
            }
            var sp = new SerialPort(Port, 9600, Parity.Even, 7, StopBits.One);
            sp.Open();
            return sp.BaseStream;
        }
    }
}
