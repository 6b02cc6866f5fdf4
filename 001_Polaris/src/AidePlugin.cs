/*
 * Builds the help menu entries under the translated "&?" menu path. A remote-assistance entry is
 * added only when msra.exe exists in the system folder. The about window and the
 * licence-information window follow, framed by separators, and the licence entry requires the
 * desktop-access right.
 */
using System;
using System.Collections.Generic;
using AvForm;
using PlugIns;
using IOLicence;
using LoadResources;
using System.IO;

namespace Polaris
{
    public class AidePlugin : Plugin
    {
        protected override int GetPriority()
        { return 10000; }

	protected override string GetName()
        {
		return "Aidesystem";
		
	}

        protected override PluginEntry[] GetEntries()
        {
            // Every label is prefixed with the translated menu root plus "|", so all entries and
            // both separators fall under the same menu.
            String s = LoadPack.Translate("&?") + "|";
            List<PluginEntry> PluginEntryList = new List<PluginEntry>();
            string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            // Trimming any trailing separator keeps the path joined below from containing a
            // doubled separator.
            p = p.TrimEnd(Path.DirectorySeparatorChar);
            if (File.Exists(p + Path.DirectorySeparatorChar + "msra.exe"))
                PluginEntryList.Add(new VFormPluginEntry("", s + LoadPack.Translate("&Assistance à distance..."), "", typeof(Polaris.Utilitaires.RemoteAssistance)));
            PluginEntryList.AddRange(new PluginEntry[] {
            new PluginMenuSeparator(s),
            new VFormPluginEntry("", s + LoadPack.Translate("&A propos..."), "", typeof(Polaris.AboutWindow)),
            new VFormPluginEntry("", s + LoadPack.Translate("&Informations sur la licence..."), "", typeof(Polaris.Utilitaires.LicenceOptions), CSTRights.Access_To_Desktop ),
            new PluginMenuSeparator(s),
            });
            return PluginEntryList.ToArray();
        }
    }
}  // Polaris
