using System;
using System.Globalization;

namespace TemplateObjet
{
    public static partial class EnumDescription
    {
        /// <summary>
        /// The description of an enum value in the given culture, "" when it has none (the filter
        /// categories built from an enumeration list only the values that have one).
        /// </summary>
        public static string ReturnDescriptionIfExists(CultureInfo Culture, object Value)
        {
            Enum E = Value as Enum;
            if (E == null)
                return "";
            return ReturnDescriptionIfExists(E) ?? "";
        }
    }
}
