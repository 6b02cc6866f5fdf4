using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer
    {
        /// <summary>
        /// Closes the documents when the transaction they were saved in ends (EvCloture of the
        /// transaction); nothing is closed when the transaction was cancelled.
        /// </summary>
        public string Cloture(ContexteMetier.ContextEventCommitArgs e)
        {
            if (!e.Commit)
                return "";
            return Cloture(e.ContexteMetier);
        }

        /// <summary>
        /// Movement type of the document being filled (the last header added), or the type given
        /// to every header when there is none.
        /// </summary>
        public int GetOneMvtFlagType()
        {
            TClassTable dernier = null;
            foreach (TClassTable table in _Entete)
                dernier = table;
            if (dernier != null && dernier["flag_type"] != null)
                return System.Convert.ToInt32(dernier["flag_type"]);
            return _Flag_Type;
        }
    }
}
