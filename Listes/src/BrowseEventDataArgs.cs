using System;

namespace Listes
{
    /// <summary>A line was chosen in a selection list: the reference value of that line.</summary>
    public partial class BrowseEventDataArgs : EventArgs
    {
        public readonly object ChampDeSelection;

        public BrowseEventDataArgs(object ChampDeSelection)
        {
            this.ChampDeSelection = ChampDeSelection;
        }
    }
}
