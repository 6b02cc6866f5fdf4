using System.IO.Ports;

namespace Port
{
    /// <summary>
    /// The serial port of an RS232 line. Mono's SerialPort does not implement setting
    /// ReceivedBytesThreshold (it throws NotImplementedException; it raises DataReceived for every
    /// read, as a threshold of 1 does): the threshold asked is kept here.
    /// </summary>
    public partial class PortSerie : SerialPort
    {
        int _Seuil = 1;

        public new int ReceivedBytesThreshold
        {
            get { return _Seuil; }
            set
            {
                try { base.ReceivedBytesThreshold = value; }
                catch (System.NotImplementedException) { }
                _Seuil = value;
            }
        }
    }
}
