/*
 * Registers two Stock menu entries that open the same WebAppShowroomCCV window, each gated by its
 * own licence right.
 */
using AvForm;
using PlugIns;
using IOLicence;
using Filters;
using LoadResources;

namespace Polaris
{
    public class MasterPluginCCV : Plugin
    {
        protected override int GetPriority()
        {
            return 100;
        }

        protected override string GetName()
        {
            return "showroomccv";
        }

        protected override PluginEntry[] GetEntries()
        {
            // The two entries share their first argument, window type and false flag. Only the
            // translated label and the required right, WebAppShowroomCCV1 or WebAppShowroomCCV2,
            // tell them apart.
            PluginEntry[] list = new PluginEntry[]{
                new VFormPluginEntry("&Stock|Correction des &négatifs",
                LoadResources.LoadPack.Translate("&Stock|Showroom-CCV-1 (Web-App)"),
                typeof(WebAppShowroomCCV),
                false, 
                CSTRights.WebAppShowroomCCV1),
                new VFormPluginEntry("&Stock|Correction des &négatifs",
                LoadResources.LoadPack.Translate("&Stock|Showroom-CCV-2 (Web-App)"),
                typeof(WebAppShowroomCCV), 
                false, 
                CSTRights.WebAppShowroomCCV2)
            };    
            return list;
        }


    }
}
