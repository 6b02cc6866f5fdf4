using RepGestionBase;

namespace RepMetier
{
    /// <summary>
    /// Transaction ouverte par un objet métier (CMetier.BeginTransation) : le contexte et la
    /// transaction de ce contexte, dont EvCloture est levé à la validation ou à l'annulation.
    /// </summary>
    public partial class ContextTransaction
    {
        public readonly ContexteMetier ContexteMetier;

        public readonly ContexteMetier.ContexteTransaction InterContexteTransaction;

        public ContextTransaction(ContexteMetier ContexteMetier, ContexteMetier.ContexteTransaction InterContexteTransaction)
        {
            this.ContexteMetier = ContexteMetier;
            this.InterContexteTransaction = InterContexteTransaction;
        }
    }
}
