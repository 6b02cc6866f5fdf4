using System;
using System.ComponentModel;

namespace mellaNia.Common
{
    /// <summary>
    /// Kinds of import (and EDI export) handled by the importers: one flag per kind, so that the
    /// fields (ChampDImportation) and options (OptionImportion) carry in TagTImp the mask of the
    /// kinds that accept them. Aucun is the empty mask, All every kind. The number of a kind is
    /// also the "type" kept with the MD5 of an imported file (filecontrol).
    /// </summary>
    [Flags]
    public enum TImp : long
    {
        Aucun = 0,
        [Description("Modèles")] Modele = 1L << 0,
        [Description("Commandes")] Commande = 1L << 1,
        [Description("Commandes (2)")] CommandeTwo = 1L << 2,
        [Description("Réceptions")] Reception = 1L << 3,
        [Description("Ventes")] Vente = 1L << 4,
        [Description("Réceptions de commandes")] RecCde = 1L << 5,
        [Description("Clients")] Client = 1L << 6,
        [Description("Changements de prix")] ChangementPrix = 1L << 7,
        [Description("Transferts")] Transfert = 1L << 8,
        [Description("Soldes")] Solde = 1L << 9,
        [Description("Réservations")] Reservation = 1L << 10,
        [Description("Disponibilités")] Disponibilite = 1L << 11,
        [Description("Descriptions internet")] DescriptionInternet = 1L << 12,
        [Description("Classification")] RFS = 1L << 13,
        [Description("Inventaires")] Inventaire = 1L << 14,
        [Description("Chèques cadeaux")] ChequeCad = 1L << 15,
        [Description("Colis")] Colis = 1L << 16,
        [Description("Objectifs")] Objectif = 1L << 17,
        [Description("Grilles de tailles")] GrilleTaille = 1L << 18,
        [Description("Budgets")] Budget = 1L << 19,
        [Description("Magasins")] Magasin = 1L << 20,
        [Description("Tailles")] Taille = 1L << 21,
        [Description("Marques")] Marque = 1L << 22,
        [Description("Collections")] Collection = 1L << 23,
        [Description("Saisons")] Saison = 1L << 24,
        [Description("Niveau 1")] Niv1 = 1L << 25,
        [Description("Niveau 2")] Niv2 = 1L << 26,
        [Description("Niveau 3")] Niv3 = 1L << 27,
        [Description("Niveau 4")] Niv4 = 1L << 28,
        [Description("Catégorie 1")] Cat1 = 1L << 29,
        [Description("Catégorie 2")] Cat2 = 1L << 30,
        [Description("Catégorie 3")] Cat3 = 1L << 31,
        [Description("Catégorie 4")] Cat4 = 1L << 32,
        [Description("Changements de modèle")] ChangementDeModele = 1L << 33,
        [Description("Acquittements de commande")] AcquittementCde = 1L << 34,
        [Description("Bons")] Bons = 1L << 35,
        [Description("Import SX3")] SX3IMPORT = 1L << 36,
        All = (1L << 37) - 1,
    }
}
