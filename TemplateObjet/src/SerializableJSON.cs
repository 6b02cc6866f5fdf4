using System;
using Newtonsoft.Json;

namespace TemplateObjet
{
    /// <summary>Base of the objects kept as JSON text: ToJson / LoadFromJSON.</summary>
    [Serializable]
    public partial class SerializableJSON<T> where T : class
    {
        public virtual string ToJson() => JsonConvert.SerializeObject(this, Formatting.None);

        /// <summary>Reads an object written by ToJson; an empty text gives a new object.</summary>
        public static T LoadFromJSON(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return (T)Activator.CreateInstance(typeof(T), true);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
