using System;
using System.Windows.Forms;
using IOLicence;
using LoadResources;
using PlugIns;
using RepCommon;

namespace Ventes.Statistiques
{
    /// <summary>
    /// The plug-in of the sales statistics of 015 (no plug-in of the first commit registers them):
    /// one menu entry "Ventes|Analyse des ventes" that opens AnalyseRFS on today's sales of every
    /// till of every store the user's rights let him see (AnalyseRFS keeps to his profile's store and
    /// till without Visu_Tous_Points_de_vente).
    /// </summary>
    public class PluginStatistiques : Plugin
    {
        protected override string GetName()
        {
            return "Ventes-Statistiques";
        }

        protected override PluginEntry[] GetEntries()
        {
            string s = LoadPack.Translate("&Ventes") + "|";
            return new PluginEntry[]
            {
                new AnalyseRFSPluginEntry(s + LoadPack.Translate("&Analyse des ventes..."))
            };
        }

        /// <summary>The menu entry of AnalyseRFS: the window is made with its selection of sales.</summary>
        public class AnalyseRFSPluginEntry : VFormPluginEntry
        {
            public AnalyseRFSPluginEntry(string Label)
                : base("", Label, LoadPack.Translate("Analyse des ventes par rayon, famille, sous-famille, vendeur et marque"), typeof(AnalyseRFS), CSTRights.Menu_MagasinEncaissement)
            {
            }

            protected override Form CreateForm()
            {
                return new AnalyseRFS(new ParameCaisse
                {
                    DateDeb = DateTime.Today,
                    DateFin = DateTime.Today,
                    CaisseDeb = 0,
                    CaisseFin = 99,
                });
            }
        }
    }
}
