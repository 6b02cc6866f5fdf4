/*
 * Cached lookup of stores by number, each with its currency: the first GetByNo, or one asking for
 * a number not in the cache, rereads the whole magasin table under a lock, and Vider drops the
 * cache so the next call rereads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DesignProgress;
using RepGestionSQL;

namespace InfosReaders
{
    /// <summary>
    /// The stores of the program's database (SGBDM.ListeConnexions), read once and read again
    /// when a store asked for is not known yet.
    /// </summary>
    public partial class InfosMagasins
    {
        /// <summary>
        /// Called at each read; a null pool gives an empty result, so every later lookup reads
        /// again.
        /// </summary>
        readonly Func<ISqlConnectionsPool> _Pool;
        readonly object _Sync = new object();
        /// <summary>
        /// Keyed by the store number as invariant text; null until the first read or after Vider.
        /// </summary>
        Dictionary<string, InfosMagasin> _ParNo;

        public InfosMagasins(Func<ISqlConnectionsPool> Pool)
        {
            _Pool = Pool;
        }

        /// <summary>Reads the stores again at the next use.</summary>
        public void Vider()
        {
            lock (_Sync) _ParNo = null;
        }

        /// <summary>The store of this number; null when there is none.</summary>
        public InfosMagasin GetByNo(string No)
        {
            if (string.IsNullOrEmpty(No)) return null;
            lock (_Sync)
            {
                // A miss rereads everything: asking twice for a number that no store has reads the
                // table twice.
                if (_ParNo == null || !_ParNo.ContainsKey(No)) _ParNo = Lire();
                return _ParNo.TryGetValue(No, out InfosMagasin m) ? m : null;
            }
        }

        /// <summary>
        /// Invariant formatting matches the keys built from no_magasin, e.g. 12 gives "12".
        /// </summary>
        public InfosMagasin GetByNo(long No) => GetByNo(No.ToString(CultureInfo.InvariantCulture));

        Dictionary<string, InfosMagasin> Lire()
        {
            var res = new Dictionary<string, InfosMagasin>();
            var pool = _Pool?.Invoke();
            if (pool == null) return res;
            var lecteur = new SQLDirectReader(pool, "SELECT m.no_magasin, m.code_magasin, m.nom, m.no_monnaies, mo.nom, mo.symbole "
                + "FROM magasin AS m LEFT JOIN monnaies AS mo ON (mo.no_monnaies = m.no_monnaies)");
            // The handler runs during Execute, so res is filled before Lire returns.
            lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult R) =>
            {
                var r = R.DataReader;
                while (r.Read())
                {
                    var m = new InfosMagasin
                    {
                        No = Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture),
                        Code = r.IsDBNull(1) ? "" : Convert.ToString(r.GetValue(1), CultureInfo.InvariantCulture),
                        Nom = r.IsDBNull(2) ? "" : Convert.ToString(r.GetValue(2)),
                    };
                    // The LEFT JOIN keeps stores without a currency; their currency fields stay
                    // empty strings.
                    m.Monnaie.NoMonnaie = r.IsDBNull(3) ? "" : Convert.ToString(r.GetValue(3), CultureInfo.InvariantCulture);
                    m.Monnaie.Nom = r.IsDBNull(4) ? "" : Convert.ToString(r.GetValue(4));
                    m.Monnaie.Symbole = r.IsDBNull(5) ? "" : Convert.ToString(r.GetValue(5));
                    // A repeated number keeps the last row read.
                    res[m.No] = m;
                }
            };
            lecteur.Execute(new Traitment("magasins"));
            return res;
        }
    }
}
