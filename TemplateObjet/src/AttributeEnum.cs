using System;
using System.Reflection;

namespace TemplateObjet
{
    /// <summary>Reads the value carried by the attribute T put on an enum value.</summary>
    public static partial class AttributeEnum<T> where T : Attribute, IAttributeEnum
    {
        /// <summary>The Tag of the T attribute of the value, null when the value has none.</summary>
        public static object Return(Enum value)
        {
            if (value == null) return null;
            FieldInfo fi = value.GetType().GetField(value.ToString());
            if (fi == null) return null;
            T a = fi.GetCustomAttribute<T>();
            return a?.Tag;
        }
    }
}
