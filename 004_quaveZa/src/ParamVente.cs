using System;
using System.Windows.Forms;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;

namespace quaveZa
{
    /// <summary>
    /// class contenant les options liee a la vente
    /// </summary>
    public partial class ParamVente : ICloneable
    {
        public ParamVente()
        {

        }

        #region Les Regles de gestion
        /// <summary>
        /// Gestion auto du Caissier
        /// </summary>
        public bool AutoCaissier = false;

        /// <summary>
        /// Utilise le clavier en bas
        /// </summary>
        public bool TactileBas = false;

        /// <summary>
        /// Utilise le clavier à droite
        /// </summary>
        public bool TactileDroite = false;

        /// <summary>
        /// Ouvre le clavier et le ferme automatiquement au besoin
        /// </summary>
        public bool OpenClavier = false;

        /// <summary>
        /// Identifie si on entre le fond de caisse au premier demarrage de la journee
        /// </summary>
        public bool IdentFondCaisse = false;

        /// <summary>
        /// Gere si on est en saisie a l'aveugle
        /// </summary>
        public bool EnAveugle = false;

        /// <summary>
        /// Gere les sorties banque
        /// </summary>
        public bool SortieBanque = false;

        /// <summary>
        /// Gere Les Bon
        /// </summary>
        public bool Bons = false;

        /// <summary>
        /// Gere les remises es
        /// </summary>
        public bool RemiseEs = false;

        /// <summary>
        /// Imprime un brouillard après le T
        /// </summary>
        public bool SortieBouillard = false;

        /// <summary>
        /// Edite après le Z la sortie feuille de journee
        /// </summary>
        public bool SortieFeuilleJournee = false;

        /// <summary>
        /// Gere les devises supplementaires
        /// </summary>
        public bool DeviseSup = false;

        /// <summary>
        /// Gere le taux flottant
        /// </summary>
        public bool TauxFlottant = false;

        /// <summary>
        /// Gere le taux de detaxe flottant
        /// </summary>
        public bool DetaxeFlottant = false;

        /// <summary>
        /// Gere la detaxe supplementaire
        /// </summary>
        public bool DetaxeSup = false;

        /// <summary>
        /// Force la validation du code barre
        /// </summary>
        public bool ValiderLeCodeDebit = false;

        /// <summary>
        /// Impect la vente si le code barre n'est pas present
        /// </summary>
        public bool RefuserLesArticleInexistant = false;

        /// <summary>
        /// Edition de bp (percent reduction facture solde)
        /// </summary>
        public bool BP100Solde = false;

        /// <summary>
        /// Edition de bp (percent reduction facture remise)
        /// </summary>
        public bool BP100Remise = false;

        /// <summary>
        /// Gestion auto du FT
        /// </summary>
        public bool AutoFT = false;

        /// <summary>
        /// Gestion des Localisations
        /// </summary>
        public bool Localisation = false;

        /// <summary>
        /// ForceSaisieLocalisation
        /// </summary>
        public bool ForceSaisieLocalisation = false;
        #endregion

        #region Répartiteur vendeurs

        /// <summary>
        /// Force la saisie d'un client
        /// </summary>
        public bool ForceLaSaisieDUnClient = false;

        #endregion

        /// <summary>
        /// Initialised to the text "16384", the same starting value as TaxeVenteDefaut.
        /// </summary>
        public string No_Caissier = (16384).ToString();
        /// <summary>
        /// Montre la listedes magasins
        /// </summary>
        public bool ListeDesMagasin = true;
        /// <summary>
        /// Montre les info de commande sur la ligne
        /// </summary>
        public bool LigneCommande = true;
        /// <summary>
        /// Oblige a montrer la date de commande si LigneCommande est visible
        /// </summary>
        public bool LigneDateCommande = true;

        /// <summary>
        /// Shows the sale information on the line.
        /// </summary>
        public bool LigneVente = true;

        /// <summary>
        /// Enables promotion handling; off by default.
        /// </summary>
        public bool Promotion = false;

        /// <summary>
        /// Flux sur la table a afficher en bas
        /// </summary>
        public string No_TactileBas = "0";

        /// <summary>
        /// Flux de la table a afficher à droite
        /// </summary>
        public string No_TactileDroite = "0";

        /// <summary>
        /// Rounding applied to discounts, built by DefDefautArrondi.
        /// </summary>
        public Arrondi ArrondiRemise = DefDefautArrondi();

        /// <summary>
        /// Rounding applied to sales totals, built by DefDefautArrondi.
        /// </summary>
        public Arrondi ArrondiSolde = DefDefautArrondi();

        /// <summary>
        /// la taxe par defaut sur la vente
        /// </summary>
        public string TaxeVenteDefaut = (16384).ToString();

