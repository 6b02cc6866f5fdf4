using System;
using System.ComponentModel;

namespace mellaNia.Common
{
    ///<summary>
    ///Enumeration de tous les parametres
    /// 
    ///Ajouter directement les entrées à la suite sans interrompre la dernière entrée
    /// 
    /// ex:     MvtRp           = 74, -> ok
    ///         
    ///         MvtRp                = 74,
    ///                                -> interdit
    ///         TagEnteteInv = 56,
    ///         PrixSup = 75,
    /// 
    ///N'oubliez pas de mettre les marques
    /// 
    /// [TagTImp(TImp.*)] Les paramètres pampas (affichage de la liste à droite)
    /// 
    /// [TagTParam(TypeParam.* Le type de parametres (String, Decimal, Boolean, etc...)
    /// 
    /// Description la chaine qui s'affiche à gauche des paramètres
    ///</summary>
    public enum OptionImportion
    {
        /// <summary>
        /// Aucun is the value that default(OptionImportion) and an uninitialised field take. It
        /// carries no Description, TagTImp or TagTParam, unlike every other member. Every member
        /// below has an explicit number, so an integer cast to this enum maps to a member only by
        /// that number. Renumbering or reusing a value makes any stored or cast integer point at a
        /// different setting. Following the rule in the summary above, new entries go after the
        /// last one with the next free number, and no gap is left between entries.
        /// </summary>
        Aucun = 0,

        /// <summary>
        /// Type d'arrondi
        /// </summary>
        [Description("Type d'arrondi")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Arrondi)]
        TypeArrondi = 1,

