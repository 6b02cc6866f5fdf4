/*
 * Rights of a user as bit flags in a 64-bit value: IORights.FromNames ORs the named members into
 * one value and IORights.ContainsAll checks held rights with a bitwise AND.
 */
using System;

namespace IOLicence
{
    /// <summary>
    /// User rights. A profile holds rights by name; a right written A | B stands for both.
    /// r_Default is the right every user has.
    /// </summary>
    [Flags]
    public enum CSTRights : long
    {
        /// <summary>
        /// Zero sets no bit, so (rights &amp; r_Default) == r_Default holds for any rights:
        /// ContainsAll always finds it held.
        /// </summary>
        r_Default = 0,
        /// <summary>
        /// Each member is one distinct bit, so OR-ing names never mixes rights; FromNames ignores a
        /// name like "3" that parses to a value not declared here.
        /// </summary>
        ADMIN = 1L << 0,
        Access_To_Desktop = 1L << 1,
        AuthorisationProcess = 1L << 2,
        CALCUL = 1L << 3,
        CODE_BARRE_INVENTAIRE = 1L << 4,
        ChgAnniversaireCli = 1L << 5,
        ChgAnniversaireCliReadOnly = 1L << 6,
        CliCompteDepart = 1L << 7,
        Compta = 1L << 8,
        FUSION_CLIENTS = 1L << 9,
        GEOLOCALISATION = 1L << 10,
        GESTION_DEFECTUEUX = 1L << 11,
        Gestion = 1L << 12,
        Gestion_Des_Journees_De_Vente_Edition = 1L << 13,
        INTERVENTION = 1L << 14,
        IOLICENCE1 = 1L << 15,
        Import_Export = 1L << 16,
        ListCarte = 1L << 17,
        MAJIMPBASE = 1L << 18,
        Menu_Excel_SaisieMasse = 1L << 19,
        Menu_Excel_SaisieMasse_AM = 1L << 20,
        Menu_MagasinEncaissement = 1L << 21,
        Menu_MagasinEncaissementAttente = 1L << 22,
        OptionDuplicata = 1L << 23,
        OptionDuplicataCli = 1L << 24,
        PREPARATION_INVENTAIRE = 1L << 25,
        RightGestnUtili = 1L << 26,
        SMS_AUTO = 1L << 27,
        Saisie_De_Vente_Carte = 1L << 28,
        UpdatePatch = 1L << 29,
        VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE = 1L << 30,
        VENTE_LE_VENDEUR_DE_LA_LIGNE_SUIVANTE_CHANGER_VENDEUR_POUR_ECRIRE = 1L << 31,
        /// <summary>
        /// Bits from 32 up need the long shift: an int shift 1 &lt;&lt; 32 would wrap to 1.
        /// </summary>
        VRF_MagasinEncaissement = 1L << 32,
        VRF_MagasinEncaissementAttente = 1L << 33,
        Visu_Tous_Points_de_vente = 1L << 34,
        Visu_Toutes_Les_Cabines = 1L << 35,
        WebAppShowroomCCV1 = 1L << 36,
        WebAppShowroomCCV2 = 1L << 37,
        tracetpe = 1L << 38,
    }
}
