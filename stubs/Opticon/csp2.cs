using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Opticon
{
    /// <summary>
    /// Stand-in for the Opticon csp2 library of the OPN-2001 pocket scanner (the calls 014 OPN.cs
    /// makes by reflection). The scanner on serial port N is the text file COMN.txt of the folder
    /// named by the environment variable POLARIS_OPN2001 (setting of the stand-in): its first line
    /// is the device's serial number, the next lines the barcodes in its memory, one a line.
    /// Init opens it (-1 when there is no such file), ReadData reads the memory, GetPacket gives
    /// one barcode, GetDeviceId the serial, ClearData empties the memory (the file keeps its serial
    /// line), Restore closes.
    /// </summary>
    public static class csp2
    {
        /// <summary>One barcode read from the scanner.</summary>
        public struct BarCodeDataPacket
        {
            public string strBarData;
            public int iBarCodeType;
        }

        static string _Fichier;
        static List<string> _Lus = new List<string>();

        static string Dossier => Environment.GetEnvironmentVariable("POLARIS_OPN2001") ?? "";

        public static int Init(int Port)
        {
            string f = Path.Combine(Dossier, "COM" + Port + ".txt");
            if (Dossier == "" || !File.Exists(f)) return -1;
            _Fichier = f;
            _Lus.Clear();
            return 0;
        }

        static string[] Lignes() => _Fichier == null ? new string[0] : File.ReadAllLines(_Fichier).Where(l => l.Trim() != "").ToArray();

        /// <summary>Number of barcodes in the memory (0 when not opened).</summary>
        public static int DataAvailable() => Math.Max(Lignes().Length - 1, 0);

        /// <summary>Wakes the scanner up: 0, or -1 when not opened.</summary>
        public static int Interrogate() => _Fichier == null ? -1 : 0;

        /// <summary>Reads the memory; gives the number of barcodes read.</summary>
        public static int ReadData()
        {
            _Lus = Lignes().Skip(1).Select(l => l.Trim()).ToList();
            return _Lus.Count;
        }

        public static int GetPacket(ref BarCodeDataPacket Packet, int Index)
        {
            if (Index < 0 || Index >= _Lus.Count) return -1;
            Packet = new BarCodeDataPacket { strBarData = _Lus[Index], iBarCodeType = 0 };
            return 0;
        }

        public static int GetDeviceId(ref string Serial)
        {
            string[] l = Lignes();
            if (l.Length == 0) return -1;
            Serial = l[0].Trim();
            return 0;
        }

        /// <summary>Empties the memory (the serial line stays).</summary>
        public static int ClearData()
        {
            string[] l = Lignes();
            if (l.Length == 0) return -1;
            File.WriteAllLines(_Fichier, new[] { l[0] });
            _Lus.Clear();
            return 0;
        }

        public static int Restore()
        {
            _Fichier = null;
            return 0;
        }
    }
}
