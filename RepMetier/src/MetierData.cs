/*
 * Wraps one row so that typed objects reach its magic number, creation state and column values
 * through that same row instance.
 */
namespace RepMetier
{
    /// <summary>
    /// Base des objets typés au-dessus d'une ligne (Ligne, Detail...).
    /// </summary>
    public partial class MetierData : IMetierData
    {
        protected readonly TClassTable _ClassTable;

        public MetierData(TClassTable ClassTable)
        {
            _ClassTable = ClassTable;
        }

        public TClassTable ClassTable => _ClassTable;

        public RepGestionBase.Replication.MagicNumber MagicNumber => _ClassTable.MagicNumber;

        public bool IsCreation => _ClassTable.IsCreation;

        /// <summary>
        /// Reads and writes go straight to the row's own indexer, so derived classes change the row
        /// itself.
        /// </summary>
        protected object this[string Colonne]
        {
            get => _ClassTable[Colonne];
            set => _ClassTable[Colonne] = value;
        }
    }
}
