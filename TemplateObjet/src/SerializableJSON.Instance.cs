using Newtonsoft.Json;

namespace TemplateObjet
{
    public partial class SerializableJSON<T>
    {
        /// <summary>The JSON text of this object (read back by LoadFromJSON).</summary>
        public string ToJSON() => JsonConvert.SerializeObject(this, Formatting.None);
    }
}
