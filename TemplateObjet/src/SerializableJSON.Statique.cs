using Newtonsoft.Json;

namespace TemplateObjet
{
    public partial class SerializableJSON<T>
    {
        /// <summary>The JSON text of an object of type T (read back by LoadFromJSON).</summary>
        public static string ToJSON(T Objet) => JsonConvert.SerializeObject(Objet, Formatting.None);
    }
}
