using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ImpressionDirect
{
    /// <summary>
    /// Base des pilotes d'impression directe : commandes ESC/POS, conversion des caractères dans la
    /// page de code de l'imprimante (PC858 : la page 850 avec l'euro en 0xD5) et envoi des octets
    /// au port. Les octets sont gardés entre Open et Close puis envoyés d'un bloc au port
    /// (ParamIDirect.EnvoiPort : fichier où ils sont ajoutés, ou tcp://hôte:port, stubs/raw_printer.py).
    /// </summary>
    public partial class CodePos
    {
        public static readonly byte[] InitPrint = { 0x1B, 0x40 };
        public static readonly byte[] SautLigne = { 0x0A };
        public static readonly byte[] FontANormal = { 0x1B, 0x21, 0x00 };
        public static readonly byte[] FontAGras = { 0x1B, 0x21, 0x08 };
        /// <summary>Police A grasse, double hauteur et double largeur.</summary>
        public static readonly byte[] FontAGrasX = { 0x1B, 0x21, 0x38 };
        public static readonly byte[] FontBNormal = { 0x1B, 0x21, 0x01 };
        public static readonly byte[] FontBGras = { 0x1B, 0x21, 0x09 };
        public static readonly byte[] FontBGrasX = { 0x1B, 0x21, 0x39 };
        /// <summary>Sortie sur la station ticket (ESC c 0 2).</summary>
        public static readonly byte[] SelectTicket = { 0x1B, 0x63, 0x30, 0x02 };
        public static readonly byte[] Centrer = { 0x1B, 0x61, 0x01 };
        /// <summary>Espacement de ligne (ESC 3), suivi de la hauteur en points.</summary>
        public static readonly byte[] EspaceLigne = { 0x1B, 0x33 };
        public static readonly byte[] EspaceDefautLigne = { 0x1B, 0x32 };
        /// <summary>Image d'une ligne de 8 points (ESC * 0), suivie de la largeur (poids faible, fort).</summary>
        public static readonly byte[] PrintLigneLogoNormal = { 0x1B, 0x2A, 0x00 };
        /// <summary>Page de code PC858 (ESC t 19).</summary>
        public static readonly byte[] CodePage = { 0x1B, 0x74, 19 };

        private List<byte> _Sortie = new List<byte>();
        private string _NomPort;

        /// <summary>Vrai quand le pilote doit attendre l'afficheur client qui partage le port.</summary>
        public bool AttentAfficheur { get; set; }

        /// <summary>Port de sortie ; par défaut celui de l'imprimante de tickets.</summary>
        public string NomPort
        {
            get { return _NomPort ?? (string)ParamIDirect.OptionIDirect.PortTicket; }
            set { _NomPort = value; }
        }

        /// <summary>Octets en attente d'envoi.</summary>
        public IList<byte> Sortie => _Sortie;

        /// <summary>Le port est réglé et son dossier existe.</summary>
        public bool IsPort()
        {
            string p = NomPort;
            if (string.IsNullOrWhiteSpace(p)) return false;
            if (p.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase)) return true;
            string dir = Path.GetDirectoryName(Path.GetFullPath(p));
            return Directory.Exists(dir);
        }

        public void Open()
        {
            if (!IsPort()) throw new IOException("Port " + NomPort);
            _Sortie.Clear();
            _Texte.Clear();
            _Ouvert = true;
            Eltron.Port.Debut(this);
        }

        /// <summary>Envoie au port les octets écrits depuis Open (rien après une erreur du port).</summary>
        public void Close()
        {
            try
            {
                if (_Sortie.Count > 0 && !Eltron.Port.IsErreurDe(this))
                    ParamIDirect.EnvoiPort(NomPort, _Sortie.ToArray());
            }
            finally
            {
                _Sortie.Clear();
                _Ouvert = false;
            }
        }

        public void Command(byte[] commande)
        {
            _Sortie.AddRange(commande);
        }

        public void Command(params object[] commande)
        {
            foreach (object o in commande)
            {
                if (o is byte[]) _Sortie.AddRange((byte[])o);
                else if (o is string) Write((string)o);
                else _Sortie.Add(Convert.ToByte(o));
            }
        }

        public void CommandCodePage()
        {
            Command(CodePage);
        }

        public void Write(List<byte> octets)
        {
            _Texte.Append(TexteDe(octets));
            _Sortie.AddRange(octets);
        }

        public void Write(string texte)
        {
            _Texte.Append(texte);
            foreach (char c in texte ?? "")
                foreach (char c2 in ConvertChar(c))
                    _Sortie.Add((byte)c2);
        }

        public void WriteLn(string texte)
        {
            Write(texte);
            _Texte.AppendLine();
            _Sortie.AddRange(SautLigne);
        }

        private static readonly Dictionary<char, char> _PC858 = new Dictionary<char, char>
        {
            { 'Ç', '\x80' }, { 'ü', '\x81' }, { 'é', '\x82' }, { 'â', '\x83' }, { 'ä', '\x84' },
            { 'à', '\x85' }, { 'å', '\x86' }, { 'ç', '\x87' }, { 'ê', '\x88' }, { 'ë', '\x89' },
            { 'è', '\x8A' }, { 'ï', '\x8B' }, { 'î', '\x8C' }, { 'ì', '\x8D' }, { 'Ä', '\x8E' },
            { 'Å', '\x8F' }, { 'É', '\x90' }, { 'ô', '\x93' }, { 'ö', '\x94' }, { 'ò', '\x95' },
            { 'û', '\x96' }, { 'ù', '\x97' }, { 'Ö', '\x99' }, { 'Ü', '\x9A' }, { 'á', '\xA0' },
            { 'í', '\xA1' }, { 'ó', '\xA2' }, { 'ú', '\xA3' }, { 'ñ', '\xA4' }, { 'Ñ', '\xA5' },
            { 'ª', '\xA6' }, { 'º', '\xA7' }, { '«', '\xAE' }, { '»', '\xAF' }, { 'Â', '\xB6' },
            { 'À', '\xB7' }, { 'Ê', '\xD2' }, { 'Ë', '\xD3' }, { 'È', '\xD4' }, { '€', '\xD5' },
            { 'Î', '\xD7' }, { 'Ï', '\xD8' }, { 'Ô', '\xE2' }, { 'Û', '\xEA' }, { 'Ù', '\xEB' },
            { '°', '\xF8' }, { '²', '\xFD' }, { '\u00A0', ' ' }, { '\u202F', ' ' }, { '’', '\'' },
        };

        /// <summary>
        /// Le caractère dans la page de code de l'imprimante ; un caractère qu'elle n'a pas devient
        /// « ? ».
        /// </summary>
        public static string ConvertChar(char c)
        {
            if (c < 0x80) return c.ToString();
            char r;
            if (_PC858.TryGetValue(c, out r)) return r.ToString();
            return "?";
        }
    }
}
