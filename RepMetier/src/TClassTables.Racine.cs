using System.Collections.Generic;
using System.Linq;
using RepGestionBase;

namespace RepMetier
{
    /// <summary>
    /// A list of rows is also a table of the object: an object may return it among its root
    /// tables (NewClass), and its callers read and write it as a row. As a root, Read loads every
    /// row that meets the condition; read or written by column, it stands for its first row.
    /// </summary>
    public partial class TClassTables
    {
        /// <summary>
        /// The rows still shown (those not marked to delete), as a copy: callers delete while they walk it.
        /// </summary>
        public List<TClassTable> A_Afficher => this.Where(l => !l.IsDeleted).ToList();

        /// <summary>
        /// As a root table: reads the rows that meet the condition of this table.
        /// </summary>
        public override void Read(ContexteMetier Contexte, params ChampWhere[] ChampWheres)
        {
            Lire(Contexte, ChampWheres);
        }

        /// <summary>
        /// Read or written as a row: the first row of the list (written: made if the list is empty).
        /// </summary>
        public override object this[string Colonne]
        {
            get => Count > 0 ? this[0][Colonne] : null;
            set => (Count > 0 ? this[0] : AddNewClassTable())[Colonne] = value;
        }

        /// <summary>
        /// Deleting the list deletes its rows.
        /// </summary>
        public override void Delete()
        {
            RemoveAll();
        }
    }
}
