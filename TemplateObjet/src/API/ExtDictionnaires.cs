using System.Collections.Generic;

namespace TemplateObjet.API
{
    /// <summary>Reading a dictionary: the value of a key, the type's default when the key is absent (or null).</summary>
    public static class ExtDictionnaires
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> Dictionnaire, TKey Cle)
        {
            TValue valeur;
            return Dictionnaire.TryGetValue(Cle, out valeur) ? valeur : default(TValue);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> Dictionnaire, TKey? Cle) where TKey : struct
        {
            return Cle == null ? default(TValue) : Dictionnaire.GetValueOrDefault(Cle.Value);
        }
    }
}
