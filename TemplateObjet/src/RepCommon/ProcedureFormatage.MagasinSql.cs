using System;
using System.Data;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>Number of columns ChampSqlMagasin selects (what PMagasin shows of a store).</summary>
        public const int NbSqlField_Magasin = 4;

        /// <summary>The columns of a store (table alias Alias) that PMagasin shows: code, name, town, company.</summary>
        public static string ChampSqlMagasin(string Alias)
        {
            return Alias + ".code_magasin, " + Alias + ".nom, " + Alias + ".ville, " + Alias + ".no_societe ";
        }

        /// <summary>Nb values of the row read, from column Debut.</summary>
        public static object[] ExtractObjects(IDataRecord Reader, int Debut, int Nb)
        {
            var valeurs = new object[Nb];
            for (int i = 0; i < Nb; i++)
                valeurs[i] = Reader.IsDBNull(Debut + i) ? null : Reader.GetValue(Debut + i);
            return valeurs;
        }

        /// <summary>A store from the columns of ChampSqlMagasin.</summary>
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform Transform, object[] Champs)
        {
            return PMagasin(UserParams, Transform, Convert.ToInt32(Champs[0] ?? 0), Champs[1], Champs[2], Champs[3]);
        }
    }
}
