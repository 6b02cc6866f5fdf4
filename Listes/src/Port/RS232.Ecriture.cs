namespace Port
{
    public partial class RS232
    {
        /// <summary>Opens the serial port as set by the caller.</summary>
        public void Open()
        {
            if (!SerialPort.IsOpen) SerialPort.Open();
        }

        /// <summary>Writes the bytes as they are (a block of the terminal protocol).</summary>
        public void Write(byte[] octets)
        {
            SerialPort.Write(octets, 0, octets.Length);
        }
    }
}
