using System;
using System.ComponentModel;
using System.Reflection;

namespace TemplateObjet
{
    /// <summary>Reads the [Description] written on enum values.</summary>
    public static partial class EnumDescription
    {
        /// <summary>The translated description of the value, or its name when it has none.</summary>
        public static string ReturnDescription(Enum value)
        {
            return ReturnDescriptionIfExists(value) ?? (value?.ToString() ?? "");
        }

        /// <summary>The translated description of the value when it is an enum that has one, else "".</summary>
        public static string ReturnDescriptionIfExists(System.Globalization.CultureInfo Culture, object Value)
        {
            Enum E = Value as Enum;
            if (E == null)
                return "";
            return ReturnDescriptionIfExists(E) ?? "";
        }

        /// <summary>The translated description of the value, or null when it has none.</summary>
        public static string ReturnDescriptionIfExists(Enum value)
        {
            if (value == null) return null;
            FieldInfo fi = value.GetType().GetField(value.ToString());
            if (fi == null) return null;
            var d = fi.GetCustomAttribute<DescriptionAttribute>();
            return d == null ? null : LoadResources.LoadPack.Translate(d.Description);
        }
    }
}
