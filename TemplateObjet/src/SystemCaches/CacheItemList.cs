using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// A row of a cached reference table: its number (key).
    /// </summary>
    public abstract partial class CacheItem
    {
        public long No;
    }

    /// <summary>
    /// The rows of one reference table (stores, profiles, countries, collections) read once from
    /// the database and kept; a number or code not found makes the list read the table again
    /// when the caller asks for it (Recharger).
    /// </summary>
    public partial class CacheItemList<T> : IEnumerable<T> where T : CacheItem
    {
        readonly ISqlConnectionsPoolPrimaire _Pool;
        readonly string _Sql;
        readonly Func<DbDataReader, T> _Lecture;
        List<T> _Items;
        readonly object _Sync = new object();

        /// <param name="Pool">where the rows are read</param>
        /// <param name="Sql">the query of the rows (its columns are read by Lecture)</param>
        /// <param name="Lecture">one item from the current row</param>
        public CacheItemList(ISqlConnectionsPoolPrimaire Pool, string Sql, Func<DbDataReader, T> Lecture)
        {
            _Pool = Pool;
            _Sql = Sql;
            _Lecture = Lecture;
        }

        /// <summary>Reads the table again (the next use sees the new rows).</summary>
        public void Reload()
        {
            lock (_Sync) _Items = Lire();
        }

        List<T> Items
        {
            get
            {
                lock (_Sync) return _Items ?? (_Items = Lire());
            }
        }

        List<T> Lire()
        {
            var l = new List<T>();
            if (_Pool == null) return l;
            DbConnection cnx = _Pool.GetConnection(new ProgressTraitment());
            try
            {
                using (DbCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = _Sql;
                    using (DbDataReader r = cmd.ExecuteReader())
                        while (r.Read()) l.Add(_Lecture(r));
                }
            }
            finally
            {
                _Pool.Delock(cnx);
            }
            return l;
        }

        T Cherche(Func<T, bool> Critere, bool Recharger)
        {
            T t = Items.FirstOrDefault(Critere);
            if (t == null && Recharger)
            {
                Reload();
                t = Items.FirstOrDefault(Critere);
            }
            return t;
        }

        /// <summary>The row of this number (null if none); Recharger: read the table again when absent.</summary>
        public T GetByNo(long No, bool Recharger = false) => Cherche(i => i.No == No, Recharger);

        public T GetByNo(string No, bool Recharger = false) => long.TryParse(No, out long n) ? GetByNo(n, Recharger) : null;

        public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal T Premier(Func<T, bool> Critere, bool Recharger) => Cherche(Critere, Recharger);
    }
}
