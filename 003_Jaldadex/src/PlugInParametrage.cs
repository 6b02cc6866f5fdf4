/*
 * Registers the Jaldadex module with the plugin host: its name, the "jaldadex" specifics key and
 * priority 10000. It also adds one menu entry under a translated "Analyses" root that opens the
 * EditionsPhotoTop form, gated by a process authorisation right.
 */
using LoadResources;
using TemplateObjet.ParamsControl;

namespace Jaldadex
{
    public class PluginParametrage : PlugIns.Plugin 
    {
        public override void SetParamsList(TemplateObjet.ParamsControl.ParamsSet Params)
        {
            base.SetParamsList(Params);
        }

        protected override string GetSpecificsNeed()
        {
            return "jaldadex";
        }

        protected override int GetPriority()
        {
            return 10000;
        }

        protected override string GetName()
        {
            return "Jaldadex";
        }

        protected override PlugIns.PluginEntry[] GetEntries()
        {
            // The trailing "|" joins the translated root to each item label, forming the menu path
            // given to the entry.
            string Racine = LoadPack.Translate("A&nalyses") + "|";
            return new PlugIns.PluginEntry[]{
                new AvForm.PluginMenuEntry(Racine + LoadPack.Translate("&Gestionnaire d'analyses"), Racine + LoadPack.Translate("&Top photos"),
                typeof(Jaldadex.EditionsPhotoTop),true,IOLicence.CSTRights.AuthorisationProcess)
            };
        }


    }
}
