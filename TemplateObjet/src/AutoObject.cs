/*
 * Deep-copies an object graph by reflection. StaticClone starts a recursive Clone with a map from
 * each source object to its copy, so shared references and cycles stay shared in the copy. Arrays
 * are shallow-cloned, and then their elements are replaced. Other objects are created without a
 * constructor and filled field by field along the base-type chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace TemplateObjet
{
    /// <summary>Copies of objects.</summary>
    public partial class AutoObject
    {
        /// <summary>
        /// A deep copy of the object: its fields (public and private, of its class and bases) are
        /// copied, objects and lists inside are copied in turn; strings, values, delegates and
        /// types are shared. An object met twice is copied once.
        /// </summary>
        public static object StaticClone(object source) => Clone(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

        /// <summary>
        /// The map is keyed by object identity rather than by overridden Equals or GetHashCode, so
        /// two distinct but equal objects each get their own copy.
        /// </summary>
        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        static object Clone(object source, Dictionary<object, object> done)
        {
            if (source == null) return null;
            Type t = source.GetType();
            if (t.IsPrimitive || t.IsEnum || source is string || source is decimal || source is DateTime || source is Delegate || source is Type || source is Pointer)
                return source;
            if (done.TryGetValue(source, out object already))
                return already;
            if (source is Array a)
            {
                Array copy = (Array)a.Clone();
                done[source] = copy;
                // Primitive elements were already copied by Array.Clone, so only other element
                // types are walked and cloned.
                if (!t.GetElementType().IsPrimitive)
                {
                    int[] idx = new int[a.Rank];
                    for (long i = 0; i < a.LongLength; i++)
                    {
                        // This turns the flat index i into one index per dimension, with the last
                        // dimension varying fastest. For example, in a 2x3 array with zero lower
                        // bounds, i=4 gives idx {1,1}.
                        long rest = i;
                        for (int d = a.Rank - 1; d >= 0; d--)
                        {
                            int len = a.GetLength(d);
                            idx[d] = (int)(rest % len) + a.GetLowerBound(d);
                            rest /= len;
                        }
                        copy.SetValue(Clone(a.GetValue(idx), done), idx);
                    }
                }
                return copy;
            }
            // No constructor or field initializer runs here, so every field value comes from
            // source.
            object clone = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            // The copy is registered before its fields are cloned, so a reference back to source
            // returns this partly built copy instead of recursing forever.
            done[source] = clone;
            for (Type c = t; c != null; c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, Clone(f.GetValue(source), done));
            return clone;
        }
    }
}
