using System;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// (s2fac) A store from the columns read for it, in the order (order, code, name, town,
        /// company) or (code, name, town, company): written as PMagasin writes it.
        /// </summary>
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform Transform, object[] Colonnes)
        {
            Colonnes = Colonnes ?? new object[0];
            int d = Colonnes.Length >= 5 ? 1 : 0;
            object Col(int i) => i + d < Colonnes.Length ? Colonnes[i + d] : null;
            int.TryParse(Convert.ToString(Col(0)), out int code);
            return PMagasin(UserParams, Transform, code, Col(1), Col(2), Col(3));
        }
    }
}
