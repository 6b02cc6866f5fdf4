using System.IO.Ports;

namespace Port
{
    /// <summary>
    /// A serial line to a device (barcode terminal, customer display...): the .NET serial port,
    /// which the caller sets (name, speed, parity) and opens, and the text it writes to it.
    /// </summary>
    public partial class RS232
    {
        public PortSerie SerialPort { get; } = new PortSerie();

        /// <summary>Writes the text as it is (the caller adds the terminator).</summary>
        public void Write(string texte)
        {
            SerialPort.Write(texte);
        }

        public void Close()
        {
            if (SerialPort.IsOpen) SerialPort.Close();
        }
    }
}
