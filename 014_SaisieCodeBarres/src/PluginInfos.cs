using AvForm;
using IOLicence;
using LoadResources;
using PlugIns;
using SaisieCodeBarres.Communication;

namespace SaisieCodeBarres
{
    /// <summary>
    /// The plug-in of the barcode entries: the menu entry of the download of a barcode terminal
    /// (ReceptionDonnee, which checks the licence option SaisieInventaire and the right
    /// CODE_BARRE_INVENTAIRE when it opens).
    /// </summary>
    public class PluginInfos : Plugin
    {
        protected override string GetName()
        {
            return "SaisieCodeBarres";
        }

        protected override int GetPriority()
        {
            return 220;
        }

        protected override PluginEntry[] GetEntries()
        {
            string menu = LoadPack.Translate("&Stock") + "|" + LoadPack.Translate("&Codes barres") + "|";
            return new PluginEntry[]
            {
                new PluginMenuSeparator(LoadPack.Translate("&Stock") + "|", CSTRights.r_Default),
                new VFormPluginEntry("", menu + LoadPack.Translate("&Réception des données du portable"), "", typeof(ReceptionDonnee), CSTRights.CODE_BARRE_INVENTAIRE),
            };
        }
    }
}
