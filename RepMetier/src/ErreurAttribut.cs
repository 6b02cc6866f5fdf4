using System;
using System.Collections.Generic;
using System.Reflection;

namespace RepMetier
{
    /// <summary>
    /// Documente les codes d'erreur rendus par ListCheckData : une ligne "code : message" par code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public partial class ErreurAttribut : Attribute
    {
        public readonly string Texte;

        public ErreurAttribut(string Texte)
        {
            this.Texte = Texte ?? "";
        }

        /// <summary>
        /// Code -> message, lus dans le texte.
        /// </summary>
        public Dictionary<int, string> Messages
        {
            get
            {
                var d = new Dictionary<int, string>();
                foreach (string ligne in Texte.Split('\n'))
                {
                    string l = ligne.Trim();
                    int i = l.IndexOf(':');
                    if (i > 0 && int.TryParse(l.Substring(0, i).Trim(), out int code))
                        d[code] = l.Substring(i + 1).Trim();
                }
                return d;
            }
        }

        /// <summary>
        /// Messages des codes d'erreur déclarés sur la méthode ListCheckData du type (et de ses bases).
        /// </summary>
        public static Dictionary<int, string> MessagesDe(Type Type)
        {
            var d = new Dictionary<int, string>();
            for (Type t = Type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("ListCheckData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (m == null) continue;
                foreach (ErreurAttribut a in m.GetCustomAttributes(typeof(ErreurAttribut), false))
                    foreach (var kv in a.Messages)
                        if (!d.ContainsKey(kv.Key)) d[kv.Key] = kv.Value;
            }
            return d;
        }
    }
}
