using System;

namespace Listes
{
    /// <summary>
    /// Edit in place of a list cell: the line and column edited; the handler sets Valide to false
    /// to refuse the value (the cell keeps its old one) or the edit.
    /// </summary>
    public partial class EventArgsEdit : EventArgs
    {
        public readonly int Ligne;
        public readonly int Colonne;
        public bool Valide = true;

        public EventArgsEdit(int Ligne, int Colonne)
        {
            this.Ligne = Ligne;
            this.Colonne = Colonne;
        }
    }
}
