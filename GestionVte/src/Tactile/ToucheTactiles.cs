using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace GestionVte.Tactile
{
    /// <summary>
    /// The keys of a touch keypad of the sale screen. Each key sits on a grid cell (Ligne,
    /// Colonne; it may span several cells) and types its Texte into the sale entry when pressed
    /// ("~" or "{ENTER}" validates: "3760001234567~" sells an article; see ControleTactile.Frappe).
    /// </summary>
    public partial class ToucheTactiles : List<ToucheTactiles.Touche>
    {
        /// <summary>A key of the keypad.</summary>
        [Serializable]
        public class Touche
        {
            /// <summary>Label shown on the key ("|" or a line feed starts a new line).</summary>
            [XmlAttribute] public string Libelle = "";
            /// <summary>What the key types into the sale entry ("~" Enter, "{F5}" a named key).</summary>
            [XmlAttribute] public string Texte = "";
            [XmlAttribute] public int Ligne;
            [XmlAttribute] public int Colonne;
            [XmlAttribute] public int Largeur = 1;
            [XmlAttribute] public int Hauteur = 1;
            /// <summary>Colour of the key (ARGB; 0: the default colour).</summary>
            [XmlAttribute] public int Couleur;
        }

        public ToucheTactiles()
        {
        }

        /// <summary>A keypad holding a copy of the keys given (none when null).</summary>
        public ToucheTactiles(IEnumerable<Touche> Touches)
        {
            if (Touches != null)
                AddRange(Touches);
        }

        /// <summary>Number of grid lines the keys take.</summary>
        public int NombreLignes
        {
            get
            {
                int n = 0;
                foreach (Touche t in this) n = Math.Max(n, t.Ligne + Math.Max(1, t.Hauteur));
                return n;
            }
        }

        /// <summary>Number of grid columns the keys take.</summary>
        public int NombreColonnes
        {
            get
            {
                int n = 0;
                foreach (Touche t in this) n = Math.Max(n, t.Colonne + Math.Max(1, t.Largeur));
                return n;
            }
        }

        /// <summary>
        /// A key label or designation as plain one-line text: the line breaks of the keys ("|",
        /// CR/LF, tabs) become spaces and repeated spaces one ("Croquettes|chat 2kg" gives
        /// "Croquettes chat 2kg").
        /// </summary>
        public static string RepSpeFormat(string Texte)
        {
            if (string.IsNullOrEmpty(Texte))
                return "";
            return Regex.Replace(Texte.Replace('|', ' '), @"\s+", " ").Trim();
        }
    }
}
