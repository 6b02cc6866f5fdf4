/*
 * Describes one parameter and converts its values to and from the invariant text they are stored
 * as. ToStored turns any value into text, and DefaultString applies it to the default value.
 * FromStored reads text back: an enumeration default uses its own runtime type, otherwise the
 * parameter's Type decides, then the default's type, and anything else stays as raw text.
 * ParamsValues uses both directions when it reads and writes stored values.
 */
using System;
using System.Globalization;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Définition d'un paramètre : catégorie, nom (clé de stockage), libellé, type, valeur par
    /// défaut, lieu de stockage, aide et données du type (choix d'une liste...).
    /// </summary>
    public partial class Param
    {
        public readonly string Category;
        public readonly string Name;
        public readonly int Ordre;
        public readonly string Label;
        public readonly ParamType Type;
        public readonly object DefaultValue;
        public readonly ParamLocation Location;
        public readonly string Description;
        public readonly object[] Datas;

        public Param(string Category, string Name, string Label, ParamType Type, object DefaultValue, ParamLocation Location, string Description, params object[] Datas)
            : this(Category, Name, 0, Label, Type, DefaultValue, Location, Description, Datas) { }

        public Param(string Category, string Name, int Ordre, string Label, ParamType Type, object DefaultValue, ParamLocation Location, string Description, params object[] Datas)
        {
            this.Category = Category;
            this.Name = Name;
            this.Ordre = Ordre;
            this.Label = Label;
            this.Type = Type;
            this.DefaultValue = DefaultValue;
            this.Location = Location;
            this.Description = Description;
            // Datas is never null, so callers can enumerate it without a check; a call with no
            // extra arguments gives an empty array.
            this.Datas = Datas ?? new object[0];
        }

        /// <summary>
        /// La valeur par défaut sous sa forme stockée (texte).
        /// </summary>
        public string DefaultString => ToStored(DefaultValue);

        /// <summary>
        /// Forme stockée (texte invariant) d'une valeur ; une énumération est stockée par son nom.
        /// </summary>
        public static string ToStored(object Value)
        {
            switch (Value)
            {
                case null: return "";
                case bool b: return b ? "True" : "False";
                // A rounding rule is stored as its XML serialization.
                case TypeParametre.Arrondi a: return a.ToXml();
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // Enumerations implement IFormattable, so they are excluded here and reach the
                // default case, which stores them by name. Numbers use the invariant culture, so
                // 1.5m is stored as "1.5" whatever the machine's culture.
                case IFormattable f when !(Value is Enum): return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Value.ToString();
            }
        }

        /// <summary>
        /// Lit une valeur stockée selon le type de la valeur par défaut (énumération, booléen, nombre...).
        /// </summary>
        public object FromStored(string Stored)
        {
            // Only null means that nothing is stored. An empty string is still parsed below, so
            // for an Int parameter it fails and ends in the catch, which returns the default.
            if (Stored == null) return DefaultValue;
            Type t = DefaultValue?.GetType();
            try
            {
                if (t != null && t.IsEnum)
                {
                    // Stored text such as "2" gives the member with that value, even one that is
                    // not declared; any other text is matched against the member names, ignoring
                    // case.
                    if (int.TryParse(Stored, out int n)) return System.Enum.ToObject(t, n);
                    return System.Enum.Parse(t, Stored, true);
                }
                switch (Type)
                {
                    case ParamType.Arrondi:
                        return TypeParametre.Arrondi.FromXml(Stored) ?? DefaultValue;
                    case ParamType.Boolean:
                    case ParamType.BoolCheck:
                        return Stored == "1" || Stored.Equals("true", StringComparison.OrdinalIgnoreCase);
                    case ParamType.Int:
                        return int.Parse(Stored, CultureInfo.InvariantCulture);
                    case ParamType.Decimal:
                    case ParamType.Coefficient:
                        // A comma is read as the decimal point, so "1,5" gives 1.5. Text with both
                        // separators, such as "1,234.5", becomes "1.234.5", fails to parse and
                        // returns the default.
                        return decimal.Parse(Stored.Replace(',', '.'), CultureInfo.InvariantCulture);
                    case ParamType.DATE:
                    case ParamType.DateTime:
                        return Stored == "" ? (object)null : DateTime.Parse(Stored, CultureInfo.InvariantCulture);
                }
                // Reached when Type is none of the cases above: the default's own type then picks
                // the parse, and any other type keeps the text as it is.
                if (t == typeof(bool)) return Stored == "1" || Stored.Equals("true", StringComparison.OrdinalIgnoreCase);
                if (t == typeof(int)) return int.Parse(Stored, CultureInfo.InvariantCulture);
                if (t == typeof(long)) return long.Parse(Stored, CultureInfo.InvariantCulture);
                if (t == typeof(decimal)) return decimal.Parse(Stored.Replace(',', '.'), CultureInfo.InvariantCulture);
                if (t == typeof(double)) return double.Parse(Stored.Replace(',', '.'), CultureInfo.InvariantCulture);
                return Stored;
            }
            catch (FormatException)
            {
                // Only a FormatException falls back to the default; other exceptions, such as an
                // OverflowException on too large a number, reach the caller.
                return DefaultValue;
            }
        }

        public override string ToString() => Category + "/" + Name;
    }
}