        /// <summary>
        /// Gestion si on a un fond de caisse
        /// </summary>
        public bool GestionFondCaisse = true;

        /// <summary>
        /// Controle des erreurs en saisie A l'aveugle
        /// </summary>
        public int ErreurAveugle = 3;

        /// <summary>
        /// Regler a true pour Imprimer le Z
        /// </summary>
        public bool SortieZ = true;

        /// <summary>
        /// regler a true pour afficher le detail de caisse
        /// </summary>
        public bool Detailcaisse = true;

        /// <summary>
        /// Montre le client ou non
        /// </summary>
        public bool ClientBrouillard = true;

        /// <summary>
        /// Edition de la zone 4 sur la flux detail de vendeur
        /// </summary>
        public bool ZA4 = true;

        /// <summary>
        /// Afficher le detail vendeur
        /// </summary>
        public bool DetailVendeur = true;

        /// <summary>
        /// Utilise les documents comptables
        /// </summary>
        public bool DocComptable = true;

        /// <summary>
        /// % Solde pour la editer bp
        /// </summary>
        public int P100Solde = 100;

        /// <summary>
        /// % Remise pour la editer bp
        /// </summary>
        public int P100Remise = 100;

        /// <summary>
        /// Seller chosen automatically unless set to false.
        /// </summary>
        public bool AutoVendeur = true;

        /// <summary>
        /// Flags combined with |: quantity at the till, unit price before tax and discount
        /// including tax are shown by default.
        /// </summary>
        public RepCommon.TypeAffichageVte TypeAffichageVte = RepCommon.TypeAffichageVte.QteCaisse | RepCommon.TypeAffichageVte.PUHT | RepCommon.TypeAffichageVte.RemTTC;

        /// <summary>
        /// Shared instance used across the application. It is a public static field, so it can be
        /// replaced at any time; code holding an earlier reference keeps the old options.
        /// </summary>
        public static ParamVente OptionVente = new ParamVente();

        /// <summary>
        /// Each voucher kind has its own OptionsBon instance so settings can differ by kind.
        /// </summary>
        public OptionsBon ChequeCadeaux = new OptionsBon();

        public OptionsBon Avoirs = new OptionsBon();

        public OptionsBon Arrhes = new OptionsBon();

        public OptionsBon Acomptes = new OptionsBon();

        public OptionsBon BonsCadeaux = new OptionsBon();

        /// <summary>
        /// Maps a voucher type to its options object. Any TType_Bon not listed below returns null,
        /// so callers must test the result.
        /// </summary>
        [Obsolete()]
        public OptionsBon SelectParamBon(TType_Bon Type_Bon)
        {
            OptionsBon ChoixParamBon = null;
            switch (Type_Bon)
            {
                case TType_Bon.CadeauValeur:
                    ChoixParamBon = ChequeCadeaux;
                    break;
                case TType_Bon.BonCadeau:
                    ChoixParamBon = BonsCadeaux;
                    break;
                case TType_Bon.Avoir:
                    ChoixParamBon = Avoirs;
                    break;
                case TType_Bon.Arrhes:
                    ChoixParamBon = Arrhes;
                    break;
                case TType_Bon.AcompteEnAttente:
                    ChoixParamBon = Acomptes;
                    break;
            }

            return ChoixParamBon;
        }

        public static event EventHandler ChangementDeClavier;

        #region generique
        /// <summary>
        /// Returns a copy built by AutoObject.StaticClone; how deep the copy goes for the
        /// OptionsBon and Arrondi members depends on that helper.
        /// </summary>
        public object Clone()
        {
            return AutoObject.StaticClone(this);
        }
        #endregion

        /// <summary>
        /// Arrondi Montant TTC
        /// </summary>
        public static Arrondi DefDefautArrondi()
        {
            Arrondi MyArrondi = new Arrondi();

            MyArrondi.BorneArrondis.Add(new BorneArrondi());
            // Index 0 is the range added just above; this relies on BorneArrondis starting empty.
            MyArrondi.BorneArrondis[0].TArrondi = BorneArrondi.TypeArrondi.Inférieur;
            MyArrondi.BorneArrondis[0].ArrondireAs.Add(new ArrondireA());
            MyArrondi.BorneArrondis[0].ArrondireAs.Add(new ArrondireA());

            return MyArrondi;
        }

        /// <summary>
        /// Raises ChangementDeClavier so open screens can react to a keyboard layout change; does
        /// nothing when no handler is attached.
        /// </summary>
        public static void OnChangementDeClavier()
        {
            if (ParamVente.ChangementDeClavier != null)
            {
                // The handler list is read twice: a handler removed on another thread between the
                // null test and the call can leave the second read null. Sender is always null
                // because the event is static.
                ChangementDeClavier(null, EventArgs.Empty);
            }
        }
    }

}
