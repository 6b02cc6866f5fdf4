using System;

namespace mellaNia.Common
{
    /// <summary>
    /// Settings window opened by an option of type Bouton.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TagBoutonAttribute : Attribute
    {
        public readonly TBouton TBouton;

        public TagBoutonAttribute(TBouton TBouton)
        {
            this.TBouton = TBouton;
        }
    }
}
