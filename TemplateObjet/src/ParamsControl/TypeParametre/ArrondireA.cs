using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>Step of a rounding range: amounts become multiples of Valeur (0: no step).</summary>
    [Serializable]
    public partial class ArrondireA
    {
        public decimal Valeur;
    }
}
