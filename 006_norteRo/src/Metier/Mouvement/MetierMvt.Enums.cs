/*
 * Declares the enumerations nested in MetierMvt that classify stock and label movements, their
 * cession-price, transfer and entry policies, price-entry flags, movement direction and the web
 * transfer types and statuses, plus one callback type. Most members carry a Description attribute
 * with the French text for the value, so the number is what is stored and compared while the
 * description is what is displayed. Some numbers are shared, both between enums (the two transfer
 * policies) and inside one enum (Aucune and Defaut), which matters to any code that casts a value
 * or turns it back into a name.
 */
#region usings
using System;
using System.Collections; // pour ArrayList
using System.Collections.Generic;
using System.ComponentModel;
using IOLicence;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using Boolean = System.Boolean;
using Byte = System.Byte;
using Char = System.Char;
using Decimal = System.Decimal;
using Double = System.Double;
using Enum = System.Enum;
using Environment = System.Environment;
using Int16 = System.Int16;
using Int32 = System.Int32;
using Int64 = System.Int64;
using Object = System.Object;
using SByte = System.SByte;
using Single = System.Single;
using String = System.String;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;
using UInt64 = System.UInt64;

#endregion



namespace norteRo.Metier.Mouvement
{
	/// <summary>
	/// Type principal des opéations de mouvement de stocks et d'étiquettes
	/// </summary>
	public partial class MetierMvt : CMetier, IOptionOArondi
	{
		#region Events

		/// <summary>
		/// Handler signature with no return value that receives a List&lt;long&gt; of movement
		/// numbers.
		/// </summary>
		public delegate void EndCloture(List<long> noMvtMagasins);

		#endregion

		#region Enums

		#region CloneType Enum

		/// <summary>
		/// No explicit values are given, so the members are numbered 0 to 3 in declaration order
		/// and inserting one renumbers those after it.
		/// </summary>
		public enum CloneType
		{
			Annule,
			CollectionMagasin,//un mvt par magasin
			Brouillon,
			BrouillonClone,
		}

		#endregion

		/// <summary>
		/// Types Réels de mouvements.
		/// </summary>
		public enum TypeRealMvt
		{
			/// <summary>
			/// From ReceptionFournisseur to ReceptionStock the values are single bits 1 to 128, so
			/// each can be tested with a bitwise and even though the enum has no Flags attribute.
			/// </summary>
			Aucune = 0,

			[Description("Réceptions fournisseurs")]
			ReceptionFournisseur = 1,
			[Description("Corrections de stock de stocks")]
			AjustementStock = 2,
			[Description("Changements de tarifications")]
			Tarification = 4,
			[Description("Demandes d'étiquettes")]
			Etiquette = 8,
			[Description("Commandes fournisseurs")]
			CommandeFournisseur = 16,
			[Description("Préparation de transfert ou Commandes internes")]
			CommandeInterne = 32,
			[Description("Transferts de marchandises")]
			EmissionStock = 64,
			[Description("Réceptions et contrôles de transfert")]
			ReceptionStock = 128,
			/// <summary>
			/// Devis is 128 + 32 = 160, CommmandeClient 176 = 128 + 32 + 16 and VenteClient 128 +
			/// 64 = 192, so they reuse the bits of single-bit members and a test on bit 128 also
			/// matches all three.
			/// </summary>
			[Description("Devis clients")]
			Devis = ReceptionStock + 32,
			[Description("Commandes clients")]
			CommmandeClient = 176,
			[Description("Rétrocession et ventes en gros")]
			VenteClient = ReceptionStock + 64,

			/// <summary>
			/// Virtuel is 240 = 128 + 64 + 32 + 16, and TmpReception follows at 241, which also
			/// sets the ReceptionFournisseur bit 1.
			/// </summary>
			[Description("Type virtuel")]
			Virtuel = 240,

			[Description("Type temporaire")]
			TmpReception = Virtuel + 1,

			// Documents of the sales tables (entmvt/ligmvt/detmvt), whose lines 009 prints as labels.
			[Description("Ventes")]
			Vente = 256,
			/// <summary>
			/// From Vente on the values are again single bits, 256 to 2048, all above the 241 of
			/// TmpReception.
			/// </summary>
			[Description("Avoirs")]
			Avoir = 512,
			[Description("Préparations de ventes")]
			PreparationVente = 1024,
			[Description("Pré-ventes")]
			PreVente = 2048
		}

		/// <summary>
		/// Les Types Universaux des mouvements de stocks et étiquettes
		/// </summary>
		public enum TypeUniversalMvt
		{
			/// <summary>
			/// Values are explicit and not consecutive; the text before '=' in each Description is
			/// the short code shown to users, and from CommandInterne on it differs from the member
			/// name, for example CommandInterne shows CTR and EmissionTra shows ETR.
			/// </summary>
			Aucun = 0,

