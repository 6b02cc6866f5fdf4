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
    /// showroom statistics views (MaterialView), the automatic invoicing (MetierFacture.AutoCreateAllFactures),
    /// and (PluginTraitementsStock.Mailing.cs) the SMS
    /// returns (MetierMailing.AutoRetour). The scheduled tasks of stock management are offered by
    /// PluginGestionStock.GetEntries.
    /// </summary>
    public partial class PluginTraitementsStock : Plugin
    {
        protected override string GetName()
        {
            return "norteRo.Traitements";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[0];
        }

        /// <summary>The periodic treatments of the mailing (PluginTraitementsStock.Mailing.cs).</summary>
        static partial void InscrireMailing();

        /// <summary>The database purge (PluginTraitementsStock.Suppression.cs, built with MetierSuppressionBASE).</summary>
        static partial void InscrireSuppression();

        public override void ApplyParams(IParamsValues ParamsValues)
        {
            Inscrire();
        }

        static ScanStockIdealAlerts _ScanAlertes;

        static RepEnvironment _ScanEnvironnement;

        /// <summary>Inscribes the treatments (again: each name once).</summary>
        public static void Inscrire()
        {
            // One scanner for the life of the daemon's environment: it counts the passes between
            // two scans, with the interval of that environment's parameters.
            TraitementsPeriodiques.Ajouter("Alertes de stock", ctx =>
            {
                if (_ScanAlertes == null || _ScanEnvironnement != ctx.RepEnvironment)
                {
                    _ScanAlertes = new ScanStockIdealAlerts(ctx.ProgressTraitment, new ReplicationDaemon(ctx.RepEnvironment));
                    _ScanEnvironnement = ctx.RepEnvironment;
                }
                _ScanAlertes.EntryPoint();
            });
            TraitementsPeriodiques.Ajouter("Vues matérialisées showroom", ctx => MaterialView.traitement(ctx));
            // The invoices of the period the invoicing parameters set (sales to customers, internal
            // sales, wholesale), each signed (NF525) as it is written.
            TraitementsPeriodiques.Ajouter("Facturation automatique", ctx => norteRo.Metier.Mouvement.MetierFacture.AutoCreateAllFactures(ctx));
            InscrireMailing();
            InscrireSuppression();
        }
    }
}
