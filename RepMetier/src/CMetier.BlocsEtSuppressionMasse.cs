using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>Context of the save under way (set by Sauvegarde), for SauvegardeParBlock.</summary>
        ContexteMetier _ContexteSauvegarde;

        /// <summary>
        /// Sends more writes during the save under way (from its events), in blocks of TailleBloc
        /// instructions, in the save's transaction.
        /// </summary>
        protected void SauvegardeParBlock(int TailleBloc, Instructions Instructions)
        {
            if (Instructions == null || Instructions.Count == 0) return;
            ContexteMetier ctx = _ContexteSauvegarde ?? _Transaction?.ContexteMetier;
            if (ctx == null) throw new InvalidOperationException("SauvegardeParBlock en dehors d'une sauvegarde");
            ctx.SendToReplicateur(TailleBloc, Instructions, RepPriorities, JobTypes);
        }

        /// <summary>
        /// True when the key of the main row is filled (the object was written or loaded).
        /// </summary>
        public bool IsFilePrimaryKey()
        {
            return _ClassTables.Length > 0 && !(_ClassTables[0] is TClassTables) && _ClassTables[0].MagicNumber.IsAlloue;
        }

        /// <summary>
        /// Deletes by SQL the rows of that table matching Condition for each row of the query: the
        /// values of the columns named (read from the query's row) fill {0}, {1}... of Condition.
        /// </summary>
        public static void DeleteMasseSQL(ContexteMetier ContexteMetier, string Query, string Table, string Condition, string Colonne1, string Colonne2)
        {
            DeleteMasseSQL(ContexteMetier, Query, Table, Condition, Colonne1, Colonne2, 100);
        }

        public static void DeleteMasseSQL(ContexteMetier ContexteMetier, string Query, string Table, string Condition, string Colonne1, string Colonne2, int TailleBloc)
        {
            var lignes = new List<string>();
            ContexteMetier.SQLReader(Query, r =>
            {
                int c1 = r.DataReader.GetOrdinal(Colonne1), c2 = r.DataReader.GetOrdinal(Colonne2);
                lignes.Add("(" + string.Format(Condition, Litteral(r.DataReader.GetValue(c1)), Litteral(r.DataReader.GetValue(c2))) + ")");
            });
            if (TailleBloc <= 0) TailleBloc = 100;
            for (int i = 0; i < lignes.Count; i += TailleBloc)
                ContexteMetier.SQLExecute(string.Format("DELETE FROM {0} WHERE {1}", Table, string.Join(" OR ", lignes.Skip(i).Take(TailleBloc))));
        }

        static string Litteral(object Valeur)
        {
            if (Valeur == null || Valeur is DBNull) return "NULL";
            if (Valeur is string s) return "'" + s.Replace("'", "''") + "'";
            return Convert.ToString(Valeur, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
