using System;
using System.Collections;
using System.Reflection;

namespace TemplateObjet
{
    /// <summary>
    /// Helpers on plain objects built of public fields and properties.
    /// </summary>
    public partial class AutoObject
    {
        /// <summary>
        /// Deep copy of an object: a new instance of its type whose fields are copied, objects
        /// and lists copied in turn (strings, numbers, enums and other values are shared).
        /// </summary>
        public static object StaticClone(object Source)
        {
            if (Source == null) return null;
            Type t = Source.GetType();
            if (t.IsValueType || Source is string || Source is Type || Source is Delegate) return Source;
            if (Source is Array a)
            {
                Array copie = (Array)a.Clone();
                for (int i = 0; i < copie.Length; i++) copie.SetValue(StaticClone(a.GetValue(i)), i);
                return copie;
            }
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return Source;
            object clone = Activator.CreateInstance(t, true);
            if (Source is IList liste && clone is IList listeClone)
            {
                foreach (object o in liste) listeClone.Add(StaticClone(o));
                return clone;
            }
            for (Type tt = t; tt != null && tt != typeof(object); tt = tt.BaseType)
            {
                foreach (FieldInfo f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(clone, StaticClone(f.GetValue(Source)));
                }
            }
            return clone;
        }
    }
}
