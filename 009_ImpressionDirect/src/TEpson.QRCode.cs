/*
 * Sets up a centred QR code, stores the UTF-8 text in the symbol, then prints it and feeds a line.
 */
using System.Text;

namespace ImpressionDirect
{
    public partial class TEpson
    {
        /// <summary>Prints a text as a centred QR code (ESC/POS GS ( k, model 2).</summary>
        public void PrintQRCode(string Texte)
        {
            byte[] d = Encoding.UTF8.GetBytes(Texte ?? "");
            // The store command's two length bytes count the data plus its three function bytes,
            // low byte first: 300 bytes of text give n = 303, sent as 47 and 1.
            int n = d.Length + 3;
            Command(Centrer);
            Command(new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });
            Command(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 0x06 });
            Command(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x30 });
            Command(new byte[] { 0x1D, 0x28, 0x6B, (byte)(n % 256), (byte)(n / 256), 0x31, 0x50, 0x30 });
            Command(d);
            Command(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 });
            Command(SautLigne);
        }
    }
}
