using IOLicence;
using PlugIns;
using RepGestionBase.Utilitaire;
using TemplateObjet.ParamsControl;

namespace norteRo.Utilitaire
{
    /// <summary>
    /// Inscribes the periodic treatments of stock management that nothing else calls, so that the
    /// daemon (--daemon) runs them once a pass: the showroom statistics views (MaterialView). It
    /// offers no menu entry; PluginGestionStock offers the tasks.
    /// </summary>
    public class PluginTraitementsStock : Plugin
    {
        protected override string GetName()
        {
            return "norteRo.Traitements";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[0];
        }

        public override void ApplyParams(IParamsValues ParamsValues)
        {
            Inscrire();
        }

        /// <summary>Inscribes the treatments (again: each name once).</summary>
        public static void Inscrire()
        {
            TraitementsPeriodiques.Ajouter("Vues matérialisées showroom", ctx => MaterialView.traitement(ctx));
        }
    }
}
