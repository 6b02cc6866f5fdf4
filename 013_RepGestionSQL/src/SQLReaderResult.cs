/*
 * Holds one query's outcome for DatasTraitment handlers. The constructor fills only the field
 * matching Query.Type (a DataVega reader, an affected-row count or a scalar value) and leaves the
 * others at their defaults.
 */
using System;
using RepCommon;
namespace RepGestionSQL {
  public class SQLReaderResult {
    public readonly SQLQuery Query;
    public readonly DataVega DataReader;
    public readonly int SqlNbRowAltered;
    public readonly object ScalarResult;
    /// <summary>
    /// Donnees stockable par le traitement a titre de facilité de transfert d'information
    /// </summary>
    public object TraitmentData = null;

    public SQLReaderResult(SQLQuery Query, object Obj) {
      this.Query = Query;
      switch (Query.Type) {
        case TypeQuery.Query:
          // The as-cast gives null if Obj is not a DataVega, whereas the NonQuery branch needs a
          // boxed int or the cast throws.
          DataReader = Obj as DataVega;
          break;
        case TypeQuery.NonQuery:
          SqlNbRowAltered = (int)Obj;
          break;
        case TypeQuery.Scalar:
          ScalarResult = Obj;
          break;
      }
    }
  }
}
