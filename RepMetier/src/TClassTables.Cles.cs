using System;
using System.Collections.Generic;
using System.Linq;

namespace RepMetier
{
    public partial class TClassTables
    {
        /// <summary>Keys of the rows of the list that exist in the database (or are allotted).</summary>
        public List<long> PrimaryKeys => _Lignes.Where(l => !l.IsDeleted && l.PrimaryKey != 0).Select(l => l.PrimaryKey).ToList();
    }
}
