using System;
using System.Linq;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;
using LoadResources;
using piu_Ventes;
using PlugIns;
using RepGestionBase;

namespace Ventes
{
    /// <summary>
    /// The plug-in of the till (no plug-in of the first commit opens the sale screen): one menu
    /// entry "Ventes|Caisse" that opens the sale screen (OVentesNF525.PluginRun) on today's
    /// sales day of the station's store and till, created when there is none yet; the treatment
    /// ETIQUETTES prints the price labels of a movement document.
    /// </summary>
    public class PluginVentes : Plugin
    {
        protected override string GetName()
        {
            return "Ventes";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[]
            {
                new CaissePluginEntry(LoadPack.Translate("&Ventes") + "|" + LoadPack.Translate("&Caisse...")),
                // The price labels of a movement document on the label printer (--maj ETIQUETTES "no_mvtent").
                new PluginMAJTraitment("ETIQUETTES", typeof(ImpressionDirect.Eltron.MAJEtiquettesEltron))
            };
        }

        /// <summary>
        /// The menu entry of the sale screen: the controller opens its window itself (owned by
        /// the main window) once the day allows sales.
        /// </summary>
        public class CaissePluginEntry : PluginEntry
        {
            public CaissePluginEntry(string Label)
                : base("", Label, CSTRights.Menu_MagasinEncaissement)
            {
            }

            public override bool IsMenuEntry
            {
                get { return true; }
            }

            /// <summary>
            /// Opens the day of the station's till (RepEnvironment.Current.NoMagasin, the till
            /// number of the session) and runs the sale screen on it; gives the sale window
            /// opened, null when the day refused it.
            /// </summary>
            public override Form Open(Form mainWindow)
            {
                MetierJourneeVente journee = null;
                long magasin = RepEnvironment.Current?.NoMagasin ?? 16384;
                int caisse = SGBDM.Replicateur?.CurrentToken?.CodeCaisse ?? 1;
                SGBDM.Action(mainWindow, c =>
                {
                    journee = MetierJourneeVente.Ouverture(c, magasin, caisse, DateTime.Today);
                });
                if (journee == null)
                    return null;

                new OVentesNF525().PluginRun(mainWindow, journee);

                return (mainWindow != null ? mainWindow.OwnedForms.AsEnumerable() : Application.OpenForms.Cast<Form>())
                    .OfType<StandardVentesNF525>().LastOrDefault(f => !f.IsDisposed);
            }
        }
    }
}
