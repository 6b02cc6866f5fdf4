using System;
using System.Collections.Generic;

namespace ImpressionDirect
{
    public partial class CodePos
    {
        /// <summary>Police A grasse, double hauteur et double largeur (ESC ! 0x38).</summary>
        public static readonly byte[] FontAGrasX2Y2 = { 0x1B, 0x21, 0x38 };
        /// <summary>Police B grasse, double hauteur et double largeur (ESC ! 0x39).</summary>
        public static readonly byte[] FontBGrasX2Y2 = { 0x1B, 0x21, 0x39 };
        /// <summary>Police B grasse, double largeur (ESC ! 0x29).</summary>
        public static readonly byte[] FontBGrasX2 = { 0x1B, 0x21, 0x29 };
        /// <summary>Alignement à gauche (ESC a 0).</summary>
        public static readonly byte[] Gauche = { 0x1B, 0x61, 0x00 };
        /// <summary>Avance du papier puis coupe partielle (GS V 66 0).</summary>
        public static readonly byte[] Coupe = { 0x1D, 0x56, 0x42, 0x00 };

        private bool _Ouvert;

        /// <summary>Vrai entre Open et Close.</summary>
        public bool IsOpen() => _Ouvert;

        /// <summary>Le port tel qu'il est écrit dans le journal (fichier ou adresse réseau).</summary>
        public string TypeDePort()
        {
            string p = NomPort ?? "";
            return p.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase) ? "réseau " + p : "port " + p;
        }

        public void Write(byte octet)
        {
            _Sortie.Add(octet);
        }

        /// <summary>Envoie au port les octets écrits jusqu'ici et vide la sortie.</summary>
        internal void EnvoyerSortie()
        {
            if (_Sortie.Count == 0) return;
            byte[] octets = _Sortie.ToArray();
            _Sortie.Clear();
            ParamIDirect.EnvoiPort(NomPort, octets);
        }
    }
}
