using System;

namespace mellaNia.Common
{
    /// <summary>
    /// Mask of the import kinds (TImp) that accept a field or an option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TagTImpAttribute : Attribute
    {
        public readonly TImp TImp;

        public TagTImpAttribute(TImp TImp)
        {
            this.TImp = TImp;
        }

        /// <summary>True when the kind's flag is in the mask.</summary>
        public bool Accepte(TImp Type)
        {
            return Type != TImp.Aucun && (TImp & Type) == Type;
        }
    }
}
