using System.Collections.Generic;
using GestionVte.Tactile;

namespace GestionVte
{
    /// <summary>
    /// Settings of the sale screen kept for the station: the keys of the default touch keypads
    /// (below and right of the sale), used until a keypad of table clavierstactile is loaded.
    /// </summary>
    public static class Parametres
    {
        /// <summary>Keys of the default keypad below the sale (none: no keypad).</summary>
        public static List<ToucheTactiles.Touche> TactileDeBas = new List<ToucheTactiles.Touche>();

        /// <summary>Keys of the default keypad right of the sale (none: no keypad).</summary>
        public static List<ToucheTactiles.Touche> TactileDeDroite = new List<ToucheTactiles.Touche>();
    }
}
