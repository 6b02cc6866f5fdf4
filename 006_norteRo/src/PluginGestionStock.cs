/*
 * Declares the settings tree of a stock-management plugin and the background jobs it offers to its
 * host. SetParamsList fills one ParamsSet with three kinds of records. Categories are keyed by
 * string and attached to a parent key. Params each carry a category key, their own key, a
 * ParamType, a default value, a ParamLocation and texts passed through LoadPack. Dependencies tie
 * a value to a Boolean switch. Loops generate the repeated groups: six tariffs, forty criterion
 * properties and sixty model properties. GetEntries returns the scheduled tasks and update
 * treatments with their rights, and GetName returns the plugin's identifier.
 */
using PlugIns;
using System;
using TemplateObjet;
using System.Collections.Generic;
using System.Drawing;
using IOLicence;

using contextFTCState = Port.Params.ModesAffichageCritere;
using PolitiqueDeTransfert = norteRo.Metier.Mouvement.MetierMvt.PolitiqueDeTransfert;
using PolitiquePrixBoutique = norteRo.Metier.Mouvement.MetierMvt.PolitiquePrixBoutique;
using PolitiquePrixCession = norteRo.Metier.Mouvement.MetierMvt.PolitiquePrixCession;
using IntervaleFacturation = norteRo.Metier.Mouvement.MetierFacture.IntervaleFacturation;
using ModeFacturationMembre = norteRo.Metier.Mouvement.MetierFacture.ModeFacturationMembre;
using ModeFacturationTra = norteRo.Metier.Mouvement.MetierFacture.ModeFacturationTra;
using NiveauZonage = norteRo.Metier.Mouvement.MetierModele.NiveauZonage;
using LoadResources;
using TemplateObjet.ParamsControl;
using RepCommon;
using TemplateObjet.ParamsControl.TypeParametre;
using RepGestionBase.Utilitaire;
using torbeZo;
using norteRo.Utilitaire.Inventaires;
using norteRo.Utilitaire;
using norteRo.StockMini;
using norteRo.GeoLocalisation;

namespace norteRo
{
	/// <summary>
	/// Plugin du module de gestion de stock
	/// </summary>
	public class PluginGestionStock: Plugin
	{
        /// <summary>
        /// Returns the fixed string used as this plugin's name, identical to the namespace name. It
        /// is supplied to the base Plugin class through a protected override rather than a
        /// property, so the value cannot vary per instance.
        /// </summary>
        protected override string GetName() { return "norteRo"; }

