using System;
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// One range of a rounding rule: amounts up to Borne (0: any amount) are rounded in the
    /// direction TArrondi to a multiple of the steps ArrondireAs.
    /// </summary>
    [Serializable]
    public partial class BorneArrondi
    {
        public enum TypeArrondi
        {
            Inférieur,
            Supérieur,
            Proche,
        }

        public decimal Borne;
        public TypeArrondi TArrondi = TypeArrondi.Proche;
        public List<ArrondireA> ArrondireAs = new List<ArrondireA>();
    }
}
