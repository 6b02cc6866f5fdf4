using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionSQL;

namespace norteRo.Metier
{
    /// <summary>
    /// An article as a query describes it (store, tax group, country, barcode, unit, model
    /// code, levels, categories, size, reference, brand, class, label...): the columns of the
    /// current row, by name.
    /// </summary>
    public class Article
    {
        readonly Dictionary<string, object> _Colonnes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The article of the current row of the result (every named column).</summary>
        public static Article CreateArticleFromSQLReader(ContexteMetier Contexte, SQLReaderResult Result)
        {
            var a = new Article();
            var r = Result.DataReader;
            for (int i = 0; i < r.FieldCount; i++)
                a._Colonnes[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            return a;
        }

        /// <summary>The value of a column of the row (null when absent or NULL).</summary>
        public object this[string Colonne] => _Colonnes.TryGetValue(Colonne, out object v) ? v : null;
    }
}