        /// <summary>
        /// Définit l'ensemble des paramètres utilisés par le module
        /// </summary>
        public override void SetParamsList(ParamsSet Params)
        {
            // Lets the base Plugin register its own params before this override adds anything.
            // Whatever the base class puts into the set therefore comes first, and every category
            // and param below is added after it.
            base.SetParamsList(Params);
            #region Options de Gestion des Codes Barres

            // Creates a root category by passing an empty parent key, as for the other roots added
            // in this method: OptionsGenerales, OptionsGenMonnaies, Client and applications. Many
            // sections below hang under the key OptionsGenerales, so that key string must be typed
            // identically in every call that refers to it.
            Params.AddCategory(new ParamCategory(string.Empty, "OptionsGenerales", LoadPack.Translate("Options générales"), "paramSaisie"));
            // Filter param stored per poste with an empty default filter. The trailing object
            // array holds one string, "modele, critmod", with both names inside a single element.
            // The bons de remise filter further down instead passes three separate strings in its
            // array.
            Params.AddParam(new Param("OptionsGenerales", "FiltreAccueil", LoadPack.Translate("Filtre sur les données de ventes de la page d'accueil."), ParamType.Filter, string.Empty, TemplateObjet.ParamsControl.ParamLocation.poste, LoadPack.Translate("Filtre sur les données de ventes de la page d'accueil."), new object[] { "modele, critmod" }));
            // String param whose default is ten letters. Per its own description, each letter
            // stands in for one digit from 0 to 9, so the default maps 0 to A, 1 to B and so on up
            // to 9 to J. The length of ten is stated only in the label; this call passes no length
            // limit.
            Params.AddParam(new Param("OptionsGenerales", "MotPACode", LoadPack.Translate("Mot d'achat codé (10 caractères)"), ParamType.String, "ABCDEFGHIJ", TemplateObjet.ParamsControl.ParamLocation.poste, LoadPack.Translate("Indiquez ici 10 caractères de substitution pour 0 à 9")));
            // Registered into OptionsMvt, a category that is only added further down, in the
            // Mouvements region under OptionsGenerales. This param therefore sits far from the
            // rest of its category's code. Unlike most of its neighbours, it uses
            // ParamLocation.global and defaults to false.
            Params.AddParam(new Param("OptionsMvt", "ParamsClotureTemp", LoadPack.Translate("Clôture partielle des bons de réceptions"), ParamType.Boolean, false, TemplateObjet.ParamsControl.ParamLocation.global, LoadPack.Translate("Les bons de réceptions seront mis dans un état d'attente de clôture")));

            // Adds OptionsRecherche under OptionsGenerales. The param on the next line targets the
            // key VReport, not this new category, and no AddParam call in this method names
            // OptionsRecherche as its category.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsRecherche", LoadPack.Translate("Options de recherche"), "paramSaisie"));
            // Boolean stored globally with default true. Its category key VReport appears only in
            // this call within the method.
            Params.AddParam(new Param("VReport", "OptionColonne", LoadPack.Translate("Minimiser le nombre de colonnes dans les éditions personnalisées"), ParamType.Boolean, true, TemplateObjet.ParamsControl.ParamLocation.global, LoadPack.Translate("Minimiser le nombre de colonnes dans les éditions personnalisées")));

            #region Champs de Classification, catégorisation et déclinaisons

            #region OptionsGenerales

            // Stock alert sub-section under OptionsGenerales. Like most sub-categories here, its
            // last string argument is string.Empty.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "AlertesStock", LoadPack.Translate("Alertes de stock"), string.Empty));
            // Int param with default 3, stored per poste. The label gives the unit as hours, so
            // the default reads as a check every three hours. No minimum or maximum is passed to
            // the constructor.
            Params.AddParam(new Param("AlertesStock", "IntervalleVerifAlertesStock", LoadPack.Translate("Fréquence de vérification des alertes de stocks (heures)"), ParamType.Int, 3, ParamLocation.poste, LoadPack.Translate("Indiquez ici une fréquence en heures")));

            // Parent of the four category sections and the four déclinaison sections registered
            // below. The two property loops use other parents, OptionsModelePropriete and
            // OptionsCriterePropriete.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsGeneralesClassif", LoadPack.Translate("Champs de Classification, catégorisation et déclinaisons"), string.Empty));

            // Text param with an empty default. Its description says it tells the software how to
            // build the classification and asks users to contact support before changing it.
            // Nothing in this method reads or parses the value.
            Params.AddParam(new Param("OptionsGeneralesClassif", "ParametreClassification", LoadPack.Translate("Paramètres de la gestion de la classification"), ParamType.Text, "", ParamLocation.poste, LoadPack.Translate("Précise au logiciel, comment il doit générer la classification. Veuillez impérativement contacter la hotline pour toute modification.")));

            // ------------- Catégories --------------------
            #region Catégories
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCat1", LoadPack.Translate("Catégorie n°1"), string.Empty));
            // The four category sections are siblings under OptionsGeneralesClassif, keyed
            // OptionsGeneralesCat1 to Cat4. Each receives exactly two params below, a Use enum and
            // a Name string, and their keys end in the same digit as the section.
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCat2", LoadPack.Translate("Catégorie n°2"), string.Empty));
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCat3", LoadPack.Translate("Catégorie n°3"), string.Empty));
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCat4", LoadPack.Translate("Catégorie n°4"), string.Empty));

            // Utilisation
            Params.AddParam(new Param("OptionsGeneralesCat1", "ParamsClassUseCat1", LoadPack.Translate("Utiliser cette catégorie"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette catégorie")));
            // Every Use param for Cat1 to Cat4 defaults to
            // LocalComportement.TypeUtilisation.LIVRAISON and is stored per poste. ParamType.Enum
            // is paired with an enum member as the default rather than with a number.
            Params.AddParam(new Param("OptionsGeneralesCat2", "ParamsClassUseCat2", LoadPack.Translate("Utiliser cette catégorie"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette catégorie")));
            Params.AddParam(new Param("OptionsGeneralesCat3", "ParamsClassUseCat3", LoadPack.Translate("Utiliser cette catégorie"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette catégorie")));
            Params.AddParam(new Param("OptionsGeneralesCat4", "ParamsClassUseCat4", LoadPack.Translate("Utiliser cette catégorie"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette catégorie")));

            // Libellé
            Params.AddParam(new Param("OptionsGeneralesCat1", "ParamsClassNameCat1", LoadPack.Translate("Titre de la catégorie"), ParamType.String, LoadPack.Translate("Catégorie n°1"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la catégorie n°1")));
            // Each Name param defaults to the translated text of its section title, so Cat1 starts
            // as the translation of "Catégorie n°1". The default is the result of
            // LoadPack.Translate at the moment SetParamsList runs.
            Params.AddParam(new Param("OptionsGeneralesCat2", "ParamsClassNameCat2", LoadPack.Translate("Titre de la catégorie"), ParamType.String, LoadPack.Translate("Catégorie n°2"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la catégorie n°2")));
            Params.AddParam(new Param("OptionsGeneralesCat3", "ParamsClassNameCat3", LoadPack.Translate("Titre de la catégorie"), ParamType.String, LoadPack.Translate("Catégorie n°3"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la catégorie n°3")));
            Params.AddParam(new Param("OptionsGeneralesCat4", "ParamsClassNameCat4", LoadPack.Translate("Titre de la catégorie"), ParamType.String, LoadPack.Translate("Catégorie n°4"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la catégorie n°4")));
            #endregion
            #endregion

            // Parent of the six tariff sections produced by the loop that follows.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsGeneralesTarification", LoadPack.Translate("Tarifications"), string.Empty));

            #region Prix de vente
            // Runs six times, with i from 0 to 5, one pass per tariff letter A to F. Each pass
            // adds one category and either one param (tariff A) or three (B to F). In total the
            // loop registers 6 categories and 1 + 5 × 3 = 16 params.
            for (int i = 0; i < 6; ++i)
            {
                // 'a' + i yields an int code that is cast back to char, so i = 0 gives 'a' and i =
                // 5 gives 'f'. An i of 26 or more would produce characters after 'z', such as '{'.
                // The loop bound and the letter scheme therefore have to change together.
                char letter = (char)('a' + i);
                // Builds the section key from the upper-cased letter. For example, i = 2 gives
                // 'c', then "C", then "OptionsGeneralesPVC". The same suffix is reused in the
                // param keys, so section PVC pairs with ParamsClassUsePVC, ParamsClassTaxePVC and
                // ParamsClassNamePVC.
                string category = string.Format("OptionsGeneralesPV{0}", letter.ToString().ToUpper());
                // The label goes through LoadPack.StringFormat, which receives the single pattern
                // "Tarification {0}" for all six letters with the letter as argument. The property
                // loops below do it differently: they concatenate the number into the text before
                // calling Translate.
                Params.AddCategory(new ParamCategory("OptionsGeneralesTarification", category, LoadPack.StringFormat("Tarification {0}", letter.ToString().ToUpper()), string.Empty));

                // Per-pass defaults: the use mode starts as INVALIDE and the tax type as
                // Participante. Both are declared inside the loop, so each letter starts again
                // from these values and a change made on one pass never carries over to the next.
                LocalComportement.TypeUtilisation cstUseGestionLiv = LocalComportement.TypeUtilisation.INVALIDE;
                LocalComportement.TypeTaxeTarification defaultTax = LocalComportement.TypeTaxeTarification.Participante;
                // Default display name for the tariff, such as "Tarification D" for i = 3. The
                // first pass replaces it just below.
                string name = LoadPack.StringFormat("Tarification {0}", letter.ToString().ToUpper());

                // On the first pass, tariff A, the default label becomes the translated "PV en
                // boutique" instead of "Tarification A", and the local use mode is set to VENTE.
                if (0 == i)
                {
                    cstUseGestionLiv = LocalComportement.TypeUtilisation.VENTE;
                    name = LoadPack.Translate("PV en boutique");
                }

                #region Paramètres sur la tarification

                // letter equals 'a' exactly when i is 0, so tariff A skips its Use and Tax params
                // and only receives its Name param. Tariffs B to F get all three, with
                // cstUseGestionLiv still at INVALIDE and the tax still at Participante.
                if (letter != 'a')
                {
                    // Use enum for letters B to F, keyed ParamsClassUsePV plus the letter. Its
                    // default is the loop variable, which holds
                    // LocalComportement.TypeUtilisation.INVALIDE on each of these passes.
                    Params.AddParam(new Param(category, string.Format("ParamsClassUsePV{0}", letter.ToString().ToUpper()), LoadPack.Translate("Utiliser pour cette tarification"), ParamType.Enum, cstUseGestionLiv, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette tarification")));
                    // Tax type enum keyed ParamsClassTaxePV plus the letter, stored per poste. Its
                    // default is the Participante value set at the top of the pass.
                    Params.AddParam(new Param(category, string.Format("ParamsClassTaxePV{0}", letter.ToString().ToUpper()), LoadPack.Translate("Type de taxe"), ParamType.Enum, defaultTax, ParamLocation.poste, LoadPack.Translate("Type de taxe utilisé pour cette tarification")));
                }

                // Libellé
                Params.AddParam(new Param(category, string.Format("ParamsClassNamePV{0}", letter.ToString().ToUpper()), LoadPack.Translate("Nom de la tarification"), ParamType.String, name,
                ParamLocation.poste, LoadPack.Translate("Définit une appellation pour cette tarification")));
                #endregion
            }
            #endregion

            // Parent of three sections that share one shape: etiquettes, TVA and grille de
            // tailles. Each has a Force flag at 500, a typed default at 1000 and a Visible flag at
            // 1500. In each, one dependency ties the default to the Force flag.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsGeneralesETT", LoadPack.Translate("Saisie automatique des étiquettes, grille de tailles et TVA"), string.Empty));

            #region Catégorie OPTIONSGENERALES ETIQUETTES ************************************
            // Etiquette section. Its three params use the constructor overload that takes an extra
            // int right after the key.
            Params.AddCategory(new ParamCategory("OptionsGeneralesETT", "OptionsEtiquette", LoadPack.Translate("Etiquettes"), string.Empty));

            // Force flag with Boolean default false. The int 500 is lower than the 1000 and 1500
            // of the two params that follow, in line with the order in which they are added.
            Params.AddParam(new Param("OptionsEtiquette", "ParamForceEtiquette", 500, LoadPack.Translate("Forcer le type d'étiquette"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Forcer le type d'étiquette lors de la création d'un modèle")));
            // ParamType.Etiquette holds its default as the string "16384" rather than as a number.
            // The TVA and grille de tailles sections give their defaults as the same string.
            Params.AddParam(new Param("OptionsEtiquette", "ParamEtiquetteDefault", 1000, LoadPack.Translate("Type d'étiquette par défaut"), ParamType.Etiquette, "16384", ParamLocation.poste, LoadPack.Translate("Type de d'étiquette par défaut")));
            // Visible flag, default true. Per its texts, it decides whether the etiquette type
            // input is offered when a model is created.
            Params.AddParam(new Param("OptionsEtiquette", "ParamVisibleEtiquette", 1500, LoadPack.Translate("Afficher la saisie du type d'étiquette"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Afficher la saisie du type d'étiquette lors de la création d'un modèle")));
            // Dependency: the first key is the dependent param, the second is the controlling
            // switch, and the third argument is true. In every AddDependency call in this method,
            // the second key names a Boolean param.
            Params.AddDependency(new ParamDependency("ParamEtiquetteDefault", "ParamForceEtiquette", true));
            #endregion

            #region Catégorie OPTIONSGENERALES TAXES ****************************************
            // TVA section, the second copy of the Force/Default/Visible shape, using
            // ParamType.Taxe for the default and the same ints 500, 1000 and 1500.
            Params.AddCategory(new ParamCategory("OptionsGeneralesETT", "OptionsTaxe", LoadPack.Translate("TVA"), string.Empty));

            Params.AddParam(new Param("OptionsTaxe", "ParamForceTaxe", 500, LoadPack.Translate("Forcer le type de la taxe"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Force le  type de la taxe  lors de la création d'un modèle")));
            Params.AddParam(new Param("OptionsTaxe", "ParamTaxeDefault", 1000, LoadPack.Translate("Type de la taxe par défaut"), ParamType.Taxe, "16384", ParamLocation.poste, LoadPack.Translate("Type de la taxe par défaut")));
            Params.AddParam(new Param("OptionsTaxe", "ParamVisibleTaxe", 1500, LoadPack.Translate("Afficher la saisie de la taxe"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Afficher la saisie de la taxe lors de la création d'un modèle")));
            // Ties ParamTaxeDefault to ParamForceTaxe being true, mirroring the etiquette
            // dependency above.
            Params.AddDependency(new ParamDependency("ParamTaxeDefault", "ParamForceTaxe", true));
            #endregion

            #region Catégorie OPTIONSGENERALES GRILLE DE TAILLE ******************************
            // Grille de tailles section, the third copy of the same shape, with
            // ParamType.GrilleTaille for the default value.
            Params.AddCategory(new ParamCategory("OptionsGeneralesETT", "OptionsGrilleTaille", LoadPack.Translate("Grille de tailles"), string.Empty));

            Params.AddParam(new Param("OptionsGrilleTaille", "ParamForceGrilleTaille", 500, LoadPack.Translate("Forcer la grille de tailles"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Forcer la grille de tailles lors de la création d'un modèle")));
            Params.AddParam(new Param("OptionsGrilleTaille", "ParamGrilleTailleDefault", 1000, LoadPack.Translate("Grille de tailles par défaut"), ParamType.GrilleTaille, "16384", ParamLocation.poste, LoadPack.Translate("Grilles de taille par défaut")));
            Params.AddParam(new Param("OptionsGrilleTaille", "ParamVisibleGrilleTaille", 1500, LoadPack.Translate("Afficher la saisie de la grille de tailles"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Afficher la saisie de la grille de tailles lors de la création d'un modèle")));
            Params.AddDependency(new ParamDependency("ParamGrilleTailleDefault", "ParamForceGrilleTaille", true));
            #endregion

            // Article and model section. Its params carry explicit ints from 400 up to 1400. The
            // ints rise with the order of the calls, but three params share the value 700.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsGencod", LoadPack.Translate("Gestion des articles et modeles"), string.Empty));

            // Three Boolean switches at 400, 401 and 402, all default false and stored per poste.
            // Per its label, the second one only concerns sizes that exist at criterion level.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationRefCode", 400, LoadPack.Translate("Générer par le TLR un code de référence pour le modéle et les critères"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer par le TLR un code de référence pour le modèle et les critères")));
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationRefCodeTaille", 401, LoadPack.Translate("Générer par le TLR un code de référence pour la taille, si il existe au niveau critère"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer par le TLR un code de référence pour la taille, si il existe au niveau critère")));
            Params.AddParam(new Param("OptionsGencod", "TLROnlyGencod", 402, LoadPack.Translate("Saisie des gencods exclusivement sur le TLR"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Saisie des gencods exclusivement sur le TLR")));
            // Boolean at 450, default false. Its description states that when it is set, the PCF
            // is taken as the gross purchase price.
            Params.AddParam(new Param("OptionsGencod", "ParamPABrut", 450, LoadPack.Translate("Gestion du prix d'achat brut"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Le PCF est considéré comme le prix d'achat brut")));
            // Gencod generation switch at 500, default false. Its label tells users to restart
            // their replicators after changing it.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationGencod", 500, LoadPack.Translate("Générer un gencod(si vous changez ce paramètre vous devez redémarrer vos réplicateurs)"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer un gencod à chaque création d'article")));
            // Mask for generated gencods, default "20<id>______<key>": the two-character literal
            // prefix 20, an <id> token, six underscores and a <key> token. The ParamMaskArticle
            // default further down has the same shape, with "00" in place of "20".
            Params.AddParam(new Param("OptionsGencod", "ParamMaskGencod", 600, LoadPack.Translate("Format du gencod"), ParamType.String, "20<id>______<key>", ParamLocation.poste, LoadPack.Translate("Format du gencod")));
            // ParamMaskGencod depends on ParamGenerationGencod being true.
            Params.AddDependency(new ParamDependency("ParamMaskGencod", "ParamGenerationGencod", true));

            // Boolean at 640, default false. Its label opens with a do-not-touch warning and
            // describes a barcode layout of 13 characters that begins with 2.
            Params.AddParam(new Param("OptionsGencod", "ParamGeneration20", 640, LoadPack.Translate("!!Ne pas toucher!! Code barre de Polaris au format : 2 nnn nxx xxx xxc"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Code barre de Polaris au format : 2 nnn nxx xxx xxc")));
            // GTIN switch at 642, followed at 643 by a six-character supplier code whose default
            // is empty. The description states that the program does nothing while that field is
            // empty. The dependency below links the code to the switch.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationGTIN", 642, LoadPack.Translate("!!Ne pas toucher!! Générer un GTIN par le TLR"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer un GTIN")));
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationGTINcode", 643, LoadPack.Translate("Code de fournisseur GTIN de 6 caractères"), ParamType.String, "", ParamLocation.poste, LoadPack.Translate("Code de fournisseur GTIN de 6 caractères. Le programme ne fait rien, si le champ est vide")));
            Params.AddDependency(new ParamDependency("ParamGenerationGTINcode", "ParamGenerationGTIN", true));

            // Article-code format switch at 650, with its mask ParamMaskArticle at 690, default
            // "00<id>______<key>". A dependency links the mask to the switch being true. Both
            // labels carry the same do-not-touch warning as the switch at 640.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationArticle", 650, LoadPack.Translate("!!Ne pas toucher!! changer le format du code barre de Polaris"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Changer le format du code barre de Polaris")));
            Params.AddParam(new Param("OptionsGencod", "ParamMaskArticle", 690, LoadPack.Translate("!!Ne pas toucher!! Format du code Polaris"), ParamType.String, "00<id>______<key>", ParamLocation.poste, LoadPack.Translate("Format du code Polaris")));
            Params.AddDependency(new ParamDependency("ParamMaskArticle", "ParamGenerationArticle", true));

            // Boolean at 695, default false. Its description warns that generating barcodes for
            // every size makes the database heavier.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationAllTaille", 695, LoadPack.Translate("Générer les code-barres de toutes les tailles"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer les code-barres de toutes les tailles.\nAttention, cette option alourdit la base")));

            // Three Booleans share the int 700 and all default false. The second one's label marks
            // it as obsolete, yet it keeps its own key, ParamGenerationAllPrix, distinct from
            // ParamGenerationAllArticle above it.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationAllArticle", 700, LoadPack.Translate("Générer les articles dans tous les magasins"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer les articles dans tous les magasins lors de leur création.\nAttention, cette option alourdit la base")));
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationAllPrix", 700, LoadPack.Translate("Générer les articles dans tous les magasins (Obsolète)"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer les prix dans tous les magasins lors de leur création.\nAttention, cette option alourdit la base")));
            Params.AddParam(new Param("OptionsGencod", "ParamCreationPrixCatalogue", 700, LoadPack.Translate("Créer les prix d'achats au prix catalogue"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Créer les prix d'achats au prix catalogue lors de leur création automatique.\nAttention, cette option alourdit la base")));

            // Script-based gencod switch at 1000, with a Text param of script settings at 1100
            // that depends on the switch being true. Like the plain gencod switch, its label asks
            // for the replicators to be restarted after a change.
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationScriptGencod", 1000, LoadPack.Translate("Générer un gencod par Script(si vous changez ce paramètre vous devez redémarrer vos réplicateurs)"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Générer un gencod à chaque création d’article selon les paramètres")));
            Params.AddParam(new Param("OptionsGencod", "ParamGenerationScriptGencodParams", 1100, LoadPack.Translate("Paramètres Script"), ParamType.Text, "", ParamLocation.poste, LoadPack.Translate("Générer un gencod à chaque création d'article selon les paramètres")));
            Params.AddDependency(new ParamDependency("ParamGenerationScriptGencodParams", "ParamGenerationScriptGencod", true));

            // Three sale-price Booleans at 1200, 1300 and 1400. The first two, forcing one price
            // across all shops or across the company's shops, default false. The third, giving the
            // depot's sale price priority when one is entered, defaults true.
            Params.AddParam(new Param("OptionsGencod", "ParamAllPrixMagasin", 1200, LoadPack.Translate("Forcer le même prix de vente sur tous les magasins"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Forcer le même prix de vente sur tous les magasins")));
            Params.AddParam(new Param("OptionsGencod", "ParamAllPrixSociete", 1300, LoadPack.Translate("Forcer le même prix de vente sur tous les magasins de la société"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Forcer le même prix de vente sur tous les magasins de la société")));
            Params.AddParam(new Param("OptionsGencod", "ParamAllPrixDepot", 1400, LoadPack.Translate("Le prix de vente du dépôt est prioritaire, s'il est saisi."), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Le prix de vente du dépôt est prioritaire, s'il est saisi.")));

            #region Champ Coefficient sur le prix d'achat
            // Parent of four input fields that help compute a coefficient on purchase prices. Each
            // field section has a Use flag, a Name string and a Negative flag, and both the Name
            // and the Negative flag depend on Use.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsCoefPA", LoadPack.Translate("Élément pour calculer le coefficient sur prix d'achats "), string.Empty));


            // First field section. Its param keys end in 2, one more than the section number, so
            // OptionsCoefPA1 holds ParamUtiliserValeur2, ParamNomValeur2 and ParamNegatifValeur2.
            // The same offset holds up to OptionsCoefPA4, whose keys end in 5.
            Params.AddCategory(new ParamCategory("OptionsCoefPA", "OptionsCoefPA1", LoadPack.Translate("Champ de saisie 1"), string.Empty));
            // Field 1 defaults: used (true), named "Frais de port", not negated. Its ints are 600,
            // 625 and 650.
            Params.AddParam(new Param("OptionsCoefPA1", "ParamUtiliserValeur2", 600, LoadPack.Translate("Utiliser ce champ"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("utiliser ce champ dans l'aide au calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA1", "ParamNomValeur2", 625, LoadPack.Translate("Nom du champ"), ParamType.String, "Frais de port", ParamLocation.poste, LoadPack.Translate("Nom du champ dans la fenêtre de saisie des éléments du calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA1", "ParamNegatifValeur2", 650, LoadPack.Translate("Valeur négative"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Inverse automatiquement la valeur saisie ")));
            // Two dependencies per field: the name and the negative flag both hang on that field's
            // Use switch being true.
            Params.AddDependency(new ParamDependency("ParamNomValeur2", "ParamUtiliserValeur2", true));
            Params.AddDependency(new ParamDependency("ParamNegatifValeur2", "ParamUtiliserValeur2", true));

            // Field 2 defaults: not used, named "Frais d'octroi de mer", not negated, at ints 700,
            // 725 and 750.
            Params.AddCategory(new ParamCategory("OptionsCoefPA", "OptionsCoefPA2", LoadPack.Translate("Champ de saisie 2"), string.Empty));
            Params.AddParam(new Param("OptionsCoefPA2", "ParamUtiliserValeur3", 700, LoadPack.Translate("Utiliser ce champ"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("utiliser ce champ dans l'aide au calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA2", "ParamNomValeur3", 725, LoadPack.Translate("Nom du champ"), ParamType.String, "Frais d'octroi de mer", ParamLocation.poste, LoadPack.Translate("Nom du champ dans la fenêtre de saisie des éléments du calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA2", "ParamNegatifValeur3", 750, LoadPack.Translate("Valeur négative"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Inverse automatiquement la valeur saisie ")));
            Params.AddDependency(new ParamDependency("ParamNomValeur3", "ParamUtiliserValeur3", true));
            Params.AddDependency(new ParamDependency("ParamNegatifValeur3", "ParamUtiliserValeur3", true));

            // Field 3 defaults: used, named "Remise", negated. Per the description, a value
            // entered there is inverted automatically, so typing 5 yields -5.
            Params.AddCategory(new ParamCategory("OptionsCoefPA", "OptionsCoefPA3", LoadPack.Translate("Champ de saisie 3"), string.Empty));
            Params.AddParam(new Param("OptionsCoefPA3", "ParamUtiliserValeur4", 800, LoadPack.Translate("Utiliser ce champ"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("utiliser ce champ dans l'aide au calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA3", "ParamNomValeur4", 825, LoadPack.Translate("Nom du champ"), ParamType.String, "Remise", ParamLocation.poste, LoadPack.Translate("Nom du champ dans la fenêtre de saisie des éléments du calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA3", "ParamNegatifValeur4", 850, LoadPack.Translate("Valeur négative"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Inverse automatiquement la valeur saisie ")));
            Params.AddDependency(new ParamDependency("ParamNomValeur4", "ParamUtiliserValeur4", true));
            Params.AddDependency(new ParamDependency("ParamNegatifValeur4", "ParamUtiliserValeur4", true));

            // Field 4 defaults: not used, named "Escompte", negated. Its ints 900, 925 and 950
            // continue the step of 100 between fields that began at 600.
            Params.AddCategory(new ParamCategory("OptionsCoefPA", "OptionsCoefPA4", LoadPack.Translate("Champ de saisie 4"), string.Empty));
            Params.AddParam(new Param("OptionsCoefPA4", "ParamUtiliserValeur5", 900, LoadPack.Translate("Utiliser ce champ"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("utiliser ce champ dans l'aide au calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA4", "ParamNomValeur5", 925, LoadPack.Translate("Nom du champ"), ParamType.String, "Escompte", ParamLocation.poste, LoadPack.Translate("Nom du champ dans la fenêtre de saisie des éléments du calcul du coefficient sur prix d'achats")));
            Params.AddParam(new Param("OptionsCoefPA4", "ParamNegatifValeur5", 950, LoadPack.Translate("Valeur négative"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Inverse automatiquement la valeur saisie ")));
            Params.AddDependency(new ParamDependency("ParamNomValeur5", "ParamUtiliserValeur5", true));
            Params.AddDependency(new ParamDependency("ParamNegatifValeur5", "ParamUtiliserValeur5", true));

            #endregion

            #region Catégorie OptionsGeneralesCrit
            // Four déclinaison sections under OptionsGeneralesClassif, keyed OptionsGeneralesCrit1
            // to Crit4, while their params use Niv1 to Niv4 in their keys. Each section gets a Use
            // enum, a Name string and a Boolean block flag.
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCrit1", LoadPack.Translate("Déclinaison/Niveau n°1"), string.Empty));
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCrit2", LoadPack.Translate("Déclinaison/Niveau n°2"), string.Empty));
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCrit3", LoadPack.Translate("Déclinaison/Niveau n°3"), string.Empty));
            Params.AddCategory(new ParamCategory("OptionsGeneralesClassif", "OptionsGeneralesCrit4", LoadPack.Translate("Déclinaison/Niveau n°4"), string.Empty));

            // Utilisation
            Params.AddParam(new Param("OptionsGeneralesCrit1", "ParamsClassUseNiv1", LoadPack.Translate("Utiliser cette déclinaison"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette déclinaison")));
            // Use defaults are LIVRAISON for all four levels, the same as for the four categories
            // above.
            Params.AddParam(new Param("OptionsGeneralesCrit2", "ParamsClassUseNiv2", LoadPack.Translate("Utiliser cette déclinaison"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette déclinaison")));
            Params.AddParam(new Param("OptionsGeneralesCrit3", "ParamsClassUseNiv3", LoadPack.Translate("Utiliser cette déclinaison"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette déclinaison")));
            Params.AddParam(new Param("OptionsGeneralesCrit4", "ParamsClassUseNiv4", LoadPack.Translate("Utiliser cette déclinaison"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette déclinaison")));

            // Libellé
            Params.AddParam(new Param("OptionsGeneralesCrit1", "ParamsClassNameNiv1", LoadPack.Translate("Titre de la déclinaison"), ParamType.String, LoadPack.Translate("Matière"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la déclinaison n°1")));
            // Default level names are translated texts: Matière, Couleur, Divers and Divers bis.
            // The mini-fiche-stock list defaults below refer to these params by key through
            // %%ParamsClassNameNiv1 to Niv4.
            Params.AddParam(new Param("OptionsGeneralesCrit2", "ParamsClassNameNiv2", LoadPack.Translate("Titre de la déclinaison"), ParamType.String, LoadPack.Translate("Couleur"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la déclinaison n°2")));
            Params.AddParam(new Param("OptionsGeneralesCrit3", "ParamsClassNameNiv3", LoadPack.Translate("Titre de la déclinaison"), ParamType.String, LoadPack.Translate("Divers"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la déclinaison n°3")));
            Params.AddParam(new Param("OptionsGeneralesCrit4", "ParamsClassNameNiv4", LoadPack.Translate("Titre de la déclinaison"), ParamType.String, LoadPack.Translate("Divers bis"), ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la déclinaison n°4")));

            // Four Booleans, one per level, all default false. Per their labels, each blocks the
            // automatic creation of values at its level.
            Params.AddParam(new Param("OptionsGeneralesCrit1", "ParamsClassBlocNiv1", LoadPack.Translate("Blocage de l'autocréation du niveau 1."), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Blocage de l'autocréation du niveau 1.")));
            Params.AddParam(new Param("OptionsGeneralesCrit2", "ParamsClassBlocNiv2", LoadPack.Translate("Blocage de l'autocréation du niveau 2."), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Blocage de l'autocréation du niveau 2.")));
            Params.AddParam(new Param("OptionsGeneralesCrit3", "ParamsClassBlocNiv3", LoadPack.Translate("Blocage de l'autocréation du niveau 3."), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Blocage de l'autocréation du niveau 3.")));
            Params.AddParam(new Param("OptionsGeneralesCrit4", "ParamsClassBlocNiv4", LoadPack.Translate("Blocage de l'autocréation du niveau 4."), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Blocage de l'autocréation du niveau 4.")));
            #endregion

            // Parent of the sixty model property sections built by the second loop. It is added
            // before its criterion sibling, even though the criterion loop runs first.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsModelePropriete", LoadPack.Translate("Champs de propriété sur le modèle"), string.Empty));

            // Parent of the forty criterion property sections built by the next loop.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsCriterePropriete", LoadPack.Translate("Champs de propriété sur le critère du modèle"), string.Empty));

            #region Propriétes critères
            // Builds forty sections, with i from 1 to 40 inclusive. Each pass adds one category
            // and eight params, 320 params in all. The ints are 1000 + i × 20 plus an offset of 0
            // to 8: i = 1 gives category 1020 and params 1021 to 1028, and i = 40 gives 1800 to
            // 1808. The step of 20 keeps each block of nine values apart from the next.
            for (int i = 1; i <= 40; i++)
            {

                // Uses the ParamCategory overload with an int between the key and the label. The
                // number is concatenated into the label before Translate, so Translate receives a
                // different string on each pass, such as "Critère Propriété n°7".
                Params.AddCategory(new ParamCategory("OptionsCriterePropriete", "OptionsCriterePropriete" + i.ToString(), (1000 + (i * 20)), LoadPack.Translate("Critère Propriété n°" + i.ToString()), string.Empty));

                // Name param, defaulting to the translated section title, so property 7 is named
                // "Critère Propriété n°7" until a user edits it.
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritNamePropriete" + i.ToString(), (1001 + (i * 20)), LoadPack.Translate("Titre de la propriété"), ParamType.String, LoadPack.Translate("Critère Propriété n°" + i.ToString()),
                ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la propriété n°" + i.ToString())));

                // The use mode starts at INVALIDE for every criterion property, whereas the four
                // categories and four levels start at LIVRAISON.
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritUsePropriete" + i.ToString(), (1002 + (i * 20)), LoadPack.Translate("Utiliser cette propriété"), ParamType.Enum, LocalComportement.TypeUtilisation.INVALIDE,
                ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette propriété")));

                // Type enum with default LocalComportement.TypePropriete.TEXT. Per its
                // description, the formula param a few calls further down applies to TEXT
                // properties only.
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritTypePropriete" + i.ToString(), (1003 + (i * 20)), LoadPack.Translate("Type de propriété"), ParamType.Enum, LocalComportement.TypePropriete.TEXT,
                ParamLocation.poste, LoadPack.Translate("Précise au logiciel le type de propriété utilisé")));

                // Boolean, default false, for showing the property in receptions and orders. It is
                // stored per poste.
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritLivPropriete" + i.ToString(), (1004 + (i * 20)), LoadPack.Translate("Afficher la propriété en réception et en commande"), ParamType.Boolean, false,
                ParamLocation.poste, LoadPack.Translate("Afficher la propriété en réception et en commande")));

                // The only param of the block stored with ParamLocation.global; the other seven
                // params of each pass use poste.
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritBrowsePropriete" + i.ToString(), (1005 + (i * 20)), LoadPack.Translate("Afficher la propriété dans les listes"), ParamType.Boolean, false,
                ParamLocation.global, LoadPack.Translate("Afficher la propriété dans les listes")));

                // String holding a formula, or a list of elements separated by |. Its default is
                // empty, and both its label and its description embed the pass number.
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritFormulePropriete" + i.ToString(), (1006 + (i * 20)), LoadPack.Translate("Formule de calcul ou liste des éléments (|) du critère n°" + i.ToString()), ParamType.String, "",
                ParamLocation.poste, LoadPack.Translate("Formule de calcul du critère propriété n°" + i.ToString() + " pour les propriétés TEXT seulement")));

                // Minimum character count, default 0, followed by the maximum, also default 0.
                // Neither call relates the two values, so an untouched property has the pair (0,
                // 0).
                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritMinPropriete" + i.ToString(), (1007 + (i * 20)), LoadPack.Translate("Nombre de caractères minimum"), ParamType.Int, 0,
                ParamLocation.poste, LoadPack.Translate("Nombre de caractères minimum lors des saisies")));

                Params.AddParam(new Param("OptionsCriterePropriete" + i.ToString(), "ParamsCritMaxPropriete" + i.ToString(), (1008 + (i * 20)), LoadPack.Translate("Nombre de caractères maximum"), ParamType.Int, 0,
                ParamLocation.poste, LoadPack.Translate("Nombre de caractères maximum lors des saisies")));
            }
            #endregion

            #region Modèle Propriétes
            // Same block shape for model properties, with i from 1 to 60 and ints of 2000 + i ×
            // 20: i = 1 gives 2020 to 2028 and i = 60 gives 3200 to 3208. The two loops' ranges,
            // 1020 to 1808 and 2020 to 3208, stay apart. Sixty passes add 60 categories and 480
            // params.
            for (int i = 1; i <= 60; ++i)
            {
                // The category int is written without parentheses here. Operator precedence still
                // evaluates it as 2000 + (i × 20), the same form as in the criterion loop.
                Params.AddCategory(new ParamCategory("OptionsModelePropriete", "OptionsModelePropriete" + i.ToString(), 2000 + i * 20, LoadPack.Translate("Modèle Propriété n°" + i.ToString()), string.Empty));

                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModNamePropriete" + i.ToString(), 2001 + i * 20, LoadPack.Translate("Titre de la propriété"), ParamType.String, LoadPack.Translate("Modèle Propriété n°" + i.ToString()),
                ParamLocation.poste, LoadPack.Translate("Définit une appellation pour la propriété n°" + i.ToString())));

                // Model properties also start with use INVALIDE and type TEXT. Their keys use the
                // Mod prefix, as in ParamsModUsePropriete12, where the criterion loop uses Crit.
                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModUsePropriete" + i.ToString(), 2002 + i * 20, LoadPack.Translate("Utiliser cette propriété"), ParamType.Enum, LocalComportement.TypeUtilisation.INVALIDE,
                ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser cette propriété")));

                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModTypePropriete" + i.ToString(), 2003 + i * 20, LoadPack.Translate("Type de propriété"), ParamType.Enum, LocalComportement.TypePropriete.TEXT,
                ParamLocation.poste, LoadPack.Translate("Précise au logiciel le type de propriété utilisé")));

                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModLivPropriete" + i.ToString(), 2004 + i * 20, LoadPack.Translate("Afficher la propriété en réception et en commande"), ParamType.Boolean, false,
                ParamLocation.poste, LoadPack.Translate("Afficher la propriété en réception et en commande")));

                // As in the criterion loop, the list-display flag is the only global param in the
                // block.
                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModBrowsePropriete" + i.ToString(), 2005 + i * 20, LoadPack.Translate("Afficher la propriété dans les listes"), ParamType.Boolean, false,
                ParamLocation.global, LoadPack.Translate("Afficher la propriété dans les listes")));

                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModFormulePropriete" + i.ToString(), 2006 + i * 20, LoadPack.Translate("Formule de calcul ou liste des éléments (|) du modèle n°" + i.ToString()), ParamType.String, "",
                ParamLocation.poste, LoadPack.Translate("Formule de calcul du modèle propriété n°" + i.ToString() + " pour les propriétés TEXT seulement")));

                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModMinPropriete" + i.ToString(), 2007 + i * 20, LoadPack.Translate("Nombre de caractères minimum"), ParamType.Int, 0,
                ParamLocation.poste, LoadPack.Translate("Nombre de caractères minimum lors des saisies")));

                Params.AddParam(new Param("OptionsModelePropriete" + i.ToString(), "ParamsModMaxPropriete" + i.ToString(), 2008 + i * 20, LoadPack.Translate("Nombre de caractères maximum"), ParamType.Int, 0,
                ParamLocation.poste, LoadPack.Translate("Nombre de caractères maximum lors des saisies")));
            }
            #endregion

            // Section for default input values. This overload passes 1 as the int before the
            // label, as do the solde and TypeParDefaut categories.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsGeneralesSaisies", 1, LoadPack.Translate("Options de saisie par défaut"), string.Empty));

            // Int with default 1. Its description lists 0, 1 and -1 as meaningful values, but the
            // call passes no bounds, so nothing here excludes other numbers.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "JourDebutSemaine", LoadPack.Translate("Premier jour de la semaine"), ParamType.Int, 1, ParamLocation.poste, LoadPack.Translate("Premier jour de la semaine, 0 : Dimanche, 1 : Lundi, -1 : Samedi")));

            #region Valeurs a utiliser si des valeurs ne sont pas passées en params, au moment du printCode-barres
            // Decimal default written 2.00m, stored per magasin like most params in this section.
            // Per its label, it is the usual supplier multiplier.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "MultFourDefaut", LoadPack.Translate("Multiplicateur usuel d'un fournisseur"), ParamType.Decimal, 2.00m, ParamLocation.magasin, LoadPack.Translate("Indiquez ici le multiplicateur usuel des fournisseurs")));
            // Collection default given as 16384.ToString(), the same text that other params write
            // as the literal "16384". It uses the overload with an int, here 0.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "CollectionDefaut", 0, LoadPack.Translate("Collection en cours"), ParamType.Collection, 16384.ToString(), ParamLocation.magasin, LoadPack.Translate("Indiquez ici la collection en cours")));
            // Boolean at 5, default true. Per its description, barcode entries then take their
            // collection from the collection start dates instead of from CollectionDefaut above.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "AutoCollection", 5, LoadPack.Translate("La collection est définie automatiquement pour les saisies par code barres"), ParamType.Boolean, true, ParamLocation.magasin, LoadPack.Translate("Pour les saisies codes barre, la collection par défaut est renseignée automatiquement en fonction de la date début des collections et pas du paramètre \"Collection en cours\"")));
            // Defaults for country, company, depot and currency, each stored per magasin with a
            // ParamType that names the kind of record. Every default is passed as a string.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "PaysDefaut", LoadPack.Translate("Pays"), ParamType.Pays, "1949696", ParamLocation.magasin, LoadPack.Translate("Indiquez ici le pays par défaut utilisé dans les saisies")));
            Params.AddParam(new Param("OptionsGeneralesSaisies", "SocieteDefaut", LoadPack.Translate("Société"), ParamType.Societe, 16384.ToString(), ParamLocation.magasin, LoadPack.Translate("Indiquez ici la société par défaut utilisée dans les saisies")));
            Params.AddParam(new Param("OptionsGeneralesSaisies", "DepotDefaut", LoadPack.Translate("Dépôt"), ParamType.Depot, 16384.ToString(), ParamLocation.magasin, LoadPack.Translate("Indiquez ici le dépôt par défaut utilisé dans les saisies")));
            Params.AddParam(new Param("OptionsGeneralesSaisies", "MonnaieDefaut", LoadPack.Translate("Monnaie"), ParamType.Monnaie, 16384.ToString(), ParamLocation.magasin, LoadPack.Translate("Indiquez ici la monnaie par défaut utilisée dans les saisies")));
            // Customer label default is string.Empty, so no label is preselected until one is
            // chosen.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "EtqClientDefaut", LoadPack.Translate("Etiquette client par défaut"), ParamType.EtiquetteClient, string.Empty, ParamLocation.magasin, LoadPack.Translate("Indiquez ici l'étiquette à proposer par défaut lors d'une sortie d'étiquette client")));

            // Two enum switches for using the criterion and model labels, both defaulting to
            // LIVRAISON per poste.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "LibCritereUse", LoadPack.Translate("Utiliser le libellé critère"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser le libellé critère")));
            Params.AddParam(new Param("OptionsGeneralesSaisies", "LibModeleUse", LoadPack.Translate("Utiliser le libellé modèle"), ParamType.Enum, LocalComportement.TypeUtilisation.LIVRAISON, ParamLocation.poste, LoadPack.Translate("Précise au logiciel que vous souhaitez utiliser le libellé modèle")));

            // Titles for two customer events, with translated defaults. The RGPD section later
            // adds matching authorisations for the two event dates.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "EvenementClient1", LoadPack.Translate("Evènement client 1"), ParamType.String, LoadPack.Translate("Evènement 1"), ParamLocation.poste, LoadPack.Translate("Définit un intitulé pour le premier évènement client")));
            Params.AddParam(new Param("OptionsGeneralesSaisies", "EvenementClient2", LoadPack.Translate("Evènement client 2"), ParamType.String, LoadPack.Translate("Evènement 2"), ParamLocation.poste, LoadPack.Translate("Définit un intitulé pour le deuxième évènement client")));

            // Boolean, default false. Per its description, creating a supplier then also creates
            // its associated brand, and the reverse.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "MarqFournAssocies", LoadPack.Translate("Création fournisseur et marque associés"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Crée automatiquement le fournisseur et sa marque associée et vice-versa")));

            // Int default 2 for the number of decimal places. No upper or lower limit is passed.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "ParamTailleDecimal", LoadPack.Translate("Nombre de chiffres après la virgule"), ParamType.Int, 2, ParamLocation.poste, LoadPack.Translate("Nombre de chiffres après la virgule")));

            #endregion

            // Comma-separated list of filter names, stored globally. Entries are separated by a
            // comma and a space, and one entry, Date.Mouvement, contains a dot.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "ParamsPrincipauxFiltre", LoadPack.Translate("Principaux filtres"), ParamType.String, "Magasin, Caisse, Categorie1, collection, Fournisseur, MagasinCli, MagasinC, MagasinD, RFS, TypeMvt, TypeTra, TypeCde, marque, CodesPostauxClient, Date.Mouvement", ParamLocation.global, LoadPack.Translate("Liste des filtres par défaut de l'application")));
            // Global Boolean, default false, for showing only the supplier code.
            Params.AddParam(new Param("OptionsGeneralesSaisies", "ParamCodeFournisseur", LoadPack.Translate("Seulement le code fournisseur"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Seulement le code fournisseur")));

            // These two params target the Client category, which is only added later, in the
            // customer-file section. The order of surname and first name in customer search
            // defaults to TypeMembre.NOM1_PRENOM per magasin.
            Params.AddParam(new Param("Client", "ParamsTypeMembre", LoadPack.Translate("Nom et prénom"), ParamType.Enum, TypeMembre.NOM1_PRENOM, ParamLocation.magasin, LoadPack.Translate("Ordre de l'affichage de nom et de prénom dans la recherche d'un client")));
            // Automatic geolocation is on by default per poste. GetEntries separately exposes a
            // town-location cron task under the GEOLOCALISATION right.
            Params.AddParam(new Param("Client", "AutoLocalisation", LoadPack.Translate("Auto Géolocalisation"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Active ou désactive la géolocalisation")));
            #endregion


            //---------------------------- Compte à rebours pour les soldes OPTIONSGENERALES SOLDES---------------------------------
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsSolde", 1, LoadPack.Translate("Options de solde"), string.Empty));

            // Sales start and end dates are stored per magasin and both default to
            // DateTime.MinValue, the smallest DateTime value. An untouched pair therefore has
            // start equal to end.
            Params.AddParam(new Param("OptionsSolde", "ParamDateSoleDebut", LoadPack.Translate("Date de début des soldes pour le magasin"), ParamType.DateTime, DateTime.MinValue, ParamLocation.magasin, LoadPack.Translate("Date de début des soldes pour le magasin")));
            Params.AddParam(new Param("OptionsSolde", "ParamDateSoleFin", LoadPack.Translate("Date de fin des soldes pour le magasin"), ParamType.DateTime, DateTime.MinValue, ParamLocation.magasin, LoadPack.Translate("Date de fin des soldes pour le magasin")));

            //---------------------------- OPTIONSGENERALES Types de mouvements ---------------------------------

            Params.AddCategory(new ParamCategory("OptionsGeneralesSaisies", "TypeParDefaut", 1, LoadPack.Translate("Type Par Défaut (Utiliser les options avancées dans les saisies de mouvements pour paramétrer toutes les options"), string.Empty));
            // Ten Int params, default 0 and stored globally, one per movement kind. Each key
            // suffix (1, 2, 4, 8, 16, 32, 64, 160, 176, 192) also ends one istypedefaut key below,
            // and both members of a pair share the same label.
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut1", LoadPack.Translate("Réceptions fournisseurs"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Réceptions fournisseurs")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut2", LoadPack.Translate("Corrections de stock"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Corrections de stock")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut4", LoadPack.Translate("Changements de tarifications"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Changements de tarifications")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut8", LoadPack.Translate("Demandes d'étiquettes"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Demandes d'étiquettes")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut16", LoadPack.Translate("Commandes fournisseurs"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Commandes fournisseurs")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut32", LoadPack.Translate("Commandes internes d'un magasin vers un autre"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Commandes internes d'un magasin vers un autre")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut64", LoadPack.Translate("Émissions de stocks d'un magasin vers un autre"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Émissions de stocks d'un magasin vers un autre")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut160", LoadPack.Translate("Devis clients"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Devis clients")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut176", LoadPack.Translate("Commandes clients"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Commandes clients")));
            Params.AddParam(new Param("TypeParDefaut", "gettypedefautdefaut192", LoadPack.Translate("Rétrocession et ventes en gros"), ParamType.Int, 0, ParamLocation.global, LoadPack.Translate("Rétrocession et ventes en gros")));
            // Boolean partners of the Int params above, all default false and global. Each key
            // here has the same suffix as exactly one gettypedefautdefaut key.
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut1", LoadPack.Translate("Réceptions fournisseurs"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Réceptions fournisseurs")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut2", LoadPack.Translate("Corrections de stock"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Corrections de stock")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut4", LoadPack.Translate("Changements de tarifications"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Changements de tarifications")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut8", LoadPack.Translate("Demandes d'étiquettes"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Demandes d'étiquettes")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut16", LoadPack.Translate("Commandes fournisseurs"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Commandes fournisseurs")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut32", LoadPack.Translate("Commandes internes d'un magasin vers un autre"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Commandes internes d'un magasin vers un autre")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut64", LoadPack.Translate("Émissions de stocks d'un magasin vers un autre"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Émissions de stocks d'un magasin vers un autre")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut160", LoadPack.Translate("Devis clients"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Devis clients")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut176", LoadPack.Translate("Commandes clients"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Commandes clients")));
            Params.AddParam(new Param("TypeParDefaut", "istypedefaut192", LoadPack.Translate("Rétrocession et ventes en gros"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Rétrocession et ventes en gros")));

            #region Arrondi
            // Rounding section and its group, both added with the int 0.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "Arrondi", 0, LoadPack.Translate("Options sur l'arrondi"), string.Empty));
            Params.AddCategory(new ParamCategory("Arrondi", "GroupeArrondi", 0, LoadPack.Translate("Type d'arrondi à appliquer en fonction de la valeur de vente"), string.Empty));
            // The default is a new TemplateObjet.ParamsControl.TypeParametre.Arrondi object rather
            // than a literal, created each time SetParamsList runs.
            Params.AddParam(new Param("GroupeArrondi", "ParamsArrondi", LoadPack.Translate("Gestion des arrondis"), ParamType.Arrondi, new TemplateObjet.ParamsControl.TypeParametre.Arrondi(), ParamLocation.poste, LoadPack.Translate("Gestion des arrondis pour les réceptions, commandes et autres...")));
            #endregion

            #region Mouvements
            // Creates OptionsMvt, the category that already received ParamsClotureTemp near the
            // top of the method.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "OptionsMvt", LoadPack.Translate("Gestion des mouvements de stock"), string.Empty));

            Params.AddCategory(new ParamCategory("OptionsMvt", "OptionsBonCode", LoadPack.Translate("Gestion des saisies par codes barres"), string.Empty));
            // Four auto-close switches for barcode entries, all default true per poste: supplier
            // returns, receptions on orders, receptions, and price changes.
            Params.AddParam(new Param("OptionsBonCode", "CloRF", LoadPack.Translate("Clôture automatique des retours fournisseurs"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Clôture automatique des retours fournisseur")));
            Params.AddParam(new Param("OptionsBonCode", "CloRCDE", LoadPack.Translate("Clôture automatique des réceptions sur commandes"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Clôture automatique des réceptions sur commandes")));
            Params.AddParam(new Param("OptionsBonCode", "CloMVT", LoadPack.Translate("Clôture automatique des réceptions"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Clôture automatique des réceptions")));
            Params.AddParam(new Param("OptionsBonCode", "CloCHCP", LoadPack.Translate("Clôture automatique des changements de prix"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Clôture automatique des changements de prix")));


            Params.AddCategory(new ParamCategory("OptionsMvt", "OptionsTransferts", LoadPack.Translate("Gestion des transferts"), string.Empty));

            // Transfer section defaults: the entry method is TransfertDirect and the shop sale
            // price method is PvDepot, both per poste.
            Params.AddParam(new Param("OptionsTransferts", "OptionsPolitiqueDeSaisie", LoadPack.Translate("Méthode de travail sur la saisie"), ParamType.Enum, PolitiqueDeTransfert.TransfertDirect, ParamLocation.poste, LoadPack.Translate("Méthode de travail par défaut utilisée pour exécution des transfert")));
            Params.AddParam(new Param("OptionsTransferts", "OptionsPolitiquePrixBoutique", LoadPack.Translate("Méthode du calcul du prix de vente boutique"), ParamType.Enum, PolitiquePrixBoutique.PvDepot, ParamLocation.poste, LoadPack.Translate("Méthode du calcul du prix de vente boutique")));
            // Boolean, default false. Its label sets two conditions for the automatic tag: that no
            // tag is given, and that shop 0 is not the sender.
            Params.AddParam(new Param("OptionsTransferts", "OptionsTransfertsAutoTagDemandeDeTransfert", LoadPack.Translate("Génère automatiquement un tag si aucun n'est donné, et si le magasin 0 n'est pas l'émetteur."), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Génère automatiquement un Tag, si aucun n'est donnée")));

            // Allowed choices for the transfer cession price: six members, the Manuel and plain
            // forms of Pa, Pamp and Pcf. The list is turned into an array and wrapped as the
            // single element of the extra object[] argument.
            List<PolitiquePrixCession> listPrixCessions = new List<PolitiquePrixCession>
            {
                PolitiquePrixCession.ManuelPa,
                PolitiquePrixCession.ManuelPamp,
                PolitiquePrixCession.ManuelPcf,
                PolitiquePrixCession.Pa,
                PolitiquePrixCession.Pamp,
                PolitiquePrixCession.Pcf,
            };
            // The default, Pamp, is one of the six listed choices, so it lies inside the allowed
            // set.
            Params.AddParam(new Param("OptionsTransferts", "OptionsPolitiquePrixCession", LoadPack.Translate("Méthode du calcul du prix de cession"), ParamType.Enum, PolitiquePrixCession.Pamp, ParamLocation.poste, LoadPack.Translate("Méthode du calcul de prix de cession ou de transfert"), new object[] { listPrixCessions.ToArray() }));


            // Internal sales section, which holds only the retrocession price method.
            Params.AddCategory(new ParamCategory("OptionsMvt", "OptionsVte", LoadPack.Translate("Gestion des ventes internes"), string.Empty));
            // Choice list for retrocession prices: the six transfer choices plus ManuelPva and
            // Pva, eight members in all.
            List<PolitiquePrixCession> listPrixCessionsV = new List<PolitiquePrixCession>
            {
                PolitiquePrixCession.ManuelPa,
                PolitiquePrixCession.ManuelPamp,
                PolitiquePrixCession.ManuelPcf,
                PolitiquePrixCession.ManuelPva,
                PolitiquePrixCession.Pa,
                PolitiquePrixCession.Pamp,
                PolitiquePrixCession.Pcf,
                PolitiquePrixCession.Pva,
            };
            // Same default, Pamp, as the transfer method, with the eight-member list as its extra
            // argument.
            Params.AddParam(new Param("OptionsVte", "OptionsPolitiquePrixCessionVte", LoadPack.Translate("Méthode du calcul du prix de cession des rétrocessions"), ParamType.Enum, PolitiquePrixCession.Pamp, ParamLocation.poste, LoadPack.Translate("Méthode du calcul de prix de cession des rétrocessions"), new object[] { listPrixCessionsV.ToArray() }));

            // Five switches placed directly in OptionsMvt: ask for advanced options (false), allow
            // editing the sending document on quantity surplus (true), negative stock at entry
            // (false), one supplier per reception on transfer (false), barcode transfers through
            // the depot (false).
            Params.AddParam(new Param("OptionsMvt", "OptionsParametreTraAvancee", LoadPack.Translate("Options Avancées"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Toujours demander les options avancées lors d'un transfert")));
            Params.AddParam(new Param("OptionsMvt", "OptionsModificationEmetteur", LoadPack.Translate("Autoriser la modification du bon émetteur"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Autoriser la modification du bon émetteur en cas de surplus de quantité lors du contrôle de stock")));
            Params.AddParam(new Param("OptionsMvt", "OptionsSaisieNegatif", LoadPack.Translate("Autoriser des stocks négatifs au moment de la saisie"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Autoriser des stocks négatifs au moment de la saisie")));
            Params.AddParam(new Param("OptionsMvt", "OptionsOneFournisseur", LoadPack.Translate("Autoriser qu'un seul fournisseur en réception sur commande par transfert"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Autoriser qu'un seul fournisseur en réception sur commande par transfert")));
            Params.AddParam(new Param("OptionsMvt", "OptionsRRTParDepot", LoadPack.Translate("Les transferts par code barre passent par le dépôt"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Les transferts par code barres entre deux magasins de sociétés différentes passent par le dépôt du magasin émetteur")));


            // Coefficient section. Its ints run from 895 to 925 and it ends with five
            // dependencies.
            Params.AddCategory(new ParamCategory("OptionsMvt", "OptionsCoef", LoadPack.Translate("Gestion des coefficients"), string.Empty));

            // Boolean at 895, default false. The two general coefficients that follow depend on it
            // being true.
            Params.AddParam(new Param("OptionsCoef", "OptionsCoefAll", 895, LoadPack.Translate("Toujours utiliser les coefficients par défaut"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Toujours utiliser les coefficients par défaut pour rétrocession de marchandises par transfert")));
            // General coefficients at 900 and 905, of type ParamType.Coefficient with default
            // decimal.One, so an untouched coefficient is 1. Both are stored per poste.
            Params.AddParam(new Param("OptionsCoef", "OptionsCoefDepotGeneral", 900, LoadPack.Translate("Coefficient de transfert du dépôt vers un autre magasin pour tous les magasins"), ParamType.Coefficient, decimal.One, ParamLocation.poste, LoadPack.Translate("Définit le coefficient par défaut lors d'un transfert du dépôt vers un autre magasin en règle générale")));
            Params.AddParam(new Param("OptionsCoef", "OptionsCoefMagasinGeneral", 905, LoadPack.Translate("Coefficient de transfert entre magasins pour tous les magasins"), ParamType.Coefficient, decimal.One, ParamLocation.poste, LoadPack.Translate("Définit le coefficient par défaut lors d'un transfert entre magasins en règle générale")));
            // Per-magasin switch at 910, default false. The two magasin coefficients below depend
            // on it.
            Params.AddParam(new Param("OptionsCoef", "OptionsCoefLocal", 910, LoadPack.Translate("Utiliser des coefficients particuliers pour ce magasin"), ParamType.Boolean, false, ParamLocation.magasin, LoadPack.Translate("Utiliser des coefficients particuliers pour ce magasin")));
            // Magasin-level coefficients at 915 and 920, default 1. They are stored per magasin,
            // unlike the general ones, which are stored per poste.
            Params.AddParam(new Param("OptionsCoef", "OptionsCoefDepot", 915, LoadPack.Translate("Coefficient de transfert du dépôt pour ce magasin"), ParamType.Coefficient, decimal.One, ParamLocation.magasin, LoadPack.Translate("Définit le coefficient par défaut lors d'un transfert du dépôt vers ce magasin")));

            Params.AddParam(new Param("OptionsCoef", "OptionsCoefMagasin", 920, LoadPack.Translate("Coefficient de transfert entre magasins pour ce magasin"), ParamType.Coefficient, decimal.One, ParamLocation.magasin, LoadPack.Translate("Définit le coefficient par défaut lors d'un transfert entre magasins pour ce magasin")));
            // Per-magasin switch at 922, default false, for computing the cession price
            // differently in this shop. The method param at 925 depends on it.
            Params.AddParam(new Param("OptionsCoef", "OptionsPolitiquePrixCessionVteLocal", 922, LoadPack.Translate("Calculer le prix de cession différemment pour ce magasin"), ParamType.Boolean, false, ParamLocation.magasin, LoadPack.Translate("Calculer le prix de cession différemment pour ce magasin")));

            // The narrowest choice list: only Pa, Pamp and Pcf, with no Manuel or Pva forms.
            List<PolitiquePrixCession> listPrixCessionsVL = new List<PolitiquePrixCession>
            {
                PolitiquePrixCession.Pa,
                PolitiquePrixCession.Pamp,
                PolitiquePrixCession.Pcf
            };
            // Magasin-level method, default Pamp, which belongs to the three-member list passed
            // with it.
            Params.AddParam(new Param("OptionsCoef", "OptionsPolitiquePrixCessionVteMagasin", 925, LoadPack.Translate("Méthode du calcul du prix de cession des rétrocessions pour le magasin"), ParamType.Enum, PolitiquePrixCession.Pamp, ParamLocation.magasin, LoadPack.Translate("Méthode du calcul de prix de cession des rétrocessions"), new object[] { listPrixCessionsVL.ToArray() }));

            // Five dependencies close the coefficient section. The two magasin coefficients depend
            // on OptionsCoefLocal, the two general coefficients on OptionsCoefAll, and the magasin
            // cession method on OptionsPolitiquePrixCessionVteLocal.
            Params.AddDependency(new ParamDependency("OptionsCoefDepot", "OptionsCoefLocal", true));
            Params.AddDependency(new ParamDependency("OptionsCoefMagasin", "OptionsCoefLocal", true));

            Params.AddDependency(new ParamDependency("OptionsCoefDepotGeneral", "OptionsCoefAll", true));
            Params.AddDependency(new ParamDependency("OptionsCoefMagasinGeneral", "OptionsCoefAll", true));

            Params.AddDependency(new ParamDependency("OptionsPolitiquePrixCessionVteMagasin", "OptionsPolitiquePrixCessionVteLocal", true));

            #endregion // Mouvement
            #endregion

            #region Options de gestion monétaires

            // Root category for currency handling. Its last string argument is "paramMonnaies",
            // where sub-categories pass string.Empty.
            Params.AddCategory(new ParamCategory(string.Empty, "OptionsGenMonnaies", LoadPack.Translate("Gestion monétaire"), "paramMonnaies"));

            // Multi-currency switch, default false. Its description warns against enabling it when
            // every shop uses the same currency.
            Params.AddParam(new Param("OptionsGenMonnaies", "ParamsMultiMonnaiesActif", LoadPack.Translate("Gestion multi-monnaies"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Si cette option est cochée, le système autorise d’allouer une monnaie différente par magasins.\nVous ne devez pas activer cette option si tous vos magasins utilisent la même monnaie")));
            // Synchronised currencies in reception, default true. Per its description, this allows
            // sale prices to be entered in two currencies on the depot.
            Params.AddParam(new Param("OptionsGenMonnaies", "MonnaiesSynchrone", LoadPack.Translate("Monnaies synchrones en réception"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Permet de saisir les prix ventes dans deux monnaies différentes sur le dépôt")));

            #endregion

            #region Options générales de listes
            // List display formats stored globally. Five of these params take their enum defaults
            // from RepCommon.Formats.
            Params.AddParam(new Param("OptionsListes", "TypeModele", LoadPack.Translate("Type d'affichage des modèles"), ParamType.Enum, RepCommon.Formats.TypeModele.Complet, ParamLocation.global, LoadPack.Translate("Type d'affichage des modèles dans les listes adaptées")));
            Params.AddParam(new Param("OptionsListes", "TypeMagasin", LoadPack.Translate("Type d'affichage des magasins"), ParamType.Enum, RepCommon.Formats.TypeMagasin.CodeId, ParamLocation.global, LoadPack.Translate("Type d'affichage des magasins dans les listes")));
            // The default member name TypeCritere.Libellé contains an accented letter, which C#
            // accepts in identifiers.
            Params.AddParam(new Param("OptionsListes", "TypeCritere", LoadPack.Translate("Type d'affichage des critéres (niveau1, niveau2 ...)"), ParamType.Enum, RepCommon.Formats.TypeCritere.Libellé, ParamLocation.global, LoadPack.Translate("Type d'affichage des critéres (niveau1, niveau2 ...) dans les listes")));
            Params.AddParam(new Param("OptionsListes", "TypeVendeur", LoadPack.Translate("Type d'affichage des vendeurs"), ParamType.Enum, RepCommon.Formats.TypeVendeur.Libellé, ParamLocation.global, LoadPack.Translate("Type d'affichage des vendeurs dans les listes")));
            // Separator for CSV exports, default a single comma, stored globally.
            Params.AddParam(new Param("OptionsListes", "SepOptionsListes", LoadPack.Translate("Séparateur pour les exportations de données au format CSV"), ParamType.String, ",", ParamLocation.global, LoadPack.Translate("Séparateur pour les exportations de données au format CSV")));
            Params.AddParam(new Param("OptionsListes", "TypeJdS", LoadPack.Translate("Format d'affichage des jours de la semaine"), ParamType.Enum, RepCommon.Formats.TypeJourSemaine.Complet, ParamLocation.global, LoadPack.Translate("Format d'affichage des jours de la semaine")));
            // The only param of this group stored per poste rather than globally. It defaults to
            // true.
            Params.AddParam(new Param("OptionsListes", "ADispo", LoadPack.Translate("Gestion de la disponibilité"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Gestion de la disponibilité")));
            #endregion

            #region Bons

            // Section for vouchers and similar documents, under the parent key Magasins.
            Params.AddCategory(new ParamCategory("Magasins", "GestionBon", LoadPack.Translate("Gestion des bons"), string.Empty));
            // Int default 30, per magasin. Its label counts the value in days.
            Params.AddParam(new Param("GestionBon", "moisperention", LoadPack.Translate("Afficher les bons périmés depuis X jours"), ParamType.Int, 30, ParamLocation.magasin, LoadPack.Translate("Afficher les bons périmés depuis X jours")));

            #region Catégorie ParamsChequecadeau
            // Gift cheque section, added with int 0. It has the five params shared by the voucher
            // sections (validity days, print support, start text, end text, title) and one extra
            // flag.
            Params.AddCategory(new ParamCategory("GestionBon", "ParamsChequecadeau", 0, LoadPack.Translate("Gestion des chèques cadeaux"), string.Empty));
            Params.AddParam(new Param("ParamsChequecadeau", "ParamsChequecadeauJour", LoadPack.Translate("Nombre de jours de validité"), ParamType.Int, 30, ParamLocation.magasin, LoadPack.Translate("Nombre de jours de validité")));
            // OptionsBon.TSupport.TICKET is the default print support for every voucher kind in
            // this region.
            Params.AddParam(new Param("ParamsChequecadeau", "ParamsChequecadeauSupport", LoadPack.Translate("Support d'impression"), ParamType.Enum, OptionsBon.TSupport.TICKET, ParamLocation.magasin, LoadPack.Translate("Support d'impression du bon")));
            Params.AddParam(new Param("ParamsChequecadeau", "ParamsChequecadeauTextdebut", LoadPack.Translate("Message du début du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant au début du ticket")));
            Params.AddParam(new Param("ParamsChequecadeau", "ParamsChequecadeauTextFin", LoadPack.Translate("Message de la fin du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant à la fin du ticket")));
            Params.AddParam(new Param("ParamsChequecadeau", "ParamsChequecadeauTitre", LoadPack.Translate("Titre du bon"), ParamType.String, string.Empty, ParamLocation.magasin, LoadPack.Translate("Nom du bon")));
            // Only the gift cheque section has this Boolean. It defaults to false, so gift cheques
            // can be split unless it is set.
            Params.AddParam(new Param("ParamsChequecadeau", "ParamsChequecadeauNonSecable", LoadPack.Translate("Les chèques cadeaux ne sont pas sécables"), ParamType.Boolean, false, ParamLocation.magasin, LoadPack.Translate("Les chèques cadeaux ne sont pas sécables")));
            #endregion

            #region Catégorie ParamsArrhes
            // Arrhes section, the same five-param shape with the ParamsArrhes key prefix and 30
            // validity days.
            Params.AddCategory(new ParamCategory("GestionBon", "ParamsArrhes", 0, LoadPack.Translate("Gestion des arrhes"), string.Empty));
            Params.AddParam(new Param("ParamsArrhes", "ParamsArrhesJour", LoadPack.Translate("Nombre de jours de validité"), ParamType.Int, 30, ParamLocation.magasin, LoadPack.Translate("Nombre de jours de validité")));
            Params.AddParam(new Param("ParamsArrhes", "ParamsArrhesSupport", LoadPack.Translate("Support d'impression"), ParamType.Enum, OptionsBon.TSupport.TICKET, ParamLocation.magasin, LoadPack.Translate("Support d'impression du bon")));
            Params.AddParam(new Param("ParamsArrhes", "ParamsArrhesTextdebut", LoadPack.Translate("Message du début du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant au début du ticket")));
            Params.AddParam(new Param("ParamsArrhes", "ParamsArrhesTextFin", LoadPack.Translate("Message de la fin du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant à la fin du ticket")));
            Params.AddParam(new Param("ParamsArrhes", "ParamsArrhesTitre", LoadPack.Translate("Titre du bon"), ParamType.String, string.Empty, ParamLocation.magasin, LoadPack.Translate("Nom du bon")));
            #endregion

            #region Catégorie ParamsAcomptes
            // Acomptes section, the same shape with the ParamsAcomptes key prefix.
            Params.AddCategory(new ParamCategory("GestionBon", "ParamsAcomptes", 0, LoadPack.Translate("Gestion des acomptes"), string.Empty));
            Params.AddParam(new Param("ParamsAcomptes", "ParamsAcomptesJour", LoadPack.Translate("Nombre de jours de validité"), ParamType.Int, 30, ParamLocation.magasin, LoadPack.Translate("Nombre de jours de validité")));
            Params.AddParam(new Param("ParamsAcomptes", "ParamsAcomptesSupport", LoadPack.Translate("Support d'impression"), ParamType.Enum, OptionsBon.TSupport.TICKET, ParamLocation.magasin, LoadPack.Translate("Support d'impression du bon")));
            Params.AddParam(new Param("ParamsAcomptes", "ParamsAcomptesTextdebut", LoadPack.Translate("Message du début du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant au début du ticket")));
            Params.AddParam(new Param("ParamsAcomptes", "ParamsAcomptesTextFin", LoadPack.Translate("Message de la fin du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant à la fin du ticket")));
            Params.AddParam(new Param("ParamsAcomptes", "ParamsAcomptesTitre", LoadPack.Translate("Titre du bon"), ParamType.String, string.Empty, ParamLocation.magasin, LoadPack.Translate("Nom du bon")));
            #endregion

            #region Catégorie ParamsBonscadeaux
            // Bons de remise section: the same five params, plus a decimal threshold and a filter.
            Params.AddCategory(new ParamCategory("GestionBon", "ParamsBonscadeaux", 0, LoadPack.Translate("Gestion des bons de remise"), string.Empty));
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsBonscadeauxJour", LoadPack.Translate("Nombre de jours de validité"), ParamType.Int, 30, ParamLocation.magasin, LoadPack.Translate("Nombre de jours de validité")));
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsBonscadeauxSupport", LoadPack.Translate("Support d'impression"), ParamType.Enum, OptionsBon.TSupport.TICKET, ParamLocation.magasin, LoadPack.Translate("Support d'impression du bon")));
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsBonscadeauxTextdebut", LoadPack.Translate("Message du début du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant au début du ticket")));
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsBonscadeauxTextFin", LoadPack.Translate("Message de la fin du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant à la fin du ticket")));
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsBonscadeauxTitre", LoadPack.Translate("Titre du bon"), ParamType.String, string.Empty, ParamLocation.magasin, LoadPack.Translate("Nom du bon")));
            // Decimal default decimal.Zero per magasin. Per its description, the minimum is
            // compared against the sum of all sale lines.
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsSeuilRb", LoadPack.Translate("Montant minimum de la vente lors du retour des bons de remise"), ParamType.Decimal, decimal.Zero, ParamLocation.magasin, LoadPack.Translate("Montant minimum de la vente lors du retour des bons de remise (la somme de tous les détails de vente)")));
            // Filter stored per poste with three strings in its extra array: "classification",
            // "Rayon,classification0,classification1" and "RFS". The middle element holds three
            // names joined by commas with no spaces.
            Params.AddParam(new Param("ParamsBonscadeaux", "ParamsFiltreRb", LoadPack.Translate("Filtre sur le calcul des bons de remise."), ParamType.Filter, string.Empty, ParamLocation.poste, LoadPack.Translate("Filtre sur le calcul des bons de remise."), new object[] { "classification",
                    @"Rayon,classification0,classification1", "RFS"}));

            #region Catégorie ParamsBonscadeauxfin
            // Although written inside the bons de remise region, this category is registered under
            // GestionBon, not under ParamsBonscadeaux. Unlike its siblings, its last argument is a
            // full untranslated sentence rather than string.Empty.
            Params.AddCategory(new ParamCategory("GestionBon", "ParamsBonscadeauxfin", 0, LoadPack.Translate("Gestion des bons de remise automatique en fin de ticket"), "Gestion des bons de remise automatique en fin de ticket (toutes les autres options dépendent des paramétres des bons de remises ou du pamétrage pour des bon en fin de ticket)"));
            // Three text params whose keys end in fin (Textdebutfin, TextFinfin, Titrefin), so
            // they stay distinct from the ParamsBonscadeaux keys above.
            Params.AddParam(new Param("ParamsBonscadeauxfin", "ParamsBonscadeauxTextdebutfin", LoadPack.Translate("Message du début du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant au début du ticket")));
            Params.AddParam(new Param("ParamsBonscadeauxfin", "ParamsBonscadeauxTextFinfin", LoadPack.Translate("Message de la fin du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant à la fin du ticket")));
            Params.AddParam(new Param("ParamsBonscadeauxfin", "ParamsBonscadeauxTitrefin", LoadPack.Translate("Titre du bon"), ParamType.String, string.Empty, ParamLocation.magasin, LoadPack.Translate("Nom du bon")));
            #endregion
            #endregion

            #region Catégorie ParamsAvoirs
            // Credit note section, the same five-param shape with the ParamsAvoirs key prefix.
            Params.AddCategory(new ParamCategory("GestionBon", "ParamsAvoirs", 0, LoadPack.Translate("Gestion des avoirs"), string.Empty));
            Params.AddParam(new Param("ParamsAvoirs", "ParamsAvoirsJour", LoadPack.Translate("Nombre de jours de validité"), ParamType.Int, 30, ParamLocation.magasin, LoadPack.Translate("Nombre de jours de validité")));
            Params.AddParam(new Param("ParamsAvoirs", "ParamsAvoirsSupport", LoadPack.Translate("Support d'impression"), ParamType.Enum, OptionsBon.TSupport.TICKET, ParamLocation.magasin, LoadPack.Translate("Support d'impression du bon")));
            Params.AddParam(new Param("ParamsAvoirs", "ParamsAvoirsTextdebut", LoadPack.Translate("Message du début du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant au début du ticket")));
            Params.AddParam(new Param("ParamsAvoirs", "ParamsAvoirsTextFin", LoadPack.Translate("Message de la fin du ticket"), ParamType.Text, string.Empty, ParamLocation.magasin, LoadPack.Translate("Texte figurant à la fin du ticket")));
            Params.AddParam(new Param("ParamsAvoirs", "ParamsAvoirsTitre", LoadPack.Translate("Titre du bon"), ParamType.String, string.Empty, ParamLocation.magasin, LoadPack.Translate("Nom du bon")));
            #endregion
            #endregion

            #region Facturation
            // Invoicing root under OptionsGenerales, holding two zero-VAT switches and a print
            // format number.
            Params.AddCategory(new ParamCategory("OptionsGenerales", "Facturation", LoadPack.Translate("Facturation"), string.Empty));
            // Zero VAT between EU professionals, default false. Per its description, it applies
            // when intra-community VAT numbers are filled in.
            Params.AddParam(new Param("Facturation", "TvaZeroIntra", LoadPack.Translate("Appliquer une TVA à zéro sur les factures entre professionnels dans l'UE"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Appliquer une TVA à zéro sur les factures entre professionnels dans l'UE, quand les numéros de TVA intracommunautaire sont renseignés")));
            Params.AddParam(new Param("Facturation", "TvaZeroMonde", LoadPack.Translate("Appliquer une TVA à zéro sur les factures entre professionnels dans le monde, HORS UE"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Appliquer une TVA à zéro sur les factures entre professionnels dans le monde, HORS UE")));
            // Print format reference kept as the string "1" and stored globally, not as an Int
            // param.
            Params.AddParam(new Param("Facturation", "NumFormatFacture", LoadPack.Translate("Numéro du format d'impression des ventes au détail"), ParamType.String, "1", ParamLocation.global, LoadPack.Translate("Entrer le numéro de référence du format d'impression des factures pour ce profil")));

            #region Catégorie FacturationCli
            // Retail invoicing section: automatic invoicing of debits, its note, period, billing
            // mode, and payment delay.
            Params.AddCategory(new ParamCategory("Facturation", "FacturationCli", LoadPack.Translate("Facturation ventes au détail"), string.Empty));
            Params.AddParam(new Param("FacturationCli", "AutoFactDebit", LoadPack.Translate("Facturer automatiquement les débits"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Créer les factures automatiquement pour les débits")));
            Params.AddParam(new Param("FacturationCli", "FactDebitNote", LoadPack.Translate("Note pour les factures générées automatiquement"), ParamType.Text, string.Empty, ParamLocation.poste, LoadPack.Translate("Note pour les factures de débits générées automatiquement.")));
            // The period enum defaults to IntervaleFacturation.Mensuelle. The month-end day and
            // the week-end day are both registered, so each period kind has its own value.
            Params.AddParam(new Param("FacturationCli", "FactDebitInterval", LoadPack.Translate("Période de facturation automatique"), ParamType.Enum, IntervaleFacturation.Mensuelle, ParamLocation.poste, LoadPack.Translate("Facturer les débits automatiquement à chaque période échue")));
            // Int default 31, the highest day number of any month. No bounds are passed.
            Params.AddParam(new Param("FacturationCli", "FactDebitMonthStart", LoadPack.Translate("Jour du mois quand terminer les périodes de facturation mensuelles"), ParamType.Int, 31, ParamLocation.poste, LoadPack.Translate("Jour du mois quand terminer les périodes de facturation mensuelles")));
            // The default is the System.DayOfWeek member Sunday, registered as an enum param.
            Params.AddParam(new Param("FacturationCli", "FactDebitWeekStart", LoadPack.Translate("Jour de la semaine quand terminer les périodes de facturation hebdomadaires"), ParamType.Enum, DayOfWeek.Sunday, ParamLocation.poste, LoadPack.Translate("Jour de la semaine quand terminer les périodes de facturation hebdomadaires")));
            // The billing mode defaults to ModeFacturationMembre.Societe, and the description text
            // is the single word Facturer.
            Params.AddParam(new Param("FacturationCli", "FactCliMode", LoadPack.Translate("Mode de facturation"), ParamType.Enum, ModeFacturationMembre.Societe, ParamLocation.poste, LoadPack.Translate("Facturer")));
            // Default true: per the label, only unpaid debits are invoiced.
            Params.AddParam(new Param("FacturationCli", "FactDebitOnlyCredit", LoadPack.Translate("Facturer uniquement les débits non reglés"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Facturer uniquement les débits non reglés")));
            // Payment delay in days after the period ends, default 7.
            Params.AddParam(new Param("FacturationCli", "FactDebitDelay", LoadPack.Translate("Nombre de jours accordés pour le paiement"), ParamType.Int, 7, ParamLocation.poste, LoadPack.Translate("Nombre de jours accordés pour le paiement après la fin de la période")));
            #endregion

            #region Catégorie FacturationTra
            // Internal sales and transfer invoicing. It has two fee sub-sections, one for invoices
            // and one for credit notes (A suffix), then a service-model sub-section and the period
            // settings.
            Params.AddCategory(new ParamCategory("Facturation", "FacturationTra", LoadPack.Translate("Facturation ventes internes et transferts de marchandises"), string.Empty));

            #region Catégorie FacturationTraFrais
            Params.AddCategory(new ParamCategory("FacturationTra", "FacturationTraFrais", LoadPack.Translate("Calcul automatique des frais des factures"), string.Empty));
            Params.AddCategory(new ParamCategory("FacturationTra", "FacturationTraFraisA", LoadPack.Translate("Calcul automatique des frais des avoirs"), string.Empty));

            // Invoice fees: a fixed amount of decimal.Zero and two coefficients of 0m on the HT
            // and TTC sale prices. Per their descriptions, each adds to the fees, and all three
            // start at zero.
            Params.AddParam(new Param("FacturationTraFrais", "FacturationTraFixe", LoadPack.Translate("Frais fixe des factures"), ParamType.Decimal, decimal.Zero, ParamLocation.poste, LoadPack.Translate("Montant fixe à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraFrais", "FacturationTraCoefPVHT", LoadPack.Translate("Coefficient sur le prix de vente HT des factures"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente HT à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraFrais", "FacturationTraCoefPVTTC", LoadPack.Translate("Coefficient sur le prix de vente TTC des factures"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente TTC à ajouter aux frais")));

            // The same three fees for credit notes, with keys ending in A and the same zero
            // defaults.
            Params.AddParam(new Param("FacturationTraFraisA", "FacturationTraFixeA", LoadPack.Translate("Frais fixe des avoirs"), ParamType.Decimal, decimal.Zero, ParamLocation.poste, LoadPack.Translate("Montant fixe à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraFraisA", "FacturationTraCoefPVHTA", LoadPack.Translate("Coefficient sur le prix de vente HT des avoirs"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente HT à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraFraisA", "FacturationTraCoefPVTTCA", LoadPack.Translate("Coefficient sur le prix de vente TTC des avoirs"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente TTC à ajouter aux frais")));

            // Service-model fees: a switch at 1000, a barcode string at 1001 and a VAT-included
            // flag at 1002. The barcode and the flag both depend on the switch.
            Params.AddCategory(new ParamCategory("FacturationTra", "FacturationTraFraisService", LoadPack.Translate("Frais par service"), string.Empty));

            Params.AddParam(new Param("FacturationTraFraisService", "FacturationTraCodeBarreActif", 1000, LoadPack.Translate("Utiliser un modèle de service pour les frais"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Les frais sont facturés par un modèle de service.")));
            Params.AddParam(new Param("FacturationTraFraisService", "FacturationTraCodeBarre", 1001, LoadPack.Translate("Code barre du modele de service"), ParamType.String, string.Empty, ParamLocation.poste, LoadPack.Translate("Les frais sont facturés par un modèle de service, saisir ici le code barre de référence.")));
            Params.AddParam(new Param("FacturationTraFraisService", "FacturationTraCodeBarreTVA", 1002, LoadPack.Translate("Le montant des frais calculé inclut la TVA"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Le montant des frais calculé inclut la TVA")));

            Params.AddDependency(new ParamDependency("FacturationTraCodeBarre", "FacturationTraCodeBarreActif", true));
            Params.AddDependency(new ParamDependency("FacturationTraCodeBarreTVA", "FacturationTraCodeBarreActif", true));
            #endregion

            // Two auto-invoicing switches, default false: one for internal sales, and one for
            // transfers that, per the description, carry no coefficient.
            Params.AddParam(new Param("FacturationTra", "AutoFactTra", LoadPack.Translate("Facturer automatiquement les ventes internes"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Créer les factures automatiquement pour les ventes internes")));
            Params.AddParam(new Param("FacturationTra", "AutoFactTraNoCoef", LoadPack.Translate("Facturer automatiquement les transferts de marchandises"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Créer les factures automatiquement pour les transferts sans coefficient.")));
            Params.AddParam(new Param("FacturationTra", "FactTraNote", LoadPack.Translate("Note pour les factures générées automatiquement"), ParamType.Text, string.Empty, ParamLocation.poste, LoadPack.Translate("Note pour les factures de transferts générées automatiquement.")));
            // Billing mode ModeFacturationTra.Societe, monthly period, month day 31, week day
            // Sunday, delay 7: the same defaults as the retail section.
            Params.AddParam(new Param("FacturationTra", "FactTraMode", LoadPack.Translate("Mode de facturation"), ParamType.Enum, ModeFacturationTra.Societe, ParamLocation.poste, LoadPack.Translate("Facturer")));
            Params.AddParam(new Param("FacturationTra", "FactTraInterval", LoadPack.Translate("Période de facturation automatique"), ParamType.Enum, IntervaleFacturation.Mensuelle, ParamLocation.poste, LoadPack.Translate("Facturer les ventes internes automatiquement à chaque période échue")));
            Params.AddParam(new Param("FacturationTra", "FactTraMonthStart", LoadPack.Translate("Jour du mois quand terminer les périodes de facturation mensuelles"), ParamType.Int, 31, ParamLocation.poste, LoadPack.Translate("Jour du mois quand terminer les périodes de facturation mensuelles")));
            Params.AddParam(new Param("FacturationTra", "FactTraWeekStart", LoadPack.Translate("Jour de la semaine quand terminer les périodes de facturation hebdomadaires"), ParamType.Enum, DayOfWeek.Sunday, ParamLocation.poste, LoadPack.Translate("Jour de la semaine quand terminer les périodes de facturation hebdomadaires")));
            Params.AddParam(new Param("FacturationTra", "FactTraDelay", LoadPack.Translate("Nombre de jours accordés pour le paiement"), ParamType.Int, 7, ParamLocation.poste, LoadPack.Translate("Nombre de jours accordés pour le paiement après la fin de la période")));
            #endregion

            #region Catégorie FacturationTraMembre
            // Wholesale invoicing, with the same fee sub-sections and period settings as transfer
            // invoicing but with keys prefixed FacturationTraMembre or FactTraMembre.
            Params.AddCategory(new ParamCategory("Facturation", "FacturationTraMembre", LoadPack.Translate("Facturation ventes en gros"), string.Empty));
            Params.AddCategory(new ParamCategory("FacturationTraMembre", "FacturationTraMembreFrais", LoadPack.Translate("Calcul automatique des frais des factures"), string.Empty));
            Params.AddCategory(new ParamCategory("FacturationTraMembre", "FacturationTraMembreFraisA", LoadPack.Translate("Calcul automatique des frais des avoirs"), string.Empty));
            Params.AddParam(new Param("FacturationTraMembreFrais", "FacturationTraMembreFixe", LoadPack.Translate("Frais fixe des factures"), ParamType.Decimal, decimal.Zero, ParamLocation.poste, LoadPack.Translate("Montant fixe à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraMembreFrais", "FacturationTraMembreCoefPVHT", LoadPack.Translate("Coefficient sur le prix de vente HT des factures"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente HT à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraMembreFrais", "FacturationTraMembreCoefPVTTC", LoadPack.Translate("Coefficient sur le prix de vente TTC des factures"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente TTC à ajouter aux frais")));

            Params.AddParam(new Param("FacturationTraMembreFraisA", "FacturationTraMembreFixeA", LoadPack.Translate("Frais fixe des avoirs"), ParamType.Decimal, decimal.Zero, ParamLocation.poste, LoadPack.Translate("Montant fixe à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraMembreFraisA", "FacturationTraMembreCoefPVHTA", LoadPack.Translate("Coefficient sur le prix de vente HT des avoirs"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente HT à ajouter aux frais")));
            Params.AddParam(new Param("FacturationTraMembreFraisA", "FacturationTraMembreCoefPVTTCA", LoadPack.Translate("Coefficient sur le prix de vente TTC des avoirs"), ParamType.Coefficient, 0m, ParamLocation.poste, LoadPack.Translate("Montant calculé par un coefficient sur le prix de vente TTC à ajouter aux frais")));

            Params.AddParam(new Param("FacturationTraMembre", "AutoFactTraMembre", LoadPack.Translate("Facturer automatiquement les ventes en gros"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Créer les factures automatiquement pour les ventes en gros")));
            Params.AddParam(new Param("FacturationTraMembre", "FactTraMembreNote", LoadPack.Translate("Note pour les factures générées automatiquement"), ParamType.Text, string.Empty, ParamLocation.poste, LoadPack.Translate("Note pour les factures de ventes en gros générées automatiquement.")));
            Params.AddParam(new Param("FacturationTraMembre", "FactTraMembreMode", LoadPack.Translate("Mode de facturation"), ParamType.Enum, ModeFacturationTra.Societe, ParamLocation.poste, LoadPack.Translate("Facturer")));
            Params.AddParam(new Param("FacturationTraMembre", "FactTraMembreInterval", LoadPack.Translate("Période de facturation automatique"), ParamType.Enum, IntervaleFacturation.Mensuelle, ParamLocation.poste, LoadPack.Translate("Facturer les ventes internes automatiquement à chaque période échue")));
            Params.AddParam(new Param("FacturationTraMembre", "FactTraMembreMonthStart", LoadPack.Translate("Jour du mois quand terminer les périodes de facturation mensuelles"), ParamType.Int, 31, ParamLocation.poste, LoadPack.Translate("Jour du mois quand terminer les périodes de facturation mensuelles")));
            Params.AddParam(new Param("FacturationTraMembre", "FactTraMembreWeekStart", LoadPack.Translate("Jour de la semaine quand terminer les périodes de facturation hebdomadaires"), ParamType.Enum, DayOfWeek.Sunday, ParamLocation.poste, LoadPack.Translate("Jour de la semaine quand terminer les périodes de facturation hebdomadaires")));
            Params.AddParam(new Param("FacturationTraMembre", "FactTraMembreDelay", LoadPack.Translate("Nombre de jours accordés pour le paiement"), ParamType.Int, 7, ParamLocation.poste, LoadPack.Translate("Nombre de jours accordés pour le paiement après la fin de la période")));

            // Service-model fees for wholesale, keyed FactTraMembreFraisService, again at 1000,
            // 1001 and 1002, with two dependencies on the switch.
            Params.AddCategory(new ParamCategory("FacturationTraMembre", "FactTraMembreFraisService", LoadPack.Translate("Frais par service"), string.Empty));

            Params.AddParam(new Param("FactTraMembreFraisService", "FactTraMembreCodeBarreActif", 1000, LoadPack.Translate("Utiliser un modèle de service pour les frais"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Les frais sont facturés par un modèle de service.")));
            Params.AddParam(new Param("FactTraMembreFraisService", "FactTraMembreCodeBarre", 1001, LoadPack.Translate("Code barre du modele de service"), ParamType.String, string.Empty, ParamLocation.poste, LoadPack.Translate("Les frais sont facturés par un modèle de service, saisir ici le code barre de référence.")));
            Params.AddParam(new Param("FactTraMembreFraisService", "FactTraMembreCodeBarreTVA", 1002, LoadPack.Translate("Le montant des frais calculé inclut la TVA"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Le montant des frais calculé inclut la TVA")));



            Params.AddDependency(new ParamDependency("FactTraMembreCodeBarre", "FactTraMembreCodeBarreActif", true));
            Params.AddDependency(new ParamDependency("FactTraMembreCodeBarreTVA", "FactTraMembreCodeBarreActif", true));


            #endregion

            #endregion

            #region MEMBRE
            // Root category for the customer file. ParamsTypeMembre and AutoLocalisation already
            // target this key earlier in the method.
            Params.AddCategory(new ParamCategory(string.Empty, "Client", LoadPack.Translate("Fichier client"), "clients"));

            // The default card type is held as the string "16384" per magasin.
            Params.AddParam(new Param("Client", "ParamsCarteDefaut", LoadPack.Translate("Type de carte client à créer par défaut"), ParamType.TypeCarte, "16384", ParamLocation.magasin, LoadPack.Translate("Définit le type de carte de fidélité crée en même temps que chaque client")));
            // Titles separated by semicolons, with a trailing ';'. The description accepts ',',
            // ';' or '|' as separators.
            Params.AddParam(new Param("Client", "ParamsIdentDefaut", LoadPack.Translate("Identifiant par défaut"), ParamType.String, "M.; Mme; M. et Mme; Mlle; Dr; Me; Pr;", ParamLocation.poste, LoadPack.Translate("Identifiants client disponibles par défaut, séparés par ',' ou ';' ou '|'")));
            // Default true: titles may be typed freely as well as picked from the list.
            Params.AddParam(new Param("Client", "ParamsIdentLibre", LoadPack.Translate("Identifiant peut être saisi librement"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Identifiant client peut être saisie librement")));

            // Default true: per the description, new postal codes and towns are added to the
            // existing list.
            Params.AddParam(new Param("Client", "ParamsSauvCP", LoadPack.Translate("Sauvegarde des codes postaux"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Ajout des nouveaux codes postaux et villes à la liste existante")));

            // RGPD section and its sub-section listing which customer fields may be entered.
            Params.AddCategory(new ParamCategory("Client", "RGPD", LoadPack.Translate("RGPD"), string.Empty));
            Params.AddCategory(new ParamCategory("RGPD", "AutorisationRGPD", LoadPack.Translate("Autoriser la saisie de :"), string.Empty));
            // Twenty-eight Boolean switches stored per poste follow, one per customer field. Many
            // pass LoadPack.Translate of an empty string as their description.
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDEmail", LoadPack.Translate("E-mail"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDMemo", LoadPack.Translate("Mémo"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDAdressCompementaire", LoadPack.Translate("Adresses complémentaires de livraison"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Adresses complémentaires de livraison ou de facturation")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDMembre", LoadPack.Translate("Membres de la famille"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDRaisonSociale", LoadPack.Translate("Raison sociale et numéro de TVA intracommunautaire"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDAdresse", LoadPack.Translate("Adresse principale (3 lignes)"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDCPVille", LoadPack.Translate("Code postal et ville"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDPays", LoadPack.Translate("Pays"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDTelPortable", LoadPack.Translate("Téléphone portable"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDTelfixe", LoadPack.Translate("Téléphone fixe"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDTelautre", LoadPack.Translate("Téléphone (autre)"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDfax", LoadPack.Translate("Fax"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDNAF", LoadPack.Translate("Code NAF (APE)"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDSiret", LoadPack.Translate("SIRET"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            // The only switch in the RGPD list that defaults to false; the other twenty-seven
            // default to true.
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDRCS", LoadPack.Translate("RCS"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDAnniversaire", LoadPack.Translate("Date Anniversaire"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            // The keys AutorisationRGPDEvènement1, Evènement2 and CompteDépart contain accented
            // letters, so any lookup by key must use exactly the same characters.
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDEvènement1", LoadPack.Translate("Date Evènement 1"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDEvènement2", LoadPack.Translate("Date Evènement 2"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDCompteDépart", LoadPack.Translate("Compte débiteur de départ"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDCritere1", LoadPack.Translate("Critère 1"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDCritere2", LoadPack.Translate("Critère 2"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDCritere3", LoadPack.Translate("Critère 3"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDCompteMembre", LoadPack.Translate("Type de compte famille"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDSex", LoadPack.Translate("Sexe"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDMagasin", LoadPack.Translate("Magasin lié"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDTypeClient", LoadPack.Translate("Type du client"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDTypeCarte", LoadPack.Translate("Type de carte"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));
            Params.AddParam(new Param("AutorisationRGPD", "AutorisationRGPDInfoLivraison", LoadPack.Translate("Information sur la livraison"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("")));

            #endregion
            #region SYSTEME

            #region Catégorie Network
            // Network options under the key System. Both switches default to true per poste, and
            // their descriptions concern remote maintenance access and sending usage statistics to
            // the software's publisher.
            Params.AddCategory(new ParamCategory("System", "Network", LoadPack.Translate("Options réseau"), string.Empty));
            Params.AddParam(new Param("Network", "ParamsRemoteMaintenance", LoadPack.Translate("Autoriser les accès de maintenance à distance"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Permettre à ZALVAREN Informatique d'intervenir discrètement sur votre système en s'y connectant à distance")));
            Params.AddParam(new Param("Network", "ParamsAllowUsingMetrics", LoadPack.Translate("Autoriser le programme a collecter des statistiques d'utilisation"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Permettre à ZALVAREN Informatique de recevoir vos statistiques d'utilisation afin de pouvoir mieux anticiper les modifications programmes, comprendre comment vous utilisez le programme et améliorer ce dernier en conséquence.")));
            #endregion

            // Barcode reading switches under System: check-key verification on, alphanumeric codes
            // off, partial search off, decoded search off.
            Params.AddParam(new Param("System", "ParamsVerifeCle", LoadPack.Translate("Vérifier la clé des codes barres"), ParamType.Boolean, true /* true par défaut */, ParamLocation.poste, LoadPack.Translate("Vérifie la clé de contôle lors de la lecture d'un code barres")));
            Params.AddParam(new Param("System", "ParamsVerifeAlpha", LoadPack.Translate("Autorise les codes barres alpha-numériques"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Autorise les codes barres alpha-numériques lors des ventes")));
            Params.AddParam(new Param("System", "ParamsCodeBarresparciel", LoadPack.Translate("Recherche de codes barres partiel"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Recherche de codes barres partiel")));
            Params.AddParam(new Param("System", "paramscodebarresprologbase", LoadPack.Translate("Recherche de codes barres décodés"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Recherche de codes barres décodé par la fonction calcodage")));

            #region Catégorie EcritureLine
            // Line colours for analysis views, under the key Theme. Each param is a global
            // ParamType.Color with a System.Drawing.Color default and an empty translated
            // description.
            Params.AddCategory(new ParamCategory("Theme", "EcritureLine", LoadPack.Translate("Couleur de ligne d'analyse"), string.Empty));
            // The ints after the keys do not follow the suffix order: color17 has 10, the lowest,
            // color0 has 20, and color24 has 260, the highest. Several defaults repeat, such as
            // DarkGoldenrod for colours 6, 11 and 18, Purple for 5 and 12, and Black for 14 and
            // 15.
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor0", 20, LoadPack.Translate("Commandes fournisseur, commande interne + et transit + ou que Commandes fournisseur"), ParamType.Color, Color.DarkBlue, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor1", 30, LoadPack.Translate("Commandes internes -"), ParamType.Color, Color.DarkOrange, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor2", 120, LoadPack.Translate("Réception"), ParamType.Color, Color.DarkGreen, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor3", 250, LoadPack.Translate("Ventes"), ParamType.Color, Color.DarkRed, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor4", 200, LoadPack.Translate("Stocks en cours"), ParamType.Color, Color.DarkCyan, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor5", 190, LoadPack.Translate("Stocks après modification"), ParamType.Color, Color.Purple, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor6", 170, LoadPack.Translate("Stock tous mouvements"), ParamType.Color, Color.DarkGoldenrod, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor7", 100, LoadPack.Translate("Quantité totale en réception sur commande ou Quantité totale en commande"), ParamType.Color, Color.Violet, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor8", 110, LoadPack.Translate("Quantité totale restante sur la réception sur commande ou Quantité totale restante sur commande (éclatement sur transfert)"), ParamType.Color, Color.Pink, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor9", 80, LoadPack.Translate("Quantité en réception sur commande ou Quantité en commande (éclatement sur transfert)"), ParamType.Color, Color.Tan, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor10", 90, LoadPack.Translate("Quantité restante sur la réception sur commande ou Quantité restante en commande (éclatement sur transfert)"), ParamType.Color, Color.Teal, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor11", 50, LoadPack.Translate("Date prévisionnelle de réception"), ParamType.Color, Color.DarkGoldenrod, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor12", 180, LoadPack.Translate("Stocks - Réservations"), ParamType.Color, Color.Purple, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor13", 130, LoadPack.Translate("Saisie par clic"), ParamType.Color, Color.DarkSeaGreen, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor14", 140, LoadPack.Translate("Saisie par clavier"), ParamType.Color, Color.Black, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor15", 210, LoadPack.Translate("Total demandé"), ParamType.Color, Color.Black, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor16", 60, LoadPack.Translate("Performance des ventes sur le total de stock"), ParamType.Color, Color.IndianRed, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor17", 10, LoadPack.Translate("Commandes clients"), ParamType.Color, Color.Violet, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor18", 160, LoadPack.Translate("Stock début"), ParamType.Color, Color.DarkGoldenrod, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor19", 40, LoadPack.Translate("Commandes internes +"), ParamType.Color, Color.Olive, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor20", 230, LoadPack.Translate("Transferts +"), ParamType.Color, Color.DarkSlateBlue, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor21", 220, LoadPack.Translate("Transferts -"), ParamType.Color, Color.DarkSlateGray, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor22", 250, LoadPack.Translate("Transit +"), ParamType.Color, Color.DarkSlateBlue, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor23", 240, LoadPack.Translate("Transit -"), ParamType.Color, Color.DarkSlateGray, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor24", 260, LoadPack.Translate("Ventes en solde"), ParamType.Color, Color.DarkGray, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor25", 70, LoadPack.Translate("Performance des ventes sur le total des ventes"), ParamType.Color, Color.LawnGreen, ParamLocation.global, LoadPack.Translate(String.Empty)));
            Params.AddParam(new Param("EcritureLine", "EcritureLinecolor26", 150, LoadPack.Translate("Stock d'alerte"), ParamType.Color, Color.Bisque, ParamLocation.global, LoadPack.Translate(String.Empty)));
            #endregion
            #endregion

            #region Options des emplacements des applications
            /********************************************************************************************************************/
            #region Reglages generales des Taglettes
            Params.AddCategory(new ParamCategory(string.Empty, "applications", LoadPack.Translate("Applications"), "incidents"));
            #endregion

            #region Mini fiche stocks
            // Mini stock sheet section under applications.
            Params.AddCategory(new ParamCategory("applications", "minifichestock", LoadPack.Translate("Mini-Fiche-Stock"), string.Empty));
            // Int default 100 per poste. Per the description, orders older than that number of
            // days are ignored in the mini sheet.
            Params.AddParam(new Param("minifichestock", "ParamsIgnoreCde", LoadPack.Translate("Ignorer les commandes dans la Mini-Fiche-Stock"), ParamType.Int, 100 /* 100 jours par défaut */, TemplateObjet.ParamsControl.ParamLocation.poste, LoadPack.Translate("Ignorer les commandes de plus de x jours dans la mini fiche stock")));
            // ListeChamps default with one entry per line, separated by \r\n, each written as a
            // sign, a key, '|' and a label. Entries begin with '+' except saison and the seven
            // from pcf to ecotaxeht, which begin with '-'. Labels starting with %% carry the keys
            // of the Niv and Cat name params registered above, so keep them in step if those keys
            // are renamed.
            Params.AddParam(new Param("minifichestock", "ParamsMinifichestock", LoadPack.Translate("Champs à afficher dans la Mini-Fiche-Stock (lancer une fiche pour mettre à jour cette liste)"), ParamType.ListeChamps,
                "+photo|Photos\r\n" +
                "+modele|Code modèle\r\n" +
                "+libniveau1|%%ParamsClassNameNiv1\r\n" +
                "+libniveau2|%%ParamsClassNameNiv2\r\n" +
                "+libniveau3|%%ParamsClassNameNiv3\r\n" +
                "+libniveau4|%%ParamsClassNameNiv4\r\n" +
                "+libtaille|Taille\r\n" +
                "+marque|Marque\r\n" +
                "+rfs|Sous-Famille\r\n" +
                "+stock|Stock\r\n" +
                "+pvttc|PV TTC\r\n" +
                "+pvs|Prix de solde\r\n" +
                "+pvsnext|Prochain prix de solde\r\n" +
                "+collection|Collection\r\n" +
                "+zone|Zone\r\n" +
                "+libcat1|%%ParamsClassNameCat1\r\n" +
                "+libcat2|%%ParamsClassNameCat2\r\n" +
                "+libcat3|%%ParamsClassNameCat3\r\n" +
                "+libcat4|%%ParamsClassNameCat4\r\n" +
                "-saison|Saison\r\n" +
                "+libmod|Libellé modèle\r\n" +
                "+libcrit|libellé critère\r\n" +
                "-pcf|PA Catalogue\r\n" +
                "-paht|Dernier PA HT\r\n" +
                "-pamp|P.A.M.P\r\n" +
                "-encombrement|Encombrement\r\n" +
                "-poids|poids\r\n" +
                "-codedouane|Code de douane\r\n" +
                "-ecotaxeht|Eco-taxe HT", ParamLocation.poste, LoadPack.Translate("Champs à afficher dans la miniFicheStock")));
            // Level order list with the same sign|label layout: four entries, niveau1 to niveau4,
            // all with '+', whose labels point at the level name params.
            Params.AddParam(new Param("minifichestock", "ParamsOrderNiveau", LoadPack.Translate("Ordre des niveaux"), ParamType.ListeChamps,
                "+niveau1|%%ParamsClassNameNiv1\r\n" +
                "+niveau2|%%ParamsClassNameNiv2\r\n" +
                "+niveau3|%%ParamsClassNameNiv3\r\n" +
                "+niveau4|%%ParamsClassNameNiv4", ParamLocation.poste, LoadPack.Translate("Ordre des niveaux")));
            #endregion

            #region Compagnon
            // Companion app section: mono-brand flag per magasin, zone display per poste,
            // reservation ticket printer per magasin, and two string lists.
            Params.AddCategory(new ParamCategory("applications", "compagnon", LoadPack.Translate("Compagnon"), string.Empty));
            Params.AddParam(new Param("compagnon", "paramnotmarque", LoadPack.Translate("Le magasin est mono-marque"), ParamType.Boolean, false, ParamLocation.magasin, LoadPack.Translate("Le magasin est mono-marque")));
            Params.AddParam(new Param("compagnon", "paramzonecde", LoadPack.Translate("Afficher la zone dans les préparations de commande"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Afficher la zone dans les préparations de commande")));
            Params.AddParam(new Param("compagnon", "paramimprimantenameticketrev", LoadPack.Translate("Imprimante d'impression de tickets de réservation"), ParamType.Imprimante, "", ParamLocation.magasin, LoadPack.Translate("Imprimante d'impression de tickets de réservation")));
            // Comma-separated barcodes to ignore when listing items to send, default empty.
            Params.AddParam(new Param("compagnon", "paramcompagnoncodeignore", LoadPack.Translate("Liste des codes à ignorer"), ParamType.String, "", ParamLocation.poste, LoadPack.Translate("Liste des codes barres à ignorer dans l'affichage des articles à envoyer (généralement les articles de port) séparés par une virgule")));
            // Carriers separated by ';', default "Camion;Colis;Autres", which gives three
            // carriers.
            Params.AddParam(new Param("compagnon", "paramcompagnontransporteur", LoadPack.Translate("Liste des transporteurs"), ParamType.String, "Camion;Colis;Autres", ParamLocation.poste, LoadPack.Translate("Liste des transporteurs séparée par un point-virgule")));
            #endregion

            #region rayonnage
            // Shelving section.
            Params.AddCategory(new ParamCategory("applications", "rayonnage", LoadPack.Translate("Rayonnage"), string.Empty));
            // Zone level enum, default NiveauZonage.critere.
            Params.AddParam(new Param("rayonnage", "ParamsNiveauZone", LoadPack.Translate("Niveau du zonage dépôt"), ParamType.Enum, NiveauZonage.critere, ParamLocation.poste, LoadPack.Translate("Niveau du zonage Modele, Crières ou Tailles")));
            // Zone code pattern, default "A??P??E??". Per the description, ? and * act as
            // wildcards, and a full regular expression anchored with ^ and $ is also accepted.
            Params.AddParam(new Param("rayonnage", "ParamsCodeZone", LoadPack.Translate("Structure des codes de zone"), ParamType.String, "A??P??E??", ParamLocation.poste, LoadPack.Translate("Structure des codes de zones :vous pouvez utilier ? et *  \n- Supporte une expression régulière complète ^xxxxx$")));
            // Pattern for barcode generation, default "A[1-10]P[1-10]E[1-10]". Per the
            // description, each bracket gives the range of possible elements, and label printing
            // handles only a simple coding.
            Params.AddParam(new Param("rayonnage", "ParamsCodeZoneCodeBarre", LoadPack.Translate("Structure des codes de zone pour la génération des codes barres"), ParamType.String, "A[1-10]P[1-10]E[1-10]", ParamLocation.poste, LoadPack.Translate("Structure des codes de zones : mêttre le nombre d'élément possible entre [] exemple [1-2]  \n-  L'impression des étiquettes ne peut faire que sur un codage simple.")));

            // Empty default, which per its description means the example is produced
            // automatically.
            Params.AddParam(new Param("rayonnage", "ParamsCodeZoneExemple", LoadPack.Translate("Exemple de code de structure des codes de zone"), ParamType.String, string.Empty, ParamLocation.poste, LoadPack.Translate("Vide pour automatique")));
            #endregion

            #region mouvement
            // Movement app section: ticket printing of barcode lists, print options, and
            // visibility switches.
            Params.AddCategory(new ParamCategory("applications", "mouvement", LoadPack.Translate("Mouvement"), string.Empty));
            Params.AddParam(new Param("mouvement", "paramimpessionbarre", LoadPack.Translate("Autorise l'impression de la liste des codes barres sur l'imprimante ticket"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Autorise l'impression de la liste des codes barres sur l'imprimante ticket")));


            Params.AddCategory(new ParamCategory("mouvement", "optionsprint", LoadPack.Translate("Options d'impression"), string.Empty));
            Params.AddParam(new Param("optionsprint", "optionsprintcodemodele", LoadPack.Translate("Code modele"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Imprimante le code modele")));
            Params.AddParam(new Param("optionsprint", "optionsprintlibellemodele", LoadPack.Translate("Libellé modele"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Imprimante le Libellé modele")));
            // The declinaison print option defaults to contextFTCState.Nothing. contextFTCState is
            // the using-alias for Port.Params.ModesAffichageCritere.
            Params.AddParam(new Param("optionsprint", "optionsprintdeclinaisonmodele", LoadPack.Translate("Options de déclinaison"), ParamType.Enum, contextFTCState.Nothing, ParamLocation.global, LoadPack.Translate("Options de déclinaison")));


            Params.AddParam(new Param("mouvement", "paramsopnbarre", LoadPack.Translate("Autorise le dévidage de l'OPN sur le terminal Windows"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Autorise le dévidage de l'OPN sur le terminal Windows")));
            // Three visibility switches, all global: all entries (false, labelled as dangerous),
            // all entries of the replicator's shop (false, also labelled dangerous), and entries
            // tied to the profile and workstation (true).
            Params.AddParam(new Param("mouvement", "paramsvusualisation", LoadPack.Translate("Voir toutes les saisies par code-barres (Danger)"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Voir toutes les saisies par code-barres (Danger)")));
            Params.AddParam(new Param("mouvement", "paramsvusualisationrep", LoadPack.Translate("Voir toutes les saisies par code-barres du magasin du réplicateur  (Danger)"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Voir toutes les saisies par code-barres du magasin du réplicateur  (Danger)")));
            Params.AddParam(new Param("mouvement", "paramsvusualisationprofil", LoadPack.Translate("Voir toutes les saisies par code-barres liées au profil et au poste (NUR)"), ParamType.Boolean, true, ParamLocation.global, LoadPack.Translate("Voir toutes les saisies par code-barres liées au profil et au poste (NUR)")));

            // Automatic printing of transfers on the ticket printer, default false.
            Params.AddParam(new Param("mouvement", "paramsautotranfert", LoadPack.Translate("Imprime automatiquement les mouvements de transfert sur l'imprimante ticket"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Imprime automatiquement les mouvements de transfert sur l'imprimante ticket")));
            #endregion

            #region entreebar
            // Stock entry app. Auto-close of receptions and of orders both default true, PA
            // coefficient entry defaults false, and all three are global.
            Params.AddCategory(new ParamCategory("applications", "entreebar", LoadPack.Translate("Entrée de stock"), string.Empty));
            Params.AddParam(new Param("entreebar", "paramcloturereceptionauto", LoadPack.Translate("Clôturer les bons de réceptions automatiquement"), ParamType.Boolean, true, ParamLocation.global, LoadPack.Translate("Clôturer les bons de réceptions automatiquement")));
            Params.AddParam(new Param("entreebar", "paramcloturecommandeauto", LoadPack.Translate("Clôturer les bons de commandes automatiquement"), ParamType.Boolean, true, ParamLocation.global, LoadPack.Translate("Clôturer les bons de commandes automatiquement")));
            Params.AddParam(new Param("entreebar", "paramentreentreebarcoefpa", LoadPack.Translate("Permettre la saisie du coefficient sur le PA pour les réceptions et commandes"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Permettre la saisie du coefficient sur le PA pour les réceptions et commandes")));
            #endregion

            #region sortiebar
            // Stock exit app: PA coefficient entry for transfer requests and transfers, default
            // false.
            Params.AddCategory(new ParamCategory("applications", "sortiebar", LoadPack.Translate("Sortie de stock"), string.Empty));
            Params.AddParam(new Param("sortiebar", "paramentresortiebarcoefpa", LoadPack.Translate("Permettre la saisie du coefficient sur le PA pour les demandes de transferts et les transferts"), ParamType.Boolean, false, ParamLocation.global, LoadPack.Translate("Permettre la saisie du coefficient sur le PA pour les demandes de transferts et les transferts")));
            #endregion

            #region invbar
            // Inventory app: showing stock and control data defaults to true per poste.
            Params.AddCategory(new ParamCategory("applications", "invbar", LoadPack.Translate("Inventaire"), string.Empty));
            Params.AddParam(new Param("invbar", "paramstockinventaire", LoadPack.Translate("Afficher le stock et les données de contrôles"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Afficher le stock et les données de contrôles")));
            #endregion

            #region dashboard
            // Dashboard: a GUID string with an empty default, and a Boolean, default true, for
            // showing the prior-year objective percentage.
            Params.AddCategory(new ParamCategory("applications", "dashboard", LoadPack.Translate("Tableau de bord "), string.Empty));
            Params.AddParam(new Param("dashboard", "paramguidinfovente", LoadPack.Translate("GUID des informations des ventes"), ParamType.String, "", ParamLocation.poste, LoadPack.Translate("GUID des informations des ventes")));
            Params.AddParam(new Param("dashboard", "param100objectn1", LoadPack.Translate("Affiche le pourcentage de l'objectif de l'année N-1"), ParamType.Boolean, true, ParamLocation.poste, LoadPack.Translate("Affiche le pourcentage de l'objectif de l'année N-1")));
            #endregion
            #region Ticket-MAIL
            // Ticket-by-email section under the key "afficheur+", with its mail server sub-section
            // keyed "seveurmail"; both keys must be used exactly as written.
            Params.AddCategory(new ParamCategory("applications", "afficheur+", LoadPack.Translate("Ticket par e-mail"), string.Empty));

            Params.AddCategory(new ParamCategory("afficheur+", "seveurmail", LoadPack.Translate("Serveur mail"), string.Empty));
            // Mail server settings, each stored per magasin. The ints do not follow the call
            // order: port is 1010 and SSL 1020, while user is 1030 and password 1040, even though
            // user and password are added first.
            Params.AddParam(new Param("seveurmail", "urlmail", 1000, LoadPack.Translate("URL"), ParamType.String, "mail.zalvaren-net.example", ParamLocation.magasin, LoadPack.Translate("URL")));
            Params.AddParam(new Param("seveurmail", "usermail", 1030, LoadPack.Translate("Utilisateur"), ParamType.String, "", ParamLocation.magasin, LoadPack.Translate("Utilisateur")));
            // The password uses ParamType.Password with an empty default.
            Params.AddParam(new Param("seveurmail", "pwmail", 1040, LoadPack.Translate("Mot de passe"), ParamType.Password, "", ParamLocation.magasin, LoadPack.Translate("Mot de passe")));
            // Port default 587, the standard port for SMTP message submission. SSL is on by
            // default.
            Params.AddParam(new Param("seveurmail", "portmail", 1010, LoadPack.Translate("Port"), ParamType.Int, 587, ParamLocation.magasin, LoadPack.Translate("Port")));
            Params.AddParam(new Param("seveurmail", "sslmail", 1020, LoadPack.Translate("SSL"), ParamType.Boolean, true, ParamLocation.magasin, LoadPack.Translate("SSL")));

            // Test address, empty by default, at 1050, the highest int in the section.
            Params.AddParam(new Param("seveurmail", "testmail", 1050, LoadPack.Translate("E-mail de test"), ParamType.String, "", ParamLocation.magasin, LoadPack.Translate("E-mail de test")));
            #endregion
            #region Caisse
            // Cash register section with two global params: the register number, default 1, and a
            // ParamType.Nom value for cashier and seller, default empty.
            Params.AddCategory(new ParamCategory("applications", "caisse", LoadPack.Translate("Caisse"), string.Empty));
            Params.AddParam(new Param("caisse", "paramsnocaisse", LoadPack.Translate("Numéro de caisse"), ParamType.Int, 1, TemplateObjet.ParamsControl.ParamLocation.global, LoadPack.Translate("Numéro de caisse")));
            Params.AddParam(new Param("caisse", "paramscaissiervendeur", LoadPack.Translate("Caissier et vendeur"), ParamType.Nom, "", TemplateObjet.ParamsControl.ParamLocation.global, LoadPack.Translate("Caissier et vendeur")));
            #endregion
            /********************************************************************************************************************/
            #endregion

            #region Options services
            /********************************************************************************************************************/
            #region Options Services

            #region Freepry
            string pageParamsFreepry = "Freepry";
            // Service options under the parent key OptionsServices. The page key is held in a
            // local string so that the category and its three params all use the same value.
            Params.AddCategory(new ParamCategory("OptionsServices", pageParamsFreepry, 0, LoadPack.Translate("Freepry"), String.Empty));
            // Switch at 100, default false. It is followed by a default sub-family given as the
            // string "0", and a validity in days, default 0, which per its description means
            // unlimited.
            Params.AddParam(new Param(pageParamsFreepry, "ParamsFreepryUse", 100, LoadPack.Translate("Utiliser Freepry"), ParamType.Boolean, false, ParamLocation.poste, LoadPack.Translate("Utiliser Freepry")));
            Params.AddParam(new Param(pageParamsFreepry, "ParamsFreepryRFS", 200, LoadPack.Translate("Sous-famille par défaut de produit Freepry"), ParamType.SousFamille, "0", ParamLocation.poste, LoadPack.Translate("Sous-famille par défaut de produit Freepry")));
            Params.AddParam(new Param(pageParamsFreepry, "ParamsFreepryNJ", 300, LoadPack.Translate("Nombre de jours de validité"), ParamType.Int, 0, ParamLocation.poste, LoadPack.Translate("Nombre de jours de validité, zéro pour infini")));
            #endregion
            #endregion
            /********************************************************************************************************************/
            #endregion

        }

        /// <summary>
        /// Lists the background entries this plugin offers. PluginCronTache entries are scheduled
        /// tasks and PluginMAJTraitment entries are update treatments, each tied to the type that
        /// does the work.
        /// </summary>
        protected override PluginEntry[] GetEntries()
		{
            // Builds a new array on each call. Cron entries take a translated label, a worker
            // type, a string, and optionally a group label and a right; some strings use the
            // "Type,Assembly" form, such as "StockIdeal.Reappro,StockIdeal", and one is empty. The
            // first cron entry passes no right. The five update treatments use upper-case keys and
            // all require CSTRights.ADMIN.
            return new PluginEntry[]{
                new PluginCronTache(LoadPack.Translate("Réapprovisionnement par stocks d'alerte"), typeof(TacheCronReappro), "StockIdeal.Reappro,StockIdeal"),
                new PluginCronTache(LoadPack.Translate("Localisation de villes"), typeof(TacheCronCoordonnees), "", CSTRights.GEOLOCALISATION),
                new PluginCronTache(LoadPack.Translate("Préparation d'inventaire"), typeof(TacheCronPrepInv), "Inventaires.InvPreparationCtrl", CSTRights.PREPARATION_INVENTAIRE),
                new PluginCronTache(LoadPack.Translate("SMS et Mailing automatique"), typeof(TacheCronSMSAuto), "Mailing.AutoSMS", CSTRights.SMS_AUTO),
                new PluginCronTache(LoadPack.Translate("Gestion des défectueux"), typeof(TacheCronGDefectueux), "CronDesigner.CronTabConfControls.ArgsGDefectueux, CronDesigner", LoadPack.Translate("Système"), CSTRights.GESTION_DEFECTUEUX),
                new PluginMAJTraitment("MAJINVBAR", typeof(MAJInvBar), CSTRights.ADMIN),
                new PluginMAJTraitment("MAJTRABAR", typeof(MAJTraBar), CSTRights.ADMIN),
                new PluginMAJTraitment("MAJRECBAR", typeof(MAJRecBar), CSTRights.ADMIN),
                new PluginMAJTraitment("MAJMVTBAR", typeof(MAJMvtBar), CSTRights.ADMIN),
                new PluginMAJTraitment("MAJPRIXBAR", typeof(MAJPrixBar), CSTRights.ADMIN),
                new PluginCronTache(LoadPack.Translate("Recalcul PAMP temporel"), typeof(TacheCronPATemporel), "CronDesigner.CronTabConfControls.ArgsPaTemporel, CronDesigner", LoadPack.Translate("Système"), CSTRights.ADMIN),
                new PluginCronTache(LoadPack.Translate("Fusion de clients(obsolète)"), typeof(TacheFusion), "CronDesigner.CronTabConfControls.ArgsFusion,CronDesigner", LoadPack.Translate("Système"), CSTRights.FUSION_CLIENTS)
            };
		}

	}
}