        /// <summary>
        /// Mot Clé des fichiers - separateur pour les fichier de type csv
        /// </summary>
        [Description("Séparateur de fichier")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Separateur)]
        Separateur = 2,

        /// <summary>
        /// Type de prix de ventes en centièmes
        /// </summary>
        [Description("Type de prix de ventes en centièmes")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.ChequeCad | TImp.Solde | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        TypeDePrix = 3,

        /// <summary>
        /// Type d'entête de ligne pour tous les fichiers
        /// </summary>
        [Description("Type d'entête de ligne")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.String)]
        EnteteDeLigne = 4,

        /// <summary>
        /// Nombre de possibilitée de saut de ligne
        /// </summary>
        [Description("Nombre de lignes à ignorer")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Entier)]
        SautLigne = 5,

        /// <summary>
        /// Fichier de mappage des sous-familles
        /// </summary>
        [Description("Mappage sous-familles")]
        [TagTImp(TImp.Modele | TImp.Vente)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Sous_Famille)]
        RefSous_Famille = 6,

        /// <summary>
        /// Fichier de mappage des catégorie 1
        /// </summary>
        [Description("Mappage <Cat1>")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Categorie1)]
        RefCategorie1 = 7,

        /// <summary>
        /// Fichier de mappage des catégorie 2
        /// </summary>
        [Description("Mappage <Cat2>")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Categorie2)]
        RefCategorie2 = 8,

        /// <summary>
        /// Fichier de mappage des catégorie 3
        /// </summary>
        [Description("Mappage <Cat3>")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Categorie3)]
        RefCategotie3 = 9,

        /// <summary>
        /// Fichier de mappage des catégorie 4
        /// </summary>
        [Description("Mappage <Cat4>")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Categorie4)]
        RefCategorie4 = 10,

        /// <summary>
        /// Fichier de mappage des saisons
        /// </summary>
        [Description("Mappage saisons")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Saison)]
        RefSaison = 11,

        /// <summary>
        /// Fichier de mappage des Marques
        /// </summary>
        [Description("Mappage marques")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Marque)]
        RefMarque = 12,

        /// <summary>
        /// Fichier de mappage des collections
        /// </summary>
        [Description("Mappage collections")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Collection)]
        RefCollection = 13,

        /// <summary>
        /// Fichier de mappage des magasins
        /// </summary>
        [Description("Mappage magasins")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.Ref_Magasin)]
        RefMagasin = 14,

        /// <summary>
        /// Codage du fichier
        /// </summary>
        [Description("Codage du fichier")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Encoding)]
        Encoding = 15,

        /// <summary>
        /// Codage de la sous-famille identique
        /// </summary>
        [Description("Codage de la sous-famille identique")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        RFSPolaris = 16,

        /// <summary>
        ///  Cle sur les codes-barres
        /// </summary>
        [Description("Calculer la clé des codes barres")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CalCle = 17,

        /// <summary>
        /// Gestion des flags, pointeurs et valeurs fixes sur les entêtes de vente
        /// </summary>
        [Description("Obselect")]
        [TagTImp(TImp.Aucun)]
        [TagTParam(TypeParam.Boolean)]
        EntVte = 18,

        /// <summary>
        /// Gestion des flags, pointeurs et valeurs fixes sur les détails de vente
        /// </summary>
        [Description("Obselect")]
        [TagTImp(TImp.Aucun)]
        [TagTParam(TypeParam.Boolean)]
        DetVte = 19,

        /// <summary>
        /// Gestion des flags, pointeurs et valeurs fixes sur les réglements de vente
        /// </summary>
        [Description("Obselect")]
        [TagTImp(TImp.Aucun)]
        [TagTParam(TypeParam.Boolean)]
        RegVte = 20,

        /// <summary>
        /// tag des entête de journé de vente (magasin, date, heure, chiffre d'affaire, etc...)
        /// </summary>
        [Description("Type d'entête de journées de ventes")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.String)]
        TypeEntVte = 21,

        /// <summary>
        /// tag des détails de journé de vente (article, quantité, montant, etc...)
        /// </summary>
        [Description("Type d'entête de détails de ventes")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.String)]
        TypeDetVte = 22,

        /// <summary>
        /// tag des réglements de journé de vente (montants en espèce, cheque, banque, bons, etc...)
        /// </summary>
        [Description("Type d'entête de règlements de ventes")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.String)]
        TypeRegVte = 23,

        /// <summary>
        /// Type d'entête de date
        /// </summary>
        [Description("Type de date")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Date)]
        TypeDate = 24,

        /// <summary>
        /// tag des débits de journé de vente
        /// </summary>
        [Description("Type d'entête de débits de ventes")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.String)]
        TypeDebVte = 25,

        /// <summary>
        /// Numéro de débit au format polaris
        /// </summary>
        [Description("Numero de débit au format polaris")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.Boolean)]
        DebFormat = 26,

        /// <summary>
        /// Nom de la norme EDI (INTER-MARCHE | EDIFACT | XML)
        /// </summary>
        [Description("Norme EDI")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Cat1 | TImp.Cat2 | TImp.Cat3 | TImp.Cat4 | TImp.RFS | TImp.Marque | TImp.Magasin | TImp.Collection | TImp.Saison | TImp.Transfert | TImp.Niv1 | TImp.Niv2 | TImp.Niv3 | TImp.Niv4 | TImp.Taille | TImp.Solde | TImp.Disponibilite | TImp.Colis | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.NormeEDI)]
        NormeEDI = 27,

        /// <summary>
        /// ID EDI Fournisseur
        /// </summary>
        [Description("Emetteur de l'interchange (ID Fourniseur EDI)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Cat1 | TImp.Cat2 | TImp.Cat3 | TImp.Cat4 | TImp.RFS | TImp.Marque | TImp.Magasin | TImp.Collection | TImp.Saison | TImp.Transfert | TImp.Niv1 | TImp.Niv2 | TImp.Niv3 | TImp.Niv4 | TImp.Taille | TImp.Solde | TImp.Disponibilite | TImp.Colis | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        ID_Fourniseur = 28,

        /// <summary>
        /// ID EDI Client
        /// </summary>
        [Description("Destinataire de l'interchange (ID Client EDI)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Cat1 | TImp.Cat2 | TImp.Cat3 | TImp.Cat4 | TImp.RFS | TImp.Marque | TImp.Magasin | TImp.Collection | TImp.Saison | TImp.Transfert | TImp.Niv1 | TImp.Niv2 | TImp.Niv3 | TImp.Niv4 | TImp.Taille | TImp.Solde | TImp.Disponibilite | TImp.Colis | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        ID_Client = 29,

        /// <summary>
        /// Forcer le modèle sur la norme du référencier
        /// </summary>
        [Description("Forcer le modèle sur la norme du référencier")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        ForceModele = 30,

        /// <summary>
        /// Remplir toutes les infos par saisie manuel
        /// </summary>
        [Description("Forcer la saisie manuelle des informations")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        SaisieManuel = 31,

        /// <summary>
        /// Support des codes bizarres
        /// </summary>
        [Description("Codes bizarres")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodeBizarre = 32,

        /// <summary>
        /// Ecart sur les double prix
        /// </summary>
        [Description("Double lignes de prix")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        DoubleLigne = 33,

        /// <summary>
        /// Construction des codes barres
        /// </summary>
        [Description("Construction codes barres")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        ConstArt = 34,

        /// <summary>
        /// Format de construction des codes barres
        /// </summary>
        [Description("Format de construction codes barres")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        FormatArt = 35,

        /// <summary>
        /// Génération des codes barres polaris
        /// </summary>
        [Description("Codes polaris")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodePolaris = 36,

        /// <summary>
        /// Code modèle
        /// </summary>
        [Description("Recherche par codes modèles")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        RechercheModele = 37,

        /// <summary>
        /// Importation des codes-barres en doublon
        /// </summary>
        [Description("Support des codes barres en doublons")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CodeDoublon = 38,

        /// <summary>
        /// Passer outre de la clé de <Cat1>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Cat1>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleCat1 = 39,

        /// <summary>
        /// Passer outre de la clé de <Cat2>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Cat2>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleCat2 = 40,

        /// <summary>
        /// Passer outre de la clé de <Cat3>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Cat3>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleCat3 = 41,

        /// <summary>
        /// Passer outre de la clé de <Cat4>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Cat4>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleCat4 = 42,

        /// <summary>
        /// Passer outre de la clé de <Niv1>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Niv1>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleNiv1 = 43,

        /// <summary>
        /// Passer outre de la clé de <Niv2>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Niv2>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleNiv2 = 44,

        /// <summary>
        /// Passer outre de la clé de <Niv3>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Niv3>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleNiv3 = 45,

        /// <summary>
        /// Passer outre de la clé de <Niv4>
        /// </summary>
        [Description("Ne pas contrôler la clé (<Niv4>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleNiv4 = 46,


        /// <summary>
        /// Passer outre la clé des sous familles
        /// </summary>
        [Description("Ne pas contrôler la clé sous-famille")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleRFS = 47,

        /// <summary>
        /// Calculer le code RFS de polaris
        /// </summary>
        [Description("Calculer le code RFS de polaris  (mode RFS)")]
        [TagTImp(TImp.RFS)]
        [TagTParam(TypeParam.Boolean)]
        CalculRFS = 48,

        /// <summary>
        /// ConvertFamille is a Boolean tagged for the RFS import kind only, like CalculRFS just
        /// above. Its label marks it as a mode RFS setting. It is the only setting here that names
        /// a famille conversion.
        /// </summary>
        [Description("Conversion alpha-numérique de la famille  (mode RFS)")]
        [TagTImp(TImp.RFS)]
        [TagTParam(TypeParam.Boolean)]
        ConvertFamille = 49,

        /// <summary>
        /// Chemin des photos
        /// </summary>
        [Description("Chemin des photos")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        CheminPhotos = 50,

        /// <summary>
        /// Séparateur de photos
        /// </summary>
        [Description("Séparateur de photos")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Separateur)]
        SeparateurPhoto = 51,

        /// <summary>
        /// Type d'entête
        /// </summary>
        [Description("Type d'entête")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.String)]
        Entete = 52,

        /// <summary>
        /// Fusion d'entête
        /// </summary>
        [Description("Fusion d'entête")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Boolean)]
        FusionEntete = 53,

        /// <summary>
        /// Type d'enteête de l'inventaire
        /// </summary>
        [Description("Type d'entête de l'inventaire")]
        [TagTImp(TImp.Inventaire)]
        [TagTParam(TypeParam.String)]
        TagEnteteInv = 54,

        /// <summary>
        /// TagLibelleInv is one of three String settings tagged for the Inventaire kind only. The
        /// others are TagEnteteInv (54) and TagLigneInv (56). Together they hold the line headers
        /// for the header, label and line records of an inventory file. They are distinct from the
        /// general EnteteDeLigne (4), which applies to every kind through TImp.All.
        /// </summary>
        [Description("Type d'entête de libellé d'inventaire")]
        [TagTImp(TImp.Inventaire)]
        [TagTParam(TypeParam.String)]
        TagLibelleInv = 55,

        /// <summary>
        /// TagLigneInv is the line-record header for inventory files, the third of the
        /// Inventaire-only String tags. It is tagged only for TImp.Inventaire, so other import
        /// kinds never list it.
        /// </summary>
        [Description("Type d'entête de ligne d'inventaire")]
        [TagTImp(TImp.Inventaire)]
        [TagTParam(TypeParam.String)]
        TagLigneInv = 56,

        /// <summary>
        /// TChequeCad is the only member whose value type is TypeParam.ChequeCad rather than a
        /// plain String, Boolean or number. The settings screen therefore needs the editor for that
        /// value type. It is tagged only for the ChequeCad import kind.
        /// </summary>
        [Description("Type de bons (chèque cadeaux)")]
        [TagTImp(TImp.ChequeCad)]
        [TagTParam(TypeParam.ChequeCad)]
        TChequeCad = 57,

        /// <summary>
        /// ParametreXMLEdi is a Bouton setting that carries TagBouton(TBouton.ParamEDI), like the
        /// other Bouton members that name their button. It is tagged with TImp.All, so it is listed
        /// for every import kind. NormeEDI (27), ID_Fourniseur (28) and ID_Client (29) instead
        /// enumerate their kinds one by one.
        /// </summary>
        [Description("Paramètre EDI")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Bouton)]
        [TagBouton(TBouton.ParamEDI)]
        ParametreXMLEdi = 58,

        /// <summary>
        /// DefautEDI is a String tagged with TImp.All. It sits next to ParametreXMLEdi and is typed
        /// as free text, not as TypeParam.NormeEDI like NormeEDI (27). Whatever is entered is
        /// therefore not limited to the choices that type offers.
        /// </summary>
        [Description("Type d'Edi par défaut")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.String)]
        DefautEDI = 59,

        /// <summary>
        /// FormatCodeEnteteCde is a String tagged only for Commande and CommandeTwo. Its label
        /// covers both the header code and the line code of an order. That pair of kinds recurs for
        /// every order-only setting below, so a new order setting that should also appear for
        /// CommandeTwo needs both flags.
        /// </summary>
        [Description("Format du code entête et de ligne au format Polaris")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        FormatCodeEnteteCde = 60,

        /// <summary>
        /// ModifCde is a Boolean tagged for Commande and CommandeTwo only. Per its label, it allows
        /// an imported order to modify an existing one. Receipts (Reception, RecCde) do not list
        /// it.
        /// </summary>
        [Description("Autoriser la modification de commandes")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        ModifCde = 61,

        /// <summary>
        /// CritModCde is a Boolean tagged for Commande and CommandeTwo only. Per its label, it adds
        /// the expected receipt date to the criteria used to look up a model. AutoDatePre (133)
        /// uses the same date for a different purpose, choosing the collection.
        /// </summary>
        [Description("Tenir compte de la date de réception prévisionnelle pour rechercher le modèle")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CritModCde = 62,

        /// <summary>
        /// Supporte le codage interne de polaris sur les magasins
        /// </summary>
        [Description("Codage du magasin identique")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Reservation | TImp.Client | TImp.CommandeTwo | TImp.Objectif)]
        [TagTParam(TypeParam.Boolean)]
        MagasinPolaris = 63,

        /// <summary>
        /// Controle de clé pour Niv1
        /// </summary>
        [Description("Code (<Niv1>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodeNiv1 = 64,

        /// <summary>
        /// Controle de clé pour Niv2
        /// </summary>
        [Description("Code (<Niv2>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodeNiv2 = 65,

        /// <summary>
        /// Controle de clé pour Niv3
        /// </summary>
        [Description("Code (<Niv3>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodeNiv3 = 66,

        /// <summary>
        /// Controle de clé pour Niv4
        /// </summary>
        [Description("Code (<Niv4>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodeNiv4 = 67,

        /// <summary>
        /// Contôle de la clé de taille
        /// </summary>
        [Description("Code Taille")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CodeTaille = 68,

        /// <summary>
        /// Pas d'erreur si la taille n'est pas trouvée
        /// </summary>
        [Description("Recherche Taille")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Inventaire | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        RechTaille = 69,

        /// <summary>
        /// Passer outre la clé de la marque
        /// </summary>
        [Description("Ne pas contrôler la clé marque")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleMarque = 70,

        /// <summary>
        /// Passer outre la clé de la taille
        /// </summary>
        [Description("Ne pas contrôler la clé taille")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        CrontroleTaille = 71,

        /// <summary>
        /// Les quantités en commandes sont des annulations
        /// </summary>
        [Description("Les quantités en commandes sont des annulations")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        Qte_Ann = 72,

        /// <summary>
        /// recherche multiple des rfs pour mettre à jour les libéllés
        /// </summary>
        [Description("Auto Mapping RFS")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        AutoRFS = 73,

        /// <summary>
        /// Le fichier est une réception prévisionnel
        /// </summary>
        [Description("Le bon est une réception prévisionnelle")]
        [TagTImp(TImp.Reception)]
        [TagTParam(TypeParam.Boolean)]
        MvtRp = 74,

        /// <summary>
        /// le changement de prix est différent si le PV est supérieur ou si il est inférieur
        /// l'option est précisée sur les tags affectés
        /// </summary>
        [Description("Prix de vente supérieur seulement")]
        [TagTImp(TImp.ChangementPrix)]
        [TagTParam(TypeParam.Boolean)]
        PrixSup = 75,

        /// <summary>
        /// Code pointeur du tag d'annulation de commandes
        /// </summary>
        [Description("Pointeur d'annulation de commande")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        AnnuleEntCde = 76,

        /// <summary>
        /// Code pointeur du tag d'annulation de lignes de commandes
        /// </summary>
        [Description("Pointeur d'annulation de ligne commande")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        AnnuleLigCde = 77,

        /// <summary>
        /// Rend obligatoire la création des bons de changements de prix avec ce traitement
        /// </summary>
        [Description("Force le changement de prix")]
        [TagTImp(TImp.ChangementPrix)]
        [TagTParam(TypeParam.Boolean)]
        ForceLeBonDeChangementDePrix = 78,

        /// <summary>
        /// Le tag de ligne est le numéro de la ligne sans la quantité livrée
        /// </summary>
        [Description("Le Tag de ligne est le numéro de la ligne")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        NumTagLigne = 79,

        /// <summary>
        /// L'importaiton des bons du fichier EDI ne prend pas en compte des caractères de saut de ligne
        /// </summary>
        [Description("Ignore CR LF dans le fichier EDI")]
        [TagTImp(TImp.All)]
        [TagTParam(TypeParam.Boolean)]
        IgnoreCRLF = 80,

        /// <summary>
        /// SepRFS is typed TypeParam.String, not TypeParam.Separateur like Separateur (2) and
        /// SeparateurPhoto (51). The screen therefore treats it as free text rather than offering a
        /// separator choice. Its import kinds are exactly those of RFSPolaris (16).
        /// </summary>
        [Description("Séparateur de mappage de RFS")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Vente | TImp.Transfert | TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        [TagTParam(TypeParam.String)]
        SepRFS = 81,

        /// <summary>
        /// Type de bon de mouvement
        /// </summary>
        [Description("Type de bon de mouvement")]
        [TagTImp(TImp.Reception)]
        [TagTParam(TypeParam.Bon)]
        MvtRpBon = 82,

        /// <summary>
        /// Supporte le web service de la centrale (pour les photos)
        /// </summary>
        [Description("Photo WebService centrale allemande garant")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        PhotoGarant = 83,

        /// <summary>
        /// Créaer les articles sans code barres, avec le <Cat1> ou CAT de S10
        /// </summary>
        [Description("Auto-création de gencod, s'ils ne sont pas définis")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        AutoGencod = 84,

        /// <summary>
        /// Remplacer le code début les AUTOCreation
        /// </summary>
        [Description("début du gencod pour l'auto création")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        DebutGencod = 85,

        /// <summary>
        /// PASurTTC is a Boolean tagged for Modele only. Per its label, it derives the pre-tax
        /// purchase price from the tax-inclusive sale price, and that sale price is stored in the
        /// PCF column. It goes with P100Pa (87), which gives the percentage used.
        /// </summary>
        [Description("Calcul le prix d'achat HT en fonction du PV TTC (prix stocké dans la colonne du PCF)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        PASurTTC = 86,

        /// <summary>
        /// P100Pa is typed TypeParam.Entier, so the percentage can only be a whole number and
        /// fractional rates cannot be entered. Its label reads it as a percentage of the pre-tax
        /// sale price. For example, 60 applied to a pre-tax sale price of 50.00 gives a pre-tax
        /// purchase price of 30.00.
        /// </summary>
        [Description("Pourcentage de PV HT pour calculer le PA HT")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Entier)]
        P100Pa = 87,

        /// <summary>
        /// TagCle is the only member here whose TagTImp list includes TImp.AcquittementCde. No
        /// other setting in this enum is shown for that import kind.
        /// </summary>
        [Description("Calcul d'une clé sur le tag")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.RecCde | TImp.Transfert | TImp.AcquittementCde | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        TagCle = 88,

        /// <summary>
        /// Ne pas modifier ou créer de grille de taille
        /// </summary>
        [Description("Ne pas modifier ou créer de grille de taille")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreerGrille = 89,

        /// <summary>
        /// Mode auto Création de categorie
        /// </summary>
        [Description("Création automatique des catégories")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        AutoCreationCategorie = 90,

        /// <summary>
        /// AutoCreationCollection is a Boolean for Modele only. It is separate from
        /// CreationCollection (106), whose label says collections are created by regular
        /// expressions using ConstructionLibelleCollection (107) and
        /// ConstructionCollectionDateDebut (105).
        /// </summary>
        [Description("Création automatique des collections")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        AutoCreationCollection = 91,

        /// <summary>
        /// AutoCreationMarque is a Boolean for Modele only. Its label reads "Mappage automatique
        /// des marques", so the settings screen presents it as mapping, whatever the member name
        /// says.
        /// </summary>
        [Description("Mappage automatique des marques")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        AutoCreationMarque = 92,

        /// <summary>
        /// Empêche de modifier l'E-Mail en y ajoutant des crochets
        /// </summary>
        [Description("Ne pas modifier l'E-mail")]
        [TagTImp(TImp.Client)]
        [TagTParam(TypeParam.Boolean)]
        NoModifEmail = 93,

        /// <summary>
        /// Empêche de clôturer les bons après l'importation
        /// </summary>
        [Description("Ne pas clôturer les bons après l'importation")]
        [TagTImp(TImp.Bons)]
        [TagTParam(TypeParam.Boolean)]
        NoCloture = 94,

        /// <summary>
        /// Change les monnaies seulement sur le prix d'achat
        /// </summary>
        [Description("Force le changement de monnaies seulement sur le PA")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        ChangementMonnaisPA = 95,

        /// <summary>
        ///  Inversion les monnaies
        /// </summary>
        [Description("Inverser le sens des monnaies")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        Inversermonnaies = 96,

        /// <summary>
        ///  Ne pas déplacer le gencod
        /// </summary>
        [Description("Ne pas déplacer le gencod")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        NotCodeMove = 97,

        /// <summary>
        /// Certains clients n'ont pas des commandes avec des réceptions complètes, il faut un mode auto pour faire les bons à blanc
        /// </summary>
        [Description("Auto transaction")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        AutoTransaction = 98,

        /// <summary>
        /// Création des RFS automatiquement
        /// </summary>
        [Description("Créer automatiquement les RFS")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        AutoCreateRFS = 99,

        /// <summary>
        /// Chaine à analyser pour la création automatique des RFS
        /// </summary>
        [Description("Chaine d'analyse des RFS")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ChaineRFS = 100,

        /// <summary>
        /// Chaine à analyser pour la création automatique des libelle RFS
        /// </summary>
        [Description("Chaine d'analyse des libellés RFS")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ChaineLibelleRFS = 101,

        /// <summary>
        /// Permet d'utiliser le code groupe de taille polaris
        /// </summary>
        [Description("Groupe de taille en fonction des RFS")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        GroupeTaille = 102,

        /// <summary>
        /// Construction Automatique du libellé RFS
        /// </summary>
        [Description("Construction du libellé RFS")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleRFS = 103,

        /// <summary>
        /// Construction Automatique des grilles
        /// </summary>
        [Description("Construction de grille")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleGrille = 104,

        /// <summary>
        /// Construction Automatique des date de debut pour les collections
        /// </summary>
        [Description("Construction de Date de début de la collection")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionCollectionDateDebut = 105,

        /// <summary>
        /// Création Automatique de la collection
        /// </summary>
        [Description("Création automatique des collections (par expressions régulières)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationCollection = 106,

        /// <summary>
        /// Construction Automatique libelle collection
        /// </summary>
        [Description("Construction libelle collection")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleCollection = 107,

        /// <summary>
        /// Construction Automatique des date de debut categorie 1
        /// </summary>
        [Description("Construction de Date de début de la catégorie 1 (<Cat1>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        Constructioncategorie1DateDebut = 108,

        /// <summary>
        /// Création Automatique categorie 1
        /// </summary>
        [Description("Création automatique de la catégorie 1 (<Cat1>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationCategorie1 = 109,

        /// <summary>
        /// Construction Automatique libelle categorie 1
        /// </summary>
        [Description("Construction libelle de la catégorie 1 (<Cat1>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleCategorie1 = 110,


        /// <summary>
        /// Construction Automatique des date de debut categorie 2
        /// </summary>
        [Description("Construction de Date de début de la catégorie 2 (<Cat2>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        Constructioncategorie2DateDebut = 111,

        /// <summary>
        /// Création Automatique categorie 2
        /// </summary>
        [Description("Création automatique de la catégorie 2 (<Cat2>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationCategorie2 = 112,

        /// <summary>
        /// Construction Automatique libelle categorie 2
        /// </summary>
        [Description("Construction libelle de la catégorie 2 (<Cat2>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleCategorie2 = 113,

        /// <summary>
        /// Construction Automatique des date de debut categorie 3
        /// </summary>
        [Description("Construction de Date de début de la catégorie 3 (<Cat3>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        Constructioncategorie3DateDebut = 114,

        /// <summary>
        /// Création Automatique categorie 3
        /// </summary>
        [Description("Création automatique de la catégorie 3 (<Cat3>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationCategorie3 = 115,

        /// <summary>
        /// Construction Automatique libelle categorie 3
        /// </summary>
        [Description("Construction libelle de la catégorie 3 (<Cat3>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleCategorie3 = 116,

        /// <summary>
        /// Construction Automatique des date de debut categorie 4
        /// </summary>
        [Description("Construction de Date de début de la catégorie 4 (<Cat4>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        Constructioncategorie4DateDebut = 117,

        /// <summary>
        /// Création Automatique categorie 4
        /// </summary>
        [Description("Création automatique de la catégorie 4 (<Cat4>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationCategorie4 = 118,

        /// <summary>
        /// Construction Automatique libelle categorie 4
        /// </summary>
        [Description("Construction libelle de la catégorie 4 (<Cat4>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleCategorie4 = 119,

        /// <summary>
        /// Construction Automatique des date de debut niveau 1
        /// </summary>
        [Description("Construction de Date de début du niveau 1 (<Niv1>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionNiveau1DateDebut = 120,

        /// <summary>
        /// Création Automatique niveau 1
        /// </summary>
        [Description("Création automatique du niveau 1 (<Niv1>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationNiveau1 = 121,

        /// <summary>
        /// Construction Automatique libelle  niveau 1
        /// </summary>
        [Description("Construction libelle du niveau 1 (<Niv1>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleNiveau1 = 122,

        /// <summary>
        /// Construction Automatique des date de debut niveau 2
        /// </summary>
        [Description("Construction de Date de début du niveau 2 (<Niv2>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionNiveau2DateDebut = 123,

        /// <summary>
        /// Création Automatique niveau 2
        /// </summary>
        [Description("Création automatique du niveau 2 (<Niv2>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationNiveau2 = 124,

        /// <summary>
        /// Construction Automatique libelle niveau 2
        /// </summary>
        [Description("Construction libelle du niveau 2 (<Niv2>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleNiveau2 = 125,

        /// <summary>
        /// Construction Automatique des date de debut niveau 3
        /// </summary>
        [Description("Construction de Date de début du niveau 3 (<Niv3>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionNiveau3DateDebut = 126,

        /// <summary>
        /// Création Automatique Niveau 3
        /// </summary>
        [Description("Création automatique du niveau 3 (<Niv3>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationNiveau3 = 127,

        /// <summary>
        /// Construction Automatique libelle niveau 3
        /// </summary>
        [Description("Construction libelle du niveau 3 (<Niv3>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleNiveau3 = 128,

        /// <summary>
        /// Construction Automatique des date de debut
        /// </summary>
        [Description("Construction de Date de début du niveau 4 (<Niv4>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionNiveau4DateDebut = 129,

        /// <summary>
        /// Création Automatique Niveau 4
        /// </summary>
        [Description("Création automatique du niveau 4 (<Niv4>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        CreationNiveau4 = 130,

        /// <summary>
        /// Construction Automatique libelle niveau 4
        /// </summary>
        [Description("Construction libelle du niveau 4 (<Niv4>)")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        ConstructionLibelleNiveau4 = 131,

        /// <summary>
        /// Place l'article dans la collection suivant la date du bon
        /// </summary>
        [Description("Définir automatiquement la collection en fonction de la date du bon")]
        [TagTImp(TImp.Bons)]
        [TagTParam(TypeParam.Boolean)]
        AutoCollection = 132,

        /// <summary>
        /// Place l'article dans la collection suivant la date de réception prévisonnelle sur la commande
        /// </summary>
        [Description("Utiliser la date de réception prévisionnelle pour déterminer la collection")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        AutoDatePre = 133,

        /// <summary>
        /// S'arrête si la ligne de commande de la réception n'existe pas
        /// </summary>
        [Description("Arrêter l'importation quand la commande liée n'est pas trouvée")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        StopImportCde = 134,

        /// <summary>
        /// S'arrête si le gencod n'est pas trouvé et que la clé n'est pas vérifiée
        /// </summary>
        [Description("Arrêter l'importation quand un gencod n'est pas trouvé")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.RecCde | TImp.Transfert | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        StopImportGencod = 135,

        /// <summary>
        /// Supporte le codage interne de polaris sur les fournisseurs
        /// </summary>
        [Description("(inactif)Codage du fournisseur identique")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.RecCde | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        FournisseurPolaris = 136,

        /// <summary>
        /// Support de la codification des grilles de tailles de polaris
        /// </summary>
        [Description("(inactif)Codage de la grille de taille identique")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.Boolean)]
        GrilleTaillePolaris = 137,

        /// <summary>
        /// / Changement de prix CPA, le prix d'achat doit être CPA
        /// </summary>
        [Description("Changer la tarification totale (bon CPA)")]
        [TagTImp(TImp.ChangementPrix)]
        [TagTParam(TypeParam.Boolean)]
        ImportCPA = 138,

        /// <summary>
        /// Mode récupération de données
        /// </summary>
        [Description("Mode récupération de données")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.Boolean)]
        Recuperation = 139,

        /// <summary>
        /// désactive le contrôle de stock hors transaction
        /// </summary>
        [Description("Contrôle de stock hors transaction (ne jamais activer)")]
        [TagTImp(TImp.Reception)]
        [TagTParam(TypeParam.Boolean)]
        TransactionOff = 140,

        /// <summary>
        /// Empêche le contrôle de stock lors de l'importation de stock fixe
        /// </summary>
        [Description("Les stocks négatifs sont autorisés dans l'importation des stocks fixes")]
        [TagTImp(TImp.Reception)]
        [TagTParam(TypeParam.Boolean)]
        stocknegatiffix = 141,

        /// <summary>
        /// Paramètre commun de Winmag
        /// </summary>
        [Description("Winmag")]
        [TagTImp(TImp.Modele | TImp.Commande)]
        [TagTParam(TypeParam.Boolean)]
        winmag = 142,

        /// <summary>
        /// Le Tag de ligne de commande est un colis 
        /// </summary>
        [Description("Le Tag de ligne de commande est un colis")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Boolean)]
        TagLigneColis = 143,

        /// <summary>
        /// Type du média pour les fichiers externes des photos
        /// </summary>
        [Description("Type de média de la photo")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.TypeMedia)]
        TypeMedia = 144,

        /// <summary>
        /// La maj des ventes ne change pas le stock
        /// </summary>
        [Description("La mise à jour des ventes ne change pas le stock")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.Boolean)]
        StockFixe = 145,

        /// <summary>
        /// Désactive la mise à jour des cartes de fidélité, pas besoin des tags RecFid et N°Carte, le programme recherche le numéro de carte en fonction du nom et/ou du téléphone
        /// </summary>
        [Description("Désactive la mise à jour des cartes de fidélité")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.Boolean)]
        MajCarteDisabled = 146,

        /// <summary>
        /// Groupe de classification de grille de tailles généralement le pays
        /// </summary>
        [Description("Groupe de classification de grille de tailles généralement le pays")]
        [TagTImp(TImp.Modele)]
        [TagTParam(TypeParam.String)]
        GroupPays = 147,

        /// <summary>
        /// Import des classifications à x niveaux (max 8)
        /// </summary>
        [Description("Import des classifications à x niveaux (max 8)")]
        [TagTImp(TImp.RFS)]
        [TagTParam(TypeParam.Boolean)]
        ImpClassification = 148,

        /// <summary>
        /// Montant à ajouter sur tous les prix de vente
        /// </summary>
        [Description("Montant à ajouter sur tous les prix de vente")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Decimal)]
        montanpvplus = 149,

        /// <summary>
        /// Coefficient à appliquer sur le prix de vente
        /// </summary>
        [Description("Coefficient à appliquer sur le prix de vente")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | TImp.CommandeTwo)]
        [TagTParam(TypeParam.Decimal)]
        facteurpv = 150,

        /// <summary>
        /// Objectif vendeur
        /// </summary>
        [Description("Objectif vendeur")]
        [TagTImp(TImp.Objectif)]
        [TagTParam(TypeParam.Boolean)]
        ObjectifVendeur = 151,

        /// <summary>
        /// Contrôler le type de règlement en fonction de son signe
        /// </summary>
        [Description("Contrôler le type de règlement en fonction de son signe")]
        [TagTImp(TImp.Vente)]
        [TagTParam(TypeParam.Boolean)]
        regsigne = 152,
    };
}
