using System;

namespace TemplateObjet
{
    /// <summary>value.ReturnDescription(): the [Description] of an enum value, as EnumDescription reads it.</summary>
    public static class EnumDescriptionExtension
    {
        public static string ReturnDescription(this Enum value)
        {
            return EnumDescription.ReturnDescription(value);
        }
    }
}
