using IOLicence;
using LoadResources;
using norteRo.GeoLocalisation;
using norteRo.StockMini;
using PlugIns;
using RepGestionBase;
using RepGestionBase.Utilitaire;
using TemplateObjet.ParamsControl;

namespace norteRo.Utilitaire
{
    /// <summary>
    /// Inscribes the periodic treatments of stock management that nothing else calls, so that the
    /// daemon (--daemon) runs them once a pass: the stock-alert scan (ScanStockIdealAlerts, which
    /// itself runs once every IntervalleVerifAlertesStock passes of the same daemon) and the
    /// showroom statistics views (MaterialView).
    /// Until PluginGestionStock builds, it also offers the scheduled tasks of PluginGestionStock.GetEntries
    /// whose classes build (same label, class, settings control and right): they move there with it.
    /// </summary>
    public class PluginTraitementsStock : Plugin
    {
        protected override string GetName()
        {
            return "norteRo.Traitements";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[]
            {
                new PluginCronTache(LoadPack.Translate("Localisation de villes"), typeof(TacheCronCoordonnees), "", CSTRights.GEOLOCALISATION),
                new PluginCronTache(LoadPack.Translate("Fusion de clients(obsolète)"), typeof(torbeZo.TacheFusion), "CronDesigner.CronTabConfControls.ArgsFusion,CronDesigner", LoadPack.Translate("Système"), CSTRights.FUSION_CLIENTS),
            };
        }

        public override void ApplyParams(IParamsValues ParamsValues)
        {
            Inscrire();
        }

        static ScanStockIdealAlerts _ScanAlertes;

        /// <summary>Inscribes the treatments (again: each name once).</summary>
        public static void Inscrire()
        {
            // One scanner for the life of the daemon: it counts the passes between two scans.
            TraitementsPeriodiques.Ajouter("Alertes de stock", ctx =>
            {
                if (_ScanAlertes == null)
                    _ScanAlertes = new ScanStockIdealAlerts(ctx.ProgressTraitment, new ReplicationDaemon(ctx.RepEnvironment));
                _ScanAlertes.EntryPoint();
            });
            TraitementsPeriodiques.Ajouter("Vues matérialisées showroom", ctx => MaterialView.traitement(ctx));
        }
    }
}
