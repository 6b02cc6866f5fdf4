using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    public partial class MagicNumber
    {
        static readonly Dictionary<uint, WeakReference<MagicNumber>> _Registre = new Dictionary<uint, WeakReference<MagicNumber>>();

        /// <summary>
        /// The magic number of this identifier (Magic) still alive in the process, null
        /// when none.
        /// </summary>
        public static MagicNumber Retrouve(uint Magic)
        {
            lock (_Registre)
                return _Registre.TryGetValue(Magic, out var w) && w.TryGetTarget(out var m) ? m : null;
        }

        internal static void Enregistre(MagicNumber M)
        {
            lock (_Registre)
            {
                if (_Registre.Count > 100000)
                {
                    var morts = new List<uint>();
                    foreach (var kv in _Registre) if (!kv.Value.TryGetTarget(out _)) morts.Add(kv.Key);
                    foreach (var k in morts) _Registre.Remove(k);
                }
                _Registre[M.Magic] = new WeakReference<MagicNumber>(M);
            }
        }
    }

    public partial class MagicField
    {
        /// <summary>
        /// Key field bound to the magic number of this identifier (a row of the same
        /// process, allotted when that row is written).
        /// </summary>
        public MagicField(string Name, object Value, uint Magic) : this(Name, Value, MagicNumber.Retrouve(Magic))
        {
        }

        /// <summary>The key as text (the allotted key, else the value given).</summary>
        public new string Value
        {
            get => _MagicNumber.Valeur ?? (base.Value == null ? null : Convert.ToString(base.Value, System.Globalization.CultureInfo.InvariantCulture));
            set => base.Value = value;
        }
    }
}
