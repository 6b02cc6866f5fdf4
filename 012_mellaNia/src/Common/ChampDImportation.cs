/*
 * Enumerates the fields an import can map, each with an explicit integer value, running without
 * gaps from 0 to 331. Every member except Aucun carries two attributes. One is a
 * System.ComponentModel Description holding its French display text, which reflection reads back
 * through DescriptionAttribute.Description. The other is a TagTImp attribute whose single argument
 * merges TImp import kinds with bitwise OR. A field can be tagged for many kinds, as Code_modele
 * is for twelve, or for TImp.Aucun alone, as PARevient is. Related fields come in numbered runs
 * whose values are not always consecutive, so a field cannot always be reached by adding an index
 * to the first member of its run.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace mellaNia.Common
{
    /// <summary>
    /// Liste des champs d'importation
    /// </summary>
    public enum ChampDImportation
    {
        /// <summary>
        /// Aucun is the only member with neither attribute. Being 0, it is also what
        /// default(ChampDImportation) and any unassigned field of this type hold, so an unset value
        /// reads as Aucun rather than as a real import field. Because every value is written out,
        /// reordering members changes no number, and a new member needs the next free value, 332,
        /// to avoid colliding with an existing one.
        /// </summary>
        Aucun = 0,
        /// <summary>
        /// Code_modele is tagged for twelve kinds. Unlike Groupe0 to Groupe3 it includes
        /// TImp.ChangementDeModele and leaves out TImp.Vente, so the two tag sets are not copies of
        /// each other.
        /// </summary>
        [Description("Code modèle")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception | 
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.ChangementDeModele | TImp.Solde | TImp.Disponibilite | 
            TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        Code_modele = 1,
        /// <summary>
        /// LibModele is tagged for TImp.Modele only, like most model descriptors further down; one
        /// named kind is the narrowest tag next to TImp.Aucun.
        /// </summary>
        [Description("Libellé modèle")]
        [TagTImp(TImp.Modele)]
        LibModele = 2,
        /// <summary>
        /// Groupe0 to Groupe3 take values 3 to 6, so GroupeN equals N + 3. All four share one
        /// twelve-kind set, which is Code_modele's set with TImp.Vente added and
        /// TImp.ChangementDeModele removed. A kind added to one of the four has to be added to the
        /// other three to keep them alike.
        /// </summary>
        [Description("Groupe 0")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Transfert | TImp.Solde | TImp.Disponibilite |
            TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        Groupe0 = 3,
        [Description("Groupe 1 (code rayon)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Transfert | TImp.Solde | TImp.Disponibilite |
            TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        Groupe1 = 4,
        [Description("Groupe 2 (code famille)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Transfert | TImp.Solde | TImp.Disponibilite |
            TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        Groupe2 = 5,
        [Description("Groupe 3 (code sous-famille)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Transfert | TImp.Solde | TImp.Disponibilite |
            TImp.DescriptionInternet | TImp.Reservation | TImp.CommandeTwo)]
        Groupe3 = 6,
        /// <summary>
        /// Categorie1 to Categorie4 take values 7 to 10, so CategorieN equals N + 6. Their
        /// eleven-kind set is the Groupe set without TImp.Vente.
        /// </summary>
        [Description("Categorie 1 (<Cat1>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | 
            TImp.Reservation | TImp.CommandeTwo)]
        Categorie1 = 7,
        [Description("Categorie 2 (<Cat2>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.CommandeTwo)]
        Categorie2 = 8,
        [Description("Categorie 3 (<Cat3>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.CommandeTwo)]
        Categorie3 = 9,
        [Description("Categorie 4 (<Cat4>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | 
            TImp.Reservation | TImp.CommandeTwo)]
        Categorie4 = 10,
        /// <summary>
        /// Niveau1 to Niveau4 follow at 11 to 14, so NiveauN equals N + 10, with the same eleven
        /// kinds as the Categorie members.
        /// </summary>
        [Description("Niveau 1 (<Niv1>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | 
            TImp.Reservation | TImp.CommandeTwo)]
        Niveau1 = 11,
        [Description("Niveau 2 (<Niv2>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | 
            TImp.Reservation | TImp.CommandeTwo)]
        Niveau2 = 12,
        [Description("Niveau 3 (<Niv3>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.CommandeTwo)]
        Niveau3 = 13,
        [Description("Niveau 4 (<Niv4>)")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.CommandeTwo)]
        Niveau4 = 14,
        /// <summary>
        /// LibCrit, like LibModele, is limited to TImp.Modele.
        /// </summary>
        [Description("Libellé critère")]
        [TagTImp(TImp.Modele)]
        LibCrit = 15,
        /// <summary>
        /// Taille is the first member tagged for TImp.Colis and TImp.GrilleTaille. It lacks
        /// TImp.Reservation, which Code_modele and the Groupe, Categorie and Niveau members carry.
        /// </summary>
        [Description("Taille/Libellé de la taille")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.Colis | 
            TImp.GrilleTaille | TImp.DescriptionInternet | TImp.CommandeTwo)]
        Taille = 16,
        [Description("Saison")]
        [TagTImp(TImp.Modele)]
        Saison = 17,
        /// <summary>
        /// Collection is one of the few members tagged for TImp.Budget. It omits TImp.Solde and
        /// TImp.Disponibilite, which its neighbours carry.
        /// </summary>
        [Description("Collection")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert |
            TImp.CommandeTwo | TImp.Budget)]
        Collection = 18,
        /// <summary>
        /// Magasin has fourteen kinds, among them TImp.Inventaire, TImp.Client and TImp.Objectif.
        /// It has no TImp.Transfert; for transfers the sending and receiving store are MagasinE and
        /// MagasinR, tagged for TImp.Transfert alone.
        /// </summary>
        [Description("Magasin")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente |
            TImp.Inventaire | TImp.Solde | TImp.Disponibilite | 
            TImp.DescriptionInternet | TImp.Reservation | 
            TImp.Client | TImp.CommandeTwo | TImp.Objectif)]
        Magasin = 19,
        [Description("Etiquette")]
        [TagTImp(TImp.Modele)]
        Etiquette = 20,
        /// <summary>
        /// Gencod's twelve kinds and Ean's three share none, so any one import kind appears in the
        /// tag of at most one of the two.
        /// </summary>
        [Description("Gencod")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        Gencod = 21,
        /// <summary>
        /// Ean is tagged for TImp.Vente, TImp.Inventaire and TImp.ChequeCad.
        /// </summary>
        [Description("Code barres programme")]
        [TagTImp(TImp.Vente | TImp.Inventaire | TImp.ChequeCad)]
        Ean = 22,
        /// <summary>
        /// PA and PA_Reel (82) carry the same seven kinds, so keeping them alike means editing both
        /// lines.
        /// </summary>
        [Description("Prix d'achats catalogue")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente |
            TImp.CommandeTwo)]
        PA = 23,
        /// <summary>
        /// PV and PVHT (171) share one six-kind set, which is PA's set without TImp.Vente.
        /// </summary>
        [Description("Prix de ventes")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix |
            TImp.CommandeTwo)]
        PV = 24,
        /// <summary>
        /// PARevient is the only member whose tag holds TImp.Aucun instead of a named import kind.
        /// </summary>
        [Description("Prix de revient")]
        [TagTImp(TImp.Aucun)]
        PARevient = 25,
        /// <summary>
        /// EnteteLigne is the only member tagged with TImp.All instead of an explicit list, so its
        /// set follows whatever TImp.All is defined to hold.
        /// </summary>
        [Description("Entête de ligne")]
        [TagTImp(TImp.All)]
        EnteteLigne = 26,
        [Description("Marque")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet | 
            TImp.Reservation | TImp.CommandeTwo)]
        Marque = 27,
        /// <summary>
        /// Qte has eight kinds. It is one of the few members to mix TImp.Inventaire with the order
        /// and reception kinds.
        /// </summary>
        [Description("Quantité")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.RecCde |
            TImp.Vente | TImp.Inventaire | TImp.Transfert | 
            TImp.Reservation | TImp.CommandeTwo)]
        Qte = 28,
        /// <summary>
        /// DateLivPre and DateCde (47) are both limited to TImp.Commande and TImp.CommandeTwo.
        /// </summary>
        [Description("Date de livraison prévisionnelle")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        DateLivPre = 29,
        /// <summary>
        /// EnteteCde is the only member whose tag includes TImp.AcquittementCde.
        /// </summary>
        [Description("Tag d'entête de commandes")]
        [TagTImp(TImp.Commande | TImp.RecCde | TImp.Transfert |
            TImp.AcquittementCde | TImp.CommandeTwo)]
        EnteteCde = 30,
        /// <summary>
        /// PVU and PVT carry the identical pair TImp.Vente and TImp.Reservation.
        /// </summary>
        [Description("Prix de vente unitaire")]
        [TagTImp(TImp.Vente | TImp.Reservation)]
        PVU = 31,
        [Description("Prix de ventes PV ou PVT")]
        [TagTImp(TImp.Vente | TImp.Reservation)]
        PVT = 32,
        /// <summary>
        /// DateVte and Heure (44) are both tagged for TImp.Vente only.
        /// </summary>
        [Description("Date de ventes")]
        [TagTImp(TImp.Vente)]
        DateVte = 33,
        /// <summary>
        /// Caisse and CaisseDebit (66) are separate members with separate values, both for
        /// TImp.Vente only.
        /// </summary>
        [Description("Numéro de caisses en entête")]
        [TagTImp(TImp.Vente)]
        Caisse = 34,
        [Description("Numéro de débits (obsolète)")]
        [TagTImp(TImp.Vente)]
        Code_debit = 35,
        /// <summary>
        /// Rg, TypeRg, MontantRg, DeviseRg and DateRg take consecutive values 36 to 40, and all
        /// five are tagged for TImp.Vente only.
        /// </summary>
        [Description("Règlement")]
        [TagTImp(TImp.Vente)]
        Rg = 36,
        [Description("Type règlement")]
        [TagTImp(TImp.Vente)]
        TypeRg = 37,
        [Description("Montant du règlement")]
        [TagTImp(TImp.Vente)]
        MontantRg = 38,
        [Description("Devise du règlement")]
        [TagTImp(TImp.Vente)]
        DeviseRg = 39,
        [Description("Date différée")]
        [TagTImp(TImp.Vente)]
        DateRg = 40,
        /// <summary>
        /// EntVte, DetVte and RegVte sit at 41 to 43, while DebVte comes after Heure and Devise at
        /// 46; all four are for TImp.Vente only.
        /// </summary>
        [Description("Entête de journées de ventes")]
        [TagTImp(TImp.Vente)]
        EntVte = 41,
        [Description("Entête de détails de ventes")]
        [TagTImp(TImp.Vente)]
        DetVte = 42,
        [Description("Entête de règlements de ventes")]
        [TagTImp(TImp.Vente)]
        RegVte = 43,
        [Description("Heure de ventes")]
        [TagTImp(TImp.Vente)]
        Heure = 44,
        [Description("Nom de la devise devise")]
        [TagTImp(TImp.Vente)]
        Devise = 45,
        [Description("Entête de débit de ventes")]
        [TagTImp(TImp.Vente)]
        DebVte = 46,
        [Description("Date de la commande")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        DateCde = 47,
        /// <summary>
        /// DateLiv covers TImp.Reception, TImp.RecCde and TImp.Transfert but not TImp.Commande,
        /// where DateCde and DateLivPre apply.
        /// </summary>
        [Description("Date de la réception ou de mouvement")]
        [TagTImp(TImp.Reception | TImp.RecCde | TImp.Transfert)]
        DateLiv = 48,
        /// <summary>
        /// PAMP is tagged for TImp.ChangementPrix only.
        /// </summary>
        [Description("PAMP")]
        [TagTImp(TImp.ChangementPrix)]
        PAMP = 49,
        /// <summary>
        /// blockArt1 to blockArt4 take values 50 to 53, while their descriptions count from 0, so
        /// blockArtN displays as "Bloc codes barres N-1". All four share one fifteen-kind set.
        /// </summary>
        [Description("Bloc codes barres 0")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        blockArt1 = 50,
        [Description("Bloc codes barres 1")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        blockArt2 = 51,
        [Description("Bloc codes barres 2")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        blockArt3 = 52,
        [Description("Bloc codes barres 3")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Inventaire | TImp.ChequeCad | TImp.Transfert | 
            TImp.Solde | TImp.Disponibilite | TImp.DescriptionInternet |
            TImp.Reservation | TImp.Client | TImp.CommandeTwo)]
        blockArt4 = 53,
        /// <summary>
        /// Code_Fournisseur has sixteen kinds, the longest explicit list here. It is Code_Polaris's
        /// set plus TImp.Colis and TImp.Budget. For TImp.Cat1 to Cat4, Niv1 to Niv4, Marque and
        /// Saison, these two members are the only ones tagged.
        /// </summary>
        [Description("Code fournisseur")]
        [TagTImp(TImp.Cat1 | TImp.Cat2 | TImp.Cat3 |
            TImp.Cat4 | TImp.RFS | TImp.Marque |
            TImp.Magasin | TImp.Collection | TImp.Saison |
            TImp.Niv1 | TImp.Niv2 | TImp.Niv3 |
            TImp.Niv4 | TImp.Taille | TImp.Colis |
            TImp.Budget)]
        Code_Fournisseur = 54,
        /// <summary>
        /// Code_Polaris's fourteen kinds are all contained in Code_Fournisseur's set.
        /// </summary>
        [Description("Code polaris")]
        [TagTImp(TImp.Cat1 | TImp.Cat2 | TImp.Cat3 |
            TImp.Cat4 | TImp.RFS | TImp.Marque |
            TImp.Magasin | TImp.Collection | TImp.Saison |
            TImp.Niv1 | TImp.Niv2 | TImp.Niv3 |
            TImp.Niv4 | TImp.Taille)]
        Code_Polaris = 55,
        /// <summary>
        /// DateDebutCollection is the only member tagged for TImp.Collection apart from
        /// Code_Fournisseur and Code_Polaris.
        /// </summary>
        [Description("Date de début de la collection")]
        [TagTImp(TImp.Collection)]
        DateDebutCollection = 56,
        /// <summary>
        /// NomMagasin and VilleMagasin, with Code_Fournisseur and Code_Polaris, make up every
        /// member tagged for TImp.Magasin; the Magasin member itself does not carry that kind.
        /// </summary>
        [Description("Nom du magasin")]
        [TagTImp(TImp.Magasin)]
        NomMagasin = 57,
        [Description("Ville du magasin")]
        [TagTImp(TImp.Magasin)]
        VilleMagasin = 58,
        /// <summary>
        /// Code_Rayon, Code_Famille and Code_Sous_Famille (59 to 61) each sit three values below
        /// their label, LibelleRayon to LibelleSousFamille (62 to 64). All six are for TImp.RFS
        /// only.
        /// </summary>
        [Description("Code rayon (mode RFS)")]
        [TagTImp(TImp.RFS)]
        Code_Rayon = 59,
        [Description("Code Famille (mode RFS)")]
        [TagTImp(TImp.RFS)]
        Code_Famille = 60,
        [Description("Code Sous-famille (mode RFS)")]
        [TagTImp(TImp.RFS)]
        Code_Sous_Famille = 61,
        [Description("Libellé rayon (mode RFS)")]
        [TagTImp(TImp.RFS)]
        LibelleRayon = 62,
        [Description("Libellé famille (mode RFS)")]
        [TagTImp(TImp.RFS)]
        LibelleFamille = 63,
        [Description("Libellé sous-famille (mode RFS)")]
        [TagTImp(TImp.RFS)]
        LibelleSousFamille = 64,
        /// <summary>
        /// Photo is tagged for TImp.Modele only.
        /// </summary>
        [Description("Chemin des photos")]
        [TagTImp(TImp.Modele)]
        Photo = 65,
        [Description("Numéro de caisses sur le débit")]
        [TagTImp(TImp.Vente)]
        CaisseDebit = 66,
        /// <summary>
        /// CodeClient is tagged for TImp.Vente and TImp.ChequeCad but not TImp.Client. NomClient
        /// and PrenomClient, in contrast, carry TImp.Vente and TImp.Client.
        /// </summary>
        [Description("Code clients")]
        [TagTImp(TImp.Vente | TImp.ChequeCad)]
        CodeClient = 67,
        [Description("Nom client")]
        [TagTImp(TImp.Vente | TImp.Client)]
        NomClient = 68,
        [Description("Prénom client")]
        [TagTImp(TImp.Vente | TImp.Client)]
        PrenomClient = 69,
        /// <summary>
        /// StockAlert is tagged for TImp.Modele only.
        /// </summary>
        [Description("Stock d'alerte")]
        [TagTImp(TImp.Modele)]
        StockAlert = 70,
        /// <summary>
        /// EnteteMvt covers TImp.Reception and TImp.RecCde, the two kinds that also share DateLiv.
        /// </summary>
        [Description("Tag d'entête de réception")]
        [TagTImp(TImp.Reception | TImp.RecCde)]
        EnteteMvt = 71,
        /// <summary>
        /// TagEnteteInv, TagLibelleInv, DateInv and LibelleInv take values 72 to 75, all for
        /// TImp.Inventaire only.
        /// </summary>
        [Description("Balise d'entête de l'inventaire")]
        [TagTImp(TImp.Inventaire)]
        TagEnteteInv = 72,
        [Description("Balise de libellé de l'inventaire")]
        [TagTImp(TImp.Inventaire)]
        TagLibelleInv = 73,
        [Description("Date de l'inventaire")]
        [TagTImp(TImp.Inventaire)]
        DateInv = 74,
        [Description("Libellé de l'inventaire")]
        [TagTImp(TImp.Inventaire)]
        LibelleInv = 75,
        /// <summary>
        /// DateBonEmis, DateBonValidite and MontantBon (76 to 78), with P100Bon at 129, are the
        /// members tagged for TImp.ChequeCad alone.
        /// </summary>
        [Description("Date d'émission des bons")]
        [TagTImp(TImp.ChequeCad)]
        DateBonEmis = 76,
        [Description("Date de validité des bons")]
        [TagTImp(TImp.ChequeCad)]
        DateBonValidite = 77,
        [Description("Montant des bons")]
        [TagTImp(TImp.ChequeCad)]
        MontantBon = 78,
        /// <summary>
        /// MagasinE and MagasinR are paired at 79 and 80, with EnteteTra at 81 completing the
        /// TImp.Transfert-only run.
        /// </summary>
        [Description("Magasin émetteur")]
        [TagTImp(TImp.Transfert)]
        MagasinE = 79,
        [Description("Magasin récepteur")]
        [TagTImp(TImp.Transfert)]
        MagasinR = 80,
        [Description("Tag d'entête de transfert")]
        [TagTImp(TImp.Transfert)]
        EnteteTra = 81,
        /// <summary>
        /// PA_Reel's set matches PA's exactly.
        /// </summary>
        [Description("Prix d'achats réel")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente |
            TImp.CommandeTwo)]
        PA_Reel = 82,
        /// <summary>
        /// EnteteCdePolaris, LigCdePolaris and, later, EnteteCdeLien (185) are tagged for
        /// TImp.Commande and TImp.CommandeTwo only.
        /// </summary>
        [Description("Tag d'entête de commandes de polaris")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        EnteteCdePolaris = 83,
        [Description("Tag des lignes de commandes de polaris")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        LigCdePolaris = 84,
        /// <summary>
        /// Caisier and Vendeur (85, 86) are both for TImp.Vente only.
        /// </summary>
        [Description("Caissier")]
        [TagTImp(TImp.Vente)]
        Caisier = 85,
        [Description("Vendeur")]
        [TagTImp(TImp.Vente)]
        Vendeur = 86,
        /// <summary>
        /// Code_Grille has thirteen kinds, including TImp.Vente and TImp.Taille but not
        /// TImp.Transfert, so its set differs from Taille's.
        /// </summary>
        [Description("Code grille")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.Vente | 
            TImp.Taille | TImp.Solde | TImp.Disponibilite |
            TImp.Colis | TImp.DescriptionInternet | 
            TImp.Reservation | TImp.CommandeTwo)]
        Code_Grille = 87,
        /// <summary>
        /// Gencodbis is limited to TImp.Modele, whereas Gencod carries twelve kinds.
        /// </summary>
        [Description("Second gencod")]
        [TagTImp(TImp.Modele)]
        Gencodbis = 88,
        [Description("Tag CritMod")]
        [TagTImp(TImp.Modele)]
        TagCritMod = 89,
        /// <summary>
        /// Only OldCode_modele, DateActive and Code_modele carry TImp.ChangementDeModele.
        /// </summary>
        [Description("Vieux code modèle")]
        [TagTImp(TImp.ChangementDeModele)]
        OldCode_modele = 90,
        /// <summary>
        /// DateActive also carries TImp.ChangementPrix, the only member pairing these two kinds.
        /// </summary>
        [Description("Date du changement")]
        [TagTImp(TImp.ChangementPrix | TImp.ChangementDeModele)]
        DateActive = 91,
        /// <summary>
        /// DateDebutSolde through P (92 to 99) form a run of eight members, all tagged for
        /// TImp.Solde only.
        /// </summary>
        [Description("Date début des soldes ou des promotions")]
        [TagTImp(TImp.Solde)]
        DateDebutSolde = 92,
        [Description("Date fin des soldes ou des promotions")]
        [TagTImp(TImp.Solde)]
        DateFinSolde = 93,
        [Description("prix de vente soldé")]
        [TagTImp(TImp.Solde)]
        PVS = 94,
        [Description("Promo")]
        [TagTImp(TImp.Solde)]
        Promo = 95,
        [Description("Solde en magasin")]
        [TagTImp(TImp.Solde)]
        SoldeEnMagasin = 96,
        [Description("Solde en boutique internet")]
        [TagTImp(TImp.Solde)]
        SoldeInternet = 97,
        /// <summary>
        /// CodePromo (98) and codepromo (174) differ only in letter case and carry different tags.
        /// A case-sensitive name lookup keeps them apart; a case-insensitive one cannot tell them
        /// apart.
        /// </summary>
        [Description("Code promo")]
        [TagTImp(TImp.Solde)]
        CodePromo = 98,
        [Description("Pourcentage de solde")]
        [TagTImp(TImp.Solde)]
        P = 99,
        /// <summary>
        /// TypeDispo, StockFounisseur and DateDispo, like TypeDispoPack, DateDispoPack, DateMEP and
        /// VracTaille (121 to 124), carry exactly TImp.Modele and TImp.Disponibilite.
        /// </summary>
        [Description("Type de disponibilité en vrac")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        TypeDispo = 100,
        [Description("Stock fournisseur")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        StockFounisseur = 101,
        [Description("Date dispo en vrac")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        DateDispo = 102,
        /// <summary>
        /// PieceColis is the only member tagged for TImp.Colis alone.
        /// </summary>
        [Description("Nombre de pièces d'une taille dans le colis")]
        [TagTImp(TImp.Colis)]
        PieceColis = 103,
        /// <summary>
        /// NomGrille (104) is followed, much later, by NomGrille1 to NomGrille4 (323 to 326).
        /// NomGrilleN's description names colis grid N + 1, and all five share TImp.Modele,
        /// TImp.Colis and TImp.GrilleTaille.
        /// </summary>
        [Description("Nom de la grille colis 1")]
        [TagTImp(TImp.Modele | TImp.Colis | TImp.GrilleTaille)]
        NomGrille = 104,
        /// <summary>
        /// OrdreTaille carries TImp.Colis and TImp.GrilleTaille but not TImp.Modele.
        /// </summary>
        [Description("Position dans la grille de tailles")]
        [TagTImp(TImp.Colis | TImp.GrilleTaille)]
        OrdreTaille = 105,
        /// <summary>
        /// Vrac is tagged for TImp.Modele only, unlike VracTaille, which also has
        /// TImp.Disponibilite.
        /// </summary>
        [Description("Vrac")]
        [TagTImp(TImp.Modele)]
        Vrac = 106,
        [Description("Libellé des débits")]
        [TagTImp(TImp.Vente)]
        LibelleVente = 107,
        /// <summary>
        /// AnnuleEntCde is for the two order kinds; AnnuleLigCde adds TImp.Reservation to them.
        /// </summary>
        [Description("Pointeur d'annulation de commande")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        AnnuleEntCde = 108,
        [Description("Pointeur d'annulation de ligne commande")]
        [TagTImp(TImp.Commande | TImp.Reservation | TImp.CommandeTwo)]
        AnnuleLigCde = 109,
        /// <summary>
        /// GroupeGrille is the only member tagged for TImp.GrilleTaille alone.
        /// </summary>
        [Description("groupe de grilles de tailles (optionnel)")]
        [TagTImp(TImp.GrilleTaille)]
        GroupeGrille = 110,
        /// <summary>
        /// Indice to Hauteur (111 to 115) are all for TImp.Modele only. By their descriptions,
        /// Poids is in grams and Longueur, Largeur and Hauteur are in millimetres.
        /// </summary>
        [Description("Indice d'encombrement")]
        [TagTImp(TImp.Modele)]
        Indice = 111,
        [Description("Poids (en g)")]
        [TagTImp(TImp.Modele)]
        Poids = 112,
        [Description("Longueur (en mm)")]
        [TagTImp(TImp.Modele)]
        Longueur = 113,
        [Description("Largeur (en mm)")]
        [TagTImp(TImp.Modele)]
        Largeur = 114,
        [Description("Hauteur (en mm)")]
        [TagTImp(TImp.Modele)]
        Hauteur = 115,
        /// <summary>
        /// InternetTitreModele to SiteInternet (116 to 120) are the five members tagged for
        /// TImp.DescriptionInternet alone.
        /// </summary>
        [Description("Internet Titre Modèle")]
        [TagTImp(TImp.DescriptionInternet)]
        InternetTitreModele = 116,
        [Description("Internet Titre Critère")]
        [TagTImp(TImp.DescriptionInternet)]
        InternetTitreCritere = 117,
        [Description("Internet Description Critère")]
        [TagTImp(TImp.DescriptionInternet)]
        InternetDescriptionCritere = 118,
        [Description("Internet Description Modèle")]
        [TagTImp(TImp.DescriptionInternet)]
        InternetDescriptionModele = 119,
        [Description("Site Internet")]
        [TagTImp(TImp.DescriptionInternet)]
        SiteInternet = 120,
        [Description("Type de disponibilité en Pack")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        TypeDispoPack = 121,
        [Description("Date dispo en Pack")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        DateDispoPack = 122,
        [Description("Date de mise en production")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        DateMEP = 123,
        [Description("Vrac à la taille")]
        [TagTImp(TImp.Modele | TImp.Disponibilite)]
        VracTaille = 124,
        /// <summary>
        /// NoReservation and DateReservation are for TImp.Reservation only, while email (127) adds
        /// TImp.Client.
        /// </summary>
        [Description("Code de réservation")]
        [TagTImp(TImp.Reservation)]
        NoReservation = 125,
        [Description("Date de réservation")]
        [TagTImp(TImp.Reservation)]
        DateReservation = 126,
        [Description("E-mail client")]
        [TagTImp(TImp.Reservation | TImp.Client)]
        email = 127,
        /// <summary>
        /// ecotaxe is tagged for TImp.Modele only; its description states the amount excludes tax.
        /// </summary>
        [Description("Montant de l'éco-participation (HT)")]
        [TagTImp(TImp.Modele)]
        ecotaxe = 128,
        /// <summary>
        /// P100Bon's description asks for a whole percentage, 30 for 30 %, the same scale Remise
        /// (302) states as 0 to 100.
        /// </summary>
        [Description("Pourcentage du bon (exp : 30 pour 30 %)")]
        [TagTImp(TImp.ChequeCad)]
        P100Bon = 129,
        /// <summary>
        /// TagVente is tagged for TImp.Vente only.
        /// </summary>
        [Description("Tag de ventes (ou numéro extérieur)")]
        [TagTImp(TImp.Vente)]
        TagVente = 130,
        /// <summary>
        /// Ident through CompteDeb (131 to 170) is an unbroken run of members tagged for
        /// TImp.Client only.
        /// </summary>
        [Description("Identifiant")]
        [TagTImp(TImp.Client)]
        Ident = 131,
        [Description("Mot de passe")]
        [TagTImp(TImp.Client)]
        MotDePasse = 132,
        [Description("Sexe")]
        [TagTImp(TImp.Client)]
        Sexe = 133,
        /// <summary>
        /// Tel1 to Tel3 take values 134 to 136, so TelN equals N + 133.
        /// </summary>
        [Description("Téléphone portable")]
        [TagTImp(TImp.Client)]
        Tel1 = 134,
        [Description("Téléphone fixe")]
        [TagTImp(TImp.Client)]
        Tel2 = 135,
        [Description("Téléphone sur l'adresse")]
        [TagTImp(TImp.Client)]
        Tel3 = 136,
        [Description("Fax sur l'adresse")]
        [TagTImp(TImp.Client)]
        Fax = 137,
        /// <summary>
        /// Adresse1 to Adresse3 take values 138 to 140, so AdresseN equals N + 137.
        /// </summary>
        [Description("Adresse 1")]
        [TagTImp(TImp.Client)]
        Adresse1 = 138,
        [Description("Adresse 2")]
        [TagTImp(TImp.Client)]
        Adresse2 = 139,
        [Description("Adresse 3")]
        [TagTImp(TImp.Client)]
        Adresse3 = 140,
        [Description("Code Postal")]
        [TagTImp(TImp.Client)]
        CodePostal = 141,
        [Description("Ville")]
        [TagTImp(TImp.Client)]
        Ville = 142,
        [Description("Pays")]
        [TagTImp(TImp.Client)]
        Pays = 143,
        /// <summary>
        /// The three day, month and year triples are interleaved. For triple i, Jour is 141 + 3i,
        /// Mois is 142 + 3i and Annee is 143 + 3i; for i = 2 that gives 147, 148 and 149.
        /// </summary>
        [Description("Jour 1")]
        [TagTImp(TImp.Client)]
        Jour1 = 144,
        [Description("Mois 1")]
        [TagTImp(TImp.Client)]
        Mois1 = 145,
        [Description("Année 1")]
        [TagTImp(TImp.Client)]
        Annee1 = 146,
        [Description("Jour 2")]
        [TagTImp(TImp.Client)]
        Jour2 = 147,
        [Description("Mois 2")]
        [TagTImp(TImp.Client)]
        Mois2 = 148,
        [Description("Année 2")]
        [TagTImp(TImp.Client)]
        Annee2 = 149,
        [Description("Jour 3")]
        [TagTImp(TImp.Client)]
        Jour3 = 150,
        [Description("Mois 3")]
        [TagTImp(TImp.Client)]
        Mois3 = 151,
        [Description("Année 3")]
        [TagTImp(TImp.Client)]
        Annee3 = 152,
        /// <summary>
        /// Critere1 to Critere3 follow at 153 to 155.
        /// </summary>
        [Description("Critère 1")]
        [TagTImp(TImp.Client)]
        Critere1 = 153,
        [Description("Critère 2")]
        [TagTImp(TImp.Client)]
        Critere2 = 154,
        [Description("Critère 3")]
        [TagTImp(TImp.Client)]
        Critere3 = 155,
        [Description("Mémo")]
        [TagTImp(TImp.Client)]
        Memo = 156,
        [Description("Date de création du client")]
        [TagTImp(TImp.Client)]
        DateCreation_Client = 157,
        [Description("Date de création de la carte")]
        [TagTImp(TImp.Client)]
        DateCreation_Carte = 158,
        [Description("Date de validité de la carte")]
        [TagTImp(TImp.Client)]
        DateValidite_Carte = 159,
        /// <summary>
        /// NArticle to CompteDeb (160 to 170) close the Client run; they sit beside the identity
        /// and address members in the same Client-only block.
        /// </summary>
        [Description("Nombre d'articles sur la carte")]
        [TagTImp(TImp.Client)]
        NArticle = 160,
        [Description("Nombre de passages sur la carte")]
        [TagTImp(TImp.Client)]
        NPassage= 161,
        [Description("Nombre de points sur la carte")]
        [TagTImp(TImp.Client)]
        NPoint = 162,
        [Description("Somme des ventes sur la carte")]
        [TagTImp(TImp.Client)]
        Vente = 163,
        [Description("Montant cadeaux sur la carte")]
        [TagTImp(TImp.Client)]
        MontantCadeaux = 164,
        [Description("Nombre total d'articles avec la carte")]
        [TagTImp(TImp.Client)]
        TArticle = 165,
        [Description("Nombre total de passages avec la carte")]
        [TagTImp(TImp.Client)]
        TPassage = 166,
        [Description("Somme totale des ventes avec la carte")]
        [TagTImp(TImp.Client)]
        TVente = 167,
        [Description("Pourcentage de remise sur la carte")]
        [TagTImp(TImp.Client)]
        PRem = 168,
        [Description("Type de carte")]
        [TagTImp(TImp.Client)]
        TypeCarte = 169,
        [Description("Compte débiteur de départ")]
        [TagTImp(TImp.Client)]
        CompteDeb = 170,
        /// <summary>
        /// PVHT repeats PV's six kinds.
        /// </summary>
        [Description("Prix de ventes HT")]
        [TagTImp(TImp.Modele | TImp.Commande | TImp.Reception |
            TImp.RecCde | TImp.ChangementPrix | TImp.CommandeTwo)]
        PVHT = 171,
        /// <summary>
        /// MCodeRef and CCodeRef are both tagged for TImp.Modele only.
        /// </summary>
        [Description("(non fonctionnel)Code Référence du modele")]
        [TagTImp(TImp.Modele)]
        MCodeRef = 172,
        [Description("(non fonctionnel)Code Référence du critére")]
        [TagTImp(TImp.Modele)]
        CCodeRef = 173,
        /// <summary>
        /// codepromo is tagged for TImp.Vente only, while CodePromo is for TImp.Solde only.
        /// </summary>
        [Description("Code promo (N,S,P,R)")]
        [TagTImp(TImp.Vente)]
        codepromo = 174,
        /// <summary>
        /// siret, raisonsociale, code_naf and tva_intra (175 to 178) extend the Client-only fields
        /// past the earlier run.
        /// </summary>
        [Description("Siret")]
        [TagTImp(TImp.Client)]
        siret = 175,
        [Description("Raison Sociale")]
        [TagTImp(TImp.Client)]
        raisonsociale = 176,
        [Description("Code Naf (APE)")]
        [TagTImp(TImp.Client)]
        code_naf = 177,
        [Description("Tva intracommunautaire")]
        [TagTImp(TImp.Client)]
        tva_intra = 178,
        /// <summary>
        /// ZoneModele and ZoneCritmod are a model-level and criterion-level pair, both for
        /// TImp.Modele only.
        /// </summary>
        [Description("Zonage au niveau modèle")]
        [TagTImp(TImp.Modele)]
        ZoneModele = 179,
        [Description("Zonage au niveau critère")]
        [TagTImp(TImp.Modele)]
        ZoneCritmod = 180,
        /// <summary>
        /// The first of the four classification labels has no numeric suffix: libelleRFS is 181,
        /// and libelleRFS2 to libelleRFS4 are 182 to 184.
        /// </summary>
        [Description("Libelle de la classification 1")]
        [TagTImp(TImp.Modele)]
        libelleRFS = 181,
        [Description("Libelle de la classification 2")]
        [TagTImp(TImp.Modele)]
        libelleRFS2 = 182,
        [Description("Libelle de la classification 3")]
        [TagTImp(TImp.Modele)]
        libelleRFS3 = 183,
        [Description("Libelle de la classification 4")]
        [TagTImp(TImp.Modele)]
        libelleRFS4 = 184,
        /// <summary>
        /// EnteteCdeLien shares the two order kinds with EnteteCde but not EnteteCde's transfer and
        /// receipt kinds.
        /// </summary>
        [Description("Tag de lien entre les commandes")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        EnteteCdeLien = 185,
        /// <summary>
        /// CodeDouane and PaysOrigine (186, 187) are for TImp.Modele only.
        /// </summary>
        [Description("Code douane")]
        [TagTImp(TImp.Modele)]
        CodeDouane = 186,
        [Description("Pays d'origine")]
        [TagTImp(TImp.Modele)]
        PaysOrigine = 187,
        /// <summary>
        /// memo (188) and Memo (156) differ only in letter case. memo carries five document kinds,
        /// whereas Memo is for TImp.Client only.
        /// </summary>
        [Description("Mémo du bon")]
        [TagTImp(TImp.Commande | TImp.Reception | TImp.RecCde |
            TImp.ChangementPrix | TImp.CommandeTwo)]
        memo = 188,
        /// <summary>
        /// ld_adresse, ld_Email, ld_SMS and ld_tel take values 189 to 192, all for TImp.Client
        /// only.
        /// </summary>
        [Description("LD Publicité par courrier")]
        [TagTImp(TImp.Client)]
        ld_adresse = 189,
        [Description("LD Publicité par courriel (e-mail)")]
        [TagTImp(TImp.Client)]
        ld_Email = 190,
        [Description("LD Publicité par SMS/MMS")]
        [TagTImp(TImp.Client)]
        ld_SMS = 191,
        [Description("LD Publicité par appel téléphonique")]
        [TagTImp(TImp.Client)]
        ld_tel = 192,
        /// <summary>
        /// ModPropriete values follow no single offset. For N from 1 to 20 the value is 192 + N
        /// (193 to 212); for 21 to 40 it is 213 + N (234 to 253); for 41 to 60 it is 240 + N (281
        /// to 300). All sixty are for TImp.Modele only.
        /// </summary>
        [Description("Propriété Modèle (<MPro1>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete1 = 193,
        [Description("Propriété Modèle (<MPro2>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete2 = 194,
        [Description("Propriété Modèle (<MPro3>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete3 = 195,
        [Description("Propriété Modèle (<MPro4>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete4 = 196,
        [Description("Propriété Modèle (<MPro5>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete5 = 197,
        [Description("Propriété Modèle (<MPro6>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete6 = 198,
        [Description("Propriété Modèle (<MPro7>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete7 = 199,
        [Description("Propriété Modèle (<MPro8>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete8 = 200,
        [Description("Propriété Modèle (<MPro9>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete9 = 201,
        [Description("Propriété Modèle (<MPro10>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete10 = 202,
        [Description("Propriété Modèle (<MPro11>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete11 = 203,
        [Description("Propriété Modèle (<MPro12>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete12 = 204,
        [Description("Propriété Modèle (<MPro13>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete13 = 205,
        [Description("Propriété Modèle (<MPro14>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete14 = 206,
        [Description("Propriété Modèle (<MPro15>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete15 = 207,
        [Description("Propriété Modèle (<MPro16>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete16 = 208,
        [Description("Propriété Modèle (<MPro17>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete17 = 209,
        [Description("Propriété Modèle (<MPro18>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete18 = 210,
        [Description("Propriété Modèle (<MPro19>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete19 = 211,
        [Description("Propriété Modèle (<MPro20>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete20 = 212,
        /// <summary>
        /// CritPropriete1 to CritPropriete20 take values 213 to 232 (212 + N), directly after
        /// ModPropriete20. CritPropriete21 to CritPropriete40 resume at 303 (282 + N).
        /// </summary>
        [Description("Propriété critère (<CPro1>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete1 = 213,
        [Description("Propriété critère (<CPro2>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete2 = 214,
        [Description("Propriété critère (<CPro3>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete3 = 215,
        [Description("Propriété critère (<CPro4>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete4 = 216,
        [Description("Propriété critère (<CPro5>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete5 = 217,
        [Description("Propriété critère (<CPro6>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete6 = 218,
        [Description("Propriété critère (<CPro7>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete7 = 219,
        [Description("Propriété critère (<CPro8>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete8 = 220,
        [Description("Propriété critère (<CPro9>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete9 = 221,
        [Description("Propriété critère (<CPro10>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete10 = 222,
        [Description("Propriété critère (<CPro11>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete11 = 223,
        [Description("Propriété critère (<CPro12>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete12 = 224,
        [Description("Propriété critère (<CPro13>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete13 = 225,
        [Description("Propriété critère (<CPro14>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete14 = 226,
        [Description("Propriété critère (<CPro15>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete15 = 227,
        [Description("Propriété critère (<CPro16>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete16 = 228,
        [Description("Propriété critère (<CPro17>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete17 = 229,
        [Description("Propriété critère (<CPro18>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete18 = 230,
        [Description("Propriété critère (<CPro19>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete19 = 231,
        [Description("Propriété critère (<CPro20>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete20 = 232,
        /// <summary>
        /// Libellefour sits between the first criterion block and ModPropriete21, which is why the
        /// model property values jump from 212 to 234.
        /// </summary>
        [Description("Taille Fourn/Libellé de la taille du fournisseur")]
        [TagTImp(TImp.Modele)]
        Libellefour = 233,
        /// <summary>
        /// ModPropriete21 opens the second model block at 234, so ModPropriete21 is 213 + 21.
        /// </summary>
        [Description("Propriété Modèle (<MPro21>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete21 = 234,
        [Description("Propriété Modèle (<MPro22>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete22 = 235,
        [Description("Propriété Modèle (<MPro23>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete23 = 236,
        [Description("Propriété Modèle (<MPro24>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete24 = 237,
        [Description("Propriété Modèle (<MPro25>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete25 = 238,
        [Description("Propriété Modèle (<MPro26>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete26 = 239,
        [Description("Propriété Modèle (<MPro27>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete27 = 240,
        [Description("Propriété Modèle (<MPro28>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete28 = 241,
        [Description("Propriété Modèle (<MPro29>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete29 = 242,
        [Description("Propriété Modèle (<MPro30>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete30 = 243,
        [Description("Propriété Modèle (<MPro31>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete31 = 244,
        [Description("Propriété Modèle (<MPro32>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete32 = 245,
        [Description("Propriété Modèle (<MPro33>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete33 = 246,
        [Description("Propriété Modèle (<MPro34>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete34 = 247,
        [Description("Propriété Modèle (<MPro35>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete35 = 248,
        [Description("Propriété Modèle (<MPro36>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete36 = 249,
        [Description("Propriété Modèle (<MPro37>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete37 = 250,
        [Description("Propriété Modèle (<MPro38>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete38 = 251,
        [Description("Propriété Modèle (<MPro39>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete39 = 252,
        [Description("Propriété Modèle (<MPro40>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete40 = 253,
        /// <summary>
        /// ChefClient and GroupeFamilleClient (254, 255) are two more TImp.Client-only members
        /// outside the main Client run.
        /// </summary>
        [Description("Chef de famille")]
        [TagTImp(TImp.Client)]
        ChefClient = 254,
        [Description("Groupe famille")]
        [TagTImp(TImp.Client)]
        GroupeFamilleClient = 255,
        /// <summary>
        /// Ensemble is tagged for TImp.Vente only.
        /// </summary>
        [Description("Type de remise par ensemble")]
        [TagTImp(TImp.Vente)]
        Ensemble = 256,
        /// <summary>
        /// libelleligcde shares the two order kinds with LigCdePolaris.
        /// </summary>
        [Description("Libelle de la ligne de commande")]
        [TagTImp(TImp.Commande | TImp.CommandeTwo)]
        libelleligcde = 257,
        /// <summary>
        /// codeniveau1 to codeniveau8 take values 258 to 265, so codeniveauN equals 257 + N. All
        /// are for TImp.RFS only.
        /// </summary>
        [Description("code du niveau 1 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau1 = 258,
        [Description("code du niveau 2 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau2 = 259,
        [Description("code du niveau 3 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau3 = 260,
        [Description("code du niveau 4 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau4 = 261,
        [Description("code du niveau 5 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau5 = 262,
        [Description("code du niveau 6 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau6 = 263,
        [Description("code du niveau 7 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau7 = 264,
        [Description("code du niveau 8 de classification")]
        [TagTImp(TImp.RFS)]
        codeniveau8 = 265,
        /// <summary>
        /// libelleniveauN equals codeniveauN + 8, for example 266 for level 1 and 273 for level 8.
        /// </summary>
        [Description("Libellé du niveau 1 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau1 = 266,
        [Description("Libellé du niveau 2 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau2 = 267,
        [Description("Libellé du niveau 3 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau3 = 268,
        [Description("Libellé du niveau 4 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau4 = 269,
        [Description("Libellé du niveau 5 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau5 = 270,
        [Description("Libellé du niveau 6 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau6 = 271,
        [Description("Libellé du niveau 7 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau7 = 272,
        [Description("Libellé du niveau 8 de classification")]
        [TagTImp(TImp.RFS)]
        libelleniveau8 = 273,
        /// <summary>
        /// optionsClassification (274) closes the TImp.RFS run after the eight label members.
        /// </summary>
        [Description("Options (Classification)")]
        [TagTImp(TImp.RFS)]
        optionsClassification = 274,
        /// <summary>
        /// qtebudget, montantbudget and codeClabudget (275 to 277) are tagged for TImp.Budget
        /// alone. Code_Marque (301) is tagged the same way, while Collection and Code_Fournisseur
        /// also carry TImp.Budget alongside other kinds.
        /// </summary>
        [Description("Quantité Budget")]
        [TagTImp(TImp.Budget)]
        qtebudget = 275,
        [Description("Montant Budget")]
        [TagTImp(TImp.Budget)]
        montantbudget = 276,
        [Description("Code de classification du budget")]
        [TagTImp(TImp.Budget)]
        codeClabudget = 277,
        /// <summary>
        /// qteCdeShowroom, qteEclatShowroom and dateCdeShowroom (278 to 280) are for TImp.Modele
        /// only.
        /// </summary>
        [Description("Quantité en commande (Showroom seulement)")]
        [TagTImp(TImp.Modele)]
        qteCdeShowroom = 278,
        [Description("Quantité d'éclatement (Showroom seulement)")]
        [TagTImp(TImp.Modele)]
        qteEclatShowroom = 279,
        [Description("Date de réception prévisionnelle (Showroom seulement)")]
        [TagTImp(TImp.Modele)]
        dateCdeShowroom = 280,
        /// <summary>
        /// ModPropriete41 opens the third model block at 281, so ModPropriete41 is 240 + 41.
        /// </summary>
        [Description("Propriété Modèle (<MPro41>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete41 = 281,
        [Description("Propriété Modèle (<MPro42>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete42 = 282,
        [Description("Propriété Modèle (<MPro43>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete43 = 283,
        [Description("Propriété Modèle (<MPro44>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete44 = 284,
        [Description("Propriété Modèle (<MPro45>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete45 = 285,
        [Description("Propriété Modèle (<MPro46>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete46 = 286,
        [Description("Propriété Modèle (<MPro47>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete47 = 287,
        [Description("Propriété Modèle (<MPro48>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete48 = 288,
        [Description("Propriété Modèle (<MPro49>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete49 = 289,
        [Description("Propriété Modèle (<MPro50>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete50 = 290,
        [Description("Propriété Modèle (<MPro51>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete51 = 291,
        [Description("Propriété Modèle (<MPro52>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete52 = 292,
        [Description("Propriété Modèle (<MPro53>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete53 = 293,
        [Description("Propriété Modèle (<MPro54>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete54 = 294,
        [Description("Propriété Modèle (<MPro55>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete55 = 295,
        [Description("Propriété Modèle (<MPro56>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete56 = 296,
        [Description("Propriété Modèle (<MPro57>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete57 = 297,
        [Description("Propriété Modèle (<MPro58>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete58 = 298,
        [Description("Propriété Modèle (<MPro59>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete59 = 299,
        [Description("Propriété Modèle (<MPro60>)")]
        [TagTImp(TImp.Modele)]
        ModPropriete60 = 300,
        /// <summary>
        /// Code_Marque is for TImp.Budget only, whereas Marque (27) carries eleven kinds and no
        /// TImp.Budget.
        /// </summary>
        [Description("Code marque")]
        [TagTImp(TImp.Budget)]
        Code_Marque=301,
        /// <summary>
        /// Remise is tagged for TImp.Modele only; its description bounds it from 0 to 100.
        /// </summary>
        [Description("Remise % de 0 à 100")]
        [TagTImp(TImp.Modele)]
        Remise = 302,
        /// <summary>
        /// CritPropriete21 opens the second criterion block at 303, so CritPropriete21 is 282 + 21.
        /// </summary>
        [Description("Propriété critère (<CPro21>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete21 = 303,
        [Description("Propriété critère (<CPro22>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete22 = 304,
        [Description("Propriété critère (<CPro23>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete23 = 305,
        [Description("Propriété critère (<CPro24>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete24 = 306,
        [Description("Propriété critère (<CPro25>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete25 = 307,
        [Description("Propriété critère (<CPro26>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete26 = 308,
        [Description("Propriété critère (<CPro27>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete27 = 309,
        [Description("Propriété critère (<CPro28>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete28 = 310,
        [Description("Propriété critère (<CPro29>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete29 = 311,
        [Description("Propriété critère (<CPro30>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete30 = 312,
        [Description("Propriété critère (<CPro31>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete31 = 313,
        [Description("Propriété critère (<CPro32>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete32 = 314,
        [Description("Propriété critère (<CPro33>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete33 = 315,
        [Description("Propriété critère (<CPro34>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete34 = 316,
        [Description("Propriété critère (<CPro35>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete35 = 317,
        [Description("Propriété critère (<CPro36>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete36 = 318,
        [Description("Propriété critère (<CPro37>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete37 = 319,
        [Description("Propriété critère (<CPro38>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete38 = 320,
        [Description("Propriété critère (<CPro39>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete39 = 321,
        [Description("Propriété critère (<CPro40>)")]
        [TagTImp(TImp.Modele)]
        CritPropriete40 = 322,
        /// <summary>
        /// NomGrille1 to NomGrille4 repeat NomGrille's three kinds.
        /// </summary>
        [Description("Nom de la grille colis 2 (Showroom)")]
        [TagTImp(TImp.Modele | TImp.Colis | TImp.GrilleTaille)]
        NomGrille1 = 323,
        [Description("Nom de la grille colis 3 (Showroom)")]
        [TagTImp(TImp.Modele | TImp.Colis | TImp.GrilleTaille)]
        NomGrille2 = 324,
        [Description("Nom de la grille colis 4 (Showroom)")]
        [TagTImp(TImp.Modele | TImp.Colis | TImp.GrilleTaille)]
        NomGrille3 = 325,
        [Description("Nom de la grille colis 5 (Showroom)")]
        [TagTImp(TImp.Modele | TImp.Colis | TImp.GrilleTaille)]
        NomGrille4 = 326,
        /// <summary>
        /// garantielegale and garantiedure (327, 328) are for TImp.Modele only.
        /// </summary>
        [Description("Garantie légale de conformité")]
        [TagTImp(TImp.Modele)]
        garantielegale = 327,
        [Description("Durée légale de conformité")]
        [TagTImp(TImp.Modele)]
        garantiedure = 328,
        /// <summary>
        /// ObjectifValeur, ObjectifDate and ObjectifVendeur (329 to 331) are tagged for
        /// TImp.Objectif alone, a kind that Magasin also carries. ObjectifVendeur holds the highest
        /// value, so the next member would take 332.
        /// </summary>
        [Description("Objectif")]
        [TagTImp(TImp.Objectif)]
        ObjectifValeur = 329,
        [Description("Date Objectif")]
        [TagTImp(TImp.Objectif)]
        ObjectifDate = 330,
        [Description("Code Vendeur")]
        [TagTImp(TImp.Objectif)]
        ObjectifVendeur = 331
    }

}
