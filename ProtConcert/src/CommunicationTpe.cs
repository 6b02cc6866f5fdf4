using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ProtConcert
{
    /// <summary>
    /// The Concert (version 2) link with a payment terminal over a stream: each message is sent
    /// as ENQ / ACK, STX message ETX LRC / ACK, EOT (LRC: XOR of the bytes after STX up to ETX
    /// included, a damaged message is answered NAK and sent again, three tries), the terminal
    /// answering the same way.
    /// </summary>
    public class CommunicationTpe
    {
        public const byte STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06, NAK = 0x15;

        protected Stream _Port;
        /// <summary>Milliseconds a byte of the protocol is waited for.</summary>
        public int DelaiOctet = 3000;

        public CommunicationTpe(Stream Port)
        {
            _Port = Port;
        }

        public static byte Lrc(IEnumerable<byte> Octets)
        {
            byte l = 0;
            foreach (byte b in Octets) l ^= b;
            return l;
        }

        /// <summary>Closes the link with the terminal (the port is released).</summary>
        public void CloseFrom()
        {
            try { _Port?.Dispose(); } catch (IOException) { }
            _Port = null;
        }

        int Lire(int Delai)
        {
            if (_Port.CanTimeout) _Port.ReadTimeout = Delai;
            try
            {
                return _Port.ReadByte();
            }
            catch (IOException) { return -1; }
            catch (TimeoutException) { return -1; }
        }

        void Ecrire(params byte[] Octets) => _Port.Write(Octets, 0, Octets.Length);

        /// <summary>Sends one message to the terminal; false when it never acknowledged it.</summary>
        protected bool Envoyer(string Message)
        {
            Ecrire(ENQ);
            if (Lire(DelaiOctet) != ACK) return false;
            var corps = new List<byte>(Encoding.ASCII.GetBytes(Message)) { ETX };
            var trame = new List<byte> { STX };
            trame.AddRange(corps);
            trame.Add(Lrc(corps));
            for (int essai = 0; essai < 3; essai++)
            {
                Ecrire(trame.ToArray());
                int r = Lire(DelaiOctet);
                if (r == ACK)
                {
                    Ecrire(EOT);
                    return true;
                }
                if (r != NAK) return false;
            }
            return false;
        }

        /// <summary>Receives one message from the terminal (waiting up to Delai ms for it); null when none.</summary>
        protected string Recevoir(int Delai)
        {
            if (Lire(Delai) != ENQ) return null;
            Ecrire(ACK);
            for (int essai = 0; essai < 3; essai++)
            {
                if (Lire(DelaiOctet) != STX) return null;
                var corps = new List<byte>();
                int b;
                while ((b = Lire(DelaiOctet)) >= 0 && b != ETX) corps.Add((byte)b);
                if (b < 0) return null;
                int lrc = Lire(DelaiOctet);
                corps.Add(ETX);
                if (lrc == Lrc(corps))
                {
                    Ecrire(ACK);
                    Lire(DelaiOctet); // EOT
                    return Encoding.ASCII.GetString(corps.ToArray(), 0, corps.Count - 1);
                }
                Ecrire(NAK);
            }
            return null;
        }
    }
}
