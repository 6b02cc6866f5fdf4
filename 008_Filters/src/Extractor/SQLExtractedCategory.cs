/*
 * Resolves an extracted category's column into an SQL expression qualified by the table alias, and
 * orders categories by their localized title. The constructor takes the alias for QueryTable from
 * SQLAlias when present, otherwise the table name itself.
 */
using System;
using System.Collections.Generic;
using logger;
using LoadResources;
using RepCommon;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Filters.Extractor
{
    public class SQLExtractedCategory : IComparable
    {
        public readonly IParamsValues UserParams;
        public readonly ExtractCategory Category;
        public readonly String SQLQualifiedName = "";
        public readonly string MappedBySubQuery;

        public SQLExtractedCategory(IParamsValues UserParams, ExtractCategory BaseCategory, Dictionary<string, string> SQLAlias, string QueryTable, ExtractFieldInfos Field)
        {
            this.UserParams = UserParams;
            this.Category = BaseCategory;

            string SQLTable;

            if (SQLAlias != null && SQLAlias.ContainsKey(QueryTable))
                SQLTable = SQLAlias[QueryTable];
            else
                SQLTable = QueryTable;

            // A plain field becomes alias.field. An expression has both the table prefix and
            // [table]. replaced by the alias and is wrapped in parentheses. Example with table
            // orders and alias o: orders.qty*[table].price becomes (o.qty*o.price).
            if (Field.ExField == "")
                this.SQLQualifiedName = SQLTable + "." + Field.Field;
            else
                this.SQLQualifiedName = "(" +  Field.ExField.Replace(QueryTable + ".", SQLTable + ".").Replace("[table].", SQLTable + ".") + ")";            
            
            this.MappedBySubQuery = Field.MappedBySubQuery;            
        }

        /// <summary>
        /// Ordering follows the localized titles from ToString; obj must not be null, since its
        /// ToString is called.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.ToString().CompareTo(obj.ToString());
        }

        public override string ToString()
        {
            return Category.ExtractInfos.GetLocalizedTitle(this.UserParams);
        }
    }
}
