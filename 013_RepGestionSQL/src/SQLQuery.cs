/*
 * Describes one SQL statement: an id, a TypeQuery telling SQLDirectReader how to execute it, and a
 * title and explanation for display that default to translated texts held in statics.
 * GetQueriesForWhere splits a long list of values into several statements with bounded IN clauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LoadResources;
using RepCommon;
namespace RepGestionSQL {
  public class SQLQuery {
    public readonly int UID;
    public TypeQuery Type;
    /// <summary>
    /// Loaded by the static constructor and refreshed by ReloadTitles. Instances copy the values
    /// when constructed, so existing queries keep their old texts.
    /// </summary>
    static string DefaultQueryTitle;
    static string DefaultQueryExplain;
    public static void ReloadTitles() {
      DefaultQueryTitle = LoadResources.LoadPack.Translate("Collecte et traitement d'informations");
      DefaultQueryExplain = LoadResources.LoadPack.Translate("Le programme explore votre base de données afin de collecter toutes les informations nécessaires puis les mets en forme, veuillez patienter...");
    }
    static SQLQuery() {
      ReloadTitles();
    }
    public virtual string Query {
      get { return this._Query; }
    }
    readonly string _Query = "";

    public readonly string Title = SQLQuery.DefaultQueryTitle;
    public readonly string Explain = SQLQuery.DefaultQueryExplain;

    /// <summary>
    /// Constructors without a TypeQuery leave Type at the enum's default value.
    /// </summary>
    public SQLQuery(int UID, string Query) {
      this.UID = UID;
      this._Query = Query;
    }
    public SQLQuery(int UID, TypeQuery Type, string Query) {
      this.UID = UID;
      this._Query = Query;
      this.Type = Type;
    }
    public SQLQuery(int UID, TypeQuery Type, string Query, string Title) {
      this.UID = UID;
      this._Query = Query;
      this.Type = Type;
      this.Title = Title;
    }
    public SQLQuery(int UID, TypeQuery Type, string Query, string Title, string Explain) {
      this.UID = UID;
      this._Query = Query;
      this.Type = Type;
      this.Title = Title;
      this.Explain = Explain;
    }

    public SQLQuery(int UID, string Query, string Title) {
      this.UID = UID;
      this._Query = Query;
      this.Title = Title;
    }
    public SQLQuery(int UID, string Query, string Title, string Explain) {
      this.UID = UID;
      this._Query = Query;
      this.Title = Title;
      this.Explain = Explain;
    }
    public override string ToString() {
      return this.Query;
    }
    /// <summary>
    /// Query is a format string whose {0} receives the IN clause, so any other braces in it must be
    /// doubled. Each value is converted to text, its single quotes doubled, and quoted: field id
    /// with values 7 and O'b gives id IN ('7','O''b'). Past 10000 characters a clause is closed
    /// into its own query and a new one begins; no values give an empty array.
    /// </summary>
    public static SQLQuery[] GetQueriesForWhere(string Query, string WhereField, IEnumerable<object> PossiblesValues) {
      List<SQLQuery> queries = new List<SQLQuery>();
      int maxQuerySize = Query.Length;
      StringBuilder whereContent = new StringBuilder();
      foreach (object value in PossiblesValues) {
        string escapedValue = (System.Convert.ToString(value) ?? "").Replace("'", "''");
        if (whereContent.Length == 0) {
          whereContent.Append(WhereField);
          whereContent.Append(" IN (");
          whereContent.Append("'");
          whereContent.Append(escapedValue);
          whereContent.Append("'");
        } else {
          whereContent.Append(",'");
          whereContent.Append(escapedValue);
          whereContent.Append("'");
        }
        if (whereContent.Length > 10000) {
          whereContent.Append(")");
          queries.Add(new SQLQuery(0, string.Format(Query, whereContent.ToString())));
          whereContent = new StringBuilder();
        }
      }
      whereContent.Append(")");
      // A clause that is only ")" means nothing was pending: there were no values, or the last
      // chunk was already emitted.
      if (whereContent.ToString() != ")") {
        queries.Add(new SQLQuery(0, string.Format(Query, whereContent.ToString())));
      }
      return queries.ToArray();
    }
  }
}
