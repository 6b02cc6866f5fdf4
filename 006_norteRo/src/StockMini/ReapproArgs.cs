using System;
using norteRo.Metier;
using norteRo.Metier.Reapprovisionnement;
using TemplateObjet;
using Filters;
using RepGestionSQL;
using RepCommon;
using RepGestionBase;
using InfosReaders;
using logger;
using RepGestionBase.Replication;
using norteRo.Metier.Mouvement;
using TemplateObjet.ParamsControl;

namespace norteRo.StockMini
{
    /// <summary>
    /// Paramètres à l'utilisateur lors d'un réapprovisionement
    /// </summary>
    public class ReapproArgs : SerializableXml<ReapproArgs>
    {       
        /// <summary>
        /// Date pour la livraison, pour les bon de commande
        /// </summary>
        public DateTime DatePrevLivraison = DateTime.Now;

        /// <summary>
        /// Safety-stock mode applied by the restocking computation; StockSecuValue is read together
        /// with it.
        /// </summary>
        public ManageReappro.StockSecu StockSecuType;

        public int StockSecuValue;

        /// <summary>
        /// Méthode d'application du réapprovisionnement
        /// </summary>
        public ManageReappro.MethReappro MethodeReappro;

        /// <summary>
        /// When set, a zero minimum stock is replaced by a forced value rather than being taken as
        /// "no restock needed".
        /// </summary>
        public bool ForceStockMiniWhen0;


        public int ModeCalculPrioReappro;

        public bool Franco;

        public bool Vente;

        public bool DepotSpecial;

        /// <summary>
        /// Conversion de saison à saison pour le calcul du stock mini
        /// </summary>
        public bool Lissage;

        /// <summary>
        /// Sans mouvement dans le mois
        /// </summary>
        public bool SansMouvement;

        /// <summary>
        /// Mouvement de vente unique
        /// </summary>
        public bool MvtVenteUnique;

        /// <summary>
        /// Calculer la conversion de saison à saison sur le stock mini.
        /// </summary>
        public bool LissageStockMini;

        /// <summary>
        /// Appliquer la conversion sur les coefficient des autres magasins
        /// </summary>
        public bool AppAutreMagasin;

        /// <summary>
        /// Cloture automatique
        /// </summary>
        public bool ClotureAuto = true;

        /// <summary>
        /// Serialized article filter that limits which articles are considered for restocking.
        /// </summary>
        public string XMLFilter = "";

        /// <summary>
        /// Xml de priorités de fournisseurs
        /// </summary>
        public string PrioritesFournisseurXml = "";

        /// <summary>
        /// Supplier priorities; PrioritesFournisseurXml above holds their XML form.
        /// </summary>
        public ManagePrioFourn PrioritesFournisseur = new ManagePrioFourn();

        public string PrioritesMagasinXML = "";

        public ManagePrioMag PrioritesMagasin = new ManagePrioMag();

        /// <summary>
        /// -1 means no forced minimum stock; any other value overrides the computed one.
        /// </summary>
        public int ForcedStockMini = -1;

        /// <summary>
        /// -1 means no forced minimum for the receiving store.
        /// </summary>
        public int ForcedStockMiniRecepteur = -1;

        /// <summary>
        /// -1 disables this threshold.
        /// </summary>
        public int ForceStockMiniInfA = -1;

        public int TypePriorite = 2;

        public Metier.Mouvement.MetierMvt.TypeUniversalMvt TypeUniversalMvt = Metier.Mouvement.MetierMvt.TypeUniversalMvt.ReceptionTra;

        /// <summary>
        /// Sales are looked at from three months before the moment the arguments object is created.
        /// </summary>
        public DateTime DateRefVte = DateTime.Now.AddMonths(-3);

        /// <summary>
        /// Movements are looked at from the same three-month window as sales.
        /// </summary>
        public DateTime DateRefMvt = DateTime.Now.AddMonths(-3);

        /// <summary>
        /// MinValue means no sales date constraint has been set.
        /// </summary>
        public DateTime DateVte = DateTime.MinValue;

        public int NbVente = 1;
    }
}
