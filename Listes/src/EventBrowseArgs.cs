using System;

namespace Listes
{
    /// <summary>A list has just been (re)built: the list concerned and its number of lines.</summary>
    public partial class EventBrowseArgs : EventArgs
    {
        public readonly BListView Liste;
        public readonly int NbLignes;

        public EventBrowseArgs(BListView Liste, int NbLignes)
        {
            this.Liste = Liste;
            this.NbLignes = NbLignes;
        }
    }
}
