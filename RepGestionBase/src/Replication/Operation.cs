using System.Data.Common;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Un lot d'instructions appliqué en une transaction.
    /// </summary>
    public partial class Operation
    {
        public Instructions Instructions { get; } = new Instructions();

        /// <summary>
        /// Applique les instructions avec le contexte donné (sa transaction en cours ou une nouvelle).
        /// </summary>
        public NoReturns TraitementOperation(ContexteMetier Contexte)
        {
            return Contexte.SendToReplicateur(Instructions);
        }

        /// <summary>
        /// Applique les instructions sur une connexion directe, en une transaction.
        /// </summary>
        public NoReturns TraitementOperation(ProgressTraitment Traitment, RepEnvironment Environment, DbConnection Connection)
        {
            using (var ctx = new ContexteReplicateur(Traitment, Environment, Connection))
                return ctx.SendToReplicateur(Instructions);
        }
    }
}
