/*
 * Registers the Referencier module with the host plugin framework by overriding the Plugin members
 * that supply its settings, display name, licence requirement and menu entries. SetParamsList
 * keeps the base parameters and adds an import-options category holding five parameters: a size
 * grid, labels and a season for sub-family imports, and a default ident and sex for imported
 * customers. GetEntries exposes three scheduled tasks, for imports, EDI export and photo import by
 * folder, which share one menu group and one pair of rights.
 */
using TemplateObjet.ParamsControl;
using PlugIns;
using IOLicence;
using RepCommon;
using static RepCommon.Constantes;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using static ralrifen_Systeme.Utilitaire.CronTache;
using ralrifen_Systeme.IMail;
using mellaNia.TacheCron;
using LoadResources;

namespace mellaNia
{
    public partial class PlugInfos : Plugin
    {
        /// <summary>
        /// Paramètres additionnels liés à l'import des sous-familles.
        /// </summary>
        /// <param name="Params">Liste des paramètres</param>
        public override void SetParamsList(ParamsSet Params)
        {
            // The base list is filled first, so these entries come after the base parameters, and
            // the new category exists before the parameters that name it.
            base.SetParamsList(Params);
            #region  IMPORTATION SOUS-FAMILLES

            // "OptionImportation" is the key that the first argument of each Param below points
            // to. That is how all five parameters land in this category.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionImportation", LoadPack.Translate("Options Importation")));

            // The numeric arguments rise by 10 from one parameter to the next (5020 to 5060) and
            // keep the five entries distinct. All five parameters are stored at ServeurPoste
            // level.
            Params.AddParam(new Param("OptionImportation", "ParamsGTSousFamille", 5020, LoadPack.Translate("Grille de tailles pour l'importation des sous-familles"), ParamType.GrilleTaille, "", ParamLocation.ServeurPoste, LoadPack.Translate("Grille de tailles pour l'importation des sous-familles")));

            Params.AddParam(new Param("OptionImportation", "ParamsEtipSousFamille", 5030, LoadPack.Translate("Etiquettes pour l'importation des sous-familles"), ParamType.Etiquettes, "", ParamLocation.ServeurPoste, LoadPack.Translate("Etiquettes pour l'importation des sous-familles")));

            Params.AddParam(new Param("OptionImportation", "ParamsSaisonSousFamille", 5040, LoadPack.Translate("Saison pour l'importation des sous-familles"), ParamType.Saison, "", ParamLocation.ServeurPoste, LoadPack.Translate("Saison pour l'importation des sous-familles")));

            // The customer import (IClient) reads these two for the customers whose line gives no ident / no sex.
            Params.AddParam(new Param("OptionImportation", "IdentDefaut", 5050, LoadPack.Translate("Identifiant par défaut des clients importés"), ParamType.String, "", ParamLocation.ServeurPoste, LoadPack.Translate("Identifiant (M., Mme...) des clients importés dont la ligne n'en donne pas")));
            // Unlike the other four, which default to an empty string, this one is an enum
            // parameter whose default is Sexe.Indetermine.
            Params.AddParam(new Param("OptionImportation", "SexeDefaut", 5060, LoadPack.Translate("Sexe par défaut des clients importés"), ParamType.Enum, TemplateObjet.Sexe.Indetermine, ParamLocation.ServeurPoste, LoadPack.Translate("Sexe des clients importés quand ni la ligne ni l'identifiant ne le donnent")));
            #endregion

        }

        /// <summary>
        /// Retourne le nom du module a afficher
        /// </summary>
        /// <returns>Libellé du modules</returns>
        protected override string GetName()
        {
            // Unlike the labels above, this name is returned as is, without going through
            // LoadPack.Translate.
            return "ralrifen-Referencier";
        }

        protected override IOLicenceOptions[] GetLicenceNeed()
        {
            // The module asks for a single licence option.
            return new IOLicenceOptions[]
            {
                IOLicenceOptions.TB_REFERENCER
            };
        }

        protected override PluginEntry[] GetEntries()
        {
            // Each entry pairs a task type with its argument type, written as a "TypeName,
            // AssemblyName" string to be resolved by name. It also gives a translated label, the
            // shared "Import - Export" group and the same two menu rights.
            return new PluginEntry[]
            {
                new PluginCronTache(LoadPack.Translate("Importations"), typeof(TacheCronImportation), "Referencier.Utilitaires.ArgsImportations, Referencier", LoadPack.Translate("Import - Export"),CSTRights.Menu_Excel_SaisieMasse,CSTRights.Menu_Excel_SaisieMasse_AM),
                new PluginCronTache(LoadPack.Translate("Exportation EDI"), typeof(TacheCronExportEDI), "Referencier.Utilitaires.ArgsExportationEDI, Referencier", LoadPack.Translate("Import - Export"),CSTRights.Menu_Excel_SaisieMasse,CSTRights.Menu_Excel_SaisieMasse_AM),
                new PluginCronTache(LoadPack.Translate("Importation de photos"), typeof(TacheCronPhotoParDossier), "Referencier.Utilitaires.ArgsPhotoParDossier, Referencier", LoadPack.Translate("Import - Export"),CSTRights.Menu_Excel_SaisieMasse,CSTRights.Menu_Excel_SaisieMasse_AM),
            };
        }
    }
}
