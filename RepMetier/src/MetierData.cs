namespace RepMetier
{
    /// <summary>
    /// Marque des objets typés d'un objet métier (lignes, détails, vues de saisie) : les classes
    /// qui la portent n'ont pas de membre commun (certaines n'enveloppent aucune ligne).
    /// </summary>
    public partial interface IMetierData
    {
    }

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

        protected object this[string Colonne]
        {
            get => _ClassTable[Colonne];
            set => _ClassTable[Colonne] = value;
        }
    }
}
