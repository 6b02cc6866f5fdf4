using RepGestionBase.Utilitaire;
using TemplateObjet.ParamsControl;
using mellaNia.Utilitaire;

namespace mellaNia
{
    // The periodic treatment of the plug-in that nothing else calls: the staged models
    // (tmpmodele) created by one pass of the daemon (--daemon).
    public partial class PlugInfos
    {
        public override void ApplyParams(IParamsValues ParamsValues)
        {
            base.ApplyParams(ParamsValues);
            TraitementsPeriodiques.Ajouter("Modèles temporaires", ctx => UtilitaireTmpModele.Traitement(ctx));
        }
    }
}
