using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace Port
{
    /// <summary>
    /// Blocks of the barcode-terminal protocol. A block is the sequence number (one byte, 0 to 9),
    /// the data in ASCII, then the checksum written as two hexadecimal digits (the sum of the
    /// sequence byte and the data bytes, modulo 256), ended by a carriage return (13). Commands
    /// (READ, ACK, NAK, OVER) are plain ASCII ended by a carriage return.
    /// </summary>
    public static partial class UtilPlus
    {
        /// <summary>
        /// Reads bytes until the end byte (not kept); throws TimeoutException when the port's
        /// ReadTimeout passes first.
        /// </summary>
        public static List<byte> ReadTo(SerialPort port, byte fin)
        {
            List<byte> lu = new List<byte>();
            while (true)
            {
                int b = port.ReadByte();
                if (b < 0 || b == fin) break;
                lu.Add((byte)b);
            }
            return lu;
        }

        /// <summary>The bytes as ASCII text (a command such as ACK or OVER).</summary>
        public static string ConvertChaineCommande(List<byte> octets)
        {
            return octets == null ? "" : Encoding.ASCII.GetString(octets.ToArray());
        }

        /// <summary>The data of a block: without its sequence byte and its two checksum digits.</summary>
        public static string ConvertChaine(List<byte> bloc)
        {
            if (bloc == null || bloc.Count < 3) return "";
            return Encoding.ASCII.GetString(bloc.ToArray(), 1, bloc.Count - 3);
        }

        private static string Somme(List<byte> octets, int nb)
        {
            int s = 0;
            for (int i = 0; i < nb; i++) s += octets[i];
            return (s & 0xFF).ToString("X2");
        }

        /// <summary>True when the block's last two digits are the checksum of what precedes them.</summary>
        public static bool CheckSum(List<byte> bloc)
        {
            if (bloc == null || bloc.Count < 3) return false;
            string lu = Encoding.ASCII.GetString(bloc.ToArray(), bloc.Count - 2, 2);
            return string.Equals(lu, Somme(bloc, bloc.Count - 2), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Appends the checksum digits of the block to it.</summary>
        public static void AddCheckSum(List<byte> bloc)
        {
            bloc.AddRange(Encoding.ASCII.GetBytes(Somme(bloc, bloc.Count)));
        }
    }
}
