/*
 * Turns one line typed or scanned at the till into a list of matching records. Rechercher reads an
 * optional prefix letter (the letters are translated in the constructor) or a '*' sub-code, sets
 * Action and the stripped search term ChampRecherche, and calls the lookup helpers for that
 * action. If a prefixed action finds nothing, it falls back to searching every kind of record by
 * code, then by text. Each helper builds an SQL query whose first column is a TypeInformation
 * value and hands it to the business context's SQLReader with SQLReader_DatasTraitment as the row
 * callback. That callback turns rows into Retour* objects in the shared Informations list, while
 * action codes and gift cheques are added directly. No_Magasin, SystemeMetrique and Taille are
 * read during the search, so callers set them before calling Rechercher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RepGestionSQL;
using RepGestionBase;
using RepCommon;
using TemplateObjet;
using System.ComponentModel;
using LienSGBDM;
using TemplateObjet.API;
using TemplateObjet.ParamsControl.TypeParametre;
using System.Security.Cryptography;

namespace norteRo
{
    /// <summary>
    /// One instance keeps the state of its last search: Action, ChampRecherche, the raw input and
    /// the Informations list are all overwritten by each Rechercher call. Only the context swap at
    /// the start of Rechercher is under a lock, so two calls running on the same instance share
    /// these fields.
    /// </summary>
    public class QueVeuxTu
    {
        /// <summary>
        /// Numéro du magasin, pour les vendeurs
        /// </summary>
        private long _No_Magasin = 0;
        /// <summary>
        /// Store number inserted into the article stock join (a.no_magasin) and into the client
        /// IsMagasin subquery. With the default 0, the stock join looks for rows with a.no_magasin
        /// = 0, and the IsMagasin test is true for every cartemagasin row of the card type.
        /// </summary>
        public long No_Magasin
        {
            get
            {
                return _No_Magasin;
            }
            set
            {
                _No_Magasin = value;
            }
        }

        /// <summary>
        /// Set by Rechercher. It is Indeterminer when the input had no recognised prefix, or when a
        /// prefixed search found nothing. Otherwise it holds one flag or a combination such as
        /// Retour | Solde (1 | 2 = 3). Several TAction names share a value (Facto and
        /// Multiplicateur, Euro and RemiseP100, Pourcentage and P100, Remboursement and AutoReg,
        /// NumeroRemboursement and AutoRemiseP100, AnnuleProduit and DefectueP100, ChequeKdo and
        /// ChequeCadeau), so comparing with either name gives the same result.
        /// </summary>
        public TAction Action;

        /// <summary>
        /// Pairs an arbitrary parameter object with a type name string; instances are kept in the
        /// ParamsPlug list.
        /// </summary>
        public class ParamPlugRecherche
        {
            public object Params = null;

            public string TypeName = "";
        }

        /// <summary>
        /// Action à faire
        /// </summary>
        [Flags]
        public enum TAction : long
        {
            /// <summary>
            /// Aucune action
            /// </summary>
            Indeterminer = 0,
            /// <summary>
            /// Retour
            /// </summary>
            Retour = 1,
            /// <summary>
            /// Solde
            /// </summary>
            Solde = 2,
            /// <summary>
            /// Modification
            /// </summary>
            Modification = 4,
            /// <summary>
            /// Ouvrir fiche client
            /// </summary>
            Client = 8,
            /// <summary>
            /// Chercher un article
            /// </summary>
            Article = 16,
            /// <summary>
            /// Règlement
            /// </summary>
            Reglement = 32,
            /// <summary>
            /// C'est un multiplicateur
            /// </summary>
            Multiplicateur = 64,
            /// <summary>
            /// Code sous-famille
            /// </summary>
            Sous_famille = 128,
            /// <summary>
            /// Code bon
            /// </summary>
            Bon = 256,
            /// <summary>
            /// Code vendeur
            /// </summary>
            Vendeur = 512,
            /// <summary>
            /// Code modele
            /// </summary>
            Modele = 1024,
            /// <summary>
            /// Article ou modele
            /// </summary>
            ArticleModele = 2048,
            /// <summary>
            /// Une promotion
            /// </summary>
            Promo = 4096,
            /// <summary>
            /// Article défectueux
            /// </summary>
            Defectueux = 8192,
            /// <summary>
            /// Carte interne
            /// </summary>
            CarteInterne = 16384,
            /// <summary>
            /// Pour % de résultat des ventes en solde
            /// </summary>
            SoldeP100 = 32768,
            /// <summary>
            /// Pour % de résultat des ventes en promo
            /// </summary>
            PomoP100 = 65536,
            /// <summary>
            /// Pour % de remise
            /// </summary>
            RemiseP100 = 131072,
            /// <summary>
            /// Pour % de produit d'une quitance
            /// </summary>
            P100 = 262144,
            /// <summary>
            /// Pour % d'article défectueux
            /// </summary>
            DefectueP100 = 1048576,
            /// <summary>
            /// Pour faire un règlement auto par code
            /// </summary>
            AutoReg = 2097152,
            /// <summary>
            /// Pour faire une remise auto par code
            /// </summary>
            AutoRemiseP100 = 4194304,
            /// <summary>
            /// Remise article
            /// </summary>
            RemiseArticle = 8388608,
            /// <summary>
            /// Mouvement
            /// </summary>
            Mvt = 16777216,
            /// <summary>
            /// Code vente en point
            /// </summary>
            VenteEnPoint = 33554432,
            /// <summary>
            /// Commande caisse
            /// </summary>
            CommandeCaisse = 67108864,
            /// <summary>
            /// Code vente
            /// </summary>
            Vte = 134217728,
            /// <summary>
            /// Chèque cadeau
            /// </summary>
            ChequeCadeau = 268435456,
            /// <summary>
            /// Chèque cadeau (nom employé par la vente)
            /// </summary>
            ChequeKdo = ChequeCadeau,
            /// <summary>
            /// Vente simple de l'article (aucune action particulière)
            /// </summary>
            Vente = Indeterminer,
            /// <summary>
            /// Like Vente, an alias of Indeterminer (0). A mask test such as (Action &amp; VENDRE)
            /// != 0 can never be true, so a plain sale has to be recognised with == rather than a
            /// bit test.
            /// </summary>
            VENDRE = Indeterminer,
            /// <summary>
            /// Ajout sans ticket service
            /// </summary>
            AjouteSansTicketService = 1L << 29,
            /// <summary>
            /// Ajouter l'article
            /// </summary>
            Ajouter = 1L << 30,
            /// <summary>
            /// Annuler le produit
            /// </summary>
            AnnuleProduit = DefectueP100,
            /// <summary>
            /// Avoir
            /// </summary>
            Avoir = 1L << 32,
            /// <summary>
            /// Changer le facteur
            /// </summary>
            ChangeFacteur = 1L << 33,
            /// <summary>
            /// Changer la quantité
            /// </summary>
            ChangeQte = 1L << 34,
            /// <summary>
            /// Changer le tarif
            /// </summary>
            ChangeTarif = 1L << 35,
            /// <summary>
            /// Quantité en erreur
            /// </summary>
            ErreurQuantite = 1L << 36,
            /// <summary>
            /// Remise en euros
            /// </summary>
            Euro = RemiseP100,
            /// <summary>
            /// Factorisation
            /// </summary>
            Facto = Multiplicateur,
            /// <summary>
            /// Forçage du taux de remise générale
            /// </summary>
            ForcageTauxRemiseGene = 1L << 39,
            /// <summary>
            /// Forcer la reprise de marchandise
            /// </summary>
            ForceRepriseMarchandise = 1L << 40,
            /// <summary>
            /// Forcer le solde
            /// </summary>
            ForceSolde = 1L << 41,
            /// <summary>
            /// Libellé dans la vente
            /// </summary>
            LibelleDansVente = 1L << 42,
            /// <summary>
            /// Modification du prix de vente
            /// </summary>
            ModificationPVT = 1L << 43,
            /// <summary>
            /// Numéro de remboursement
            /// </summary>
            NumeroRemboursement = AutoRemiseP100,
            /// <summary>
            /// Remise en pourcentage
            /// </summary>
            Pourcentage = P100,
            /// <summary>
            /// Remboursement
            /// </summary>
            Remboursement = AutoReg,
            /// <summary>
            /// Saisir
            /// </summary>
            Saisir = 1L << 47,
            /// <summary>
            /// Seuil
            /// </summary>
            Seuil = 1L << 48,
            /// <summary>
            /// Valeur pour toutes les tailles
            /// </summary>
            ValeurToutesTailles = 1L << 49,
            /// <summary>
            /// Vente libre
            /// </summary>
            VenteLibre = 1L << 50,
        }
        /// <summary>
        /// Common base of every entry in Informations. Cle() builds the key that
        /// SQLReader_DatasTraitment uses to drop duplicate rows within one query. TypeInformation
        /// tells which subclass and column layout a result came from; it defaults to Action, which
        /// matches the action results Rechercher builds directly. Tag is never set in this class.
        /// </summary>
        public abstract class RetourRecherche
        {
            /// <summary>
            /// Most subclasses start the key with the numeric TypeInformation, so for example a
            /// client and a voucher with the same number give different keys. RetourFreepry and
            /// Retourmvt use the bare number, and RetourArticle and RetourAction use the numeric
            /// Action instead.
            /// </summary>
            public abstract string Cle();

            public object Tag;

            public TypeInformation TypeInformation = TypeInformation.Action;
        }
        /// <summary>
        /// Row of the freepry table. The key is just No_Freepry (for example "57").
        /// SQLReader_DatasTraitment fills the fields from columns 2 to 9 of the two freepry
        /// queries.
        /// </summary>
        public class RetourFreepry : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}", No_Freepry);
            }

            public System.Nullable<long> No_Freepry;
            public string Code = "";
            public string Libelle = "";
            public System.Nullable<long> No_Classification;
            public decimal PvTTC = 0;
            public long No_Membre = 0;
            public decimal MontantCh = 0;
            /// <summary>
            /// Both freepry queries only return rows with f.cptvte = 0, so the value read back here
            /// is always 0.
            /// </summary>
            public int cptvte = 0;
        }

        /// <summary>
        /// Store movement row, keyed only by No_MvtMagasin. TypeEnt comes from column 1
        /// (mm.typeent), and the quantities and store numbers come from columns 3 to 10 of the
        /// _RechercherMvt query.
        /// </summary>
        public class Retourmvt : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}", No_MvtMagasin);
            }

            public int TypeEnt = 0;
            public int SousType = 0;
            public int Maj = 0;
            public int QtCde = 0;
            public int QtCdeMvt = 0;
            public int Qt_A = 0;
            public int QtMvt = 0;
            public System.Nullable<long> No_MvtMagasin = 0;
            public System.Nullable<long> NoMagasin = 0;
            public System.Nullable<long> NoMagasinLien = 0;

        }

        /// <summary>
        /// Key is "(int)Action-No_CritMod-No_LibTaille". For example, Article (16) with critmod 42
        /// and size 7 gives "16-42-7". Several barcodes of the same model and size in one query
        /// therefore collapse into a single result.
        /// </summary>
        public class RetourArticle : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}-{2}", (int)Action, No_CritMod, No_LibTaille);
            }

            /// <summary>
            /// Read back from column 1 of the article queries, which echo the Action given to the
            /// search helper. A result therefore shows whether it was found by a Retour, Solde,
            /// Promo or plain search.
            /// </summary>
            public TAction Action = TAction.Article;
            public string No_Modele = "";
            public string Code = "";
            public string Code_Modele = "";
            public string CodeRef = "";
            public string LibelleModele = "";
            public string Niveau1 = "";
            public string Niveau2 = "";
            public string Niveau3 = "";
            public string Niveau4 = "";
            public System.Nullable<long> No_CritMod;
            public string LibelleCrit = "";
            public System.Nullable<long> No_LibTaille;
            public string LibelleTaille = "";
            /// <summary>
            /// When this is TypeCodeB or TypeCodeC, SQLReader_DatasTraitment replaces Code by
            /// CodeEan, so the shown code is the type-0 code rather than the scanned one.
            /// </summary>
            public TTypeDeCode TypeCode;
            /// <summary>
            /// Smallest code of type 0 linked to the same critmod and size, taken from the
            /// correlated MIN subquery in the article queries.
            /// </summary>
            public string CodeEan = "";
            public int Stock = 0;
            /// <summary>
            /// Bitwise OR of the modele, critmod and article quarantine columns, each null read as
            /// 0. It is non-zero as soon as any of the three levels is flagged.
            /// </summary>
            public TypeQuarantaine Quarantaine;
            public string Marque = "";
        }

        /// <summary>
        /// Key is "1-No_Carte" (Client is 1). Two codes on the same card collapse within a query,
        /// while a member with two cards gives two results.
        /// </summary>
        public class RetourClient : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, No_Carte);
            }

            /// <summary>
            /// Column 1: the matched code's c.type in the exact search, or the literal -1 in the
            /// text search.
            /// </summary>
            public int Type = -1;
            public System.Nullable<long> No_Membre;
            public long No_Carte;
            public string Nom = "";
            public string Premon = "";
            public string Ville = "";
            public string Code = "";
            public string Code_Postal = "";
            public string Adresse1 = "";
            public string Adresse2 = "";
            public string Adresse3 = "";
            public string Email = "";
            public string RaisonSociale = "";
            /// <summary>
            /// Column 15, from bool_or over the cartemagasin rows of the card's type. It is true
            /// when one of them is No_Magasin, and also when No_Magasin is 0 and at least one row
            /// exists.
            /// </summary>
            public bool IsMagasin;
            public string Tel1 = "";
        }

        /// <summary>
        /// Payment method row from reglement. No_Reglement, Type_Reg and Libelle come from columns
        /// 2, 3 and 5; the key is "4-No_Reglement".
        /// </summary>
        public class RetourReglement : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, No_Reglement);
            }

            public long No_Reglement;
            public string Type_Reg = "";
            public string Libelle = "";
        }

        /// <summary>
        /// Sub-family row. Code_RFS comes from column 3 and Libelle from column 6, because both
        /// queries select code_rfs twice with an empty column between.
        /// </summary>
        public class RetourSousFamille : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, No_Sous_Famille);
            }

            public System.Nullable<long> No_Sous_Famille;
            public string Code_RFS = "";
            public string Libelle = "";
        }

        /// <summary>
        /// Seller row. Code_Vendeur is read as Int32 from v.code_vendeur in column 3, and Nom and
        /// Premon come from columns 6 and 7.
        /// </summary>
        public class RetourVendeur : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, No_Vendeur);
            }

            public long No_Vendeur;
            public int Code_Vendeur;
            public string Nom = "";
            public string Premon = "";
        }
        /// <summary>
        /// Base of the results Rechercher builds itself without a query. Its key is "(int)Action-",
        /// for example "64-" for Multiplicateur. These objects are added straight to Informations,
        /// so they never pass through the duplicate check.
        /// </summary>
        public class RetourAction : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)Action, "");
            }

            /// <summary>
            /// Left at Multiplicateur for a plain "*n" code; Rechercher overwrites it for the
            /// percentage, automatic payment and till order codes.
            /// </summary>
            public TAction Action = TAction.Multiplicateur;


        }

        /// <summary>
        /// Facteur receives Mul. That is the factor for "*3", or the percentage for "*p20", "*s20",
        /// "*e20", "*%20" and "*d20"; "*d" alone gives 0.
        /// </summary>
        public class RetourMultiplicateur : RetourAction
        {
            public int Facteur = 0;
        }

        /// <summary>
        /// Montant is filled for AutoReg and Pourcentage for AutoRemiseP100; the other one stays 0.
        /// Facteur inherited from RetourMultiplicateur is not set and remains 0.
        /// </summary>
        public class RetourRegAuto : RetourMultiplicateur
        {
            public string CodeReglement = "";
            public decimal Montant = 0;
            public decimal Pourcentage = 0;
        }

        /// <summary>
        /// Built from the text after "*#". "cde:nom" gives Commande "cde" and Nom "nom". Text
        /// without ':' only fills Nom, and both values are lower-cased.
        /// </summary>
        public class RetourCommandeCaisse : RetourAction
        {
            public string Commande = "";
            public string Nom = "";
        }

        /// <summary>
        /// Sale line found by ticket number. The fields come from columns 1 to 8 of the
        /// _RechercherVente query, and the key is "9-No_LigVte".
        /// </summary>
        public class RetourVente : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, No_LigVte);
            }

            public long No_LigVte;
            public System.DateTime DateVte;
            public int Code_Magasin;
            public string NomMagasin;
            public string NomSociete;
            public string Ville;
            public int Caisse;
            public long NDebit;
        }
        /// <summary>
        /// Voucher row. TypeDeCode is the matched code's c.type from column 1, and Type_Bon through
        /// Seuil come from columns 5 to 10.
        /// </summary>
        public class RetourBon : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, No_Bon);
            }

            public TTypeDeCode TypeDeCode = TTypeDeCode.TypeCodeA;
            public long No_Bon;
            public TType_Bon Type_Bon = TType_Bon.Bon_Achat_Validite;
            public decimal Montant;
            public string Symbole = "";
            public DateTime Date_Validite = DateTime.MinValue;
            public bool PlusCher;
            public decimal Seuil;
        }
        /// <summary>
        /// Built by _RechercheChequeCadeau from a 44-digit code rather than from the database. The
        /// key is "11-" followed by the code. Erreur stays empty only when every check passes.
        /// </summary>
        public class RetourChequeCadeaux : RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, Code);
            }

            public string Code = "";
            public decimal Montant = 0;
            /// <summary>
            /// Stays null when the six date digits cannot be parsed as yyMMdd; in that case Montant
            /// is not set either if the date failed first.
            /// </summary>
            public DateTime? DateValidite = null;
            public string CodeEmetteur = "";
            public string CleRLMC;
            public string Key;
            public string Erreur = "";
        }


        /// <summary>
        /// Key uses 0 when No_CP_Card is null, so "7-0" is shared by every card without a number.
        /// </summary>
        public class RetourCarteInterne: RetourRecherche
        {
            public override string Cle()
            {
                return String.Format("{0}-{1}", (int)TypeInformation, (No_CP_Carte.HasValue ? No_CP_Carte : 0));
            }

            public System.Nullable<long> No_CP_Carte;
            public long No_CP_Param;
            public System.Nullable<long> No_Membre;
            public decimal Valeur = 0;
            /// <summary>
            /// Filled from cc.code (column 8) of cp_carte, while Code receives the barcode c.code
            /// from column 11.
            /// </summary>
            public string PW = "";
            public DateTime Date_Validite = DateTime.MinValue;
            public DateTime Date_Depart = DateTime.MinValue;
            public bool Vendue = false;
            public string SymboleMonataire = "";
            public string Code = "";
            public bool Verrou = false;
            /// <summary>
            /// Store numbers collected by array_accum over cp_magasin for the card's parameter set,
            /// each converted to a string.
            /// </summary>
            public List<string> No_Magasins = new List<string>();
        }
        #region Resultats
        #region Variables
            /// <summary>
            /// Liste des résultats correspondant à la recherche
            /// </summary>
        private List<RetourRecherche> _Informations = new List<RetourRecherche>();
        /// <summary>
        /// Always returns the same list instance. Rechercher clears it only when the input is not
        /// empty; every helper and the row callback then append to it.
        /// </summary>
        public List<RetourRecherche> Informations
        {
            get
            {
                return _Informations;
            }
        }
        #endregion
        #endregion

        #region Multiplicateurs
        /// <summary>
        /// Affiche le multiplicateur
        /// </summary>
        public readonly char Multiplicateur = '*';
        /// <summary>
        /// Code retour
        /// </summary>
        public readonly char Retour = 'R';
        /// <summary>
        /// Code modification
        /// </summary>
        public readonly char Modification = 'M';
        /// <summary>
        /// Code Solde
        /// </summary>
        public readonly char Solde = 'S';
        /// <summary>
        /// Code Remise article
        /// </summary>
        public readonly char RemiseArticle = 'E';
        /// <summary>
        /// Code Vente en point
        /// </summary>
        public readonly char VenteEnPoint = 'F';
        /// <summary>
        /// Code Client
        /// </summary>
        public readonly char Client = 'C';
        /// <summary>
        /// Pour compatibilité avec la vielle version
        /// </summary>
        public readonly char Separateur = '*';
        /// <summary>
        /// Code Article
        /// </summary>
        public readonly char Article = 'A';
        /// <summary>
        /// Code règlement
        /// </summary>
        public readonly char Reglement = 'G';
        /// <summary>
        /// Code sous_famille
        /// </summary>
        public readonly char Sous_famille = 'T';
        /// <summary>
        /// Code bon
        /// </summary>
        public readonly char Bon = 'B';
        /// <summary>
        /// Code vendeur
        /// </summary>
        public readonly char Vendeur = 'V';
        /// <summary>
        /// Code modele
        /// </summary>
        public readonly char Modele = 'L';
        /// <summary>
        /// Code Article ou modele
        /// </summary>
        public readonly char ArticleModele = 'W';
        /// <summary>
        /// Code Promotion
        /// </summary>
        public readonly char Promo = 'P';
        /// <summary>
        /// Code défectueux
        /// </summary>
        public readonly char Defectueux = 'D';
        /// <summary>
        /// Code carte pré-payée
        /// </summary>
        public readonly char CartePrePayer = 'Y';
        /// <summary>
        /// Mouvement
        /// </summary>
        public readonly char Mvt = '~';
        /// <summary>
        /// Commande de caisse
        /// </summary>
        public readonly char CommandeCaisse = '#';
        #endregion

        /// <summary>
        /// Replaces each prefix letter by the first character of its translated label, so a
        /// translation can change which key triggers which action. Mvt ('~') and CommandeCaisse
        /// ('#') keep their initial values. The till order code is matched in Rechercher by a
        /// literal '#' after the multiplier, not through this field.
        /// </summary>
        public QueVeuxTu()
        {
            Multiplicateur = LoadResources.LoadPack.Translate("* Code Multiplicateur")[0];
            Retour = LoadResources.LoadPack.Translate("R Code Retour")[0];
            Defectueux = LoadResources.LoadPack.Translate("D Défectueux")[0];
            Modification = LoadResources.LoadPack.Translate("M Code Modification")[0];
            Solde = LoadResources.LoadPack.Translate("S Code Solde")[0];
            Promo = LoadResources.LoadPack.Translate("P Promotion")[0];
            Client = LoadResources.LoadPack.Translate("C Code Client")[0];
            Separateur = LoadResources.LoadPack.Translate("* Code Separateur")[0];
            Article = LoadResources.LoadPack.Translate("A Code Article")[0];
            Reglement = LoadResources.LoadPack.Translate("G Code Reglement")[0];
            Sous_famille = LoadResources.LoadPack.Translate("T Code sous_famille")[0];
            Bon = LoadResources.LoadPack.Translate("B Code Bon")[0];
            Vendeur = LoadResources.LoadPack.Translate("V Code Vendeur")[0];
            Modele = LoadResources.LoadPack.Translate("L Modeles")[0];
            ArticleModele = LoadResources.LoadPack.Translate("W Article ou Modeles")[0];
            CartePrePayer = LoadResources.LoadPack.Translate("Y Carte pré-payée")[0];
            RemiseArticle = LoadResources.LoadPack.Translate("E Remise article")[0];
            VenteEnPoint = LoadResources.LoadPack.Translate("F Vente en point")[0];
        }
        /// <summary>
        /// Raw input as passed to Rechercher, before escaping and lower-casing;
        /// CEstMoiQueTuRecherche exposes it.
        /// </summary>
        private string _CEstMoiQueTuRecherche = "";
        public string CEstMoiQueTuRecherche
        {
            get
            {
                return _CEstMoiQueTuRecherche;
            }
        }
        /// <summary>
        /// Search term after the prefix has been removed. _CalculQuery reads this field directly
        /// instead of taking the term as a parameter, so the text searches always use the value set
        /// by Rechercher.
        /// </summary>
        public string ChampRecherche = "";
        /// <summary>
        /// Only used as an argument to ConvertionMetrique.NormalisationValeur when a '*' code is
        /// not a plain number.
        /// </summary>
        private int _Taille = 1;
        private RepCommon.SystemeMetrique _SystemeMetrique = 0;
        /// <summary>
        /// Passed with Taille to ConvertionMetrique.NormalisationValeur for non-numeric multiplier
        /// values such as "*1.5".
        /// </summary>
        public RepCommon.SystemeMetrique SystemeMetrique
        {
            get
            {
                return _SystemeMetrique;
            }
            set
            {
                _SystemeMetrique = value;
            }
        }
        public int Taille
        {
            get
            {
                return _Taille;
            }
            set
            {
                _Taille = value;
            }
        }

        private List<ParamPlugRecherche> _ParamsPlug = new List<ParamPlugRecherche>();
        public List<ParamPlugRecherche> ParamsPlug
        {
            get
            {
                return _ParamsPlug;
            }
        }

        /// <summary>
        /// Context of the search in progress. Every helper runs its SQL, filters and user
        /// parameters through it. A newer call with a different context cancels the progress of
        /// this one.
        /// </summary>
        private RepGestionBase.ContexteMetier _ContexteMetier;

        /// <summary>
        /// Parses the prefix first and only then queries, so Action and ChampRecherche must be
        /// final before the dispatch block. Results go to Informations; Action tells the caller
        /// which kind of code was recognised.
        /// </summary>
        public void Rechercher(ContexteMetier ContexteMetier, string CEstMoiQueTuRecherche)
        {

            // The lock only covers swapping the context. When a different context replaces the
            // previous one, the earlier search's ProgressTraitment is cancelled; the row callback
            // checks for this with Reader.CancelCheck on every row.
            lock (this)
            {
                if (_ContexteMetier != null && _ContexteMetier != ContexteMetier)
                {
                    _ContexteMetier.ProgressTraitment.UserCancel();
                }
                _ContexteMetier = ContexteMetier;
            }

            // The unescaped input is kept for the property. The parameter is then reassigned to
            // its StringSQL.AddSlash form in lower case, and every later step works on that form.
            _CEstMoiQueTuRecherche = CEstMoiQueTuRecherche;
            CEstMoiQueTuRecherche = StringSQL.AddSlash(CEstMoiQueTuRecherche).ToLower();
            System.Int32 Mul = 0;
            decimal Remise = 0;
            decimal Pourcentage = 0;
            // On an empty input nothing runs: Informations keeps the previous results and Action
            // keeps its previous value.
            if (CEstMoiQueTuRecherche != "")
            {
                // Both leading characters are upper-cased before comparison with the prefix
                // letters, so "rs12" and "RS12" are read the same way. q2 is a space when the
                // input has a single character.
                char q = char.ToUpper(CEstMoiQueTuRecherche[0]);
                char q2 = ' ';
                if (CEstMoiQueTuRecherche.Length > 1)
                {
                    q2 = char.ToUpper(CEstMoiQueTuRecherche[1]);
                }


                // Position of the separator character, or -1. A separator right after a one-letter
                // prefix (I == 1), or right after a two-letter prefix (I == 2), accepts any
                // following text.
                int I = CEstMoiQueTuRecherche.IndexOf(Separateur);
                ChampRecherche = CEstMoiQueTuRecherche.Trim();

                // Results are cleared and Action reset only here. A "*-" input, or an invalid
                // movement code that returns early, therefore leaves an empty list and
                // Indeterminer.
                _Informations.Clear();
                Action = TAction.Indeterminer;
                // Two-letter prefixes starting with the defect letter. In "de123", the rest "123"
                // is numeric with more than one digit, so Action becomes Defectueux |
                // RemiseArticle and ChampRecherche becomes "123".
                if (q == Defectueux && q2 == RemiseArticle)
                {
                    string valeur = CEstMoiQueTuRecherche.Substring(2);
                    // The rest is accepted when a separator sits at position 2, or when it is
                    // numeric and at least two characters long. "ds5" is rejected, and its Action
                    // stays Indeterminer.
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Defectueux | TAction.RemiseArticle;
                        ChampRecherche = valeur;
                    }
                }
                else if (q == Defectueux && q2 == Solde)
                {
                    string valeur = CEstMoiQueTuRecherche.Substring(2);
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Solde | TAction.Defectueux;
                        ChampRecherche = valeur;
                    }
                }
                else if (q == Defectueux && q2 == Promo)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(2);
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Promo | TAction.Defectueux;
                        ChampRecherche = valeur;
                    }

                }
                // Separate if statements, not else-if. The single-letter branches of the chain
                // starting below still run for these inputs, but they only change Action when
                // their own test passes. For "re123" the Retour branch sees "e123", which is not
                // numeric, so the combined flags stay.
                if (q == Retour && q2 == RemiseArticle)
                {
                    string valeur = CEstMoiQueTuRecherche.Substring(2);
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Retour | TAction.RemiseArticle;
                        ChampRecherche = valeur;
                    }
                }
                // Start of the main chain. '*' (the multiplier letter) is tested before any
                // single-letter prefix, so with the default letters every input starting with '*'
                // is read as a '*' code even though '*' is also the separator.
                if (q == Retour && q2 == VenteEnPoint)
                {
                    string valeur = CEstMoiQueTuRecherche.Substring(2);
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Retour | TAction.VenteEnPoint;
                        ChampRecherche = valeur;
                    }
                }
                else if (q == Retour && q2 == Solde)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(2);
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Retour | TAction.Solde;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Retour && q2 == Promo)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(2);
                    if (I == 2 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Retour | TAction.Promo;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Multiplicateur)
                {
                    //Multiplicateur
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    // A lone "*" leaves Action at Indeterminer, and the whole input is then
                    // searched as text.
                    if (valeur.Length >= 1)
                    {
                        string[] q3;
                        // The second character is tested in lower case. For example, "*p20" gives
                        // PomoP100 with Mul 20, and "*s20", "*e20" and "*%20" give SoldeP100,
                        // RemiseP100 and P100 in the same way.
                        switch (valeur.ToLower()[0])
                        {
                            // Till order: everything after "*#" becomes ChampRecherche, which is
                            // split on ':' in the dispatch below.
                            case '#':
                                valeur = valeur.Substring(1);
                                Action = TAction.CommandeCaisse;
                                ChampRecherche = valeur;
                                break;
                            // A non-numeric rest (such as "*pxy") leaves Action at Indeterminer
                            // and the input falls back to the general search.
                            case 'p':
                                valeur = valeur.Substring(1);
                                if (FormatString.IsNumeric(valeur))
                                {
                                    Action = TAction.PomoP100;
                                    Mul = System.Convert.ToInt32(valeur);
                                }
                                break;
                            case 's':
                                valeur = valeur.Substring(1);
                                if (FormatString.IsNumeric(valeur))
                                {
                                    Action = TAction.SoldeP100;
                                    Mul = System.Convert.ToInt32(valeur);
                                }
                                break;
                            case 'e':
                                valeur = valeur.Substring(1);
                                if (FormatString.IsNumeric(valeur))
                                {
                                    Action = TAction.RemiseP100;
                                    Mul = System.Convert.ToInt32(valeur);
                                }
                                break;
                            // Percentage of a receipt product. "*%15" gives P100 with Mul 15.
                            case '%':
                                valeur = valeur.Substring(1);
                                if (FormatString.IsNumeric(valeur))
                                {
                                    Action = TAction.P100;
                                    Mul = System.Convert.ToInt32(valeur);
                                }
                                break;
                            // Unlike the other percentage codes, "*d" with nothing after it is
                            // accepted and gives DefectueP100 with Mul 0.
                            case 'd':
                                valeur = valeur.Substring(1);
                                if (valeur == "")
                                {
                                    Action = TAction.DefectueP100;
                                    Mul = 0;
                                }
                                else if (FormatString.IsNumeric(valeur))
                                {
                                    Action = TAction.DefectueP100;
                                    Mul = System.Convert.ToInt32(valeur);
                                }
                                break;
                            // Automatic payment "*g" followed by code:amount. The text must split
                            // into exactly two parts, with a numeric value and a non-empty code.
                            case 'g':
                                q3 = valeur.Substring(1).Split(':');
                                if (q3.Length == 2 && q3[1].IsNumeric() && q3[0].Length > 0)
                                {
                                    // "*g%code:10" is an automatic discount of 10 percent on that
                                    // code. Without a '%', "*gcb:12" is an automatic payment of 12
                                    // with code "cb".
                                    if (q3[0][0] == '%')
                                    {
                                        string modif = q3[0].Substring(1);
                                        Action = TAction.AutoRemiseP100;
                                        if (modif.Length == 0)
                                        {
                                            // "*g%:10" has no code after '%', so the code "re" is
                                            // used.
                                            ChampRecherche = "re";
                                        }
                                        else
                                        {
                                            ChampRecherche = modif;
                                        }
                                        Remise = 0;
                                        // The comma is turned into a dot before
                                        // StringSQL.SQLToDecimal, so a comma typed as the decimal
                                        // separator is read like a dot.
                                        Pourcentage = StringSQL.SQLToDecimal(q3[1].Replace(',', '.'));
                                    }
                                    else
                                    {
                                        Action = TAction.AutoReg;
                                        ChampRecherche = q3[0];
                                        Pourcentage = 0;
                                        Remise = StringSQL.SQLToDecimal(q3[1].Replace(',', '.'));
                                    }
                                }
                                break;
                            // Plain multiplier. "*3" gives Multiplicateur with Mul 3; any other
                            // text goes through the metric conversion.
                            default:
                                // "*-" stops the search with an empty result list and Action
                                // Indeterminer.
                                if (valeur == "-")
                                {
                                    return;
                                }
                                else if (FormatString.IsNumeric(valeur))
                                {
                                    Action = TAction.Multiplicateur;
                                    Mul = System.Convert.ToInt32(valeur);
                                }
                                else
                                {
                                    // Non-numeric values are converted with the current metric
                                    // system and Taille into an integer factor, and are still
                                    // reported as Multiplicateur.
                                    Mul = ConvertionMetrique.NormalisationValeur(valeur, _SystemeMetrique, _Taille);
                                    Action = TAction.Multiplicateur;
                                    break;
                                }

                                break;

                        }
                    }
                }
                else if (q == Retour)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    // Same rule for every one-letter prefix. "r*123" (separator at 1) gives Retour
                    // with "*123", whose leading '*' is trimmed before the search. "r12" gives
                    // Retour with "12", while "r1" is rejected and searched as plain text.
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Retour;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Defectueux)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Defectueux;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Modification)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Modification;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Solde)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Solde;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == RemiseArticle)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.RemiseArticle;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == VenteEnPoint)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.VenteEnPoint;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Promo)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Promo;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Client)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Client;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == CartePrePayer)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.CarteInterne;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Article)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Article;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Vendeur)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    // Seller codes accept a numeric rest of any length, so "v7" is valid, unlike
                    // the two-character minimum of the other prefixes.
                    if (I == 1 || FormatString.IsNumeric(valeur))
                    {
                        Action = TAction.Vendeur;
                        ChampRecherche = valeur;
                    }
                }
                else if (q == Bon)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    // Voucher, payment, model, article-or-model and sub-family prefixes only count
                    // when followed by the separator, for example "b*123".
                    if (I == 1)
                    {
                        Action = TAction.Bon;
                        ChampRecherche = valeur;
                    }
                }
                else if (q == Mvt)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1 || (FormatString.IsNumeric(valeur) && valeur.Length > 1))
                    {
                        Action = TAction.Mvt;
                        ChampRecherche = valeur;
                    }
                    else
                    {
                        // An invalid movement code ends the search here, before any query and
                        // without the general fallback.
                        return;
                    }
                }
                else if (q == Reglement)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    // The rest is kept as typed. _RechercherReglement compares it with r.type_reg
                    // exactly.
                    if (I == 1)
                    {
                        Action = TAction.Reglement;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Modele)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1)
                    {
                        Action = TAction.Modele;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == ArticleModele)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1)
                    {
                        Action = TAction.ArticleModele;
                        ChampRecherche = valeur;
                    }

                }
                else if (q == Sous_famille)
                {
                    String valeur = CEstMoiQueTuRecherche.Substring(1);
                    if (I == 1)
                    {
                        Action = TAction.Sous_famille;
                        ChampRecherche = valeur;
                    }

                }

                #region Recherche

                // début de la requete


                ChampRecherche = ChampRecherche.TrimStart(Separateur);
                // Any action containing one of these article flags, including combinations such as
                // Retour | Solde (3), runs the article searches. The partial and Prolog barcode
                // searches only run when enabled in the local barcode parameters.
                if ((Action & (TAction.Retour | TAction.Solde | TAction.Modification | TAction.Article | TAction.Promo | TAction.Defectueux | TAction.RemiseArticle | TAction.VenteEnPoint)) != 0)
                {

                    // A term ending with a quote character skips the partial and Prolog searches
                    // but still gets the exact code search.
                    if (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel && ChampRecherche.Length > 0 && ChampRecherche[ChampRecherche.Length - 1] != '\'')
                    {
                        _RechercheArticlePartiel(ChampRecherche.Trim().TrimStart('0'), Action);
                    }
                    if (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase && ChampRecherche.Length > 0 && ChampRecherche[ChampRecherche.Length - 1] != '\'')
                    {
                        _RechercheArticlePrologBase(ChampRecherche.Trim().TrimStart('0'), Action);
                    }
                    // Exact code search; leading zeros are removed so "000123" and "123" match the
                    // same code.
                    _RechercheArticle(ChampRecherche.TrimStart('0'), Action);
                }
                else if (Action == TAction.Modele)
                {
                    // Models are only searched by their indexed words, never by code.
                    _RechercheArticleText(ChampRecherche, Action);
                }
                else if (Action == TAction.ArticleModele)
                {
                    if (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel && ChampRecherche.Length > 0 && ChampRecherche[ChampRecherche.Length - 1] != '\'')
                    {
                        _RechercheArticlePartiel(ChampRecherche.Trim().TrimStart('0'), Action);
                    }
                    if (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase && ChampRecherche.Length > 0 && ChampRecherche[ChampRecherche.Length - 1] != '\'')
                    {
                        _RechercheArticlePrologBase(ChampRecherche.Trim().TrimStart('0'), Action);
                    }
                    // Article or model: the exact code search runs under the Article action, and
                    // the model text search only runs if it found nothing.
                    _RechercheArticle(ChampRecherche.TrimStart('0'), TAction.Article);
                    if (_Informations.Count == 0)
                    {
                        _RechercheArticleText(ChampRecherche, TAction.Modele);
                    }
                }
                else if (Action == TAction.Client)
                {
                    _RechercherClient(ChampRecherche.TrimStart('0'));

                    // Client text search runs for non-numeric terms and for numbers of ten or more
                    // digits, which the text search can also treat as phone numbers.
                    if (!FormatString.IsNumeric(ChampRecherche) || ChampRecherche.Length >= 10)
                    {
                        _RechercherClientText(ChampRecherche);
                    }
                }
                else if (Action == TAction.CarteInterne)
                {
                    _RechercherCarteInterne(ChampRecherche.TrimStart('0'));
                }
                else if (Action == TAction.Sous_famille)
                {
                    _RechercherSous_famille(ChampRecherche);
                }
                else if (Action == TAction.Bon)
                {
                    // Spaces and dashes are removed so a printed voucher number such as "123-456
                    // 789" matches. _RechercherBon strips leading zeros again itself.
                    ChampRecherche = ChampRecherche.Replace(" ", "").Replace("-", "");
                    if (ChampRecherche.Length == 15)
                    {
                        _RechercherBon(ChampRecherche);
                    }
                    else
                    {
                        _RechercherBon(ChampRecherche.TrimStart('0'));
                    }
                }
                else if (Action == TAction.Multiplicateur)
                {
                    // Action results need no query: Mul from the parsing step becomes Facteur.
                    RetourMultiplicateur R = new RetourMultiplicateur();
                    R.TypeInformation = TypeInformation.Action;
                    R.Facteur = Mul;
                    _Informations.Add(R);
                }
                else if (Action == TAction.PomoP100)
                {
                    RetourMultiplicateur R = new RetourMultiplicateur();
                    R.Action = TAction.PomoP100;
                    R.TypeInformation = TypeInformation.Action;
                    R.Facteur = Mul;
                    _Informations.Add(R);
                }
                else if (Action == TAction.SoldeP100)
                {
                    RetourMultiplicateur R = new RetourMultiplicateur();
                    R.Action = TAction.SoldeP100;
                    R.TypeInformation = TypeInformation.Action;
                    R.Facteur = Mul;
                    _Informations.Add(R);
                }
                else if (Action == TAction.RemiseP100)
                {
                    RetourMultiplicateur R = new RetourMultiplicateur();
                    R.Action = TAction.RemiseP100;
                    R.TypeInformation = TypeInformation.Action;
                    R.Facteur = Mul;
                    _Informations.Add(R);
                }
                else if (Action == TAction.DefectueP100)
                {
                    RetourMultiplicateur R = new RetourMultiplicateur();
                    R.Action = TAction.DefectueP100;
                    R.TypeInformation = TypeInformation.Action;
                    R.Facteur = Mul;
                    _Informations.Add(R);
                }
                else if (Action == TAction.P100)
                {
                    RetourMultiplicateur R = new RetourMultiplicateur();
                    R.Action = TAction.P100;
                    R.TypeInformation = TypeInformation.Action;
                    R.Facteur = Mul;
                    _Informations.Add(R);
                }
                else if (Action == TAction.AutoReg)
                {
                    // Automatic payment: Remise from "*gcode:amount" becomes Montant and the code
                    // becomes CodeReglement.
                    RetourRegAuto R = new RetourRegAuto();
                    R.Action = TAction.AutoReg;
                    R.TypeInformation = TypeInformation.Action;
                    R.Montant = Remise;
                    R.CodeReglement = ChampRecherche;
                    _Informations.Add(R);
                }
                else if (Action == TAction.AutoRemiseP100)
                {
                    // Automatic discount: only the percentage is passed, and CodeReglement holds
                    // the code or "re".
                    RetourRegAuto R = new RetourRegAuto();
                    R.Action = TAction.AutoRemiseP100;
                    R.TypeInformation = TypeInformation.Action;
                    R.Pourcentage = Pourcentage;
                    R.CodeReglement = ChampRecherche;
                    _Informations.Add(R);
                }
                else if (Action == TAction.CommandeCaisse)
                {
                    RetourCommandeCaisse R = new RetourCommandeCaisse();
                    R.Action = TAction.CommandeCaisse;
                    R.TypeInformation = TypeInformation.Action;
                    // "cde:nom" fills both fields; a term without ':' only fills Nom.
                    string[] q3 = ChampRecherche.Split(':');
                    if (q3.Length > 1)
                    {
                        R.Commande = q3[0].ToLower();
                        R.Nom = q3[1].ToLower();
                    }
                    else
                    {
                        R.Nom = q3[0].ToLower();
                    }
                    _Informations.Add(R);
                }
                else if (Action == TAction.Reglement)
                {
                    // Exact match on type_reg only; there is no text fallback for a prefixed
                    // payment.
                    _RechercherReglement(ChampRecherche);
                }
                else if (Action == TAction.Vendeur)
                {
                    // Exact search by code (or by seller number for short integers). The name
                    // search also runs when the term is not numeric.
                    _RechercherVendeur(ChampRecherche.TrimStart('0'));

                    if (!FormatString.IsNumeric(ChampRecherche))
                    {
                        _RechercherVendeurText(ChampRecherche);
                    }
                }
                else if (Action == TAction.Mvt)
                {
                    // The term is padded back to 13 digits inside _RechercherMvt, so removing the
                    // zeros here does not change the ticket number.
                    _RechercherMvt(ChampRecherche.TrimStart('0'));
                }
                else if (Action == TAction.Vte)
                {
                    _RechercherVente(ChampRecherche.TrimStart('0'));
                }
                // A recognised prefix that found nothing is abandoned. The full escaped,
                // lower-cased input, prefix included, is then searched as if no prefix had been
                // typed.
                if (Action != TAction.Indeterminer && _Informations.Count == 0)
                {
                    Action = TAction.Indeterminer;
                    ChampRecherche = CEstMoiQueTuRecherche;
                }
                if (Action == TAction.Indeterminer)
                {
                    // Recherche partielle
                    if (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel && ChampRecherche.Length > 0 && ChampRecherche[ChampRecherche.Length - 1] != '\'')
                    {
                        // The general search starts with the same partial and Prolog barcode
                        // searches as the article actions, run with Action Indeterminer.
                        _RechercheArticlePartiel(ChampRecherche.Trim().TrimStart('0'), Action);
                    }
                    // Recheche via code barre prolog
                    if (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase && ChampRecherche.Length > 0 && ChampRecherche[ChampRecherche.Length - 1] != '\'')
                    {
                        _RechercheArticlePrologBase(ChampRecherche.Trim().TrimStart('0'), Action);
                    }

                    // For the code searches, spaces and dashes are removed from the whole input.
                    // The payment and sub-family searches further down still use ChampRecherche as
                    // it is.
                    string valeur = ChampRecherche.Replace(" ", "").Replace("-", "").ToLower();

                    // Every code-based lookup runs one after the other and adds to the same list,
                    // so one scanned code can return an article, a client and a voucher together.
                    _RechercheArticle(valeur.TrimStart('0'), Action);
                    _RechercheChequeCadeau(valeur.TrimStart('0'));

                    _RechercherClient(valeur.TrimStart('0'));
                    _RechercherCarteInterne(valeur.TrimStart('0'));
                    // A voucher code is searched as is when it is 15 characters long, and without
                    // its leading zeros otherwise.
                    if (valeur.Length == 15)
                    {
                        _RechercherBon(valeur);
                    }
                    else
                    {
                        _RechercherBon(valeur.TrimStart('0'));
                    }
                    _RechercherVente(valeur.TrimStart('0'));
                    _RechercherVendeur(valeur.TrimStart('0'));
                    // Freepry rows are only searched when the user parameter ParamsFreepryUse is
                    // set.
                    if (_ContexteMetier.UserParams.GetBool("ParamsFreepryUse"))
                    {
                        _RechercherFreepry(valeur.TrimStart('0'));
                    }
                    // Exact match on type_reg and on code_rfs using the term as typed, spaces
                    // included.
                    _RechercherReglement(ChampRecherche);
                    _RechercherSous_famille(ChampRecherche);
                    // Text searches only run when no code matched. Non-numeric terms are looked up
                    // in clients, sellers, payment methods, sub-families and optionally Freepry.
                    // Numbers of ten or more digits are looked up only in clients; the article
                    // text search always runs in this block.
                    if (_Informations.Count == 0)
                    {
                        if (!FormatString.IsNumeric(ChampRecherche))
                        {
                            _RechercherClientText(ChampRecherche);
                            _RechercherVendeurText(ChampRecherche);
                            _RechercherReglementText(ChampRecherche);
                            _RechercherSous_familleText(ChampRecherche);
                            if (_ContexteMetier.UserParams.GetBool("ParamsFreepryUse"))
                            {
                                _RechercherFreepryText(ChampRecherche);
                            }
                        }
                        else if (ChampRecherche.Length >= 10)
                        {
                            // A long number can be a phone number, so it gets the client text
                            // search even though it is numeric.
                            _RechercherClientText(ChampRecherche);
                        }
                        _RechercheArticleText(ChampRecherche, Action);
                    }
                    else if (ChampRecherche.Length >= 10)
                    {
                        // Even when a code matched, a term of ten or more characters also runs the
                        // client text search, so a phone number that is also a code returns both.
                        _RechercherClientText(ChampRecherche);
                    }
                }


                #endregion


            }

        }

        /// <summary>
        /// Exact code match on freepry rows that are not in quarantine and have cptvte = 0; every
        /// row is tagged Freepry in column 0.
        /// </summary>
        private void _RechercherFreepry(string ChampRecherche)
        {
            string condition = String.Format("and f.code = '{0}'", ChampRecherche);
            string q = String.Format("SELECT '{0}','-1', f.no_freepry, f.code, f.libelle, f.no_classification, f.pvttc, f.no_membre, f.montantch, f.cptvte FROM freepry AS f " +
                " WHERE f.quarantaine = 0 and f.cptvte = 0  {1}", (int)TypeInformation.Freepry, condition);

            // The filter component built from the query may return an extra SQL condition. It is
            // appended with AND only when not empty, before the 50-row limit.
            Filters.UserFilterComponent filter = _ContexteMetier.CreateFilter("");
            filter.FilterQuery(q);
            string sqlFilter = filter.SQLFilter;
            if (sqlFilter != "")
            {
                q += " AND " + sqlFilter;
            }
            q += " LIMIT 50";
            _ContexteMetier.SQLReader(q, SQLReader_DatasTraitment);
        }
        /// <summary>
        /// Word search on freepry rows: each space-separated word must be the start of some
        /// re_freepry.champ entry of the same freepry row.
        /// </summary>
        private void _RechercherFreepryText(string ChampRecherche)
        {
            string condition = "";
            int Compteur = 0;
            StringBuilder sb1 = new StringBuilder(), sb2 = new StringBuilder();
            // Empty pieces from double spaces are skipped, and Compteur numbers only the real
            // words, so "a  b" gives aliases r0 and r1.
            foreach (string valueRecherch in ChampRecherche.Split(' '))
            {
                if (valueRecherch != "")
                {
                    if (Compteur == 0)
                    {
                        sb1.AppendFormat("and f.no_freepry IN(SELECT r{0}.no_freepry FROM re_freepry AS r{0} ", Compteur);
                        // The range champ >= word and champ < word followed by a long run of 'z'
                        // selects the entries that begin with the word, for lower-case letters and
                        // digits. Accents are removed from the word first with RemoveDiacritics.
                        sb2.AppendFormat("WHERE r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                            Compteur, TemplateObjet.API.FormatString.RemoveDiacritics(valueRecherch.Trim()));
                    }
                    else
                    {
                        // Each further word joins another re_freepry copy on the same no_freepry,
                        // so all words must match the same row. For example, "rouge pull" requires
                        // one entry starting with "rouge" and one starting with "pull".
                        sb1.AppendFormat("LEFT JOIN re_freepry AS r{0} ON(r{0}.no_freepry = r{1}.no_freepry) ", Compteur, Compteur - 1);
                        sb2.AppendFormat("and r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                        Compteur, FormatString.RemoveDiacritics(valueRecherch.Trim()));
                    }
                    Compteur++;
                }
            }
            // The join chain and its WHERE are only closed and used when at least one word was
            // found. Otherwise the query has no word condition.
            if (Compteur != 0)
            {
                sb1.Append(sb2);
                sb1.Append(")");
                condition += sb1.ToString();
            }

            string q = String.Format("SELECT '{0}','-1', f.no_freepry, f.code, f.libelle, f.no_classification, f.pvttc, f.no_membre, f.montantch, f.cptvte FROM freepry AS f" +
                " WHERE f.quarantaine = 0 and f.cptvte = 0 {1}", (int)TypeInformation.Freepry, condition);

            Filters.UserFilterComponent filter = _ContexteMetier.CreateFilter("");
            filter.FilterQuery(q);
            string sqlFilter = filter.SQLFilter;
            if (sqlFilter != "")
            {
                q += " AND " + sqlFilter;
            }
            q += " LIMIT 50";
            _ContexteMetier.SQLReader(q, SQLReader_DatasTraitment);
        }
        /// <summary>
        /// Seller search by name: _CalculQuery matches "nom prenom" and "prenom nom" against
        /// ChampRecherche.
        /// </summary>
        private void _RechercherVendeurText(string ChampRecherche)
        {
            // "{0}" is passed as an argument so the formatted query still contains a {0} slot;
            // _CalculQuery fills it with its ordering columns.
            string q = String.Format("SELECT '{0}','-1', v.no_vendeur, v.code_vendeur, '', v.code_vendeur, v.nom, v.prenom, {1} FROM vendeur AS v WHERE v.quarantaine = 0 ",
                (int)TypeInformation.Vendeur, "{0}");
            string ChampRechercheLocal = "v.nom, v.prenom";

            _ContexteMetier.SQLReader(_CalculQuery(q, ChampRechercheLocal), SQLReader_DatasTraitment);
        }
        /// <summary>
        /// Client text search. Words of seven or more characters, or that are not whole numbers,
        /// must prefix re_client entries of the same member. Shorter whole numbers are instead
        /// treated as the start of a postal code.
        /// </summary>
        private void _RechercherClientText(string ChampRecherche)
        {
            string condition = "";
            string INNER = "";
            int Compteur = 0;
            StringBuilder sb1 = new StringBuilder(), sb2 = new StringBuilder();
            foreach (string valueRecherch in ChampRecherche.Split(' '))
            {
                if (valueRecherch != "")
                {
                    // For example, in "dupont 123", "dupont" goes into the re_client chain and
                    // "123" is left for the postal code condition.
                    if ((valueRecherch.Length >= 7 || !FormatString.IsEntier(valueRecherch)))
                    {
                        if (Compteur == 0)
                        {
                            sb1.AppendFormat("and m.no_membre IN(SELECT r{0}.no_membre FROM re_client AS r{0} ", Compteur);
                            sb2.AppendFormat("WHERE (r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                                Compteur, TemplateObjet.API.FormatString.RemoveDiacritics(valueRecherch.Trim()));
                        }
                        else
                        {
                            sb1.AppendFormat("LEFT JOIN re_client AS r{0} ON(r{0}.no_membre = r{1}.no_membre) ", Compteur, Compteur - 1);
                            sb2.AppendFormat("and (r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                            Compteur, FormatString.RemoveDiacritics(valueRecherch.Trim()));
                        }
                        // A number of ten or more digits with a leading zero also matches the
                        // "+33" form. For example, "0612345678" also tries "+33612345678".
                        if (FormatString.IsEntier(valueRecherch) && valueRecherch.Length >= 10 && valueRecherch[0] == '0')
                        {
                            string local = "+33" + valueRecherch.TrimStart('0');
                            sb2.AppendFormat(" or r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                            Compteur, FormatString.RemoveDiacritics(local));
                        }
                        // The reverse form: a term starting with '+' drops its first three
                        // characters and gets a leading zero, so "+33612345678" also tries
                        // "0612345678".
                        if (valueRecherch.Length >= 10 && valueRecherch[0] == '+')
                        {
                            string local = "0" + valueRecherch.Substring(3);
                            sb2.AppendFormat(" or r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                            Compteur, FormatString.RemoveDiacritics(local));
                        }
                        // Each word's alternatives are wrapped in parentheses, so the added OR
                        // branches do not escape the AND chain between words.
                        sb2.AppendFormat(")");
                        Compteur++;
                    }
                }
            }
            if (Compteur != 0)
            {
                sb1.Append(sb2);
                sb1.Append(")");
                condition += sb1.ToString();
            }
            // Postal code prefixes are ORed. For "dupont 123 456" a member matches when the postal
            // code starts with "123" or with "456".
            condition += String.Format("AND (");
            Compteur = 0;
            foreach (string valueRecherch in ChampRecherche.Split(' '))
            {
                if (valueRecherch != "" && valueRecherch.Length < 7 && FormatString.IsEntier(valueRecherch))
                {
                    if (Compteur != 0)
                    {
                        condition += " OR ";
                    }

                    condition += String.Format("(ad.code_postal >= '{1}' and ad.code_postal < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz')",
                        Compteur, FormatString.RemoveDiacritics(valueRecherch.Trim()));
                    Compteur++;
                }
            }
            // With no postal code word the parentheses receive "True" (the text of
            // true.ToString()), so the condition reads "AND (True)".
            if (Compteur == 0)
            {
                condition += true.ToString();
            }

            condition += ")";

            // Columns follow the RetourClient layout in SQLReader_DatasTraitment. Column 1 is
            // always -1 and column 15 is the IsMagasin test against No_Magasin. A member with
            // several cards or codes appears once per joined row before the per-query key check.
            string q = String.Format(@"SELECT '{0}','-1', m.no_membre,c.no_carte,'', m.nom, m.prenom, ad.ville, co.code, ad.code_postal, ad.adresse1, ad.adresse2, ad.adresse3, m.mail, m.raisonsociale,
                (SELECT bool_or(no_magasin = {3} or {3} = 0) FROM cartemagasin LEFT JOIN typecarte as tc USING(no_typecarte)  WHERE tc.no_typecarte = c.no_typecarte), m.tel1
                FROM membre AS m 
                LEFT JOIN carte AS c ON(m.no_membre = c.no_membre) 
                LEFT JOIN codecarte AS cc ON(cc.no_carte = c.no_carte) 
                LEFT JOIN code AS co ON(co.no_code = cc.no_code) 
                LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) 
                LEFT JOIN adresses AS ad ON(ad.no_adresses = fc.no_adresses) 
                {2}
                WHERE m.quarantaine = 0 {1}", (int)TypeInformation.Client, condition, INNER, No_Magasin);

            Filters.UserFilterComponent filter = _ContexteMetier.CreateFilter("");
            filter.FilterQuery(q);
            string sqlFilter = filter.SQLFilter;
            if (sqlFilter != "")
            {
                q += " AND " + sqlFilter;
            }
            q += " LIMIT 50";
            _ContexteMetier.SQLReader(q, SQLReader_DatasTraitment);
        }
        /// <summary>
        /// Exact seller search on a linked code restricted by ConditionCode.RetourWhereVendeur.
        /// Short integers may also match the seller number through _CodeVendeur.
        /// </summary>
        private void _RechercherVendeur(string ChampRecherche)
        {
            _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}',c.type, v.no_vendeur, v.code_vendeur, '', v.code_vendeur, v.nom, v.prenom
                FROM vendeur AS v LEFT JOIN code AS c ON(v.no_code = c.no_code) 
                WHERE (c.code = '{1}' AND ({2})){3}", (int)TypeInformation.Vendeur, ChampRecherche.Trim().TrimStart('0'), ConditionCode.RetourWhereVendeur("c"), _CodeVendeur(ChampRecherche)),
                SQLReader_DatasTraitment);
        }
        /// <summary>
        /// Returns an extra OR on v.code_vendeur for integers of at most six characters. "42" gives
        /// " OR v.code_vendeur = '42'", and any other term gives an empty string.
        /// </summary>
        private string _CodeVendeur(string ChampRecherche)
        {

            if (FormatString.IsInt64(ChampRecherche) &&  ChampRecherche.Length <= 6)
            {
                return String.Format(" OR v.code_vendeur = '{0}'", ChampRecherche);

            }
            
            return "";

        }
        /// <summary>
        /// Exact, case-sensitive match on reglement.type_reg for rows not in quarantine.
        /// </summary>
        private void _RechercherReglement(string ChampRecherche)
        {
            string q = String.Format("SELECT '{0}','-1', r.no_reglement, r.type_reg, '', r.libelle FROM reglement AS r WHERE r.quarantaine = 0 AND r.type_reg = '{1}'", (int)TypeInformation.Reglement, ChampRecherche);
            _ContexteMetier.SQLReader(q, SQLReader_DatasTraitment);



        }

        /// <summary>
        /// Text search on payment methods, matching the type code and label in either order through
        /// _CalculQuery.
        /// </summary>
        private void _RechercherReglementText(string ChampRecherche)
        {
            string q = String.Format("SELECT '{0}','-1', r.no_reglement, r.type_reg, '', r.libelle, {1} FROM reglement AS r WHERE r.quarantaine = 0 ", (int)TypeInformation.Reglement, "{0}");
            string ChampRechercheLocal = "r.type_reg, r.libelle";

            _ContexteMetier.SQLReader(_CalculQuery(q, ChampRechercheLocal), SQLReader_DatasTraitment);
        }

        /// <summary>
        /// Trims and strips leading zeros itself, then looks the code up among voucher codes
        /// allowed by ConditionCode.RetourWhereBon, with the currency symbol joined from monnaies.
        /// </summary>
        private void _RechercherBon(string ChampRecherche)
        {
            _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}', c.type, b.no_bon, '', '', b.type_bon, b.montant, m.symbole, b.date_Validite, b.pluscher, b.seuil
                FROM bon AS b
                LEFT JOIN code AS c ON(b.no_code = c.no_code)
                LEFT JOIN monnaies AS m ON(m.no_monnaies = b.no_monnaies)
                WHERE c.code = '{1}' AND ({2})", (int)TypeInformation.Bon, ChampRecherche.Trim().TrimStart('0'), ConditionCode.RetourWhereBon("c")), SQLReader_DatasTraitment);

        }
        /// <summary>
        /// Movement tickets: the number is padded to 13 characters and must then be 13 digits
        /// exactly; a longer or non-digit input runs no query.
        /// </summary>
        private void _RechercherMvt(string ChampRecherche)
        {
            ChampRecherche = ChampRecherche.PadLeft(13, '0');
            if (ChampRecherche.Length == 13 && ChampRecherche.All(c => c >= '0' && c <= '9'))
            {

                // The first four digits are added to the next eight shifted left by 14 bits, and
                // the last digit is not used. For example, "0005000000017" gives 5 + (1 << 14) =
                // 16389.
                long ticketId = (Convert.ToInt64(ChampRecherche.Substring(4, 8)) << 14) + Convert.ToInt64(ChampRecherche.Substring(0, 4));
                // Matches that id among TicketCommande2 and TicketCommande headers. It also
                // returns TicketCommande rows sharing code_ent and no_collection with an
                // EtiquetteCommande row of that id.
                _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}', mm.typeent, mm.no_mvtmagasin, mm.soustype, mm.maj, mm.t_qt_cde, mm.t_qt_mvtcde, mm.t_qt_a, mm.t_qt_mvt, mm.no_magasin, mm.no_magasinlien 
                FROM mvtmagasin AS mm
                WHERE (mm.no_mvtmagasin IN({1}) AND (mm.typeent = {2} OR mm.typeent = {3})) OR (concat(mm.code_ent::varchar, '-', mm.no_collection::varchar) IN(SELECT concat(code_ent::varchar, '-', no_collection::varchar) FROM mvtmagasin AS mm1 WHERE mm1.no_mvtmagasin IN({1}) AND mm1.typeent = {4}) AND mm.typeent = {3})",
                (int)TypeInformation.Mouvement, ticketId, (System.Int32)RepGestionBase.TypeEntetePda.TicketCommande2, (System.Int32)RepGestionBase.TypeEntetePda.TicketCommande, (System.Int32)RepGestionBase.TypeEntetePda.EtiquetteCommande), SQLReader_DatasTraitment);
            }
        }

        /// <summary>
        /// Sale tickets: the padded 13-character number is turned into a sale line number by
        /// Signature.FormatTicketNF525Document. A null result runs no query.
        /// </summary>
        private void _RechercherVente(string ChampRecherche)
        {
            ChampRecherche = ChampRecherche.PadLeft(13, '0');
            if (ChampRecherche.Length == 13)
            {

                Nullable<long> ticketId = RepGestionBase.Signature.FormatTicketNF525Document(ChampRecherche);
                if(ticketId != null)
                {
                    // Only sale lines whose no_ligvteann is null are returned, with store and
                    // company details joined in for display.
                    _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}', no_ligvte, date_vte, code_magasin, nom, t_nomsociete, ville, caisse, n_debit 
                    FROM ligvte as l
                    LEFT JOIN entvte USING(no_entvte)
                    LEFT JOIN magasin USING(no_magasin)
                    WHERE l.no_ligvte IN({1}) and no_ligvteann is null",
                    (int)TypeInformation.Vente, ticketId), SQLReader_DatasTraitment);
                }

            }
        }

        /// <summary>
        /// Prepaid card lookup by barcode under ConditionCode.RetourWhereCarteInterne. Rows are
        /// grouped per card so the stores of its parameter set are collected into one array, and
        /// MIN picks a single currency symbol among those stores.
        /// </summary>
        private void _RechercherCarteInterne(string ChampRecherche)
        {
            
            _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}', '-1', cc.no_cp_carte, cc.no_cp_param, cc.no_membre, cc.valeur, cc.date_Validite, cc.date_depart, cc.code, cc.vendue, MIN(mo.symbole), c.code, cc.verrou, array_accum( pm.no_magasin)
                FROM cp_carte AS cc
                LEFT JOIN code AS c ON(c.no_code = cc.no_code) 
                LEFT JOIN cp_magasin AS pm ON(pm.no_cp_param = cc.no_cp_param)
                LEFT JOIN magasin AS m ON(m.no_magasin = pm.no_magasin)
                LEFT JOIN monnaies AS mo ON(m.no_monnaies = mo.no_monnaies)
                WHERE c.code = '{1}' AND ({2}) GROUP BY cc.no_cp_carte, cc.no_cp_param, cc.no_membre, cc.valeur, cc.date_Validite, cc.date_depart, cc.code, cc.vendue, c.code, cc.verrou",
                    (int)TypeInformation.CarteInterne, ChampRecherche.Trim().TrimStart('0'), ConditionCode.RetourWhereCarteInterne("c")), SQLReader_DatasTraitment);

        }

        /// <summary>
        /// Exact match on code_rfs for sub-families not in quarantine; code_rfs is selected twice
        /// so the reader can take the code from column 3.
        /// </summary>
        private void _RechercherSous_famille(string ChampRecherche)
        {

            string q = String.Format("SELECT '{0}', '-1', no_sous_famille, code_rfs, '', code_rfs,libelle FROM sous_famille WHERE quarantaine = 0 AND code_rfs = '{1}'", (int)TypeInformation.Sous_famille, ChampRecherche);

            _ContexteMetier.SQLReader(q, SQLReader_DatasTraitment);



        }
        /// <summary>
        /// Text search on sub-families, matching code and label in either order through
        /// _CalculQuery.
        /// </summary>
        private void _RechercherSous_familleText(string ChampRecherche)
        {

            string q = String.Format("SELECT '{0}', '-1', no_sous_famille, code_rfs, '', code_rfs,libelle, {1} FROM sous_famille WHERE quarantaine = 0 ",
                (int)TypeInformation.Sous_famille, "{0}");
            string ChampRechercheLocal = "code_rfs, libelle";
            _ContexteMetier.SQLReader(_CalculQuery(q, ChampRechercheLocal), SQLReader_DatasTraitment);


        }
        /// <summary>
        /// Decodes a 44-digit gift cheque code locally and adds one result, with an error message
        /// when a check fails; no database query is made.
        /// </summary>
        private void _RechercheChequeCadeau(string ChampRecherche)
        {
            // Parentheses, dashes and spaces are removed before checking the length, so printed
            // forms with separators are accepted.
            string code = ChampRecherche.Trim().Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
            if(code.Length == 44)
            {
                // A 44-character code that is not numeric is silently ignored.
                if (!FormatString.IsNumeric(code))
                {
                    return;
                }

                bool erreur = false;
                bool ErreurCode = false;
                bool ErreurCle = false;
                bool erreurNumero = false;
                /// Norme

                if (code.Substring(0, 3) != "253")
                {
                    // The three fixed groups are checked at offsets 0, 26 and 34. Any mismatch
                    // sets erreur, which produces the unsupported-type message.
                    erreur = true;
                }
                // Fixed positions: the emitter is at 3–8, the serial at 9–14, the check key at 15,
                // a ten-digit field at 16–25, the date at 28–33 and the amount at 38–43.
                string CodeEmetteur = code.Substring(3, 6);
                string Numeroserie = code.Substring(9, 6);
                string cle = code.Substring(15, 1);
                string NumeroDeFonction = code.Substring(16, 10);
                /// Suite d'application
                if(code.Substring(26, 2) != "17")
                {
                    erreur = true;
                }
                string dateValidite = code.Substring(28, 6);
                if (code.Substring(34, 4) != "3902")
                {
                    erreur = true;
                }

                // Amount in hundredths. "001250" gives 12.50 once divided by 100 below.
                string montant = code.Substring(38, 6);
                // The allowed emitter codes come from a ';'-separated user parameter. Spaces are
                // removed and the list is wrapped in ';' so only whole entries match. For example,
                // "123456; 654321" becomes ";123456;654321;", which contains ";654321;".
                if(!(";"+ _ContexteMetier.UserParams.GetString("ParamsChequeCadeauxCodeEmetteur").Replace(" ", "") + ";").Contains(";"+ CodeEmetteur + ";"))
                {
                    erreurNumero = true;
                }


                RetourChequeCadeaux R = new RetourChequeCadeaux();
                R.Code = code;
                R.TypeInformation = TypeInformation.CarteCadeau;
                try
                {

                    // The date is parsed as yyMMdd in the invariant culture. A bad date or amount
                    // sets ErreurCode instead of throwing.
                    R.DateValidite = DateTime.ParseExact(dateValidite, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    R.Montant = Convert.ToDecimal(montant) / 100;
                }
                catch (System.Exception)
                {
                    ErreurCode = true;
                }
                // The key at offset 15 must equal Ean13.CalCulKey computed on the emitter and
                // serial digits.
                if (Ean13.CalCulKey(CodeEmetteur + Numeroserie).ToString() != cle)
                {
                    ErreurCle = true;
                }

                R.CodeEmetteur = CodeEmetteur;
                R.Key = cle;
                // Computed over the whole 44-digit code and stored as text; it takes no part in
                // the checks above.
                R.CleRLMC = Ean13.CleRLMC(code).ToString();
                // Only the first failing check is reported: type, then format, then key, then
                // emitter.
                if (erreur)
                {
                    R.Erreur = "Ce type de chèque n'est pas supporté";
                }
                else if(ErreurCode)
                {
                    R.Erreur = "Le format du chèque cadeau est incorrect";
                }
                else if(ErreurCle)
                {
                    R.Erreur = "La clé de contrôle du chèque cadeau est incorrecte";
                }
                else if(erreurNumero)
                {
                    R.Erreur = "Le code émetteur du chèque cadeau n'est pas valide";
                }
                // The cheque is added even when Erreur is set, so the caller can show the reason.
                _Informations.Add(R);
            }
        }
        /// <summary>
        /// Exact client search by card code under ConditionCode.RetourWhereClient. Column 1 carries
        /// the code type, and column 15 tests the card type against No_Magasin as in the text
        /// search.
        /// </summary>
        private void _RechercherClient(string ChampRecherche)
        {
            _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}',c.type, m.no_membre, cc.no_carte,'', m.nom, m.prenom, ad.ville, c.code, ad.code_postal, ad.adresse1, ad.adresse2, ad.adresse3, m.mail, m.raisonsociale, 
                (SELECT bool_or(no_magasin = {3} or {3} = 0) FROM cartemagasin LEFT JOIN typecarte as tc USING(no_typecarte)  WHERE tc.no_typecarte = ca.no_typecarte), m.tel1 
                FROM codecarte AS cc 
                LEFT JOIN code AS c ON(cc.no_code = c.no_code) 
                LEFT JOIN carte AS ca ON (ca.no_carte = cc.no_carte)
                LEFT JOIN membre AS m ON (m.no_membre = ca.no_membre) 
                LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) LEFT JOIN adresses AS ad ON(ad.no_adresses= fc.no_adresses)
WHERE c.code = '{1}' AND ({2})", (int)TypeInformation.Client, ChampRecherche.Trim().TrimStart('0'), ConditionCode.RetourWhereClient("c"), No_Magasin), SQLReader_DatasTraitment);

        }
        /// <summary>
        /// Exact article search by barcode. A 24-character value starting with "30" is first
        /// converted with Ean13.GetEPCtoGTIN, and the conversion is kept only when it is not null
        /// or empty. The query returns the RetourArticle columns, with stock from the current
        /// store's article row and Action echoed in column 1.
        /// </summary>
        private void _RechercheArticle(string ChampRecherche, QueVeuxTu.TAction Action)
        {
            if(ChampRecherche.Length == 24 && ChampRecherche.Substring(0, 2) == "30")
            {
                string rep = Ean13.GetEPCtoGTIN(ChampRecherche);
                if(rep != "" && rep != null)
                {
                    ChampRecherche = rep; 
                }
            }

            /// Code - Rapide

            _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}','{3}', cc.no_critmod, cc.no_libtaille, c.code, m.code_modele, m.libelle,n1.libelle, n2.libelle, n3.libelle, n4.libelle,m.libelle , cm.libelle, lt.libelle, m.no_modele, c.type, (SELECT MIN(c1.code) FROM code As c1 LEFT JOIN critcode AS cc1 ON(c1.no_code = cc1.no_code) WHERE c1.type = 0 AND cc1.no_critmod = cc.no_critmod AND cc1.no_libtaille = cc.no_libtaille), 
                coalesce(a.stock, 0), COALESCE(m.quarantaine, 0) | COALESCE(cm.quarantaine, 0) | COALESCE(a.quarantaine, 0), ma.nom, coderef(m.coderef, cm.coderef)
                FROM critcode AS cc 
                LEFT JOIN code AS c ON(cc.no_code = c.no_code) 
                LEFT JOIN critmod AS cm ON(cm.no_critmod = cc.no_critmod)
                LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = cm.no_niveau1)
                LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = cm.no_niveau2) 
                LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = cm.no_niveau3) 
                LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = cm.no_niveau4) 
                LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele)
                LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) 
                LEFT JOIN article AS a ON(a.no_libtaille = cc.no_libtaille AND a.no_critmod = cc.no_critmod AND a.no_magasin = {4})
 LEFT JOIN marque As ma ON(ma.no_marque = m.no_marque)
WHERE c.code = '{1}' AND ({2})", (System.Int32)TypeInformation.Article, ChampRecherche.Trim().TrimStart('0'), ConditionCode.RetourWhereArticle("c"),(int)Action, _No_Magasin), SQLReader_DatasTraitment);
        }
        /// <summary>
        /// Partial barcode search: the last character is dropped (Math.Max keeps an empty term from
        /// failing) and matched only against codes of type TCodeBarre.Partiel. "1234567" is looked
        /// up as "123456".
        /// </summary>
        private void _RechercheArticlePartiel(string ChampRecherche, QueVeuxTu.TAction Action)
        {
            /// Code - Rapide

            _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}','{3}', cc.no_critmod, cc.no_libtaille, c.code, m.code_modele, m.libelle,n1.libelle, n2.libelle, n3.libelle, n4.libelle,m.libelle , cm.libelle, lt.libelle, m.no_modele, c.type, (SELECT MIN(c1.code) FROM code As c1 LEFT JOIN critcode AS cc1 ON(c1.no_code = cc1.no_code) WHERE c1.type = 0 AND cc1.no_critmod = cc.no_critmod AND cc1.no_libtaille = cc.no_libtaille), 
                coalesce(a.stock, 0), COALESCE(m.quarantaine, 0) | COALESCE(cm.quarantaine, 0) | COALESCE(a.quarantaine, 0), ma.nom, coderef(m.coderef, cm.coderef)
                FROM critcode AS cc 
                LEFT JOIN code AS c ON(cc.no_code = c.no_code) 
                LEFT JOIN critmod AS cm ON(cm.no_critmod = cc.no_critmod)
                LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = cm.no_niveau1)
                LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = cm.no_niveau2) 
                LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = cm.no_niveau3) 
                LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = cm.no_niveau4) 
                LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele)
                LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) 
                LEFT JOIN article AS a ON(a.no_libtaille = cc.no_libtaille AND a.no_critmod = cc.no_critmod AND a.no_magasin = {4}) 
 LEFT JOIN marque As ma ON(ma.no_marque = m.no_marque)
WHERE c.code = '{1}' AND c.type = {2}", (System.Int32)TypeInformation.Article, ChampRecherche.Substring(0, Math.Max(0, ChampRecherche.Length - 1)), (int)TCodeBarre.Partiel, (int)Action, _No_Magasin), SQLReader_DatasTraitment);
        }
        private void _RechercheArticlePrologBase(string ChampRecherche, QueVeuxTu.TAction Action)
        {
            // Terms of five characters or fewer are skipped. Longer ones are passed through the
            // SQL function calcodage and matched against codes of type TCodeBarre.PrologBase.
            if (ChampRecherche.Trim().Length > 5)
            {
                _ContexteMetier.SQLReader(String.Format(@"SELECT '{0}','{3}', cc.no_critmod, cc.no_libtaille, c.code, m.code_modele, m.libelle,n1.libelle, n2.libelle, n3.libelle, n4.libelle,m.libelle , cm.libelle, lt.libelle, m.no_modele, c.type, (SELECT MIN(c1.code) FROM code As c1 LEFT JOIN critcode AS cc1 ON(c1.no_code = cc1.no_code) WHERE c1.type = 0 AND cc1.no_critmod = cc.no_critmod AND cc1.no_libtaille = cc.no_libtaille), 
                coalesce(a.stock, 0), COALESCE(m.quarantaine, 0) | COALESCE(cm.quarantaine, 0) | COALESCE(a.quarantaine, 0), ma.nom, coderef(m.coderef, cm.coderef)
                FROM critcode AS cc 
                LEFT JOIN code AS c ON(cc.no_code = c.no_code) 
                LEFT JOIN critmod AS cm ON(cm.no_critmod = cc.no_critmod)
                LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = cm.no_niveau1)
                LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = cm.no_niveau2) 
                LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = cm.no_niveau3) 
                LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = cm.no_niveau4)
LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele)
                LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) 
                LEFT JOIN article AS a ON(a.no_libtaille = cc.no_libtaille AND a.no_critmod = cc.no_critmod AND a.no_magasin = {4}) 
 LEFT JOIN marque As ma ON(ma.no_marque = m.no_marque)
WHERE c.code = calcodage('{1}')  AND c.type = {2}", (System.Int32)TypeInformation.Article, ChampRecherche.Trim(), (int)TCodeBarre.PrologBase , (int)Action, _No_Magasin), SQLReader_DatasTraitment);
            }
        }

        /// <summary>
        /// Article text search: each word must prefix an re_critmod entry of the same critmod, with
        /// the same join chain as the freepry and client word searches.
        /// </summary>
        private void _RechercheArticleText(string ChampRecherche, QueVeuxTu.TAction Action)
        {
            string condition = "";
            string INNER = "";
            int Compteur = 0;
            StringBuilder sb1 = new StringBuilder(), sb2 = new StringBuilder();
            foreach (string valueRecherch in ChampRecherche.Split(' '))
            {
                if (valueRecherch != "")
                {
                    if (Compteur == 0)
                    {
                        // The condition opens two parentheses here, "and (" and "IN(", so it is
                        // closed once after the WHERE part and once more below.
                        sb1.AppendFormat("and (cm.no_critmod IN(SELECT r{0}.no_critmod FROM re_critmod AS r{0} ", Compteur);
                        sb2.AppendFormat("WHERE r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                            Compteur, TemplateObjet.API.FormatString.RemoveDiacritics(valueRecherch.Trim()));
                    }
                    else
                    {
                        sb1.AppendFormat("LEFT JOIN re_critmod AS r{0} ON(r{0}.no_critmod = r{1}.no_critmod) ", Compteur, Compteur - 1);
                        sb2.AppendFormat("and r{0}.champ >= '{1}' and r{0}.champ < '{1}zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz'",
                        Compteur, FormatString.RemoveDiacritics(valueRecherch.Trim()));
                    }
                    Compteur++;
                }
            }
            if (Compteur != 0)
            {
                sb1.Append(sb2);
                sb1.Append(")");
                condition += sb1.ToString();
            }

            if (Compteur != 0)
            {
                condition += ")";
            }


            // Only type-0 codes are joined and rows without one are dropped, so each model and
            // size appears with its type-0 code. Models and critmods in quarantine are excluded,
            // and DISTINCT removes repeated rows before the filter and the 50-row limit.
            string q = String.Format(@"SELECT DISTINCT '{0}','{2}', cc.no_critmod, cc.no_libtaille, c.code, m.code_modele,m.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle,m.libelle , cm.libelle, lt.libelle, m.no_modele, c.type, (SELECT MIN(c1.code) FROM code As c1 LEFT JOIN critcode AS cc1 ON(c1.no_code = cc1.no_code) WHERE c1.type = 0 AND cc1.no_critmod = cc.no_critmod AND cc1.no_libtaille = cc.no_libtaille), 
                coalesce(a.stock, 0), COALESCE(m.quarantaine, 0) | COALESCE(cm.quarantaine, 0) | COALESCE(a.quarantaine, 0), ma.nom, coderef(m.coderef, cm.coderef)
                FROM critcode AS cc 
                LEFT JOIN code AS c ON(cc.no_code = c.no_code AND c.type = '{3}')
                LEFT JOIN critmod AS cm ON(cm.no_critmod = cc.no_critmod) 
                LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = cm.no_niveau1) 
                LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = cm.no_niveau2) 
                LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = cm.no_niveau3) 
                LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = cm.no_niveau4) 
                LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele) 

                LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) 
                LEFT JOIN article AS a ON(a.no_libtaille = cc.no_libtaille AND a.no_critmod = cc.no_critmod AND a.no_magasin = {5})
                LEFT JOIN marque As ma ON(ma.no_marque = m.no_marque) 
                {1}
                WHERE cm.quarantaine = 0 AND m.quarantaine = 0 AND c.code IS not null {4}", (System.Int32)TypeInformation.Article, INNER, (int)Action, 0, condition, _No_Magasin);

            Filters.UserFilterComponent filter = _ContexteMetier.CreateFilter("");
            filter.FilterQuery(q);
            string sqlFilter = filter.SQLFilter;
            if (sqlFilter != "")
            {
                q += " AND " + sqlFilter;
            }
            q += " LIMIT 50";

            // Unlike the other searches, this one uses the SQLReader overload that also takes the
            // barcode, thumbnail and photo image kinds.
            _ContexteMetier.SQLReader(q, ImageType.CodeBarreImage, ImageType.VignetteImage, ImageType.PhotoImage, SQLReader_DatasTraitment);



        }
        /// <summary>
        /// Callback shared by every query: column 0 selects the result class, and the remaining
        /// columns are read by fixed index matching that query's layout.
        /// </summary>
        private void SQLReader_DatasTraitment(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
        {
            // Created per call, so duplicates are only dropped within the rows of one query;
            // results from different helpers are never compared.
            Dictionary<string, bool> dico = new Dictionary<string, bool>();
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                // Every query puts a TypeInformation value, cast to int, in its first column; only
                // the cases below are produced by queries.
                TypeInformation Type = (TypeInformation)SqlDataResult.DataReader.GetInt32(0);
                RetourRecherche Valeur = null;
                switch (Type)
                {
                    case TypeInformation.Vente:
                        Valeur = new RetourVente
                        {
                            No_LigVte = SqlDataResult.DataReader.GetInt64(1),
                            DateVte = SqlDataResult.DataReader.GetDateTime(2),
                            Code_Magasin = SqlDataResult.DataReader.GetInt32(3),
                            NomMagasin = SqlDataResult.DataReader.GetString(4),
                            NomSociete = SqlDataResult.DataReader.GetString(5),
                            Ville = SqlDataResult.DataReader.GetString(6),
                            Caisse = SqlDataResult.DataReader.GetInt32(7),
                            NDebit = SqlDataResult.DataReader.GetInt64(8),
                            
                            TypeInformation = Type
                        };
                        break;
                    case TypeInformation.Article:
                        // Column 11 (a second copy of m.libelle) is not read.
                        RetourArticle R = new RetourArticle();
                        R.TypeInformation = Type;
                        R.Action = (TAction)SqlDataResult.DataReader.GetInt32(1);
                        R.No_CritMod = SqlDataResult.DataReader.GetInt64(2);
                        R.No_LibTaille = SqlDataResult.DataReader.GetInt64(3);
                        R.Code = SqlDataResult.DataReader.GetString(4);
                        R.Code_Modele = SqlDataResult.DataReader.GetString(5);
                        R.LibelleModele = SqlDataResult.DataReader.GetString(6);
                        R.Niveau1 = SqlDataResult.DataReader.GetString(7);
                        R.Niveau2 = SqlDataResult.DataReader.GetString(8);
                        R.Niveau3 = SqlDataResult.DataReader.GetString(9);
                        R.Niveau4 = SqlDataResult.DataReader.GetString(10);
                        R.LibelleCrit = SqlDataResult.DataReader.GetString(12);
                        R.LibelleTaille = SqlDataResult.DataReader.GetString(13);
                        R.No_Modele = SqlDataResult.DataReader.GetString(14);
                        R.TypeCode = (TTypeDeCode)SqlDataResult.DataReader.GetInt32(15);
                        R.CodeEan = SqlDataResult.DataReader.GetString(16);
                        R.Stock = SqlDataResult.DataReader.GetInt32(17);
                        R.Quarantaine = (RepCommon.TypeQuarantaine)SqlDataResult.DataReader.GetInt32(18);
                        R.Marque = SqlDataResult.DataReader.GetString(19);
                        R.CodeRef = SqlDataResult.DataReader.GetString(20);
                        // For TypeCodeB and TypeCodeC codes, the displayed code is replaced by the
                        // type-0 code from column 16.
                        if(R.TypeCode == TTypeDeCode.TypeCodeB || R.TypeCode == TTypeDeCode.TypeCodeC)
                        {
                            R.Code = R.CodeEan;
                        }
                        Valeur = R;
                        break;
                    case TypeInformation.Bon:
                        Valeur = new RetourBon
                        {
                            TypeInformation = Type,
                            TypeDeCode = (TTypeDeCode)SqlDataResult.DataReader.GetInt32(1),
                            No_Bon = SqlDataResult.DataReader.GetInt64(2),
                            Type_Bon = (TType_Bon)SqlDataResult.DataReader.GetInt32(5),
                            Montant = SqlDataResult.DataReader.GetDecimal(6),
                            Symbole = SqlDataResult.DataReader.GetString(7),
                            Date_Validite = SqlDataResult.DataReader.GetDateTime(8),
                            PlusCher = SqlDataResult.DataReader.GetBoolean(9),
                            Seuil = SqlDataResult.DataReader.GetDecimal(10)
                        };
                        break;
                    case TypeInformation.CarteInterne:
                        // Column 4 (no_membre) may be null for a card not tied to a member; the
                        // other columns are read without a null check.
                        RetourCarteInterne R2 = new RetourCarteInterne();
                        R2.TypeInformation = Type;
                        R2.No_CP_Carte = SqlDataResult.DataReader.GetInt64(2);
                        R2.No_CP_Param = SqlDataResult.DataReader.GetInt64(3);
                        if (SqlDataResult.DataReader.IsDBNull(4))
                        {
                            R2.No_Membre = null;
                        }
                        else
                        {
                            R2.No_Membre = SqlDataResult.DataReader.GetInt64(4);
                        }

                        R2.Valeur = SqlDataResult.DataReader.GetDecimal(5);
                        R2.Date_Validite = SqlDataResult.DataReader.GetDateTime(6);
                        R2.Date_Depart = SqlDataResult.DataReader.GetDateTime(7);
                        R2.PW = SqlDataResult.DataReader.GetString(8);
                        R2.Vendue = SqlDataResult.DataReader.GetBoolean(9);
                        R2.SymboleMonataire = SqlDataResult.DataReader.GetString(10);
                        R2.Code = SqlDataResult.DataReader.GetString(11);
                        R2.Verrou = SqlDataResult.DataReader.GetBoolean(12);
                        // Column 13 is the array built by array_accum, read as long[] and stored
                        // as strings.
                        foreach(long mag in (long[]) SqlDataResult.DataReader.GetValue(13))
                        {
                            R2.No_Magasins.Add(Convert.ToString(mag));
                        }
                        Valeur = R2;
                        break;
                    case TypeInformation.Client:
                        // Column 4 is the empty placeholder and is skipped.
                        RetourClient R1 = new RetourClient();
                        R1.TypeInformation = Type;
                        R1.Type = SqlDataResult.DataReader.GetInt32(1);
                        R1.No_Membre = SqlDataResult.DataReader.GetInt64(2);
                        R1.No_Carte = SqlDataResult.DataReader.GetInt64(3);
                        R1.Nom = SqlDataResult.DataReader.GetString(5);
                        R1.Premon = SqlDataResult.DataReader.GetString(6);
                        R1.Ville = SqlDataResult.DataReader.GetString(7);
                        R1.Code = SqlDataResult.DataReader.GetString(8);
                        R1.Code_Postal = SqlDataResult.DataReader.GetString(9);
                        R1.Adresse1 = SqlDataResult.DataReader.GetString(10);
                        R1.Adresse2 = SqlDataResult.DataReader.GetString(11);
                        R1.Adresse3 = SqlDataResult.DataReader.GetString(12);
                        R1.Email = SqlDataResult.DataReader.GetString(13);
                        R1.RaisonSociale = SqlDataResult.DataReader.GetString(14);
                        R1.IsMagasin = SqlDataResult.DataReader.GetBoolean(15); 
                        R1.Tel1 = SqlDataResult.DataReader.GetString(16);
                        Valeur = R1;
                        break;
                    case TypeInformation.Reglement:
                        RetourReglement R3 = new RetourReglement();
                        R3.TypeInformation = Type;
                        R3.No_Reglement = SqlDataResult.DataReader.GetInt64(2);
                        R3.Type_Reg = SqlDataResult.DataReader.GetString(3);
                        R3.Libelle = SqlDataResult.DataReader.GetString(5);
                        Valeur = R3;
                        break;
                    case TypeInformation.Sous_famille:
                        RetourSousFamille R4 = new RetourSousFamille();
                        R4.TypeInformation = Type;
                        R4.No_Sous_Famille = SqlDataResult.DataReader.GetInt64(2);
                        R4.Code_RFS = SqlDataResult.DataReader.GetString(3);
                        R4.Libelle = SqlDataResult.DataReader.GetString(6);
                        Valeur = R4;
                        break;
                    case TypeInformation.Vendeur:
                        RetourVendeur R5 = new RetourVendeur();
                        R5.TypeInformation = Type;
                        R5.No_Vendeur = SqlDataResult.DataReader.GetInt64(2);
                        R5.Code_Vendeur = SqlDataResult.DataReader.GetInt32(3);
                        R5.Nom = SqlDataResult.DataReader.GetString(6);
                        R5.Premon = SqlDataResult.DataReader.GetString(7);
                        Valeur = R5;
                        break;
                    case TypeInformation.Mouvement:
                        Retourmvt R6 = new Retourmvt();
                        R6.TypeInformation = Type;
                        R6.TypeEnt = SqlDataResult.DataReader.GetInt32(1);
                        R6.No_MvtMagasin = SqlDataResult.DataReader.GetInt64(2);
                        R6.SousType = SqlDataResult.DataReader.GetInt32(3);
                        R6.Maj = SqlDataResult.DataReader.GetInt32(4);
                        R6.QtCde = SqlDataResult.DataReader.GetInt32(5);
                        R6.QtCdeMvt = SqlDataResult.DataReader.GetInt32(6);
                        R6.Qt_A = SqlDataResult.DataReader.GetInt32(7);
                        R6.QtMvt = SqlDataResult.DataReader.GetInt32(8);
                        R6.NoMagasin = SqlDataResult.DataReader.GetInt64(9);
                        R6.NoMagasinLien = SqlDataResult.DataReader.GetInt64(10);
                        Valeur = R6;
                        break;
                    case TypeInformation.Freepry:
                        RetourFreepry R7 = new RetourFreepry();
                        R7.TypeInformation = Type;
                        R7.No_Freepry = SqlDataResult.DataReader.GetInt64(2);
                        R7.Code = SqlDataResult.DataReader.GetString(3);
                        R7.Libelle = SqlDataResult.DataReader.GetString(4);
                        if(!SqlDataResult.DataReader.IsDBNull(5))
                        {
                            R7.No_Classification = SqlDataResult.DataReader.GetInt64(5);
                        }
                        R7.PvTTC = SqlDataResult.DataReader.GetDecimal(6);
                        R7.No_Membre = SqlDataResult.DataReader.GetInt64(7);
                        R7.MontantCh = SqlDataResult.DataReader.GetDecimal(8);
                        R7.cptvte = SqlDataResult.DataReader.GetInt32(9);
                        Valeur = R7;
                        break;
                }
                object[] Valeurs = new object[SqlDataResult.DataReader.FieldCount];
                SqlDataResult.DataReader.GetValues(Valeurs);
                // The first row with a given key wins; later rows of the same query with that key
                // are dropped.
                if (!dico.ContainsKey(Valeur.Cle()))
                {
                    _Informations.Add(Valeur);
                    dico.Add(Valeur.Cle(), true);
                }


            }
        }
        /// <summary>
        /// Values written as integers in column 0 of every query. Only Article, Client,
        /// Sous_famille, Bon, Reglement, Vendeur, CarteInterne, Mouvement, Vente and Freepry come
        /// from queries; Action and CarteCadeau results are created directly.
        /// </summary>
        public enum TypeInformation
        {
            [Description("Article")]
            Article = 0,
            [Description("Client")]
            Client = 1,
            [Description("Sous-Famille")]
            Sous_famille = 2,
            [Description("Bon")]
            Bon = 3,
            [Description("Règlement")]
            Reglement = 4,
            [Description("Vendeur")]
            Vendeur = 5,
            [Description("Action")]
            Action = 6,
            [Description("Carte pre-payée")]
            CarteInterne = 7,
            [Description("Mouvement")]
            Mouvement = 8,
            [Description("Vente")]
            Vente = 9,
            [Description("Freepry")]
            Freepry = 10,
            [Description("Carte Cadeaux")]
            CarteCadeau = 11,
            // Names the sale screen gives to the results above (same descriptions, since the name
            // of a shared value may be either), and the kinds it ignores.
            [Description("Freepry")]
            SousFamille = Freepry,
            [Description("Sous-Famille")]
            Professionnel = Sous_famille,
            [Description("Carte Cadeaux")]
            ChequeCadeauxInterne = CarteCadeau,
            [Description("Marque")]
            Marque = 12,
            [Description("Taille")]
            Taille = 13,
            [Description("Entité de vente")]
            EntiteVente = 14,
            [Description("Inconnue")]
            Inconnue = 15,
        }

        /// <summary>
        /// Builds a two-field name search as a UNION of two SELECTs. The first matches the fields
        /// joined in the given order, and the second in reverse order. Each part carries a constant
        /// compter (0 or 1) so matches in the given order sort first, followed by the fields
        /// themselves.
        /// </summary>
        private string _CalculQuery(string Query, string Champs)
        {
            StringBuilder Queryfinal = new StringBuilder();
            // Splitting on ',' keeps the leading space of the later names (" v.prenom"). Both
            // callers in this class pass exactly two fields.
            string[] Str = Champs.Split(',');
            string condition = "";
            Filters.FilterComponent filter = _ContexteMetier.CreateFilter("");
            // i = 0 builds the given-order query and i = 1 the reversed one. With a single field
            // the two queries use the same expression.
            for (int i = 0; i < 2; i++)
            {

                StringBuilder q = new StringBuilder();
                int Compteur = 0;
                string Champ1none = "";
                foreach (string valueRecherch in Str)
                {
                    // Each field is also selected as compter0, compter1, … so the final ORDER BY
                    // can sort on them; the last entry adds the constant compter.
                    Champ1none += String.Format("{0} AS compter{1}, ", valueRecherch.Trim(), Compteur);
                    Compteur++;
                }
                Champ1none += String.Format("{0} AS compter", i);
                // Query must contain a {0} slot; it receives the list of ordering columns.
                q.AppendFormat(Query, Champ1none);
                if (Str.Length <= 1 || i == 0)
                {
                    string sb2 = Str[0];
                    for (int i2 = 1; i2 < Str.Length; i2++)
                    {
                        // For "v.nom, v.prenom" the first pass matches ADDSTR(v.nom, ' ',
                        // v.prenom), so "dupont jean" matches a seller named Dupont Jean.
                        sb2 = string.Format("ADDSTR({0}, ' ', {1})", sb2, Str[i2]);
                    }
                    // Spaces in the term become "% " and a trailing '%' is added. "dup jea"
                    // becomes LIKE 'dup% jea%' against the lower-cased, accent-stripped fields.
                    q.AppendFormat(" AND (LOWER(polaris_unaccent({0})) LIKE '{1}%') ",
                    sb2, StringSQL.AddSlash(FormatString.RemoveDiacritics(ChampRecherche.Replace(" ", "% "))));


                }
                else
                {
                    string[] Recherch = StringSQL.AddSlash(ChampRecherche).Split(' ');
                    string sb2 = Str[0];
                    for (int i2 = 1; i2 < Str.Length; i2++)
                    {
                        // The arguments are swapped, so the second pass matches ADDSTR(v.prenom, '
                        // ', v.nom) and "jean dup" also finds Dupont Jean.
                        sb2 = string.Format("ADDSTR({1}, ' ', {0})", sb2, Str[i2]);
                    }
                    q.AppendFormat(" AND (LOWER(polaris_unaccent({0})) LIKE '{1}%') ",
                    sb2, StringSQL.AddSlash(FormatString.RemoveDiacritics(ChampRecherche.Replace(" ", "% "))));
                }

                // The user filter is computed once from the first query, and the same condition is
                // appended to both halves.
                if (i == 0)
                {
                    filter.FilterQuery(q.ToString());
                    condition = filter.SQLFilter;
                }
                if (condition != "")
                {
                    q.AppendFormat(" AND {0}", condition);
                }

                if (i == 0)
                {
                    // The result has the form "(first UNION second)"; the parenthesis opened here
                    // is closed after the second half.
                    Queryfinal.AppendFormat("({0}", q.ToString());
                }
                else
                {
                    Queryfinal.AppendFormat(" UNION {0})", q.ToString());
                }
            }
            // Sorting on compter first puts rows matched in the given order before reversed
            // matches, then sorts by the fields themselves.
            Queryfinal.Append(" ORDER BY compter, ");
            int i1 = 0;
            foreach (string valueRecherch in Str)
            {
                Queryfinal.AppendFormat("compter{0}", i1);
                i1++;
                if (i1 != Str.Length)
                {
                    Queryfinal.Append(", ");
                }
            }

            // At most 50 rows are returned for the combined UNION.
            Queryfinal.Append(" LIMIT 50");
            return Queryfinal.ToString();
        }
    }
}
