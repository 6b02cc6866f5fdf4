using System;

namespace mellaNia.Common
{
    /// <summary>
    /// Type of the value of an import option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TagTParamAttribute : Attribute
    {
        public readonly TypeParam TypeParam;

        public TagTParamAttribute(TypeParam TypeParam)
        {
            this.TypeParam = TypeParam;
        }
    }
}
