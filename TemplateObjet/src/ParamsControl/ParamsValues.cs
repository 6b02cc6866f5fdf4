/*
 * Resolves parameter values by name. GetValue finds the definition in Set and converts the stored
 * text through Param.FromStored, or returns the default when nothing is stored, and the typed
 * getters convert that result further. SetStored replaces all stored text at once, and both it and
 * SetValue drop the cached LocalComportement so it is rebuilt from the new values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Valeurs des paramètres : les valeurs stockées (déjà résolues par lieu) sur les définitions
    /// d'un ParamsSet, la valeur par défaut quand rien n'est stocké.
    /// </summary>
    public partial class ParamsValues : IParamsValues
    {
        public readonly ParamsSet Set;

        /// <summary>
        /// Nom -> valeur stockée (texte).
        /// </summary>
        public readonly Dictionary<string, string> Stored = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        LocalComportement _LocalComportement;

        public ParamsValues(ParamsSet Set)
        {
            this.Set = Set ?? new ParamsSet();
            ValidityDate = DateTime.UtcNow;
        }

        public string No_Profil { get; set; } = "16384";
        public string Username { get; set; } = "";
        public DateTime ValidityDate { get; set; }
        public string XmlFilter { get; set; } = "";

        /// <summary>
        /// Built on first use and shared until the stored values change.
        /// </summary>
        public LocalComportement LocalComportement => _LocalComportement ?? (_LocalComportement = new LocalComportement(this));

        /// <summary>
        /// Remplace les valeurs stockées (après une lecture en base) et recalcule les comportements.
        /// </summary>
        public void SetStored(IDictionary<string, string> Valeurs)
        {
            Stored.Clear();
            foreach (var kv in Valeurs) Stored[kv.Key] = kv.Value;
            _LocalComportement = null;
            ValidityDate = DateTime.UtcNow;
        }

        public object GetValue(string Name)
        {
            Param p = Set.GetParam(Name);
            Stored.TryGetValue(Name ?? "", out string s);
            // A name with no definition returns its raw stored text, or null when nothing is
            // stored.
            if (p == null) return s;
            return s == null ? p.DefaultValue : p.FromStored(s);
        }

        public string GetString(string Name)
        {
            object v = GetValue(Name);
            return v == null ? "" : Param.ToStored(v);
        }

        public bool GetBool(string Name)
        {
            object v = GetValue(Name);
            if (v is bool b) return b;
            string s = v?.ToString() ?? "";
            // Only "1" or "true", in any case, count as true.
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public int GetInt(string Name)
        {
            object v = GetValue(Name);
            // No stored value with a null default, or empty text, reads as 0.
            if (v == null || v is string s0 && s0 == "") return 0;
            // An enumeration gives its numeric value, not its name.
            if (v is Enum) return Convert.ToInt32(v);
            // Text goes through decimal first, so "2.5" can be read; Convert.ToInt32 then rounds
            // half to even, giving 2 for "2.5" and 4 for "3.5".
            return Convert.ToInt32(v is string s ? decimal.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture) : v, CultureInfo.InvariantCulture);
        }

        public decimal GetDecimal(string Name)
        {
            object v = GetValue(Name);
            if (v == null || v is string s0 && s0 == "") return 0m;
            return v is string s ? decimal.Parse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }
    }
}
