using System;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    public partial class MagicNumber
    {
        // Every magic number made is known by its Magic id (weakly: a number nobody holds any
        // more is forgotten), so that a caller that kept only the id (a dictionary keyed by
        // Magic) gets the same number back with CreateMagic(uint).
        static readonly Dictionary<uint, WeakReference<MagicNumber>> _Registre = new Dictionary<uint, WeakReference<MagicNumber>>();
        static int _AjoutsDepuisPurge;

        static void Enregistre(MagicNumber Numero)
        {
            lock (_Registre)
            {
                _Registre[Numero.Magic] = new WeakReference<MagicNumber>(Numero);
                if (++_AjoutsDepuisPurge >= 50000)
                {
                    _AjoutsDepuisPurge = 0;
                    var morts = new List<uint>();
                    foreach (var kv in _Registre)
                        if (!kv.Value.TryGetTarget(out _)) morts.Add(kv.Key);
                    foreach (uint m in morts) _Registre.Remove(m);
                }
            }
        }

        /// <summary>
        /// The magic number of this Magic id (the same object the rows hold); a new unallotted
        /// number when no living number has this id.
        /// </summary>
        public static MagicNumber CreateMagic(uint Magic)
        {
            lock (_Registre)
            {
                if (_Registre.TryGetValue(Magic, out var w) && w.TryGetTarget(out MagicNumber n))
                    return n;
            }
            return new MagicNumber();
        }
    }
}
