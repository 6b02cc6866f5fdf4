using System;
using RepCommon;

namespace RepMetier
{
    /// <summary>
    /// Description d'une table d'un objet métier : nom (et alias), accès, façon d'écrire, et
    /// EvConstruction levé à la construction de chaque ligne (valeurs par défaut, tables filles,
    /// accès des colonnes).
    /// </summary>
    public partial class TRefTable
    {
        /// <summary>
        /// Arguments de EvConstruction : la ligne construite.
        /// </summary>
        public partial class EventArgsConstruction : EventArgs
        {
            public readonly TClassTable Parent;

            public EventArgsConstruction(TClassTable Parent)
            {
                this.Parent = Parent;
            }
        }

        public readonly string Table;

        /// <summary>
        /// Alias de la table dans les requêtes et les ChampWhere (par défaut le nom).
        /// </summary>
        public readonly string Alias;

        /// <summary>
        /// Accès par défaut des colonnes.
        /// </summary>
        public TypeRW TypeRW
        {
            get => _TypeRW;
            set { _TypeRW = value; _TypeRWDonne = true; }
        }

        TypeRW _TypeRW;
        bool _TypeRWDonne;

        public TypeInsWrite TypeInsWrite = TypeInsWrite.READWRITE;

        public event EventHandler<EventArgsConstruction> EvConstruction;

        public TRefTable(string Table) : this(Table, Table) { }

        public TRefTable(string Table, string Alias)
        {
            this.Table = Table;
            this.Alias = string.IsNullOrEmpty(Alias) ? Table : Alias;
        }

        public TRefTable(string Table, TypeRW TypeRW) : this(Table, Table)
        {
            this.TypeRW = TypeRW;
        }

        public TRefTable(string Table, string Alias, TypeRW TypeRW) : this(Table, Alias)
        {
            this.TypeRW = TypeRW;
        }

        /// <summary>
        /// Vrai si la table est en lecture seule (TypeRW de lecture donné).
        /// </summary>
        public bool IsLectureSeule
        {
            get
            {
                var c = Comportement.Classe(TypeRW);
                return _TypeRWDonne && c != Comportement.Acces.Ecriture;
            }
        }

        internal void RaiseConstruction(TClassTable Ligne)
        {
            EvConstruction?.Invoke(this, new EventArgsConstruction(Ligne));
        }

        public override string ToString() => Table == Alias ? Table : Table + " AS " + Alias;
    }
}
