/*
 * Turns posted API requests into stock movements: store-to-store transfers and internal orders,
 * wholesale sales and their returns, and confirmations of transfer receipts. Each creation Post
 * validates its input, normalises references by trimming spaces and leading zeros, and resolves
 * them with one SQL query on the code tables. It then groups quantities into LigneTra lines keyed
 * by model and parties, and hands these lines to ImportationTransfert. The first resulting store
 * movement of the expected kind is reloaded and returned as the response. The confirmation Post
 * instead sends aggregated code quantities to MiseTransfertBarre and maps the per-barcode errors
 * it returns back onto a per-reference answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using RepGestionBase;
using RepCommon;
using RepMetier;
using TemplateObjet;
using System.Data;
using TemplateObjet.API;
using RepGestionSQL;
using LoadResources;
using Newtonsoft.Json;
using torbeZo;
using TemplateObjet.SystemCaches;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt
    {

        #region Transfert
        public partial class WebConnectTransfertCreation
        {
            /// <summary>
            /// Selects the universal and real movement kinds inside Post. TR is the default when
            /// the caller omits it, and any value outside the six handled cases makes Post throw
            /// NotImplementedException.
            /// </summary>
            [Description("Type de transfert")]
            public WebConnectTypesTransfert TypeTransfert = WebConnectTypesTransfert.TR;
            [Description("Détails des quantités à transférer")]
            public List<WebConnectTransfertCreationDetail> Details = new List<WebConnectTransfertCreationDetail>();

            /// <summary>
            /// Validates quantities and stores, maps TypeTransfert to movement kinds, and resolves
            /// every reference to a model and size through one query. Quantities are accumulated
            /// per model and size into LigneTra lines, which are imported; the first created store
            /// movement of the matching real kind is then returned via WebConnectTransfert.Get.
            /// Nothing is imported unless every reference is known.
            /// </summary>
            public WebConnectTransfert Post(ContexteMetier ctx, ApiRFIDConfig cfg)
            {
                // controle nombre article
                var nbArticles = 0;
                // Absolute values are summed, so quantities +2 and -2 give 4 and pass. Only an
                // empty list, a null list or all-zero quantities reach the zero test below.
                if (Details != null) foreach (var d in Details) nbArticles += Math.Abs(d.Qte);
                if (nbArticles==0) throw new ArgumentException("Aucun article à transférer n'a été précisé", nameof(Details));
                // verifie si les magaisins sont diffent
                if (CodeMagasinEmetteur == CodeMagasinRecepteur) throw new ArgumentException("Les magasins d'émission et de réception doivent être différents", nameof(CodeMagasinEmetteur));
                // convertion no magasin
                var noMagasinE = ctx.UserParams.SystemCache.Magasins.GetByCode(CodeMagasinEmetteur, true).No;
                var noMagasinR = ctx.UserParams.SystemCache.Magasins.GetByCode(CodeMagasinRecepteur, true).No;
                // initialise no client
                long? noClient = null;
                // initialise type de transfert
                TypeUniversalMvt typeuniversalmvt = TypeUniversalMvt.Aucun;
                // Real movement kind searched for after the import to pick the movement returned
                // to the caller.
                TypeRealMvt NomvtRetourMagasin = TypeRealMvt.Aucune;
                // type transfert
                switch (TypeTransfert)
                {
                    // PT, VCI and CI return an internal-order movement, while RET, VTR and TR
                    // return a stock emission; the universal kind decides what
                    // ImportationTransfert creates.
                    case WebConnectTypesTransfert.PT: // commande interne pour la préparation de transfert
                        typeuniversalmvt = TypeUniversalMvt.PrepaTra;
                        NomvtRetourMagasin = TypeRealMvt.CommandeInterne;
                        break;
                    case WebConnectTypesTransfert.RET: // Emission de réassort
                        typeuniversalmvt = TypeUniversalMvt.EmissionRet;
                        NomvtRetourMagasin = TypeRealMvt.EmissionStock;
                        break;
                    case WebConnectTypesTransfert.VTR: // Emission de validation à transférer
                        typeuniversalmvt = TypeUniversalMvt.EmissionVteTra;
                        NomvtRetourMagasin = TypeRealMvt.EmissionStock;
                        break;
                    case WebConnectTypesTransfert.TR: // Emission Transfert
                        typeuniversalmvt = TypeUniversalMvt.EmissionTra;
                        NomvtRetourMagasin = TypeRealMvt.EmissionStock;
                        break;
                    case WebConnectTypesTransfert.VCI: // Validation commande interne
                        typeuniversalmvt = TypeUniversalMvt.CommandInterneVte;
                        NomvtRetourMagasin = TypeRealMvt.CommandeInterne;
                        break;
                    case WebConnectTypesTransfert.CI: // commande interne
                        typeuniversalmvt = TypeUniversalMvt.CommandInterne;
                        NomvtRetourMagasin = TypeRealMvt.CommandeInterne;
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // magasin => [mouvement + lignes + detail]
                var logErreurs = ctx.Logs;
                // Passed empty to ImportationTransfert and read afterwards to locate the created
                // store movement.
                var dicMvtMagasinMetier = new Dictionary<string, MetierMvt>();
                // Key is "model-senderStore-receiverStore", for example "512-3-7" for model 512
                // from store 3 to store 7. Both stores are fixed for the call, so in practice
                // there is one line per model.
                var dicLignes = new Dictionary<string, LigneTra>();
                var date = DateTime.Now.Date;
                // One collection number, computed for today's date, is stamped on every line.
                var no_collection = GetNoCollection(ctx, date);
                var notfound = new Dictionary<string, string>();
                var codesList = new Dictionary<string, WebConnectTransfertCreationDetail>();
                foreach (var d in Details) 
                {
                    // A reference such as " 000123 " becomes "123", the same form applied to the
                    // codes read back from the database. Two references that normalise alike, such
                    // as "0123" and "123", make notfound.Add throw ArgumentException.
                    var code = d.Ref.Trim().TrimStart('0');
                    codesList[code] = d;
                    notfound.Add(code, d.Ref);
                }
                // The IN list is built from the normalised keys, and RetourWhereArticle adds the
                // article filter on alias c. Each row gives the model number, size label and size
                // order that place the quantity.
                var sql = string.Format(@"SELECT c.code, cc.no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM code AS c
                                            LEFT JOIN critcode as cc USING (no_code)
                                            LEFT JOIN libtaille AS lt USING (no_libtaille)
                                            WHERE c.code IN ({0}) AND {1}", StringSQL.GenerationINCote(codesList.Keys), ConditionCode.RetourWhereArticle("c"));
                ctx.SQLReader(sql, r =>
                {
                    // Normalised the same way as the request keys, so the lookup in codesList and
                    // the removal from notfound match.
                    var code = r.DataReader.GetString(0).Trim().TrimStart('0');
                    var no_critmod = r.DataReader.GetInt64(1);
                    var no_libtaille = r.DataReader.GetInt64(2);
                    var no_ordre = r.DataReader.GetInt32(3);
                    notfound.Remove(code);
                    // Same key format as described on dicLignes; a new LigneTra is created only
                    // the first time a model appears.
                    var cleDico = string.Format("{0}-{1}-{2}", no_critmod, noMagasinE, noMagasinR);
                    // verifie si le couple (CodeBarre, Magasin, Bon) existe deja et sinon cree
                    if (!dicLignes.ContainsKey(cleDico))
                    {
                        var ligne = new LigneTra();
                        ligne.TypeUniversalMvt = typeuniversalmvt;
                        ligne.No_CritMod = no_critmod;
                        ligne.No_MagasinE = noMagasinE;
                        ligne.No_MagasinR = noMagasinR;
                        ligne.No_MembreVte = noClient;
                        ligne.DateTra = date;
                        ligne.No_Collection = no_collection;
                        // RefsExt is stored as the line tag, which WebConnectVenteEnGros.Get later
                        // reads back from mvtmagasin.tag for wholesale movements.
                        ligne.TagTra = this.RefsExt;
                        ligne.TypeVenteInternet = this.TypeVenteInternet;
                        dicLignes.Add(cleDico, ligne);
                    }
                    // si la taille n'a pas encore été crée dans le magasin
                    if (!dicLignes[cleDico].Tailles.ContainsKey(no_ordre.ToString()))
                    {
                        var Taille = new LigneTra.CTailles(no_ordre);
                        Taille.No_LibTaille = no_libtaille;
                        Taille.Ordre = no_ordre;
                        Taille.Qte = codesList[code].Qte;
                        dicLignes[cleDico].Tailles.Add(no_ordre.ToString(), Taille);
                    }
                    // si une ligne dep3 existe, rajoute la quantitée
                    else
                    {
                        dicLignes[cleDico].Tailles[no_ordre.ToString()].Qte += codesList[code].Qte;
                    }
                });
                // Raised before anything is imported, listing the references exactly as the caller
                // sent them.
                if (notfound.Count > 0) throw new LoadResources.LException("Les références {0} sont inconnues !", string.Join(", ", notfound.Values));
                // import
                ImportationTransfert(ctx, dicLignes, dicMvtMagasinMetier, this.Libelle == null || this.Libelle == "" ? LoadPack.Translate("Transfert par API WebConnect") : this.Libelle, 1, 
                    typeuniversalmvt, PolitiqueSaisie, null, logErreurs, ClotureAuto: true, AutoCoef: true, 
                    null, null);
                // retourne le mouvement de stock
                foreach (var mvtMagasin in dicMvtMagasinMetier)
                {
                    // Returns at the first match: the first movement of kind NomvtRetourMagasin in
                    // the first dictionary entry, read through its no_mvtmagasin column.
                    foreach (var tcMvtMagasin in mvtMagasin.Value.GetMvtMagasinsTClassTable(NomvtRetourMagasin))
                    {
                        var noRetour = (long)tcMvtMagasin["no_mvtmagasin"];
                        return WebConnectTransfert.Get(ctx, noRetour);
                    }
                }
                // Reached only when the import produced no movement of the expected real kind.
                throw new Exception("Aucun mouvement n'a été créé !");
            }
        }
        
        [Description("Détail de confirmation réception/confirmation de marchandise")]
        public class WebConnectConfirmationTransfertCreationDetailResponse
        {
            [Description("Référence de l'article reçu")]
            public string Ref;
            [Description("Statut la réception/confirmation")]
            public WebConnectTransfertReceptionDetailStatus Status = WebConnectTransfertReceptionDetailStatus.KO;
            [Description("En cas de refus de la confirmation, message d'erreur")]
            public string ErrMsg;
            [Description("Quantité demandée à être reçue/confirmée")]
            public int QteDemandee;
            [Description("Quantité reçue/confirmée")]
            public int QteConfirmee;
        }

        [Description("Confirmation de réception")]
        public class WebConnectConfirmationTransfertCreationReponse
        {
            [Description("Référence du transfert")]
            public string ReferenceTransfert;
            [Description("Détail")]
            public List<WebConnectConfirmationTransfertCreationDetailResponse> Details = new List<WebConnectConfirmationTransfertCreationDetailResponse>();
        }

        [Description("Détail de réception de marchandise")]
        public class WebConnectConfirmationTransfertCreationDetail
        {
            [Description("Référence de l'article reçu")]
            public string Ref;
            [Description("Quantité reçue")]
            public int Qte;
        }

        [Description("Confirmation de transfert de marchandise")]
        public class WebConnectConfirmationTransfertCreation
        {
            [Description("Référence du transfert")]
            public string ReferenceTransfert;
            [Description("Détails des quantités reçues")]
            public List<WebConnectConfirmationTransfertCreationDetail> Details = new List<WebConnectConfirmationTransfertCreationDetail>();

            /// <summary>
            /// Checks that the movement exists and that details were sent, then builds one response
            /// detail per normalised reference and sums quantities per code. MiseTransfertBarre is
            /// called with the aggregated list, the movement number, the current time and the
            /// negated terminerTransfert flag. The returned success flag and barcode errors are
            /// then mapped onto each response detail.
            /// </summary>
            public WebConnectConfirmationTransfertCreationReponse Post(ContexteMetier ctx, bool terminerTransfert)
            {
                // Turns the external reference into the movement number used by the existence
                // query and by MiseTransfertBarre.
                var noMvtMagasinCI = WebConnectTransfert.RefTransfertToNoMvtMagasin(ReferenceTransfert);
                // verfiie si le mouvemnt existe
                bool found = false;
                // Only the presence of a row matters; the maj value read is not used.
                ctx.SQLReader(string.Format("SELECT maj FROM mvtmagasin WHERE no_mvtmagasin = {0}", noMvtMagasinCI), row =>
                {
                    found = true;
                });
                if (!found) throw new Exception("Commande interne ou transfert introuvable !");
                // verifie si des lignes ont bien été envoyé
                if (Details == null || Details.Count == 0) throw new Exception("Aucun détail n'a été fourni pour la confirmation/réception");
                // créer reponse
                var reponse = new WebConnectConfirmationTransfertCreationReponse() { ReferenceTransfert = this.ReferenceTransfert};
                // création des differentes listes
                var notfound = new Dictionary<string, WebConnectConfirmationTransfertCreationDetailResponse>();
                // Aggregates by normalised code: "0042" with Qte 3 and "42" with Qte 2 give one
                // CodeQte "42" with Qte 5. They also give one response detail whose Ref keeps the
                // first spelling, "0042", with QteDemandee 5.
                var dicCodesQtes = new Dictionary<string, CodeQte>();
                foreach (var d in Details)
                {
                    var code = d.Ref.Trim().TrimStart('0');
                    WebConnectConfirmationTransfertCreationDetailResponse detail;
                    if (!notfound.ContainsKey(code))
                    {
                        // Starts KO with a placeholder message. Both branches after the import
                        // overwrite Status and ErrMsg for every detail in the response.
                        detail = new WebConnectConfirmationTransfertCreationDetailResponse() { Ref = d.Ref, Status = WebConnectTransfertReceptionDetailStatus.KO, ErrMsg = "Cet article ne fait pas partie du transfert à recevoir/confirmer", QteDemandee = 0, QteConfirmee = 0};
                        reponse.Details.Add(detail);
                        notfound.Add(code, detail);
                        // The code quantity starts at QteDemandee, which is zero here; both
                        // counters then grow by the same amounts below.
                        dicCodesQtes.Add(code, new CodeQte() { Code = code, Qte = detail.QteDemandee });
                    }
                    else
                    {
                        detail = notfound[code];
                    }
                    notfound[code].QteDemandee += d.Qte;
                    dicCodesQtes[code].Qte += d.Qte;
                }
                // import
                var logErreurs = ctx.Logs;
                // Item1 is the overall success flag and Item2 the barcode error list used below.
                // Logs are passed by reference.
                var retour = MiseTransfertBarre(ctx, new List<CodeQte>(dicCodesQtes.Values), noMvtMagasinCI, ref logErreurs, DateTime.Now, !terminerTransfert, TypeUniversalMvt.ControleTraCI, "Confirmation de transfert par API WebConnect", 1, null);
                // When the whole operation is refused, every detail gets the same KO status and
                // message, whatever its own content.
                if (!retour.Item1)
                {
                    foreach (var d in reponse.Details)
                    {
                        d.Status = WebConnectTransfertReceptionDetailStatus.KO;
                        d.ErrMsg = "La confirmation n'est pas possible pour ce transfert !";
                    }
                }
                else
                {
                    // verifie si il y a eu des erreurs liés au code barre
                    var dicErreurSaisie = new Dictionary<string, MAJCBErreur>();
                    // Errors are indexed by their ean value, so each response detail can look
                    // itself up by its normalised code.
                    if (retour.Item2 != null)
                    {
                        foreach (var e in retour.Item2)
                        {
                            dicErreurSaisie.Add(e.ean, e);
                        }
                    }
                    // parcourt les retours pour les ajouter à la réponse
                    foreach (var d in reponse.Details)
                    {
                        // Normalised the same way as the aggregation keys so that it matches the
                        // ean key used for errors.
                        var code = d.Ref.Trim().TrimStart('0');
                        // si le code génére une erreur
                        if (dicErreurSaisie.ContainsKey(code))
                        {
                            var cErr = dicErreurSaisie[code];
                            d.Status = WebConnectTransfertReceptionDetailStatus.KO;
                            d.ErrMsg = cErr.erreur;
                            // Without an error reference nothing is confirmed. Otherwise the error
                            // quantity is subtracted: QteDemandee 5 with refErreur.Qte 2 confirms
                            // 3.
                            if (cErr.refErreur == null) d.QteConfirmee = 0;
                            else d.QteConfirmee = d.QteDemandee - cErr.refErreur.Qte;
                        }
                        else
                        {
                            // No barcode error for this reference means the full requested
                            // quantity counts as confirmed.
                            d.Status = WebConnectTransfertReceptionDetailStatus.OK;
                            d.QteConfirmee = d.QteDemandee;
                            d.ErrMsg = null;
                        }
                    }
                }
                return reponse;
            }
        }
        #endregion

        #region Vente en Gros

        [Description("Produit Vendue")]
        public class WebConnectVenteEnGrosCreationDetail
        {
            [Description("Référence de l'article à vendre")]
            public string Ref;
            [Description("Quantité à vendue ou retourné. (Doit Supérieur à zéro)")]
            public int Qte;
            /// <summary>
            /// When both prices are set, Post uses only PVTTC; when both are null, no manual price
            /// is set on the size.
            /// </summary>
            [Description("Prix de vente TTC. (PVTTC et PVHT peuvent être nulle)")]
            public decimal? PVTTC;
            [Description("Prix de vente HT. (PVTTC et PVHT peuvent être nulle)")]
            public decimal? PVHT;

            public WebConnectVenteEnGrosCreationDetail()
            {
            }
        }

        [Description("Produit vendu")]
        public class WebConnectVenteEnGrostDetail
        {
            [Description("Référence")]
            public string Ref;
            [Description("Quantité ")]
            public int Qte;
        }

        [Description("Transfert de marchandise vers une société extérieur")]
        public class WebConnectVenteEnGrosCreation
        {
            [Description("Type de vente en gros")]
            public WebConnectTypesVenteEnGros TypeVenteEnGros;
            [Description("Code du magasin qui vente la marchandise")]
            public int CodeMagasinVendeur;
            [Description("Client sociétal qui achète la marchandise, il doit existé")]
            public MetierClient.WebConnectClientMinimal Client;
            [Description("Détails des quantités à transférer")]
            public List<WebConnectVenteEnGrosCreationDetail> Details = new List<WebConnectVenteEnGrosCreationDetail>();
            [Description("Libellé de la vente en gros")]
            public string Libelle;
            [Description("Référence extérieure")]
            public string RefsExt;

            /// <summary>
            /// Follows the same steps as the transfer Post, but with one selling store and a
            /// customer, who must resolve to a member number. The customer number takes the
            /// receiving store's place in the line key and on the line. The input policy is fixed
            /// to Aucune, and the first VenteClient movement created is returned through
            /// WebConnectVenteEnGros.Get.
            /// </summary>
            public WebConnectVenteEnGros Post(ContexteMetier ctx, WebConnectConfig cfg)
            {
                // controle nombre article
                var nbArticles = 0;
                if (Details != null) foreach (var d in Details) nbArticles += Math.Abs(d.Qte);
                if (nbArticles == 0) throw new ArgumentException("Aucun article à transférer n'a été précisé", nameof(Details));
                // verifie si le magasin existe
                TemplateObjet.SystemCaches.Magasin magasinVendeur = ctx.UserParams.SystemCache.Magasins.GetByCode(CodeMagasinVendeur, true);
                // Guards against a null store returned by the cache before its number is read.
                if (magasinVendeur == null) throw new ArgumentException("Impossible de trouver le magasin : " + CodeMagasinVendeur.ToString(), nameof(CodeMagasinVendeur));
                // convertion no magasin
                long noMagasinE = magasinVendeur.No;
                // verifie si le client est definit
                long? noClient = null;
                // The client is resolved through GetClient. A missing Client object, a lookup
                // returning null or a member without a number all end in the ArgumentException
                // below.
                if (Client != null)
                {
                    var membre = Client.GetClient(ctx, cfg);
                    if (membre != null) noClient = membre.GetMembreNoMembre();
                }
                if (!noClient.HasValue) throw new ArgumentException("Impossible de trouvé le client lié", "Client");
                // initialise type de transfert
                TypeUniversalMvt typeuniversalmvt = TypeUniversalMvt.Aucun;
                TypeRealMvt NomvtRetourMagasin = TypeRealMvt.Aucune;
                // type transfert
                switch (TypeVenteEnGros)
                {
                    // Both the sale (VG) and its return (RVG) return the VenteClient movement;
                    // only the universal kind differs.
                    case WebConnectTypesVenteEnGros.VG:
                        typeuniversalmvt = TypeUniversalMvt.Retrocession;
                        NomvtRetourMagasin = TypeRealMvt.VenteClient;
                        break;
                    case WebConnectTypesVenteEnGros.RVG:
                        typeuniversalmvt = TypeUniversalMvt.RetrocessionAvoir;
                        NomvtRetourMagasin = TypeRealMvt.VenteClient;
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // magasin => [mouvement + lignes + detail]
                var logErreurs = ctx.Logs;
                var dicMvtMagasinMetier = new Dictionary<string, MetierMvt>();
                var dicLignes = new Dictionary<string, LigneTra>();
                var date = DateTime.Now.Date;
                var no_collection = GetNoCollection(ctx, date);
                var notfound = new Dictionary<string, string>();
                var codesList = new Dictionary<string, WebConnectVenteEnGrosCreationDetail>();
                foreach (var d in Details) 
                {
                    var code = d.Ref.Trim().TrimStart('0');
                    codesList[code] = d;
                    // Only references with a positive quantity are tracked. A reference with zero
                    // or negative quantity that the query does not find is not reported and simply
                    // adds nothing. A repeated normalised reference with positive quantity makes
                    // Add throw.
                    if (d.Qte > 0) notfound.Add(code, d.Ref);
                }
                var sql = string.Format(@"SELECT c.code, cc.no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM code AS c
                                            LEFT JOIN critcode as cc USING (no_code)
                                            LEFT JOIN libtaille AS lt USING (no_libtaille)
                                            WHERE c.code IN ({0}) AND {1}", StringSQL.GenerationINCote(codesList.Keys), ConditionCode.RetourWhereArticle("c"));
                ctx.SQLReader(sql, r =>
                {
                    var code = r.DataReader.GetString(0).Trim().TrimStart('0');
                    var no_critmod = r.DataReader.GetInt64(1);
                    var no_libtaille = r.DataReader.GetInt64(2);
                    var no_ordre = r.DataReader.GetInt32(3);
                    notfound.Remove(code);
                    // Key is "model-store-client", for example "512-3-901"; the customer number
                    // stands where the transfer key has the receiving store.
                    var cleDico = string.Format("{0}-{1}-{2}", no_critmod, noMagasinE, noClient);
                    // verifie si le couple (CodeBarre, Magasin, Bon) existe deja et sinon cree
                    if (!dicLignes.ContainsKey(cleDico))
                    {
                        var ligne = new LigneTra();
                        ligne.TypeUniversalMvt = typeuniversalmvt;
                        ligne.No_CritMod = no_critmod;
                        ligne.No_MagasinE = noMagasinE;
                        ligne.No_Membre = noClient;
                        ligne.DateTra = date;
                        ligne.No_Collection = no_collection;
                        ligne.TagTra = this.RefsExt;
                        dicLignes.Add(cleDico, ligne);
                    }
                    // si la taille n'a pas encore été crée dans le magasin
                    if (!dicLignes[cleDico].Tailles.ContainsKey(no_ordre.ToString()))
                    {
                        var Taille = new LigneTra.CTailles(no_ordre);
                        Taille.No_LibTaille = no_libtaille;
                        Taille.Ordre = no_ordre;
                        Taille.Qte = codesList[code].Qte;
                        // The price is set only when a size is first created, with TTC taking
                        // precedence over HT. Later rows for the same size add only to the
                        // quantity.
                        if (codesList[code].PVTTC.HasValue)
                        {
                            Taille.PvVgTTC = (decimal)codesList[code].PVTTC;
                            Taille.Manuel = 2;
                        }
                        else if (codesList[code].PVHT.HasValue)
                        {
                            Taille.PvVgHT = (decimal)codesList[code].PVHT;
                            Taille.Manuel = 2;
                        }
                        dicLignes[cleDico].Tailles.Add(no_ordre.ToString(), Taille);
                    }
                    // si une ligne dep3 existe, rajoute la quantitée
                    else
                    {
                        dicLignes[cleDico].Tailles[no_ordre.ToString()].Qte += codesList[code].Qte;
                    }
                });
                if (notfound.Count > 0) throw new LoadResources.LException("Les références {0} sont inconnues !", string.Join(", ", notfound.Values));
                // import
                ImportationTransfert(ctx, dicLignes, dicMvtMagasinMetier, 
                    this.Libelle == null || this.Libelle == "" ? LoadPack.Translate("Vente en gros par API WebConnect") : this.Libelle, 
                    1, typeuniversalmvt, PolitiqueDeSaisie.Aucune, null, logErreurs, ClotureAuto: true, AutoCoef: true, null, null);
                // retourne le mouvement de stock
                foreach (var mvtMagasin in dicMvtMagasinMetier)
                {
                    // Movement numbers are read directly here, unlike the transfer Post, which
                    // reads them from the no_mvtmagasin column.
                    foreach (var noRetour in mvtMagasin.Value.GetMvtMagasinsNoMvtMagasins(NomvtRetourMagasin))
                    {
                        return WebConnectVenteEnGros.Get(ctx, noRetour);
                    }
                }
                throw new Exception("Aucun mouvement n'a été créé !");
            }
        }
        #endregion

        [Description("Produit vendu en gros")]
        public class WebConnectVenteEnGros
        {
            [Description("Réference de la vente en gros (unique)")]
            public string Reference;
            [Description("Code du transfert (unique pour une collection)")]
            public string Code;
            [Description("Collection")]
            public WebConnectTransfertCollection Collection;
            [Description("Référence du transfert ou de la commande interne telle qu'elle est affichée sous Polaris (code + collection)")]
            public string Libelle;
            [Description("Description du transfert")]
            public List<WebConnectVenteEnGrostDetail> Details = new List<WebConnectVenteEnGrostDetail>();
            [Description("Référence extérieure")]
            public string RefsExt;
            /// <summary>
            /// Drops the last character, reads the final 8 digits as the code and the leading
            /// digits as the collection, and returns code shifted left 14 bits plus collection.
            /// "30000001257" becomes "3000000125", giving code 125 and collection 30, so 125
            /// &lt;&lt; 14 + 30 = 2048030. Any parsing failure is rethrown as a generic format
            /// message.
            /// </summary>
            public static long RefTransfertToNoMvtMagasin(string codeTransfert)
            {
                try
                {
                    codeTransfert = codeTransfert.Substring(0, codeTransfert.Length - 1);
                    var code = Convert.ToInt64(codeTransfert.Substring(codeTransfert.Length - 8));
                    var collection = Convert.ToInt32(codeTransfert.Substring(0, codeTransfert.Length - 8));
                    return (code << 14) + collection;
                }
                catch
                {
                    throw new Exception("La référence du transfert n'est pas correct");
                }
            }
            /// <summary>
            /// Loads the movement through the business layer only to confirm it exists. Two queries
            /// then fill the header (code and collection) and the detail lines, and the reference
            /// is formatted from the movement number itself.
            /// </summary>
            public static WebConnectVenteEnGros Get(ContexteMetier ctx, long noMvtMagasin)
            {
                var mvt = LoadFromMetierMvtMagasin(ctx, noMvtMagasin.ToString());
                if (mvt.IsCreation()) throw new Exception("Mouvement de stock introuvable !");
                var mouvement = new WebConnectVenteEnGros()
                {
                    Reference = ProcedureFormatage.RetourCode(noMvtMagasin)
                };
                ctx.SQLReader(string.Format(@"SELECT m.code_ent, m.no_collection, col.libelle AS collection FROM mvtmagasin AS m LEFT JOIN collection AS col ON (col.no_collection = m.no_collection) WHERE m.no_mvtmagasin = {0}", noMvtMagasin), row =>
                {
                    // The displayed code is formatted from the unsigned code_ent column with the
                    // user's parameters.
                    mouvement.Code = ProcedureFormatage.PCode(ctx.UserParams, null, row.DataReader.GetUInt64("code_ent")); 
                    mouvement.Collection = new WebConnectTransfertCollection()
                    {
                        No = row.DataReader.GetInt64("no_collection"),
                        Libelle = row.DataReader.GetString("collection")
                    };
                });
                // Returns one row per movement detail. Its reference is the lowest code among
                // codes sharing the article's model and size and filtered on code.type; its
                // quantity comes from qt_mvt.
                ctx.SQLReader(string.Format(@"SELECT 
                                                (SELECT MIN(code.code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = art.no_critmod AND critcode.no_libtaille = art.no_libtaille AND code.type = 0) AS code,
                                                d.qt_cde,
                                                d.qt_mvt,
                                                d.qt_a, e.libelle, m.tag
                                            FROM mvtdet AS d
                                                LEFT JOIN article AS art ON (art.no_article = d.no_article)
                                                LEFT JOIN mvtlig AS l ON (l.no_mvtlig = d.no_mvtlig)
                                                LEFT JOIN mvtmagasin AS m ON (m.no_mvtmagasin = l.no_mvtmagasin) 
                                                LEFT JOIN mvtent as e USING(no_mvtent)
                                            WHERE
                                                m.no_mvtmagasin = {0}", noMvtMagasin), row =>
                {
                    // Label and external reference are the same for every row of one movement, so
                    // each row overwrites them and the last row read provides the values.
                    mouvement.Libelle = row.DataReader.GetString("libelle");
                    mouvement.RefsExt = row.DataReader.GetString("tag");
                    mouvement.Details.Add(new WebConnectVenteEnGrostDetail()
                    {
                        Ref = row.DataReader.GetString("code").Trim(),
                        Qte = row.DataReader.GetInt32("qt_mvt")
                    });
                });
                return mouvement;
            }
        }

        

        #region Autre
        public partial class MetierDiff : IMetierData
        {
            /// <summary>
            /// Fields are written only by the constructor and exposed through read-only properties,
            /// so an instance does not change after creation.
            /// </summary>
            private object[] _ModCrit;
            public object[] ModCrit { get { return _ModCrit; } }
            private object[] _Taille;
            public object[] Taille { get { return _Taille; } }
            private string _Erreur;
            public string Erreur { get { return _Erreur; } }
            private Utilitaire.Typeligne _Typeligne;
            public Utilitaire.Typeligne Typeligne { get { return _Typeligne; } }
            private int _Qte;
            public int Qte { get { return _Qte; } }
            private string _CodeRef;
            public string Collection { get { return _Collection; } }
            private string _Collection;
            private Int64 _Code_Bon;
            public Int64 Code_Bon { get { return _Code_Bon; } }

            public string CodeRef { get { return _CodeRef; } }


            public MetierDiff(object[] ModCrit, object[] Taille, string CodeRef, string Erreur, Utilitaire.Typeligne Typeligne, int Qte, string Collection, Int64 Code_Bon)
            {
                _ModCrit = ModCrit;
                _Taille = Taille;
                _CodeRef = CodeRef;
                _Erreur = Erreur;
                _Typeligne = Typeligne;
                _Qte = Qte;
                _Collection = Collection;
                _Code_Bon = Code_Bon;
            }
        }
        

        public partial class MetierAction : CMetier
        {
            /// <summary>
            /// The business object wraps a single table, of type Ref_Action, so ClassTables[0] in
            /// the methods below is that table.
            /// </summary>
            protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
            {
                return new TClassTable[] { new TClassTables(Parent, new Ref_Action(), ContexteCMetier) };
            }

            public void Load(ContexteMetier CM, List<string> Nos)
            {
                // Builds a WHERE on the table's alias and internal-number column with the given
                // numbers, for example "a.no IN(1,2)"; the filtering is left to the base Load.
                base.Load(CM, new ChampWhere(ClassTables[0].Comportement.Alias, String.Format("{0}.{1} IN({2})", ClassTables[0].Comportement.Alias, ClassTables[0].Comportement.NomNo_Interne, StringSQL.GenerationIN(Nos)), "", ""));
            }

            /// <summary>
            /// Writes the same action flag on every loaded row of the single table.
            /// </summary>
            public void SetAction(bool Action)
            {
                foreach (TClassTable ClassT in ClassTables[0])
                {
                    ClassT["action"] = Action;
                }
            }

            /// <summary>
            /// Sets the action flag only on the row returned by GetNo for the given number.
            /// </summary>
            public void SetAction(string no_ent, bool Action)
            {
                foreach (TClassTable ClassT in ClassTables[0])
                {
                    ClassTables[0].GetNo(no_ent)["action"] = Action;
                }
            }

            /// <summary>
            /// Returns an empty list, so this object reports no check codes.
            /// </summary>
            public override List<int> ListCheckData(ContexteMetier ContexteMetier)
            {
                return new List<int>();
            }
        }
        #endregion



    }
}
