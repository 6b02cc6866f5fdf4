using System;
using RepGestionSQL;

namespace RepGestionBase
{
    public partial class ContexteMetier
    {
        /// <summary>
        /// Runs the treatment with a reader of the part 013 on the connection of the
        /// context (no query of its own: the reader stands for the work's progress and its reads).
        /// </summary>
        public void SQLReader(Action<SQLDirectReader> Traitement)
        {
            var reader = new SQLDirectReader(SqlConnection);
            Traitement(reader);
        }
    }
}
