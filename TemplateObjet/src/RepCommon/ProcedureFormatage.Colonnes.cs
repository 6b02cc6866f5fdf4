using System;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// A formatting procedure a list column calls for each cell: Reader holds the values the
        /// column's SQL reads (in its order).
        /// </summary>
        public delegate string PTransform(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader);

        /// <summary>A level of the classification: "code - libellé" (Reader: code, label).</summary>
        static string PClassificationCode(object[] Reader)
        {
            string code = Reader != null && Reader.Length > 0 ? Convert.ToString(Reader[0])?.Trim() ?? "" : "";
            string libelle = Reader != null && Reader.Length > 1 ? Convert.ToString(Reader[1])?.Trim() ?? "" : "";
            if (code == "") return libelle;
            return libelle == "" ? code : code + " - " + libelle;
        }

        /// <summary>A department (rayon, first level of the classification): "code - libellé".</summary>
        public static string PRayon(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader) => PClassificationCode(Reader);

        /// <summary>A family (second level of the classification): "code - libellé".</summary>
        public static string PFamille(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader) => PClassificationCode(Reader);

        /// <summary>A sub-family (last level of the classification): "code - libellé".</summary>
        public static string PSousFamille(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader) => PClassificationCode(Reader);

        /// <summary>A seller read as (code, name, first name): "12 - Jean Dupont".</summary>
        public static string PVendeur(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader)
        {
            if (Reader == null || Reader.Length == 0 || Reader[0] == null || Reader[0] is DBNull)
                return LoadResources.LoadPack.Translate("Aucun vendeur");
            return PVendeur(UserParams, IDonneeTransform, Convert.ToInt32(Reader[0]),
                Reader.Length > 1 ? Reader[1] : null, Reader.Length > 2 ? Reader[2] : null);
        }

        /// <summary>A barcode as people read it (Reader[0]: the code): its digits by groups of four.</summary>
        public static string PCodeBarreHumains(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader)
        {
            return TemplateObjet.API.FormatString.FormatageCodeBarre(Reader != null && Reader.Length > 0 ? Convert.ToString(Reader[0]) : "");
        }

        /// <summary>
        /// The internal number of an NF525 document (Reader[0]: its key), as the till reads it back
        /// (a receipt link, a return).
        /// </summary>
        public static string PFormatNF525DocumentNoInterne(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader)
        {
            if (Reader == null || Reader.Length == 0 || Reader[0] == null || Reader[0] is DBNull) return "";
            return Convert.ToInt64(Reader[0]).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