			[Description("LD = Réception directe de saison")]
			LD = 4097,
			[Description("LC = Réception sur commande de saison")]
			LC = 4098,
			[Description("LB = Réception de saison par codes barres")]
			LB = 4099,

			[Description("LBD = Réception directe de saison par cb")]
			LBD = 4107,
			[Description("LBC = Réception sur commande de saison par cb")]
			LBC = 4108,
			[Description("RLC = Réception sur commandes de réassort")]
			RLC = 4109,
			[Description("ABU = Correction de stock de bon de réception par l'utilisateur")]
			ABU = 4159,
			[Description("RLD = Réception directe de réassort")]
			RLD = 4160,
			[Description("RLB = Réception de réassort par codes barres")]
			RLB = 4162,
			[Description("RBD = Réception directe de réassort par cb")]
			RBD = 4163,
			[Description("RBC = Réception sur commande de réassort par cb")]
			RBC = 4164,
			[Description("ARU = Correction de stock de bon de réassort par l'utilisateur")]
			ARU = 4223,
			[Description("AT = Correction de stock sur transferts")]
			AT = 4224,
			[Description("AE = Correction de stock")]
			AE = 8322,
			[Description("AI = Correction de stock sur inventaires")]
			AI = 8323,
			[Description("AV = Correction de stock sur les ventes")]
			AV = 8324,
			[Description("RF = Retour fournisseur")]
			RF = 8325,
			[Description("RB = Retour fournisseur par codes barres")]
			RB = 8326,
			[Description("ABE = Correction de stock par codes barres")]
			ABE = 8327,
			[Description("RS = Reprise de stock")]
			RS = 8328,
			[Description("AN = Corrections de stock sur stocks négatifs")]
			AN = 8329,
			[Description("LOT = Transfert des modèles dans les lots")]
			LOT = 8330,
			[Description("ECL = Éclatement des lots vers leur modèle d'origine")]
			ECL = 8331,
			[Description("RFD = Retour fournisseur des défectueux")]
			RFD = 8332,
			[Description("BDD = Bon pour destruction de défectueux")]
			BDD = 8333,
			[Description("AAU = Annulation d'une correction de stock par l'utilisateur")]
			AAU = 8447,

			[Description("CP = Changement de prix")]
			CP = 16640,
			[Description("CT = Création de modèles avec tarification")]
			CT = 16641,

			[Description("PS = Demande d'étiquettes de soldes")]
			PS = 33026,
			[Description("ET = Demande d'étiquettes")]
			ET = 33027,

			[Description("SCD = Commande de saison")]
			SCD = 65536,

			[Description("SCP = Commande de saison annulée partiellement")]
			SCP = 65537,
			[Description("SCA = Commande de saison annulée")]
			SCA = 65538,
			[Description("SCR = Commande entièrement reçue")]
			SCR = 65539,
			[Description("SRP = Commande reçue et annulée")]
			SRP = 65540,

			[Description("RCD = Commande de réassort")]
			RCD = 65792,
			[Description("RCP = Commande de réassort annulée partiellement")]
			RCP = 65793,
			[Description("RCA = Commande de réassort annulée")]
			RCA = 65794,
			[Description("RCR = Commande de réassort entièrement reçue")]
			RCR = 65795,
			[Description("RRP = Commande de réassort reçue et annulée")]
			RRP = 65796,


			[Description("CTR = Commande interne")]
			CommandInterne = 2097152,
			[Description("PTR = Préparation de marchandises de stock")]
			PrepaTra = 2097153,

			[Description("VCT = Commande interne avec vente à un autre magasin")]
			CommandInterneVte = 2101248,
			[Description("VPT = Préparation de marchandises de stock à un autre magasin")]
			PrepaTraVte = 2101249,
			[Description("VPR = Préparation de marchandises sur une commande fournisseur")]
			PrepaVteCdeTra = 2101505,

			[Description("ETR = Transferts de marchandises")]
			EmissionTra = 4194304,

			[Description("VTR = Ventes à un autre magasin")]
			EmissionVteTra = 4198400,
			[Description("VCR = Ventes à un autre magasin sur une commande fournisseur")]
			EmissionVteCdeTra = 4198657,
			[Description("ECA = Correction automatique")]
			EmissionCorrectionAutoTra = 4259585,
			[Description("ERT = Retour de stock après un VTR (génération d'un avoir)")]
			EmissionRet = 4202496,
			/// <summary>
			/// The short code AN is used by AN and by AnnulationETra, AnnulationRTra and
			/// AnnulationVteEnGros, and RCA by both RCA and ReceptionCorrectionAutoTra, so a short
			/// code does not identify a single member.
			/// </summary>
			[Description("AN = Annulation de transfert")]
			AnnulationETra = 4259839,

