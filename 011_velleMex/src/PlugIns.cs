/*
 * Two plugin classes describe scheduled tasks to the host through overridden members of
 * PlugIns.Plugin. PlugInfos offers one conversion task and adds no parameters of its own.
 * PlugInfosJaldadex adds an option category holding a console date parameter, ties itself to the
 * "jaldadex" specific need and offers four import and export tasks. Each task entry pairs a
 * translated label, the task type, the argument type as an assembly-qualified name, a translated
 * menu path and a combined rights mask.
 */
using LoadResources;
using System;
using TemplateObjet.ParamsControl;
using PlugIns;

namespace velleMex
{
    public class PlugInfos : PlugIns.Plugin
    {
        /// <summary>
        /// Only the base parameters are kept, because this plugin adds none.
        /// </summary>
        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);
        }

        protected override string GetName()
        {
            return "ralrifen-JaldadexGeneral";
        }

        /// <summary>
        /// This entry registers the Brilatix task. The argument type is given as an
        /// assembly-qualified name string, so it has to match the real type and assembly names.
        /// </summary>
        protected override PluginEntry[] GetEntries()
        {
            // The rights mask is the bitwise OR of four CSTRights flags, and every task entry in
            // both classes passes these same four flags.
            return new PluginEntry[]
            {
                new PluginCronTache(LoadPack.Translate("Brilatix"),
                    typeof(TacheBrilatix), "Jaldadex.ArgsBrilatix, Jaldadex",
                    LoadPack.Translate("Import - Export/Conversion"),
                    IOLicence.CSTRights.IOLICENCE1 | IOLicence.CSTRights.CALCUL | IOLicence.CSTRights.MAJIMPBASE | IOLicence.CSTRights.INTERVENTION),
            };
        }
    }

    public class PlugInfosJaldadex : PlugIns.Plugin
    {
        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);
            // The parameter below refers to this category through the same "Jaldadex" key passed
            // here as the second argument, so the category is added first.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "Jaldadex", LoadPack.Translate("Option Jaldadex"), ""));
            // This adds a console-side date parameter under the Jaldadex category.
            Params.AddParam(new Param("Jaldadex", "datevteeram", LoadPack.Translate("Date de vente"), ParamType.DATE, "", ParamLocation.Console, LoadPack.Translate("")));
        }

        protected override string GetName()
        {
            return "ralrifen-Jaldadex";
        }

        /// <summary>
        /// The "jaldadex" specific need ties these entries to installations that declare it.
        /// </summary>
        protected override string GetSpecificsNeed()
        {
            return "jaldadex";
        }

        protected override PluginEntry[] GetEntries()
        {
            // All four entries share the "Import - Export/Jaldadex" menu path, and each names its
            // argument type by string, so renaming an args type or its assembly means editing the
            // matching string here.
            return new PluginEntry[]
            {
                new PluginCronTache(LoadPack.Translate("Exportation format Jaldadex"),
                    typeof(TacheJaldadex), "Jaldadex.ArgsJaldadex, Jaldadex",
                    LoadPack.Translate("Import - Export/Jaldadex"),
                    IOLicence.CSTRights.IOLICENCE1 | IOLicence.CSTRights.CALCUL | IOLicence.CSTRights.MAJIMPBASE | IOLicence.CSTRights.INTERVENTION),
                new PluginCronTache(LoadPack.Translate("Importation Top des ventes"),
                    typeof(TacheJaldadexTopVente), "Jaldadex.ArgsJaldadexTopVente, Jaldadex",
                    LoadPack.Translate("Import - Export/Jaldadex"),
                    IOLicence.CSTRights.IOLICENCE1 | IOLicence.CSTRights.CALCUL | IOLicence.CSTRights.MAJIMPBASE | IOLicence.CSTRights.INTERVENTION),
                new PluginCronTache(LoadPack.Translate("Jaldadex Comarch"),
                    typeof(TacheComarch), "Jaldadex.ArgsComarch, Jaldadex",
                    LoadPack.Translate("Import - Export/Jaldadex"),
                    IOLicence.CSTRights.IOLICENCE1 | IOLicence.CSTRights.CALCUL | IOLicence.CSTRights.MAJIMPBASE | IOLicence.CSTRights.INTERVENTION),
                new PluginCronTache(LoadPack.Translate("Exportation Jaldadex AKOLADE"),
                    typeof(TacheJaldadexAKOLADE), "Jaldadex.ArgsComarch, Jaldadex",
                    LoadPack.Translate("Import - Export/Jaldadex"),
                    IOLicence.CSTRights.IOLICENCE1 | IOLicence.CSTRights.CALCUL | IOLicence.CSTRights.MAJIMPBASE | IOLicence.CSTRights.INTERVENTION),
            };
        }
    }
}
