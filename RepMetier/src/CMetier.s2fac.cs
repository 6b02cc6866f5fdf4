using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using static RepCommon.Constantes;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        public partial class ContexteCMetier
        {
            /// <summary>
            /// (s2fac) The row of the object that has that number (searched in every row the object
            /// holds); null when none.
            /// </summary>
            public TClassTable GetClassTable(MagicNumber Magic)
            {
                if (Metier == null || Magic == null) return null;
                foreach (var t in Metier._ClassTables)
                    foreach (var r in t.Arbre())
                        if (TClassTable.SameMagic(r.MagicNumber, Magic)) return r;
                return null;
            }
        }

        /// <summary>
        /// (s2fac) Unloads a part of the object: the rows under Table are no longer held nor saved
        /// with the object (the database is not changed).
        /// </summary>
        protected void Clear(TClassTable Table)
        {
            if (Table == null) return;
            _ClassTables = _ClassTables.Where(t => !ReferenceEquals(t, Table)).ToArray();
        }

        /// <summary>(s2fac) True when a row of the object is new or changed since it was read.</summary>
        public bool IsModification()
        {
            return _ClassTables.Any(t => t.Arbre().Any(r => r.IsModification || r.IsDeleted));
        }

        /// <summary>(s2fac) The priority the object's writes are sent with.</summary>
        public RepPriorities GetRepPriorities()
        {
            return RepPriorities;
        }

        /// <summary>
        /// (s2fac) A record may be deleted in mass (direct deletes, no trace in sys_delete) only
        /// when it exists and is in quarantine (marked deleted).
        /// </summary>
        public static bool IsDeleteMasseSQL(ContexteMetier ContexteMetier, string Table, long No)
        {
            var l = ContexteMetier.SqlList<long>("SELECT count(*) FROM " + Table + " WHERE no_" + Table + " = {0} AND quarantaine <> 0", No);
            return l.Count > 0 && l[0] > 0;
        }

        /// <summary>
        /// (s2fac) Deletes from Table the rows whose key the query Sql gives, Bloc keys per delete,
        /// in the context's transaction (no replication, no trace in sys_delete).
        /// </summary>
        protected static void DeleteMasseSQL(ContexteMetier ContexteMetier, string Sql, string Table, int Bloc)
        {
            var nos = ContexteMetier.SqlList<long>(Sql);
            if (Bloc <= 0) Bloc = 100;
            for (int i = 0; i < nos.Count; i += Bloc)
            {
                var part = nos.Skip(i).Take(Bloc).ToArray();
                ContexteMetier.SqlList<int>("WITH d AS (DELETE FROM " + Table + " WHERE no_" + Table + " = ANY({0}) RETURNING 1) SELECT count(*)::int FROM d", part);
            }
        }

        /// <summary>(s2fac) Deletes the record No of Table the same way.</summary>
        protected static void DeleteMasseSQL(ContexteMetier ContexteMetier, string Table, long No)
        {
            ContexteMetier.SqlList<int>("WITH d AS (DELETE FROM " + Table + " WHERE no_" + Table + " = {0} RETURNING 1) SELECT count(*)::int FROM d", No);
        }
    }
}