			[Description("RTR = Réceptions de transferts")]
			ReceptionTra = 8388608,

			[Description("ATR = Achat à un autre magasin")]
			ReceptionAchTra = 8392704,
			[Description("ACR = Achat à un autre magasin sur une commande fournisseur")]
			ReceptionAchCdeTra = 8392961,
			[Description("RCA = Correction automatique")]
			ReceptionCorrectionAutoTra = 8453889,
			[Description("RRT = Retour de stock après un VTR (génération d'un avoir)")]
			ReceptionRet = 8396800,
			[Description("AN = Annulation de transfert")]
			AnnulationRTra = 8454143,

			[Description("DCG = Devis client")]
			Devis = 10489856,
			[Description("CCG = Commande client")]
			CdeClient = 11538432,
			[Description("RCG = Rétrocession")]
			Retrocession = 12587008,
			[Description("RMR = Retour de marchandises rétrocédées")]
			RetrocessionAvoir = 12591104,
			[Description("VEG = Vente en gros")]
			VteEnGros = 12582913,
			[Description("AN = Annulation de transfert")]
			AnnulationVteEnGros = 12648447,

			[Description("VA = Contrôle et validation des transferts")]
			ControleTra = 15728640,
			[Description("VCI = Contrôle et validation de commande interne")]
			ControleTraCI = 15728641,
			[Description("VRE = Contrôle et validation de réception de stock sur transfert")]
			ControleTraRE = 15728642,

			[Description("TRT = réception temporaire n'affecte pas le stock")]
			TmpReception = 15794176,
			// Named by MetierMvt.MiseTransfertBarre but missing here: the receptions written back on the
			// stores that supplied an import (counter-transfer), and the reception side of an
			// imported sale.
			RessourcesReceptionStock = 8388609,
			/// <summary>
			/// Like RessourcesReceptionStock, this member has no Description attribute, unlike
			/// every other non-zero member of the enum.
			/// </summary>
			AssImpVenteReception = 8388610,
		}

		/// <summary>
		/// Politique de Prix de Cession appliquée aux magasins distants.
		/// </summary>
		public enum PolitiquePrixCession
		{
			/// <summary>
			/// Pamp to Pva take the implicit values 1 to 5 after Aucune's 0; ManuelPamp restarts
			/// the count at 257, so ManuelPcf is 258 and ManuelPa 259.
			/// </summary>
			Aucune = 0x0,
			[Description("Pamp x Coefficient")]
			Pamp,
			[Description("PCF x Coefficient")]
			Pcf,
			[Description("Dernier PA x Coefficient")]
			Pa,
			[Description("Tarifications")]
			Tarification,
			[Description("Prix de vente boutique x Coefficient")]
			Pva,
			[Description("Manuel (defaut Pamp x Coefficient)")]
			ManuelPamp = 257,
			[Description("Manuel (defaut PCF x Coefficient)")]
			ManuelPcf,
			[Description("Manuel (defaut PA x Coefficient)")]
			ManuelPa,
			/// <summary>
			/// ManuelPva is set to 261 explicitly, which is 256 | 5, matching Pva; clearing bit
			/// 0x100 of a manual mode gives its base policy, e.g. 258 &amp; ~0x100 = 2 = Pcf.
			/// </summary>
			[Description("Manuel (Prix de vente boutique x Coefficient)")]
			ManuelPva = 261,
			// Named by the callers (MetierMvt.Accesseurs, .Saisie) but missing here: the bit of the manual
			// modes (ManuelX = ModeEnCours | X), and the policy of the types that have none.
			ModeEnCours = 0x100,
			Indefini = -1,
		}

		/// <summary>
		/// Politique de transferts entre les magasins
		/// </summary>
		public enum PolitiqueDeTransfert
		{
			/// <summary>
			/// TransfertDirect is 259 and the controlled variant 257; PolitiqueDeSaisie uses the
			/// same two numbers for the same names, so casting a value between the two enums keeps
			/// its name.
			/// </summary>
			[Description("Transfert direct")]
			TransfertDirect = 259,
			[Description("Transfert direct sur le magasin émetteur, avec un contrôle sur le magasin récepteur")]
			TransfertDirectEmetteurControleRecepteur = 257,
		}



