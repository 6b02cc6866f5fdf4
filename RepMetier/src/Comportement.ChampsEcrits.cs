using System.Collections.Generic;
using System.Linq;

namespace RepMetier
{
    public partial class Comportement
    {
        /// <summary>The columns of the table that the row writes.</summary>
        public List<string> GetListChampRW()
        {
            var schema = RepGestionBase.InfoColonnes.Dernier;
            if (schema == null || !schema.ExisteTable(Table)) return new List<string>();
            return schema.Tables[Table].Keys.Where(IsEcriture).ToList();
        }
    }
}
