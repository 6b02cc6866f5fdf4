namespace Listes
{
    public partial class BColumnHeader
    {
        bool _NonVisible;

        /// <summary>The column is read (its cells are written) but not shown nor offered to the
        /// user; an entry does not stop on it.</summary>
        public bool NonVisible
        {
            get { return _NonVisible; }
            set
            {
                if (_NonVisible == value) return;
                _NonVisible = value;
                ListView?.ColonnesModifiees();
            }
        }
    }
}