		/// <summary>
		/// Politique de la SAISIE des transferts entre les magasins
		/// </summary>
		public enum PolitiqueDeSaisie
		{
			/// <summary>
			/// Aucune and Defaut are both 0, so they are the same value: a stored 0 cannot tell
			/// them apart, and converting 0 back to a name may give either.
			/// </summary>
			Aucune = 0,
			[Description("Transfert direct")]
			TransfertDirect = 259,
			[Description("Transfert direct sur le magasin émetteur, avec un contrôle sur le magasin récepteur")]
			TransfertDirectEmetteurControleRecepteur = 257,
			// Named by the callers (MetierMvt.MiseTransfertBarre, .Validation) but missing here: the policy of the
			// settings, the preparation only (no transfer written), the transfer by a carrier (the
			// reception is created later).
			Defaut = 0,
			/// <summary>
			/// EnregistrePreparation 256 and TransfertViaTransporteur 258 complete the range 256 to
			/// 259 with the two direct-transfer values.
			/// </summary>
			EnregistrePreparation = 256,
			TransfertViaTransporteur = 258,
		}


		/// <summary>
		/// PvDepot takes the implicit value 1 after Aucune's 0.
		/// </summary>
		public enum PolitiquePrixBoutique
		{
			[Description("Aucune")]
			Aucune = 0x0,
			[Description("Force la valeur du prix de vente du dépôt")]
			PvDepot,
		}


		#region SaisiePrix Enum

		/// <summary>
		/// Concernant les champs supplémentaires du fomulaire, 
		/// permet de choisir de montrer ou de fixer les prix.
		/// </summary>
		[Flags]
		public enum SaisiePrix
		{
			/// <summary>
			/// Auto is the empty set of bits and the others are distinct bits 1, 2, 4 and 8 that
			/// combine, e.g. FixePc | FixePv = 3; HasFlag(Auto) is true for every value, so test
			/// Auto by equality.
			/// </summary>
			Auto = 0,
			FixePc = 1 << 0,
			FixePv = 1 << 1,
			FixePvDepot = 1 << 2,
			// Named by MetierMvt.DetailsEtPrix: the sale price entered by hand.
			Pv = 1 << 3,
		}
		#endregion

		#region SensMvt Enum

		/// <summary>
		/// Le sens d'un mouvement, quantité nomrale au sens positif
		/// </summary>
		public enum SensMvt : Int32
		{
			/// <summary>
			/// A cast to int yields +1, -1 or 0 and so can act as a sign, e.g. (int)SensMvt.Debit *
			/// 5 = -5.
			/// </summary>
			Aucun = 0,
			Credit = 1,
			Debit = -1
		}

		#endregion

		#region WebConnect Enum

		
		/// <summary>
		/// This Description sits on the enum type itself; the members take the implicit values 0
		/// (CI) to 5 (RET), so reordering them changes the numbers.
		/// </summary>
		[Description("Type de mouvement de stocks entre les magasins")]
		public enum WebConnectTypesTransfert
		{
			[Description("Commande interne")]					CI,
			[Description("Préparation de transfert")]			PT,
			[Description("Commande interne avec gestion du coefficient sur prix d'achat")] VCI,
			[Description("Transfert direct")]					TR,
			[Description("Transfert direct avec gestion du coefficient sur prix d'achat")]	VTR,
			[Description("Retour de marchandise après un transfert avec gestion du coefficient sur prix d'achat")] RET,
		}
		
		/// <summary>
		/// VG is 0 and RVG 1, from declaration order.
		/// </summary>
		[Description("Type de mouvement type vente en gros")]
		public enum WebConnectTypesVenteEnGros
		{
			[Description("Vente en gros")]						VG,
			[Description("Retour sur des ventes en gros")]		RVG			
		}

		
		/// <summary>
		/// Fini is 0, so a default-initialized status reads as a finished transfer, not a pending
		/// one.
		/// </summary>
		[Description("État de la demande d'un transfert")]
		public enum WebConnectTransfertStatus
		{
			[Description("Transfert fini")]						Fini = 0,
			[Description("En attente d'acceptation")]			EnCours = 1,			
		}

		
		/// <summary>
		/// This enum and the next reuse the previous Description text; here OK is 0, so a default
		/// value reads as accepted.
		/// </summary>
		[Description("État de la demande d'un transfert")]
		public enum WebConnectTransfertDetailStatus
		{
			[Description("Transfert accepté")]						OK = 0,
			[Description("Transfert partiellement accepté")]		Partiel= 1,
			[Description("Transfert refusé")]						KO = 2,
			[Description("En attente d'acceptation")]			EnCours = 3,
			
		}

		
		[Description("État de la demande d'un transfert")]
		public enum WebConnectTransfertReceptionDetailStatus
		{
			/// <summary>
			/// Only OK is explicit; KO and Fini follow as 1 and 2.
			/// </summary>
			[Description("La réception/confirmation s'est bien déroulée")]			OK = 0,
			[Description("Impossible de recevoir/confirmer les quantités")]			KO,
			[Description("Impossible de recevoir/confirmer les quantités : le transfert est déjà fini !")]		Fini,
			

		}
		#endregion

		#endregion
	}
}
