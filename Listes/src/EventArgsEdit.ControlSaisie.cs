namespace Listes
{
    public partial class EventArgsEdit
    {
        /// <summary>The editor of the cell (its Donnee is the value entered).</summary>
        public IControlSaisie ControlSaisie;

        /// <summary>Position (PosIndex) after which Tab goes on to the next editable cell; the
        /// column's own position unless the handler sends the entry further.</summary>
        public int Positionrelative;
    }
}
