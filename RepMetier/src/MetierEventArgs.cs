using System;

namespace RepMetier
{
    /// <summary>
    /// Arguments des événements d'un objet métier (ligne et colonne concernées).
    /// </summary>
    public partial class MetierEventArgs : EventArgs
    {
        public readonly CMetier Metier;
        public readonly TClassTable ClassTable;
        public readonly string Colonne;

        public MetierEventArgs(CMetier Metier, TClassTable ClassTable, string Colonne)
        {
            this.Metier = Metier;
            this.ClassTable = ClassTable;
            this.Colonne = Colonne;
        }
    }
}
