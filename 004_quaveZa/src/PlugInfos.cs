/*
 * Declares the sales settings of a plugin and copies the values a user picks into shared option
 * objects. SetParamsList builds a tree of categories and typed parameters in a ParamsSet. Each
 * parameter is found by a string key and carries a translated label, a default value and a
 * ParamLocation. Some parameters are tied to a controlling checkbox through dependencies.
 * ApplyParams later reads the values back by those same keys from an IParamsValues and writes them
 * into ParamVente.OptionVente, the printing options and the payment-terminal options. Both
 * overrides call their base first, and the literal keys are the only link between the two methods,
 * so a key renamed in one has to be renamed in the other.
 */
using LoadResources;
using PlugIns;
using TemplateObjet.ParamsControl;

namespace quaveZa
{
	/// <summary>
	/// Overrides four members of Plugin: two that register and apply settings, one that gives a
	/// name and one that gives an entry list. The class holds no fields of its own, so everything
	/// it produces lives in the option objects that ApplyParams writes.
	/// </summary>
	public class PlugInfos : Plugin
	{
		/// <summary>
		/// Most AddCategory calls take a parent id, the new category id, an integer and a label.
		/// AddParam takes a category id, a key, an optional integer, a label, a ParamType, a
		/// default, a ParamLocation and help text. Labels and help text pass through
		/// LoadPack.Translate, but ids and keys stay literal, because ApplyParams looks values up
		/// by the untranslated key.
		/// </summary>
		public override void SetParamsList( ParamsSet Params )
		{
			// The base implementation runs first on the same Params set, before any of the
			// categories, parameters and dependencies added below.
			base.SetParamsList( Params );
			// Unlike every other category here, this one is built with a trailing string after the
			// label instead of an integer before it. ArrondiMagasins, OptionsVente and
			// ParamsOptionTactile later name Magasins as their parent.
			Params.AddCategory( new ParamCategory( "", "Magasins", LoadPack.Translate( "Gestion des ventes" ), "paramMagasin" ) );
			// Store-level cashier group. Its checkbox ParamsCassierMagasin is the first thing
			// ApplyParams tests for the cashier. When it is checked, CassierDefautMagasin becomes
			// the default cashier and the profile-level group below is never read.
			Params.AddCategory( new ParamCategory( "OptionsVente", "ParamsCassierMag", 0, LoadPack.Translate( "Caissier au niveau magasin" ) ) );
			Params.AddParam( new Param( "ParamsCassierMag", "ParamsCassierMagasin", 5000, LoadPack.Translate( "Utiliser un caissier par défaut" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Cochez cette case pour utiliser un caissier par défaut lors des ventes" ) ) );
			// ParamType.Caissier with an empty string default. ApplyParams reads it with GetString
			// into OptionVente.No_Caissier, but only when the store checkbox is true.
			Params.AddParam( new Param( "ParamsCassierMag", "CassierDefautMagasin", 5001, LoadPack.Translate( "Caissier" ), ParamType.Caissier, "", ParamLocation.Vente, LoadPack.Translate( "Indiquez ici le caissier par défaut utilisé dans les saisies" ) ) );
			// Ties the cashier picker to its store checkbox. ApplyParams follows the same rule by
			// reading the picker only under that checkbox, so the dependency and the read logic
			// have to change together.
			Params.AddDependency( new ParamDependency( "CassierDefautMagasin", "ParamsCassierMagasin", true ) );

			// Profile-level cashier group, registered with ParamLocation.Inherit where the store
			// group uses ParamLocation.Vente. Its help text gives the store setting priority.
			// ApplyParams does this by reading ParamsCassierProfil only when ParamsCassierMagasin
			// is false.
			Params.AddCategory( new ParamCategory( "OptionsVente", "ParamsCassierPf", 0, LoadPack.Translate( "Caissier au niveau profil" ) ) );
			Params.AddParam( new Param( "ParamsCassierPf", "ParamsCassierProfil", 5000, LoadPack.Translate( "Utiliser un caissier par défaut au niveau du profil" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Cochez cette case pour utiliser un caissier par défaut lors des ventes. Le paramètre au niveau du magasin est prioritaire sur celui-ci" ) ) );
			Params.AddParam( new Param( "ParamsCassierPf", "CassierDefautProfile", 5001, LoadPack.Translate( "Caissier" ), ParamType.Caissier, "", ParamLocation.Inherit, LoadPack.Translate( "Indiquez ici le caissier par défaut utilisé dans les saisies" ) ) );
			// Defaults to true. It has no dependency and is read into OptionVente.AutoVendeur
			// whatever the two cashier checkboxes hold.
			Params.AddParam( new Param( "ParamsCassierPf", "iParamsAutoVendeur", 5010, LoadPack.Translate( "Rappel du caissier" ), ParamType.BoolCheck, true, ParamLocation.Inherit, LoadPack.Translate( "Rappel à chaque nouvelle vente le caissier de la vente précédente" ) ) );
			// Same pattern as the store group: the profile picker CassierDefautProfile is
			// controlled by ParamsCassierProfil, and ApplyParams reads it only when that checkbox
			// is true.
			Params.AddDependency( new ParamDependency( "CassierDefautProfile", "ParamsCassierProfil", true ) );

			// These four checkboxes sit directly in OptionsVente rather than in a sub-category,
			// and all default to false. Three of them are copied by ApplyParams into AutoFT,
			// ValiderLeCodeDebit and RefuserLesArticleInexistant.
			Params.AddParam( new Param( "OptionsVente", "ParamsAutoFT", 4990, LoadPack.Translate( "Fin de transaction automatique (FT)" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Fin de transaction automatique (FT)" ) ) );
			Params.AddParam( new Param( "OptionsVente", "ParamsRFSInconnue", 4995, LoadPack.Translate( "Forcer la saisie de la RFS en cas de code barre inconnu" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Forcer la saisie de la classification en cas de code barre inconnu" ) ) );
			Params.AddParam( new Param( "OptionsVente", "ParamsValiderLeCodeDebit", 5020, LoadPack.Translate( "Valider automatiquement le numéro de débit" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Cochez cette case pour valider automatiquement le numéro de débit lors d'une vente" ) ) );
			Params.AddParam( new Param( "OptionsVente", "RefuserLesArticleInexistant", 5020, LoadPack.Translate( "Interdire les codes articles inexistants" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Cochez cette case pour interdire les codes articles inexistants" ) ) );
			// Options for the article search sheet. ParamsListeDesMagasin controls the per-store
			// stock display, and the dependencies below make the order line, sale line, expected
			// reception date and empty-line options follow it.
			Params.AddCategory( new ParamCategory( "OptionsVente", "ParamsRechercheArticle", 0, LoadPack.Translate( "Options pour la recherche d'un article (Fiche F7)" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsFiltreMag", 4999, LoadPack.Translate( "Désactive les filtres de profil (Obsolète)" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Désactive les filtres de profil dans la liste des magasins pour la recherche d'un article (Obsolète n'est pas utilisé pour la fiche F7 photo, utiliser le filtre de magasin \"Magasin autorisé dans la fiche F7 en caisse\")" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsListeDesMagasin", 5000, LoadPack.Translate( "Afficher le stock par magasin" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Cochez cette case pour afficher le stock dans tous les magasins" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsLigneCommande", 5001, LoadPack.Translate( "Afficher la ligne de commande" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Cochez cette case pour afficher une ligne pour les commandes" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsLigneVente", 5002, LoadPack.Translate( "Afficher la ligne de vente" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Cochez cette case pour afficher une ligne pour les ventes" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsLigneDateCommande", 5003, LoadPack.Translate( "Afficher la date prévisionnelle de réception" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Cochez cette case pour afficher la date prévisionnelle de réception" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsArticlePhotoVide", 5004, LoadPack.Translate( "Supprimer les lignes vides" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Supprimer les lignes vides (fiche F7 photo seulement)" ) ) );
			Params.AddParam( new Param( "ParamsRechercheArticle", "ParamsRechercheArticlePhoto", 5004, LoadPack.Translate( "Utiliser la version Photo de la fiche F7 (option temporaire)" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Utiliser la version Photo de la fiche F7" ) ) );
			// Each of these four dependencies names ParamsListeDesMagasin as the controlling
			// checkbox. ApplyParams still reads ListeDesMagasin, LigneCommande, LigneVente and
			// LigneDateCommande separately. So OptionVente can hold LigneCommande true while
			// ListeDesMagasin is false, and code using the line flags must also check
			// ListeDesMagasin.
			Params.AddDependency( new ParamDependency( "ParamsLigneCommande", "ParamsListeDesMagasin", true ) );
			Params.AddDependency( new ParamDependency( "ParamsLigneDateCommande", "ParamsListeDesMagasin", true ) );
			Params.AddDependency( new ParamDependency( "ParamsLigneVente", "ParamsListeDesMagasin", true ) );
			Params.AddDependency( new ParamDependency( "ParamsArticlePhotoVide", "ParamsListeDesMagasin", true ) );

			// Rounding group under Magasins. It has one sub-group for till discounts and one for
			// sales, promotions and article discounts, and each sub-group holds a single
			// ParamType.Arrondi parameter.
			Params.AddCategory( new ParamCategory( "Magasins", "ArrondiMagasins", 0, LoadPack.Translate( "Arrondi sur les ventes" ) ) );
			Params.AddCategory( new ParamCategory( "ArrondiMagasins", "GroupeArrondiRemise", 0, LoadPack.Translate( "Type d'arrondi à appliquer sur le calcul des remises caisse pendant les ventes" ) ) );
			// The default comes from ParamVente.DefDefautArrondi(), which is called separately for
			// each of the two rounding parameters. ApplyParams casts the stored value back to
			// TypeParametre.Arrondi, so the stored value has to stay of that type.
			Params.AddParam( new Param( "GroupeArrondiRemise", "ParamsArrondiRemise", LoadPack.Translate( "Gestion des arrondis" ), ParamType.Arrondi, ParamVente.DefDefautArrondi(), ParamLocation.Vente, LoadPack.Translate( "Gestion des arrondis pour le calcul des remises pendant les ventes" ) ) );
			Params.AddCategory( new ParamCategory( "ArrondiMagasins", "GroupeArrondiSolde", 0, LoadPack.Translate( "Type d'arrondi à appliquer sur le calcul des soldes, promotions et remises articles pendant les ventes" ) ) );
			Params.AddParam( new Param( "GroupeArrondiSolde", "ParamsArrondiSolde", LoadPack.Translate( "Gestion des arrondis" ), ParamType.Arrondi, ParamVente.DefDefautArrondi(), ParamLocation.Vente, LoadPack.Translate( "Gestion des arrondis pour le calcul des soldes pendant les ventes" ) ) );

			// Several groups registered above, such as ParamsCassierMag, ParamsRechercheArticle
			// and the four checkboxes just before them, already name OptionsVente as their parent
			// before this call adds it.
			Params.AddCategory( new ParamCategory( "Magasins", "OptionsVente", 0, LoadPack.Translate( "Options de ventes" ) ) );
			// The parameters from here down to the customer and voucher-issuer options use the
			// Param form with no integer before the label.
			Params.AddParam( new Param( "OptionsVente", "AutoRBsurRemise", LoadPack.Translate( "Génération automatique d'un bon de fidélité en cas de retour d'un article déjà remisé" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Génération automatique d'un bon de fidélité en cas de retour d'un article avec remise réglement (RB, RE, RF, RU ...)" ) ) );
			// Integer parameter with default 61. Its help text describes it as the number of days
			// a ticket stays shown as a shortcut in the sales window.
			Params.AddParam( new Param( "OptionsVente", "ParamNBJourTicketAfficher", LoadPack.Translate( "Nombre de jours d'affichage d'un ticket" ), ParamType.Integer, 61, ParamLocation.Vente, LoadPack.Translate( "Détermine le nombre de jours où un ticket reste affiché en raccourci dans la fenêtre de vente." ) ) );
			Params.AddParam( new Param( "OptionsVente", "ParamAcompteReservation", LoadPack.Translate( "Demander un acompte ou arrhes en création d'une réservation" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Demander un acompte ou arrhes en création d'une réservation" ) ) );
			Params.AddParam( new Param( "OptionsVente", "Parammagasinreservation", LoadPack.Translate( "N'afficher que les réservations du magasin du réplicateur" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "N'afficher que les réservations du magasin du réplicateur" ) ) );

			// ParamType.Taxe whose default is a fixed numeric string. ApplyParams copies the value
			// unchanged with GetString into OptionVente.TaxeVenteDefaut, and the help text says it
			// applies to articles that do not exist.
			Params.AddParam( new Param( "OptionsVente", "ParamsTaxeVenteDefaut", LoadPack.Translate( "Taxe par défaut" ), ParamType.Taxe, "16384", ParamLocation.Vente, LoadPack.Translate( "Détermine la taxe par défaut utilisée pour les articles inexistant" ) ) );

			Params.AddParam( new Param( "OptionsVente", "ParamForceLaSaisieDUnClient", LoadPack.Translate( "Forcer la saisie d'un client sur une vente" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Forcer la saisie d'un client sur une vente" ) ) );
			// Free text. Its help text says issuer codes are separated by semicolons, so the whole
			// list is stored as one string.
			Params.AddParam( new Param( "OptionsVente", "ParamsChequeCadeauxCodeEmetteur", LoadPack.Translate( "Liste des codes émetteurs de chèques-cadeaux, séparés par un point-virgule." ), ParamType.Texte, "", ParamLocation.MasqueVente, LoadPack.Translate( "Liste des codes émetteurs de chèques-cadeaux, séparés par un point-virgule." ) ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsMAJ", 0, LoadPack.Translate( "Gestion des mises à jour" ) ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsFondCaisse", 0, LoadPack.Translate( "Gestion du fonds de caisse" ) ) );
			// Automatic till-float calculation defaults to true and keeping the same float
			// defaults to false. ApplyParams copies them into GestionFondCaisse and
			// IdentFondCaisse.
			Params.AddParam( new Param( "OptionsFondCaisse", "ParamsGestionFondCaisse", LoadPack.Translate( "Calculer le fonds de caisse automatiquement" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Calcule automatiquement le fonds de caisse à la création d'une journée de vente en fonction de la journée de vente précédente" ) ) );
			Params.AddParam( new Param( "OptionsFondCaisse", "ParamsIdentFondCaisse", LoadPack.Translate( "Conserver le même fonds de caisse" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Propose de conserver le même fonds de caisse d'un jour à l'autre" ) ) );
			// ParamsIdentFondCaisse depends on ParamsGestionFondCaisse with false as the last
			// argument. Every other dependency in this method passes true.
			Params.AddDependency( new ParamDependency( "ParamsIdentFondCaisse", "ParamsGestionFondCaisse", false ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsTiroir", 0, LoadPack.Translate( "Ouverture du tiroir automatique" ) ) );
			// Drawer-opening options. Three are checkboxes defaulting to true.
			// ParamsOuvrirLeTiroirRG is text, and its help shows payment codes separated by
			// spaces, as in "ES CC CH".
			Params.AddParam( new Param( "OptionsTiroir", "ParamsOuvrirLeTiroir", 401, LoadPack.Translate( "Ouvrir le tiroir pour tous les types de règlements" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Ouvrir le tiroir pour tous les types de règlements (sinon le tiroir ne s'ouvrira seulement pour les règlements numéraires)" ) ) );
			Params.AddParam( new Param( "OptionsTiroir", "ParamsOuvrirLeTiroirFC", 401, LoadPack.Translate( "Ouvrir le tiroir à la création de la journée et à la remise en banque" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Ouvrir le tiroir à la création de la journée" ) ) );
			Params.AddParam( new Param( "OptionsTiroir", "ParamsOuvrirLeTiroirES", 402, LoadPack.Translate( "Ouvrir le tiroir pour tous les types de règlements espèces" ), ParamType.BoolCheck, true, ParamLocation.Vente, LoadPack.Translate( "Ouvrir le tiroir pour tous les types de règlements espèces" ) ) );
			Params.AddParam( new Param( "OptionsTiroir", "ParamsOuvrirLeTiroirRG", 402, LoadPack.Translate( "Ouvrir le tiroir pour les types de règlements listés" ), ParamType.Texte, "", ParamLocation.Vente, LoadPack.Translate( "Ouvrir le tiroir pour les types de règlements listés ici (exemple : ES CC CH)" ) ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsMaxRemise", 0, LoadPack.Translate( "Gestion du maximum de remise" ) ) );
			// Each maximum has a checkbox key starting with iParams and an integer percentage key
			// starting with Params, all with ParamLocation.Inherit. The dependencies below enable
			// each percentage from its checkbox.
			Params.AddParam( new Param( "OptionsMaxRemise", "iParamsP100Solde", 1, LoadPack.Translate( "Contrôler le pourcentage solde, promotion et remise article maximum" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Contrôler le pourcentage, promotion et remise article solde maximum" ) ) );
			Params.AddParam( new Param( "OptionsMaxRemise", "iParamsP100Remise", 3, LoadPack.Translate( "Contrôler le pourcentage de remise caisse maximum" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Contrôler le pourcentage de remise caisse maximum" ) ) );
			Params.AddParam( new Param( "OptionsMaxRemise", "ParamsP100Solde", 2, LoadPack.Translate( "Pourcentage de solde, promotion et remise article maximum" ), ParamType.Integer, 0, ParamLocation.Inherit, LoadPack.Translate( "Pourcentage de solde, promotion et remise article maximum" ) ) );
			Params.AddParam( new Param( "OptionsMaxRemise", "ParamsP100Remise", 4, LoadPack.Translate( "Pourcentage de remise caisse maximum" ), ParamType.Integer, 0, ParamLocation.Inherit, LoadPack.Translate( "Pourcentage de remise caisse maximum" ) ) );
			// ApplyParams copies the percentages into P100Solde and P100Remise and the checkboxes
			// into BP100Solde and BP100Remise as separate reads. A percentage, 0 by default, is
			// therefore stored even while its check is off.
			Params.AddDependency( new ParamDependency( "ParamsP100Solde", "iParamsP100Solde", true ) );
			Params.AddDependency( new ParamDependency( "ParamsP100Remise", "iParamsP100Remise", true ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsLocalisationVentes", 0, LoadPack.Translate( "Gestion localisée des ventes" ) ) );
			// ParamActiveLocalisation becomes OptionVente.Localisation. ParamForceLocalisation,
			// which depends on it, becomes ForceSaisieLocalisation and is also read whatever the
			// first checkbox holds.
			Params.AddParam( new Param( "OptionsLocalisationVentes", "ParamActiveLocalisation", 0, LoadPack.Translate( "Activer la localisation des ventes" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Activer la localisation des ventes" ) ) );
			Params.AddParam( new Param( "OptionsLocalisationVentes", "ParamForceLocalisation", 0, LoadPack.Translate( "Forcer la saisie du code postal" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Forcer la saisie du code postal" ) ) );
			Params.AddDependency( new ParamDependency( "ParamForceLocalisation", "ParamActiveLocalisation", true ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsFinJournee", 0, LoadPack.Translate( "Gestion de la fin de journée" ) ) );

			// End-of-day settings. OptionsRemiseBanque, OptionsZ and OptionsClientBrouillard are
			// sub-groups of OptionsFinJournee. ParamsSortieZ, ParamsOuvrirLeTiroirFin,
			// ParamsSortieBouillard and ParamsSortieFeuilleJournee sit directly in it.
			Params.AddCategory( new ParamCategory( "OptionsFinJournee", "OptionsRemiseBanque", 750, LoadPack.Translate( "Options remise en banque" ) ) );
			// Blind bank deposit defaults to false and is copied into OptionVente.EnAveugle.
			Params.AddParam( new Param( "OptionsRemiseBanque", "ParamsEnAveugle", 1000, LoadPack.Translate( "Remise en banque en aveugle" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Remise en banque en aveugle" ) ) );
			// Integer defaulting to 3, read with GetInt32 into ErreurAveugle. Its help text calls
			// it the number of blind-entry errors allowed before the deposit is validated anyway.
			Params.AddParam( new Param( "OptionsRemiseBanque", "ParamsErreurAveugle", 1500, LoadPack.Translate( "Nombre d'erreurs en saisie en aveugle" ), ParamType.Integer, 3, ParamLocation.MasqueVente, LoadPack.Translate( "Nombre d'erreurs en saisie en aveugle avant de valider quand même" ) ) );

			Params.AddParam( new Param( "OptionsFinJournee", "ParamsSortieZ", 2000, LoadPack.Translate( "Sortie du Z" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Sortie du Z" ) ) );
			Params.AddCategory( new ParamCategory( "OptionsFinJournee", "OptionsZ", 2250, LoadPack.Translate( "Options du Z" ) ) );
			// The bank, cash and voucher options of the Z go into SortieBanque, RemiseEs and Bons.
			// No dependency links them to ParamsSortieZ, and ApplyParams reads them whatever that
			// checkbox holds.
			Params.AddParam( new Param( "OptionsZ", "ParamsSortieBanque", 2500, LoadPack.Translate( "Remise en banque sur le Z" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Remise en banque de chèque et des cartes de crédit sur le Z" ) ) );
			Params.AddParam( new Param( "OptionsZ", "ParamsSortieRemiseEs", 2502, LoadPack.Translate( "Remise en banque espèces sur le Z" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Remise en banque des espèces sur le Z" ) ) );
			Params.AddParam( new Param( "OptionsFinJournee", "ParamsOuvrirLeTiroirFin", 2550, LoadPack.Translate( "Ouverture du tiroir" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Ouverture du tiroir automatique en fin de journée" ) ) );
			Params.AddParam( new Param( "OptionsZ", "ParamsSortieBons", 2700, LoadPack.Translate( "Avoir, acompte et arrhes émis sur le Z" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Avoir, acompte et arrhes émis sur le Z" ) ) );

			Params.AddParam( new Param( "OptionsFinJournee", "ParamsSortieBouillard", 3000, LoadPack.Translate( "Sortie du brouillard" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Sortie du brouillard" ) ) );
			Params.AddParam( new Param( "OptionsFinJournee", "ParamsSortieFeuilleJournee", 3100, LoadPack.Translate( "Sortie de la feuille de journée" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Sortie de la feuille de journées" ) ) );
			Params.AddCategory( new ParamCategory( "OptionsFinJournee", "OptionsClientBrouillard", 3250, LoadPack.Translate( "Options du brouillard" ) ) );
			// Five brouillard sub-options, all defaulting to true. ApplyParams copies them into
			// Detailcaisse, ClientBrouillard, ZA4, DetailVendeur and DocComptable.
			Params.AddParam( new Param( "OptionsClientBrouillard", "ParamsDetailcaisse", 3500, LoadPack.Translate( "Obtenir le détail des débits de la caisse" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Obtenir le détail des débits de la caisse" ) ) );
			Params.AddParam( new Param( "OptionsClientBrouillard", "ParamsClientBrouillard", 4000, LoadPack.Translate( "Faire apparaître les clients sur le détail des débits" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Faire apparaître les clients sur le détail des débits" ) ) );
			Params.AddParam( new Param( "OptionsClientBrouillard", "ParamsSortieZA4", 4500, LoadPack.Translate( "Obtenir le Z de caisse au format A4" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Obtenir le Z de Caisse au format A4" ) ) );
			Params.AddParam( new Param( "OptionsClientBrouillard", "ParamsDetailVendeur", 5000, LoadPack.Translate( "Obtenir un détail par vendeur" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Obtenir un détail par vendeur" ) ) );
			Params.AddParam( new Param( "OptionsClientBrouillard", "ParamsDocComptable", 5500, LoadPack.Translate( "Obtenir le document comptable" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Obtenir le document comptable" ) ) );
			// These five dependencies make every brouillard sub-option follow
			// ParamsSortieBouillard. The same key spelling is used in ApplyParams, so the two
			// places must stay identical.
			Params.AddDependency( new ParamDependency( "ParamsDetailcaisse", "ParamsSortieBouillard", true ) );
			Params.AddDependency( new ParamDependency( "ParamsClientBrouillard", "ParamsSortieBouillard", true ) );
			Params.AddDependency( new ParamDependency( "ParamsSortieZA4", "ParamsSortieBouillard", true ) );
			Params.AddDependency( new ParamDependency( "ParamsDetailVendeur", "ParamsSortieBouillard", true ) );
			Params.AddDependency( new ParamDependency( "ParamsDocComptable", "ParamsSortieBouillard", true ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsDevise", 0, LoadPack.Translate( "Gestion des devises et détaxe" ) ) );
			// Currency and tax-refund checkboxes, all defaulting to false. The key
			// ParamsdetaxeFlottant starts its second word in lower case, and ApplyParams reads it
			// with exactly that spelling.
			Params.AddParam( new Param( "OptionsDevise", "ParamsDeviseSup", LoadPack.Translate( "Arrondir la devise à l'entier supérieur" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Arrondi la devise à l'entier supérieur" ) ) );
			Params.AddParam( new Param( "OptionsDevise", "ParamsTauxFlottant", LoadPack.Translate( "Taux flottant sur les devises" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Taux flottant sur les devises" ) ) );
			Params.AddParam( new Param( "OptionsDevise", "ParamsdetaxeFlottant", LoadPack.Translate( "Autoriser la modification de la détaxe" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Autorisé la modification de la détaxe" ) ) );
			Params.AddParam( new Param( "OptionsDevise", "ParamsDetaxeSup", LoadPack.Translate( "Arrondir la détaxe à l'entier supérieur" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Arrondi la détaxe à l'entier supérieur" ) ) );

			// Enum parameter defaulting to RepCommon.TypeAffichageVte.AffLibelle. ApplyParams
			// casts the stored value back to RepCommon.TypeAffichageVte.
			Params.AddParam( new Param( "OptionsVente", "ParamsTypeAffichageVte", LoadPack.Translate( "Libellé d'affichage et d'impression dans les ventes" ), ParamType.Enum, RepCommon.TypeAffichageVte.AffLibelle, ParamLocation.Vente, LoadPack.Translate( "Détermine le libellé d'affichage et d'impression dans les ventes" ) ) );
			// Text parameter whose default holds two angle-bracketed tokens, <modele> and
			// <niveau2>, for the composite display label.
			Params.AddParam( new Param( "OptionsVente", "ParamsTypeAffichageVteComposite", LoadPack.Translate( "Libellé d'affichage composite et d'impression dans les ventes" ), ParamType.Texte, "<modele> <niveau2>", ParamLocation.Vente, LoadPack.Translate( "Détermine le libellé d'affichage composite et d'impression dans les ventes" ) ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsNoteALaLigne", 0, LoadPack.Translate( "Notes à la ligne de vente" ) ) );
			// Line notes: a checkbox for article discounts, a free-entry checkbox defaulting to
			// true, and ParamsNoteNote, which its help text describes as a semicolon-separated
			// list.
			Params.AddParam( new Param( "OptionsNoteALaLigne", "ParamsNoteRemiseA", 6000, LoadPack.Translate( "Saisir la note sur les remises articles" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Saisir la note des lignes sur les remises articles" ) ) );
			Params.AddParam( new Param( "OptionsNoteALaLigne", "ParamsNoteLibre", 6010, LoadPack.Translate( "Saisie libre de la note" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "la note peut être saisie librement" ) ) );
			Params.AddParam( new Param( "OptionsNoteALaLigne", "ParamsNoteNote", 6020, LoadPack.Translate( "Liste des notes" ), ParamType.Texte, "", ParamLocation.MasqueVente, LoadPack.Translate( "Liste des notes (séparées par un point-virgule)" ) ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsTicketMail", 0, LoadPack.Translate( "Gestion des envois des tickets par e-mail" ) ) );
			// Ticket e-mail group. Its reprint-reason options repeat the line-note pattern above:
			// a free-entry checkbox defaulting to true, then a text list separated by semicolons.
			Params.AddParam( new Param( "OptionsTicketMail", "OptionsTicketMailActif", 6100, LoadPack.Translate( "Forcer l'édition des tickets par e-mail" ), ParamType.BoolCheck, false, ParamLocation.MasqueVente, LoadPack.Translate( "Cette option sera forcement active au 1er août 2023 afin de respecter la législation\nVeuillez renseigner tous les \"Message dans l'email du ticket de ..\" carte pré-payée, facture, bons ... (dans Options d'impressions sur les imprimantes ticket)" ) ) );
			Params.AddParam( new Param( "OptionsTicketMail", "OptionsTicketMailNoteLibreR2", 6110, LoadPack.Translate( "Saisie libre du motif de réimpression" ), ParamType.BoolCheck, true, ParamLocation.MasqueVente, LoadPack.Translate( "Le motif de réimpression peut être saisi librement" ) ) );
			Params.AddParam( new Param( "OptionsTicketMail", "OptionsTicketMailNoteNoteR2", 6120, LoadPack.Translate( "Liste des motifs de réimpression" ), ParamType.Texte, "", ParamLocation.MasqueVente, LoadPack.Translate( "Liste des motifs (séparés par un point-virgule)" ) ) );

			// Touch screen group under Magasins. Its single checkbox uses ParamLocation.Inherit
			// and becomes OptionVente.OpenClavier.
			Params.AddCategory( new ParamCategory( "Magasins", "ParamsOptionTactile", 0, LoadPack.Translate( "Écrans tactiles" ) ) );
			Params.AddParam( new Param( "ParamsOptionTactile", "ParamsOpenClavier", LoadPack.Translate( "Ouvrir le clavier tactile" ), ParamType.BoolCheck, false, ParamLocation.Inherit, LoadPack.Translate( "Ouvrir le clavier tactile standard à l'ouverture du programme de vente" ) ) );

			// Touch keyboards are placed under ParamHardware with ParamLocation.HarWork. Each
			// screen position has a checkbox and a ParamType.ClavTact picker defaulting to "0".
			Params.AddCategory( new ParamCategory( "ParamHardware", "ParamsClavierTactile", 0, LoadPack.Translate( "Claviers tactiles" ) ) );
			Params.AddParam( new Param( "ParamsClavierTactile", "ParamsCTActiveBas", 5000, LoadPack.Translate( "Afficher le clavier tactile en bas" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Cochez cette case pour utiliser un clavier tactile" ) ) );
			Params.AddParam( new Param( "ParamsClavierTactile", "ClavierBas", 5001, LoadPack.Translate( "Clavier tactile en bas" ), ParamType.ClavTact, "0", ParamLocation.HarWork, LoadPack.Translate( "Définit le clavier tactile affiché en bas de l'écran de vente" ) ) );
			// The lower keyboard picker follows its checkbox. ApplyParams still copies both
			// keyboard identifiers as strings into No_TactileBas and No_TactileDroite whether or
			// not their checkbox is set.
			Params.AddDependency( new ParamDependency( "ClavierBas", "ParamsCTActiveBas", true ) );
			Params.AddParam( new Param( "ParamsClavierTactile", "ParamsCTActiveDroit", 5002, LoadPack.Translate( "Afficher le clavier tactile à droite" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Cochez cette case pour utiliser un clavier tactile" ) ) );
			Params.AddParam( new Param( "ParamsClavierTactile", "ClavierDroit", 5003, LoadPack.Translate( "Clavier tactile à droite" ), ParamType.ClavTact, "0", ParamLocation.HarWork, LoadPack.Translate( "Définit le clavier tactile affiché à de droite de l'écran de vente" ) ) );
			Params.AddDependency( new ParamDependency( "ClavierDroit", "ParamsCTActiveDroit", true ) );

			Params.AddCategory( new ParamCategory( "OptionsVente", "OptionsPromo", 0, LoadPack.Translate( "Gestion des promotions par ensemble" ) ) );
			// Checkbox defaulting to false that ApplyParams copies into OptionVente.Promotion.
			Params.AddParam( new Param( "OptionsPromo", "OptionsPromoEnsemble", LoadPack.Translate( "Calculer des promotions articles au lieu de remise caisse" ), ParamType.BoolCheck, false, ParamLocation.Vente, LoadPack.Translate( "Calculer des promotions articles au lieu de remise caisse" ) ) );

			// The printers of the station (ImpressionDirect.ParamIDirect) and its card payment
			// terminal (ProtConcert.OptionTPE): a port is a file or device path, or tcp://host:port.
			Params.AddCategory( new ParamCategory( "ParamHardware", "ParamsImprimantes", 0, LoadPack.Translate( "Imprimantes" ) ) );
			// None of the ParamsImprimantes keys is read one by one in ApplyParams. The whole
			// value set is passed to ImpressionDirect.ParamIDirect.OptionIDirect.Appliquer
			// instead, so renaming one of these keys also affects that call.
			Params.AddParam( new Param( "ParamsImprimantes", "PortTicket", 7000, LoadPack.Translate( "Port de l'imprimante ticket" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port de l'imprimante ticket (Epson)" ) ) );
			// The help text for the band, cheque and customer-display ports says an empty value
			// means no device. Each port defaults to an empty string.
			Params.AddParam( new Param( "ParamsImprimantes", "PortBand", 7001, LoadPack.Translate( "Port de la bande de contrôle" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port de l'imprimante de la bande de contrôle (vide : aucune)" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "PortCheque", 7002, LoadPack.Translate( "Port de l'imprimante chèque" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port de l'imprimante chèque (vide : aucune)" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "PortAfficheur", 7003, LoadPack.Translate( "Port de l'afficheur client" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port de l'afficheur client (vide : aucun)" ) ) );
			// Enum defaulting to piu_Ventes.TypeRegroupementTicket.Aucun, controlling how ticket
			// lines are grouped.
			Params.AddParam( new Param( "ParamsImprimantes", "TypeRegroupement", 7010, LoadPack.Translate( "Regroupement des lignes du ticket" ), ParamType.Enum, piu_Ventes.TypeRegroupementTicket.Aucun, ParamLocation.HarWork, LoadPack.Translate( "Regroupement des lignes du ticket" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EditeRemiseTotal", 7011, LoadPack.Translate( "Imprimer le pourcentage de remise globale" ), ParamType.BoolCheck, true, ParamLocation.HarWork, LoadPack.Translate( "Imprimer le pourcentage de remise globale" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EditeTTelFaxMag", 7012, LoadPack.Translate( "Imprimer le téléphone et le fax du magasin" ), ParamType.BoolCheck, true, ParamLocation.HarWork, LoadPack.Translate( "Imprimer le téléphone et le fax du magasin" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EditeTMailMag", 7013, LoadPack.Translate( "Imprimer l'e-mail du magasin" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Imprimer l'e-mail du magasin" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EditeLogo", 7014, LoadPack.Translate( "Imprimer le logo" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Imprimer le logo en tête du ticket" ) ) );
			// Per its help text, {0} in the logo file name stands for the store number. This
			// parameter depends on EditeLogo, registered just above.
			Params.AddParam( new Param( "ParamsImprimantes", "FichierLogo", 7015, LoadPack.Translate( "Fichier du logo" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Image du logo ({0} : numéro du magasin)" ) ) );
			Params.AddDependency( new ParamDependency( "FichierLogo", "EditeLogo", true ) );
			Params.AddParam( new Param( "ParamsImprimantes", "MessageDeFinDeTicket", 7016, LoadPack.Translate( "Message de fin de ticket" ), ParamType.Texte, "", ParamLocation.HarWork, LoadPack.Translate( "Message imprimé au pied de chaque ticket" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EditeTicketCP_Carte", 7017, LoadPack.Translate( "Imprimer un ticket par carte pré-payée vendue" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Imprimer un ticket par carte pré-payée vendue" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "PortEltronCarte", 7020, LoadPack.Translate( "Port de l'imprimante de cartes (Eltron)" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port de l'imprimante de cartes de fidélité" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EltronCarte", 7021, LoadPack.Translate( "Cartes imprimées sur l'imprimante Eltron" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Cartes imprimées sur l'imprimante Eltron" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EltronAutoCli", 7022, LoadPack.Translate( "Imprimer la carte à la création d'un membre" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Imprimer la carte de fidélité dès la création d'un membre" ) ) );
			// Label-printer settings: a port, a checkbox limiting labels to EAN codes, and a
			// string prefix. Per the help text, only EAN codes beginning with that prefix are
			// taken.
			Params.AddParam( new Param( "ParamsImprimantes", "PortEltron", 7030, LoadPack.Translate( "Port de l'imprimante d'étiquettes (Eltron/Zebra)" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port de l'imprimante d'étiquettes de prix" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EltronBonActif", 7031, LoadPack.Translate( "Étiquettes sur les codes EAN seulement" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Les étiquettes ne prennent que les codes EAN" ) ) );
			Params.AddParam( new Param( "ParamsImprimantes", "EltronBonGencod", 7032, LoadPack.Translate( "Début des codes EAN des étiquettes" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Les étiquettes ne prennent que les codes EAN qui commencent ainsi" ) ) );
			// The EAN prefix follows its EAN-only checkbox.
			Params.AddDependency( new ParamDependency( "EltronBonGencod", "EltronBonActif", true ) );
			Params.AddCategory( new ParamCategory( "ParamHardware", "ParamsTPE", 0, LoadPack.Translate( "Terminal de paiement" ) ) );
			Params.AddParam( new Param( "ParamsTPE", "TpeActif", 7100, LoadPack.Translate( "Terminal de paiement connecté" ), ParamType.BoolCheck, false, ParamLocation.HarWork, LoadPack.Translate( "Les paiements par carte sont envoyés au terminal (protocole Concert)" ) ) );
			Params.AddParam( new Param( "ParamsTPE", "TpePort", 7101, LoadPack.Translate( "Port du terminal de paiement" ), ParamType.String, "", ParamLocation.HarWork, LoadPack.Translate( "Port série (COM1, /dev/ttyS0) ou tcp://hôte:port" ) ) );
			Params.AddDependency( new ParamDependency( "TpePort", "TpeActif", true ) );
		}

		/// <summary>
		/// Runs after the base has applied its own values. It reads each setting by key with a
		/// typed getter, either GetBool, GetString or GetInt32, or with GetValue plus a cast. It
		/// writes the results into ParamVente.OptionVente, the printing options and
		/// ProtConcert.OptionTPE.OptionTpe.
		/// </summary>
		public override void ApplyParams(IParamsValues ParamsValues)
		{
			base.ApplyParams( ParamsValues );
			//Gestion des caissier
			ParamVente.OptionVente.AutoCaissier = ParamsValues.GetBool( "ParamsCassierMagasin" );
			// AutoCaissier is first set from the store checkbox and, when that is false,
			// overwritten by the profile checkbox. For example, with the store off and the profile
			// on, AutoCaissier ends true and No_Caissier comes from CassierDefautProfile. With
			// both off, No_Caissier is never assigned and keeps whatever value it held before.
			if( ParamVente.OptionVente.AutoCaissier )
			{
				ParamVente.OptionVente.No_Caissier = ParamsValues.GetString( "CassierDefautMagasin" );
			}
			else
			{
				ParamVente.OptionVente.AutoCaissier = ParamsValues.GetBool( "ParamsCassierProfil" );
				if( ParamVente.OptionVente.AutoCaissier )
				{
					ParamVente.OptionVente.No_Caissier = ParamsValues.GetString( "CassierDefautProfile" );
				}
			}
			// Recherche d'un article
			ParamVente.OptionVente.ListeDesMagasin = ParamsValues.GetBool( "ParamsListeDesMagasin" );
			// The search flags are read independently of one another. The dependencies registered
			// in SetParamsList do not gate these reads.
			ParamVente.OptionVente.LigneCommande = ParamsValues.GetBool( "ParamsLigneCommande" );
			ParamVente.OptionVente.LigneVente = ParamsValues.GetBool( "ParamsLigneVente" );
			ParamVente.OptionVente.LigneDateCommande = ParamsValues.GetBool( "ParamsLigneDateCommande" );

			// Arrondi sur les ventes
			ParamVente.OptionVente.ArrondiRemise = (TemplateObjet.ParamsControl.TypeParametre.Arrondi)ParamsValues.GetValue( "ParamsArrondiRemise" );
			ParamVente.OptionVente.ArrondiSolde = (TemplateObjet.ParamsControl.TypeParametre.Arrondi)ParamsValues.GetValue( "ParamsArrondiSolde" );


			// Options des ventes
			ParamVente.OptionVente.TaxeVenteDefaut = ParamsValues.GetString( "ParamsTaxeVenteDefaut" );
			ParamVente.OptionVente.OpenClavier = ParamsValues.GetBool( "ParamsOpenClavier" );
			// The percentages are read with GetInt32. They are stored whatever their iParams
			// checkboxes hold, and BP100Solde and BP100Remise below carry those checkboxes.
			ParamVente.OptionVente.P100Solde = ParamsValues.GetInt32( "ParamsP100Solde" );
			ParamVente.OptionVente.P100Remise = ParamsValues.GetInt32( "ParamsP100Remise" );
			ParamVente.OptionVente.BP100Solde = ParamsValues.GetBool( "iParamsP100Solde" );
			ParamVente.OptionVente.BP100Remise = ParamsValues.GetBool( "iParamsP100Remise" );
			ParamVente.OptionVente.AutoVendeur = ParamsValues.GetBool( "iParamsAutoVendeur" );
			ParamVente.OptionVente.Promotion = ParamsValues.GetBool( "OptionsPromoEnsemble" );
			ParamVente.OptionVente.AutoFT = ParamsValues.GetBool( "ParamsAutoFT" );
			ParamVente.OptionVente.Localisation = ParamsValues.GetBool( "ParamActiveLocalisation" );
			ParamVente.OptionVente.ForceSaisieLocalisation = ParamsValues.GetBool( "ParamForceLocalisation" );
			ParamVente.OptionVente.ForceLaSaisieDUnClient = ParamsValues.GetBool( "ParamForceLaSaisieDUnClient" );
			ParamVente.OptionVente.RefuserLesArticleInexistant = ParamsValues.GetBool( "RefuserLesArticleInexistant" );
			ParamVente.OptionVente.ValiderLeCodeDebit = ParamsValues.GetBool( "ParamsValiderLeCodeDebit" );
			ParamVente.OptionVente.ReservationAcompte = ParamsValues.GetBool( "ParamAcompteReservation" );

			// Définition des claviers tactiles
			ParamVente.OptionVente.TactileBas = ParamsValues.GetBool( "ParamsCTActiveBas" );
			ParamVente.OptionVente.No_TactileBas = ParamsValues.GetString( "ClavierBas" );
			ParamVente.OptionVente.TactileDroite = ParamsValues.GetBool( "ParamsCTActiveDroit" );
			ParamVente.OptionVente.No_TactileDroite = ParamsValues.GetString( "ClavierDroit" );

			// Fonds de caisse
			ParamVente.OptionVente.GestionFondCaisse = ParamsValues.GetBool( "ParamsGestionFondCaisse" );
			ParamVente.OptionVente.IdentFondCaisse = ParamsValues.GetBool( "ParamsIdentFondCaisse" );
			ParamVente.OptionVente.EnAveugle = ParamsValues.GetBool( "ParamsEnAveugle" );
			ParamVente.OptionVente.ErreurAveugle = ParamsValues.GetInt32( "ParamsErreurAveugle" );

			// Tickets Z
			ParamVente.OptionVente.SortieZ = ParamsValues.GetBool( "ParamsSortieZ" );
			ParamVente.OptionVente.SortieBanque = ParamsValues.GetBool( "ParamsSortieBanque" );
			ParamVente.OptionVente.Bons = ParamsValues.GetBool( "ParamsSortieBons" );
			ParamVente.OptionVente.RemiseEs = ParamsValues.GetBool( "ParamsSortieRemiseEs" );

			// Options du brouillard
			ParamVente.OptionVente.SortieBouillard = ParamsValues.GetBool( "ParamsSortieBouillard" );
			ParamVente.OptionVente.SortieFeuilleJournee = ParamsValues.GetBool( "ParamsSortieFeuilleJournee" );
			ParamVente.OptionVente.Detailcaisse = ParamsValues.GetBool( "ParamsDetailcaisse" );
			ParamVente.OptionVente.ClientBrouillard = ParamsValues.GetBool( "ParamsClientBrouillard" );
			ParamVente.OptionVente.ZA4 = ParamsValues.GetBool( "ParamsSortieZA4" );
			ParamVente.OptionVente.DetailVendeur = ParamsValues.GetBool( "ParamsDetailVendeur" );
			ParamVente.OptionVente.DocComptable = ParamsValues.GetBool( "ParamsDocComptable" );

			// Devise et détaxe
			ParamVente.OptionVente.DeviseSup = ParamsValues.GetBool( "ParamsDeviseSup" );
			ParamVente.OptionVente.TauxFlottant = ParamsValues.GetBool( "ParamsTauxFlottant" );
			ParamVente.OptionVente.DetaxeFlottant = ParamsValues.GetBool( "ParamsdetaxeFlottant" );
			ParamVente.OptionVente.DetaxeSup = ParamsValues.GetBool( "ParamsDetaxeSup" );

			// Type des bons
			ParamVente.OptionVente.ChequeCadeaux.TextDebutTicket = ParamsValues.GetString( "ParamsChequecadeauTextdebut" );
			ParamVente.OptionVente.ChequeCadeaux.TextFinTicket = ParamsValues.GetString( "ParamsChequecadeauTextFin" );
			ParamVente.OptionVente.ChequeCadeaux.NombreJours = ParamsValues.GetInt32( "ParamsChequecadeauJour" );
			// Support is cast from GetValue to OptionsBon.TSupport, as is the Support of each
			// other voucher kind.
			ParamVente.OptionVente.ChequeCadeaux.Support = (TemplateObjet.ParamsControl.TypeParametre.OptionsBon.TSupport)ParamsValues.GetValue( "ParamsChequecadeauSupport" );
			ParamVente.OptionVente.ChequeCadeaux.Titre = ParamsValues.GetString( "ParamsChequecadeauTitre" );

			ParamVente.OptionVente.Avoirs.TextDebutTicket = ParamsValues.GetString("ParamsAvoirsTextdebut");
			ParamVente.OptionVente.Avoirs.TextFinTicket = ParamsValues.GetString("ParamsAvoirsTextFin");
			ParamVente.OptionVente.Avoirs.NombreJours = ParamsValues.GetInt32("ParamsAvoirsJour");
			ParamVente.OptionVente.Avoirs.Support = (TemplateObjet.ParamsControl.TypeParametre.OptionsBon.TSupport)ParamsValues.GetValue("ParamsAvoirsSupport");
			ParamVente.OptionVente.Avoirs.Titre = ParamsValues.GetString("ParamsAvoirsTitre");

			ParamVente.OptionVente.Arrhes.TextDebutTicket = ParamsValues.GetString( "ParamsArrhesTextdebut" );
			ParamVente.OptionVente.Arrhes.TextFinTicket = ParamsValues.GetString( "ParamsArrhesTextFin" );
			ParamVente.OptionVente.Arrhes.NombreJours = ParamsValues.GetInt32( "ParamsArrhesJour" );
			ParamVente.OptionVente.Arrhes.Support = (TemplateObjet.ParamsControl.TypeParametre.OptionsBon.TSupport)ParamsValues.GetValue( "ParamsArrhesSupport" );
			ParamVente.OptionVente.Arrhes.Titre = ParamsValues.GetString( "ParamsArrhesTitre" );

			ParamVente.OptionVente.Acomptes.TextDebutTicket = ParamsValues.GetString( "ParamsAcomptesTextdebut" );
			ParamVente.OptionVente.Acomptes.TextFinTicket = ParamsValues.GetString( "ParamsAcomptesTextFin" );
			ParamVente.OptionVente.Acomptes.NombreJours = ParamsValues.GetInt32( "ParamsAcomptesJour" );
			ParamVente.OptionVente.Acomptes.Support = (TemplateObjet.ParamsControl.TypeParametre.OptionsBon.TSupport)ParamsValues.GetValue( "ParamsAcomptesSupport" );
			ParamVente.OptionVente.Acomptes.Titre = ParamsValues.GetString( "ParamsAcomptesTitre" );

			ParamVente.OptionVente.BonsCadeaux.TextDebutTicket = ParamsValues.GetString( "ParamsBonscadeauxTextdebut" );
			ParamVente.OptionVente.BonsCadeaux.TextFinTicket = ParamsValues.GetString( "ParamsBonscadeauxTextFin" );
			ParamVente.OptionVente.BonsCadeaux.NombreJours = ParamsValues.GetInt32( "ParamsBonscadeauxJour" );
			ParamVente.OptionVente.BonsCadeaux.Support = (TemplateObjet.ParamsControl.TypeParametre.OptionsBon.TSupport)ParamsValues.GetValue( "ParamsBonscadeauxSupport" );
			ParamVente.OptionVente.BonsCadeaux.Titre = ParamsValues.GetString( "ParamsBonscadeauxTitre" );
			// The display type is cast back to the same enum it was registered with as
			// ParamType.Enum.
			ParamVente.OptionVente.TypeAffichageVte = (RepCommon.TypeAffichageVte)ParamsValues.GetValue( "ParamsTypeAffichageVte" );
			// Rather than reading the ParamsImprimantes keys here, the whole value set is handed
			// to the printing options.
			ImpressionDirect.ParamIDirect.OptionIDirect.Appliquer( ParamsValues );
			ProtConcert.OptionTPE.OptionTpe.Actif = ParamsValues.GetBool( "TpeActif" );
			// The ?? "" turns a null port into an empty string. The other GetString reads in this
			// method assign whatever GetString returns.
			ProtConcert.OptionTPE.OptionTpe.TpePort.Port = ParamsValues.GetString( "TpePort" ) ?? "";
		}

		/// <summary>
		/// Returns a fixed literal name.
		/// </summary>
		protected override string GetName()
		{
			return "ralrifen-ChangePrices";
		}

		/// <summary>
		/// Returns a new empty array on each call rather than null, so a caller enumerating the
		/// entries gets none to process.
		/// </summary>
		protected override PluginEntry[] GetEntries()
		{
			return new PluginEntry[ 0 ];
		}
	}
}
