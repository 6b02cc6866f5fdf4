using System;
using System.Data.Common;
using System.Threading;
using RepGestionSQL;

namespace RepGestionBase
{
    public partial class ContexteMetier
    {
        /// <summary>
        /// Reads a query row by row like SQLReader(Query, Traitement), trying again up to NbEssais
        /// times when the base refuses it (lock, lost connection), waiting between AttenteMin and
        /// AttenteMax milliseconds between tries. Inside a transaction there is one try only (a
        /// failed statement ends the transaction).
        /// </summary>
        public void SQLReader(string Query, int NbEssais, int AttenteMin, int AttenteMax, Action<SQLReaderResult> Traitement)
        {
            var hasard = new Random();
            for (int essai = 1; ; essai++)
            {
                try
                {
                    SQLReader(Query, Traitement);
                    return;
                }
                catch (DbException)
                {
                    if (essai >= NbEssais || SqlTransaction != null) throw;
                    Thread.Sleep(hasard.Next(Math.Max(0, AttenteMin), Math.Max(AttenteMin, AttenteMax) + 1));
                }
            }
        }
    }
}
