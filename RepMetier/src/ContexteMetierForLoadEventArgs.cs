/*
 * Event arguments that add the load conditions to the context and business object carried by the
 * base class.
 */
using RepGestionBase;

namespace RepMetier
{
    /// <summary>
    /// Arguments de EvApresLoad : les conditions du chargement.
    /// </summary>
    public partial class ContexteMetierForLoadEventArgs : ContexteMetierEventArgs
    {
        public readonly ChampWhere[] ChampWheres;

        public ContexteMetierForLoadEventArgs(ContexteMetier ContexteMetier, CMetier Metier, ChampWhere[] ChampWheres) : base(ContexteMetier, Metier)
        {
            // A null array becomes an empty one, so handlers can enumerate ChampWheres without a
            // null check.
            this.ChampWheres = ChampWheres ?? new ChampWhere[0];
        }
    }
}
