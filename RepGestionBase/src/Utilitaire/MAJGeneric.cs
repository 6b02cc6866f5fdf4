using IOLicence;
using TemplateObjet.API;

namespace RepGestionBase.Utilitaire
{
    /// <summary>
    /// Traitement de mise à jour lancé par son nom avec une chaîne de paramètres
    /// (PluginMAJTraitment, --maj NOM "args") : SetParams lit les paramètres, Run fait le travail
    /// dans le contexte du réplicateur et rend le résumé de son journal.
    /// </summary>
    public abstract partial class MAJGeneric
    {
        protected ContexteReplicateur _ContexteReplicateur;

        protected abstract void SetParams(string Args);

        /// <summary>
        /// Droits nécessaires pour lancer le traitement.
        /// </summary>
        public abstract CSTRights[] NeedRights();

        public abstract string GetTraitmentName();

        protected abstract ULogInfo Run();

        /// <summary>
        /// Lance le traitement avec ses paramètres dans le contexte donné.
        /// </summary>
        public ULogInfo Execute(ContexteReplicateur Contexte, string Args)
        {
            _ContexteReplicateur = Contexte;
            SetParams(Args ?? "");
            return Run();
        }
    }
}
