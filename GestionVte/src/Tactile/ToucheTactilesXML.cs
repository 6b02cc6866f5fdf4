using System;
using System.Collections.Generic;
using TemplateObjet;

namespace GestionVte.Tactile
{
    /// <summary>
    /// A touch keypad as kept in column donnees of table clavierstactile: the size of its keys
    /// (pixels of a grid cell) and its keys.
    /// </summary>
    [Serializable]
    public class ToucheTactilesXML : SerializableXml<ToucheTactilesXML>
    {
        /// <summary>Side of a grid cell in pixels.</summary>
        public int Taille = 60;

        public List<ToucheTactiles.Touche> Touches = new List<ToucheTactiles.Touche>();

        /// <summary>The keys of the keypad.</summary>
        public ToucheTactiles GetToucheTactiles()
        {
            return new ToucheTactiles(Touches);
        }
    }
}
