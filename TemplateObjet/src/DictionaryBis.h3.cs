using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// A dictionary that can be derived from and serialized (the dynamic filter saves of 008 are
    /// one, with a mode and a name of their own).
    /// </summary>
    [Serializable]
    public partial class DictionaryBis<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public DictionaryBis()
        {
        }

        protected DictionaryBis(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
