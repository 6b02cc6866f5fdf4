using System.Data.Common;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Contexte des traitements du serveur (tâches planifiées, traitements MAJ) : mêmes services que
    /// ContexteMetier, sur une connexion donnée ou prise dans le pool.
    /// </summary>
    public partial class ContexteReplicateur : ContexteMetier
    {
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment Environment) : base(ProgressTraitment, Environment) { }

        public ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment Environment, DbConnection Connection) : base(ProgressTraitment, Environment, Connection) { }

        public override ContexteMetier GetNewConnexion()
        {
            return new ContexteReplicateur(ProgressTraitment, RepEnvironment);
        }
    }
}
