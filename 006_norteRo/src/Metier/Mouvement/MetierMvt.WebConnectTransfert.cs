/*
 * Turns stock movements and transfers into API-facing data shapes, creates transfers from API
 * requests and updates linked orders after a reception. WebConnectTransfertCreation.Post first
 * checks the request and resolves the two stores and the optional client. It then maps the
 * transfer type to a pair of movement types and reads each reference's model and size from SQL.
 * Quantities are grouped into LigneTra rows, handed to ImportationTransfert, and the first
 * matching created store movement is read back through WebConnectTransfert.Get. MiseAJourDesCde
 * fills two MetierRecCde objects through MiseAJourCommande inside one transaction and attaches a
 * closing handler that gathers their Cloture messages and replicates mvtcde updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using RepGestionSQL;
using RepCommon;
using LoadResources;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.API;
using RepMetier;
using RepGestionSQL.AutoSql;
using System.Linq;
using TemplateObjet.SystemCaches;
using System.Linq.Expressions;
using RepGestionBase.Replication;
using IOLicence;
using torbeZo;
using System.Net.Http;
using RepClient;
using LienSGBDM;


namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Objet métier relié à la table MvtEnt
    /// </summary>
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        private static List<string> autoTag = new List<string>();

        /// <summary>
        /// Row shape for movement headers: each field is bound to an SQL expression over the
        /// {_view_mouvement} placeholder by AutoSqlAttribute, and No is marked as the primary key.
        /// </summary>
        [Description("Mouvement de marchandise")]
        public class ApiRFIDMvtEnt : IAutoSql
        {
            [AutoSqlAttribute("{_view_mouvement}.keytlr", "Numéro interne (unique)", PK = true)]
            public long No;

            [AutoSqlAttribute("{_view_mouvement}.code_magasin", "Code du magasin")]
            public int CodeMagasin;

            [AutoSqlAttribute("{_view_mouvement}.code_magasinlien", "Code du magasin lié")]
            public Nullable<int> CodeMagasinLien;

            [AutoSqlAttribute("{_view_mouvement}.no_magasin", "Numéro Magasin")]
            public long NoMagasin;

            [AutoSqlAttribute("{_view_mouvement}.no_magasinlien", "Numéro Magasin lié")]
            public Nullable<long> NoMagasinLien;

            [AutoSqlAttribute("{_view_mouvement}.libelle", "Libellé du mouvement")]
            public string Libelle;

            [AutoSqlAttribute("{_view_mouvement}.tag", "Référence fournisseur du mouvement")]
            public string Tag;

            [AutoSqlAttribute("{_view_mouvement}.TypeMVT", "Type de mouvement")]
            public TypeRealMvt TypeMVT;

            [AutoSqlAttribute("{_view_mouvement}.sousTypeMVT", "Sous Type de mouvement")]
            public TypeUniversalMvt sousTypeMVT;

            [AutoSqlAttribute("{_view_mouvement}.no_fournisseur", "Fournisseur lié au mouvement")]
            public Nullable<long> NoFournisseur;

            [AutoSqlAttribute("{_view_mouvement}.annulation", "Le mouvement est annulé")]
            public bool Annulation;

            [AutoSqlAttribute("{_view_mouvement}.t_lastmodif", "Date de la dernière modification du mouvement")]
            public DateTime DerniereModification;

            [AutoSqlAttribute("{_view_mouvement}.no_collection", "Numéro de la collection")]
            public long NoCollection;

            /// <summary>
            /// Read through a correlated subquery on collection keyed by this row's no_collection,
            /// so it is null when no collection row matches.
            /// </summary>
            [AutoSqlAttribute("(SELECT libelle FROM collection WHERE no_collection = {_view_mouvement}.no_collection)", "Libelle de la collection")]
            public string libelleCollection;

            [AutoSqlAttribute("{_view_mouvement}.code_ent", "Code l'entête dans la collection")]
            public string CodeMouvement;

            [AutoSqlAttribute("{_view_mouvement}.lien", "lien entre le bon")]
            public string Lien;

            [AutoSqlAttribute("{_view_mouvement}.maj", "Etat de mise à jour, le programme supporte 1 : mise à jour partiel et 2 mise à jour complète")]
            public int EtatDeMaj;

            [AutoSqlAttribute("{_view_mouvement}.reste", "Reste-t-il des quantités à traiter ?")]
            public bool Reste;

            [AutoSqlAttribute("{_view_mouvement}.qterestant", "Quantités restantes")]
            public int QteRestant;

            [AutoSqlAttribute("{_view_mouvement}.datecreate", "Date de création du mouvement")]
            public DateTime DateCreation;

            [AutoSqlAttribute("{_view_mouvement}.nomtable", "Table, si disponible")]
            public string NomTable;
        }

        /// <summary>
        /// Row shape for movement detail lines; besides {_view_mouvementdet}, some columns come
        /// from the {critmod}, {libtaille} and {modele} placeholders.
        /// </summary>
        [Description("Détail des mouvement de marchandise")]
        public class ApiRFIDMvtDet : IAutoSql
        {
            [AutoSqlAttribute("{_view_mouvementdet}.nodet", "Numéro interne (unique)", PK = true)]
            public long No;

            [AutoSqlAttribute("{_view_mouvementdet}.QteCde", "Quantités : commandées, demandées ou prévues")]
            public int QteCde;

            [AutoSqlAttribute("{_view_mouvementdet}.QteMvt", "Quantités total : réceptionnées, déplacée ou validées")]
            public int QteMvt;

            [AutoSqlAttribute("{_view_mouvementdet}.QteMvtCde", "Quantités, réceptionnées, déplacée ou validées sur les quantités commandées, demandées ou prévues")]
            public int QteMvtCde;

            [AutoSqlAttribute("{_view_mouvementdet}.QteA", "Quantités initialement commandées, demandées ou prévues qui ne seront jamais réceptionnées, déplacée ou validées")]
            public int QteA;

            [AutoSqlAttribute("{_view_mouvementdet}.t_lastmodif", "Date de la dernière modification de cette ventes")]
            public DateTime DerniereModification;

            [AutoSqlAttribute("{_view_mouvementdet}.lien", "lien entre le bon")]
            public string Lien;

            /// <summary>
            /// Despite its name, this field holds the tagligne column, the line tag.
            /// </summary>
            [AutoSqlAttribute("{_view_mouvementdet}.tagligne", "Tag de la ligne")]
            public string Table;

            [AutoSqlAttribute("{_view_mouvementdet}.code_magasin", "Code du magasin")]
            public int CodeMagasin;

            [AutoSqlAttribute("{_view_mouvementdet}.code_magasinlien", "Code du magasin lié")]
            public Nullable<int> CodeMagasinLien;

            [AutoSqlAttribute("{critmod}.no_critmod", "numéro de réfrérence interne de Polaris")]
            public Nullable<long> NoCritmod;

            [AutoSqlAttribute("{libtaille}.ordre", "position dans la grille de taille")]
            public Nullable<int> ordre;

            /// <summary>
            /// Filled from the coderefint SQL function applied to the model and declination codes
            /// and cast to BIGINT.
            /// </summary>
            [AutoSqlAttribute("(coderefint({modele}.coderef, {critmod}.coderef)::BIGINT)", "Code numérique alternatif de référence pour la déclinaison, si fonctionnalité activée dans Polaris")]
            public Nullable<long> CodeRef;

            /// <summary>
            /// This field and the three below carry only a Description and no AutoSqlAttribute, so
            /// this class binds them to no column.
            /// </summary>
            [Description("Codes barres Polaris")]
            public string[] Refs;

            [Description("Codes barres Fournisseur (si existant)")]
            public string[] Eans;

            [Description("Codes GTIN Polaris (si existant)")]
            public string[] GTIN_P;

            [Description("Codes GTIN Fournisseur (si existant)")]
            public string[] GTIN_F;
        }

        [Description("Produit transféré")]
        public class WebConnectTransfertDetail
        {
            [Description("Référence")]
            public string Ref;

            [Description("Quantité demandée")]
            public int QteDemandee;

            [Description("Quantité acceptée")]
            public int QteAcceptee;

            [Description("Quantité refusée")]
            public int QteRefusee;

            /// <summary>
            /// The order of the tests decides ties. With 5 requested: 5 accepted gives OK (even if
            /// 5 are also refused); 2 accepted and 5 refused gives KO; 2 and 3 gives Partiel; 2 and
            /// 1 gives EnCours. A requested quantity of 0 always gives OK.
            /// </summary>
            [Description("Statut de la demande de transfert sur ce détail")]
            public WebConnectTransfertDetailStatus Status
            {
                get
                {
                    if (QteAcceptee >= QteDemandee)
                    {
                        return WebConnectTransfertDetailStatus.OK;
                    }
                    else if (QteRefusee >= QteDemandee)
                    {
                        return WebConnectTransfertDetailStatus.KO;
                    }
                    else if (QteAcceptee + QteRefusee >= QteDemandee)
                    {
                        return WebConnectTransfertDetailStatus.Partiel;
                    }
                    else
                    {
                        return WebConnectTransfertDetailStatus.EnCours;
                    }
                }
            }
        }

        [Description("Collection")]
        public class WebConnectTransfertCollection
        {
            [Description("Identifiant de la collection")]
            public long No;

            [Description("Libellé de la collection")]
            public string Libelle;
        }

        [Description("Produit transféré")]
        public class WebConnectTransfert
        {
            [Description("Réference du transfert (unique)")]
            public string Reference;

            [Description("Code du transfert (unique pour une collection)")]
            public string Code;

            [Description("Collection")]
            public WebConnectTransfertCollection Collection;

            [Description("Référence du transfert ou de la commande interne telle qu'elle est affichée sous Polaris (code + collection)")]
            public string Libelle;

            [Description("Référence extérieure")]
            public string RefsExt;

            [Description("Description du transfert")]
            public List<WebConnectTransfertDetail> Details = new List<WebConnectTransfertDetail>();

            [Description("Statut de la demande de transfert")]
            public WebConnectTransfertStatus Status
            {
                get
                {
                    // A single detail still EnCours makes the whole transfer EnCours. An empty
                    // Details list gives Fini.
                    foreach (var itm in Details)
                    {
                        if (itm.Status == WebConnectTransfertDetailStatus.EnCours)
                        {
                            return WebConnectTransfertStatus.EnCours;
                        }
                    }
                    return WebConnectTransfertStatus.Fini;
                }
            }

            /// <summary>
            /// Splits a transfer reference into two numbers and packs them into one movement
            /// number. Example "7000000129": the last character is dropped without being checked,
            /// leaving "700000012". Its last 8 digits "00000012" give no = 12, the rest "7" gives
            /// ent = 7, and (12 &lt;&lt; 14) + 7 = 196615. The two parts only stay separable while
            /// ent is below 16384.
            /// </summary>
            public static long RefTransfertToNoMvtMagasin(string codeTransfert)
            {
                try
                {
                    codeTransfert = codeTransfert.Substring(0, codeTransfert.Length - 1);
                    Int64 no = Convert.ToInt64(codeTransfert.Substring(codeTransfert.Length - 8));
                    int ent = Convert.ToInt32(codeTransfert.Substring(0, (codeTransfert.Length - 8)));
                    long noMvtMagasin = (no << 14) + ent;
                    return noMvtMagasin;
                }
                catch
                {
                    throw new Exception("La référence du transfert n'est pas correct");
                }
            }

            public static WebConnectTransfert Get(ContexteMetier ctx, long noMvtMagasin)
            {
                // A store movement that does not load as an existing record is reported as not
                // found, before any SQL is run.
                if (MetierMvt.LoadFromMetierMvtMagasin(ctx, noMvtMagasin.ToString()).IsCreation())
                {
                    throw new Exception("Mouvement de stock introuvable !");
                }
                WebConnectTransfert result = new WebConnectTransfert
                {
                    Reference = ProcedureFormatage.RetourCode(noMvtMagasin)
                };
                // First query: the header code is formatted through PCode, and the collection
                // comes from a LEFT JOIN, so it may have no matching row.
                ctx.SQLReader(String.Format(@"SELECT m.code_ent, m.no_collection, col.libelle AS collection FROM mvtmagasin AS m LEFT JOIN collection AS col ON (col.no_collection = m.no_collection) WHERE m.no_mvtmagasin = {0}", noMvtMagasin), (row) =>
                {
                    result.Code = ProcedureFormatage.PCode(ctx.UserParams, null, row.DataReader.GetUInt64("code_ent"));
                    result.Collection = new WebConnectTransfertCollection
                    {
                        No = row.DataReader.GetInt64("no_collection"),
                        Libelle = row.DataReader.GetString("collection")
                    };
                });
                // Informations sur les tailles
                ctx.SQLReader(String.Format(@"SELECT 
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
                    // Every row overwrites Libelle and RefsExt with its header values. With no
                    // detail rows they stay null and Details stays empty, so Status reports Fini.
                    result.Libelle = row.DataReader.GetString("libelle");
                    result.RefsExt = row.DataReader.GetString("tag");
                    result.Details.Add(new WebConnectTransfertDetail
                    {
                        Ref = row.DataReader.GetString("code").Trim(),
                        QteDemandee = row.DataReader.GetInt32("qt_cde"),
                        QteAcceptee = row.DataReader.GetInt32("qt_mvt"),
                        QteRefusee = row.DataReader.GetInt32("qt_a"),
                    });
                });
                return result;
            }
        }

        [Description("Produit transféré")]
        public class WebConnectTransfertCreationDetail
        {
            [Description("Référence de l'article à transférer")]
            public string Ref;

            [Description("Quantité à transférer")]
            public int Qte;
        }

        [Description("Transfert de marchandise")]
        public partial class WebConnectTransfertCreation
        {
            [Description("Politique de saisie du transfert")]
            public PolitiqueDeSaisie PolitiqueSaisie;

            [Description("Code du magasin qui émet la marchandise")]
            public int CodeMagasinEmetteur;

            [Description("Code du magasin qui reçoit la marchandise")]
            public int CodeMagasinRecepteur;

            [Description("Client particulié lié au transfert, il doit existé")]
            public MetierClient.WebConnectClientMinimal Client;

            [Description("Libellé du transfert")]
            public string Libelle;

            [Description("Référence extérieure")]
            public string RefsExt;

            [Description("Référence extérieure de la vente lié")]
            public string RefsVteExt;

            [Description("Type de poste traitement de la vente, nulle par défaut. Ce champ n'a aucune effet si aucun client est lié au transfert")]
            public TypeVenteInternet? TypeVenteInternet;

            public WebConnectTransfert Post(ContexteMetier ctx, WebConnectConfig cfg)
            {
                // Absolute values are summed, so +3 and -3 total 6 and pass the check. The total
                // is 0 only when Details is null, empty or all zero, and a null Details is
                // rejected here before the reference loop below uses it.
                int TotalArticles = 0;
                if (Details != null)
                {
                    foreach (var itm in Details)
                    {
                        TotalArticles += Math.Abs(itm.Qte);
                    }
                }
                if (TotalArticles == 0)
                {
                    throw new ArgumentException("Aucun article à transférer n'a été précisé", "Details");
                }
                // Controle des champs
                if (CodeMagasinEmetteur == CodeMagasinRecepteur)
                {
                    throw new ArgumentException("Les magasins d'émission et de réception doivent être différents", "CodeMagasinEmetteur");
                }

                // Recheche du code magasin et non du numéro
                long noMagasinE = ((CacheItem)ctx.UserParams.SystemCache.Magasins.GetByCode(CodeMagasinEmetteur, true)).No;
                long noMagasinR = ((CacheItem)ctx.UserParams.SystemCache.Magasins.GetByCode(CodeMagasinRecepteur, true)).No;

                // Recherche du client particulié
                Nullable<long> noClient = null;
                if (Client != null)
                {
                    // If the client is not found, noClient stays null and the transfer continues
                    // with no client.
                    MetierClient client = Client.GetClient(ctx, cfg, null);
                    if (client != null)
                    {
                        noClient = client.GetMembreNoMembre();
                    }
                }

                // Controle du type de transfert
                TypeUniversalMvt univTypeMvt = TypeUniversalMvt.Aucun;
                TypeRealMvt realTypeMvt = TypeRealMvt.Aucune;
                // PT, VCI and CI build internal orders (CommandeInterne), while RET, VTR and TR
                // build stock issues (EmissionStock). realTypeMvt is used again at the end to pick
                // which created store movement is returned.
                switch (TypeTransfert)
                {
                    case WebConnectTypesTransfert.PT:
                        univTypeMvt = TypeUniversalMvt.PrepaTra;
                        realTypeMvt = TypeRealMvt.CommandeInterne;
                        break;
                    case WebConnectTypesTransfert.RET:
                        univTypeMvt = TypeUniversalMvt.EmissionRet;
                        realTypeMvt = TypeRealMvt.EmissionStock;
                        break;
                    case WebConnectTypesTransfert.VTR:
                        univTypeMvt = TypeUniversalMvt.EmissionVteTra;
                        realTypeMvt = TypeRealMvt.EmissionStock;
                        break;
                    case WebConnectTypesTransfert.TR:
                        univTypeMvt = TypeUniversalMvt.EmissionTra;
                        realTypeMvt = TypeRealMvt.EmissionStock;
                        break;
                    case WebConnectTypesTransfert.VCI:
                        univTypeMvt = TypeUniversalMvt.CommandInterneVte;
                        realTypeMvt = TypeRealMvt.CommandeInterne;
                        break;
                    case WebConnectTypesTransfert.CI:
                        univTypeMvt = TypeUniversalMvt.CommandInterne;
                        realTypeMvt = TypeRealMvt.CommandeInterne;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Construction des lignes
                Dictionary<string, MetierMvt> classTables = new Dictionary<string, MetierMvt>();
                Dictionary<string, LigneTra> dicLignes = new Dictionary<string, LigneTra>();
                // All lines share today's date and the collection that GetNoCollection resolves
                // for that date.
                DateTime date = DateTime.Now.Date;
                long no_collection = GetNoCollection(ctx, date);
                // Verif des codes bar dans SQL
                Dictionary<string, string> notfound = new Dictionary<string, string>();
                Dictionary<string, WebConnectTransfertCreationDetail> codesList = new Dictionary<string, WebConnectTransfertCreationDetail>();
                foreach (WebConnectTransfertCreationDetail lig in Details)
                {
                    // References are trimmed and stripped of leading zeros, so " 000123" becomes
                    // "123". Two entries that normalise to the same key make notfound.Add throw,
                    // so "0123" and "123" cannot appear in one request.
                    string refs = lig.Ref.Trim().TrimStart('0');
                    codesList[refs] = lig;
                    notfound.Add(refs, lig.Ref);
                }
                // The IN list is built from the normalised keys, and
                // ConditionCode.RetourWhereArticle("c") adds its own filter on the code table.
                string query = String.Format(@"SELECT c.code, cc.no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM code AS c
                                            LEFT JOIN critcode as cc USING (no_code)
                                            LEFT JOIN libtaille AS lt USING (no_libtaille)
                                            WHERE c.code IN ({0}) AND {1}", StringSQL.GenerationINCote(codesList.Keys), ConditionCode.RetourWhereArticle("c"));
                ctx.SQLReader(query, (r) =>
                {
                    // SQL codes are normalised the same way so they match the codesList and
                    // notfound keys.
                    string code = r.DataReader.GetString(0).Trim().TrimStart('0');
                    Int64 no_critmod = r.DataReader.GetInt64(1);
                    Int64 no_libtaille = r.DataReader.GetInt64(2);
                    int ordre = r.DataReader.GetInt32(3);
                    // A code that comes back on several rows is removed once; later Remove calls
                    // find nothing and do nothing.
                    notfound.Remove(code);
                    // Lines are grouped by model and store pair, for example "4521-12-15". The
                    // stores are the same for the whole request, so each model gets one LigneTra.
                    string key = String.Format("{0}-{1}-{2}", no_critmod, noMagasinE, noMagasinR);
                    if (!dicLignes.ContainsKey(key))
                    {
                        LigneTra lt = new LigneTra();
                        lt.TypeUniversalMvt = univTypeMvt;
                        lt.No_CritMod = no_critmod;
                        lt.No_MagasinE = noMagasinE;
                        lt.No_MagasinR = noMagasinR;
                        lt.No_MembreVte = noClient;
                        lt.DateTra = date;
                        lt.No_Collection = no_collection;
                        lt.TagTra = RefsExt;
                        lt.TypeVenteInternet = TypeVenteInternet;
                        // The sale tag is set only for a non-empty RefsVteExt and is prefixed with
                        // the configured prefix: Prefix "WEB" and RefsVteExt "A1" give "WEB-A1".
                        if (RefsVteExt != null && RefsVteExt != "")
                        {
                            lt.TagVteTra = cfg.Prefix + "-" + RefsVteExt;
                        }
                        dicLignes.Add(key, lt);
                    }
                    // Sizes are keyed by their ordre. Two references that fall on the same model
                    // and size add their quantities, for example 2 and 1 give one size with
                    // quantity 3.
                    if (!dicLignes[key].Tailles.ContainsKey(ordre.ToString()))
                    {
                        LigneTra.CTailles ctailles = new LigneTra.CTailles(ordre);
                        ctailles.No_LibTaille = no_libtaille;
                        ctailles.Ordre = ordre;
                        ctailles.Qte = codesList[code].Qte;
                        dicLignes[key].Tailles.Add(ordre.ToString(), ctailles);
                    }
                    else
                    {
                        dicLignes[key].Tailles[ordre.ToString()].Qte += codesList[code].Qte;
                    }
                });
                // Unknown references are listed as the caller sent them, before normalisation, and
                // nothing is imported.
                if (notfound.Count > 0)
                {
                    throw new LException("Les références {0} sont inconnues !", new object[] { String.Join(", ", notfound.Values) });
                }

                // classTables starts empty and ImportationTransfert fills it. An empty or null
                // Libelle falls back to a translated default label.
                MetierMvt.ImportationTransfert(ctx, dicLignes, classTables, Libelle == null || Libelle == "" ? LoadPack.Translate("Transfert par API WebConnect") : Libelle, 1, univTypeMvt, PolitiqueSaisie, null, ctx.Logs, true, true);

                // Only the first store movement of the chosen real type is returned, even if the
                // import created several.
                foreach (KeyValuePair<string, MetierMvt> mm in classTables)
                {
                    foreach (TClassTable mvtMagasin in mm.Value.GetMvtMagasinsTClassTable(realTypeMvt))
                    {
                        long noMagasin = (long)mvtMagasin["no_mvtmagasin"];
                        return WebConnectTransfert.Get(ctx, noMagasin);
                    }
                }
                throw new Exception("Aucun mouvement n'a été créé !");
            }
        }

        /// <summary>
        /// Builds two receptions for this movement in one transaction and returns the Cloture
        /// messages gathered by the closing handler.
        /// </summary>
        public string MiseAJourDesCde(ContexteMetier ContexteMetier)
        {
            // Only the closing handler fills this text, so the value returned depends on that
            // handler having run before the method returns.
            string erreur = "";
            MetierRecCde metierreccde = new MetierRecCde();
            MetierRecCde metierreccdeMagassinReste = new MetierRecCde();
            // The handler is attached before either reception is built. It closes both, joining
            // their messages with a newline only when the first one is not empty.
            ContexteMetier.Transaction(true).EvCloture += (sender, e) =>
            {
                erreur = metierreccde.Cloture(ContexteMetier);
                if (erreur != "")
                {
                    erreur += "\n";
                }
                erreur += metierreccdeMagassinReste.Cloture(ContexteMetier);
                Instructions instructions = new Instructions();
                foreach (var itm in metierreccde.DicReception.Values)
                {
                    // Only receptions tied to an order are linked back. Each one sets
                    // mvtcde.no_entmvt to its first header for the rows of this movement and that
                    // order.
                    if (itm.GetNoEntcde() != null)
                    {
                        long noCde = itm.GetNoEntcde().Value;
                        long noMvt = itm.GetNoEntetes()[0];
                        instructions.Add(new InsUpdateConditionMagic("mvtcde", new Field[] { new Field("no_entmvt", noMvt) }, "mvtcde.no_mvtent = {0} and mvtcde.no_entcde = {1}", new Field[] { new Field("no_mvtent", GetMvtEntNoMvtEnt().Value), new Field("no_entcde", noCde) }));
                    }
                }

                // The mvtcde updates go through the replicator, not through direct SQL in this
                // transaction.
                ContexteMetier.SendToReplicateur(instructions);

            };
            try
            {
                // First reception: lines of type-128 store movements linked to the reception store
                // from another store.
                metierreccde.SetAllLibelle("Réception avant transferts : " + GetMvtEntLibelle());
                MiseAJourCommande(ContexteMetier, metierreccde, @"SELECT a.no_critmod, a.no_libtaille, qt_cde, mm.no_magasin, d.pcf, d.paht, d.pvttc, d.pvht, d.manuel
                                                            FROM mvtent AS e
                                                            LEFT JOIN mvtmagasin AS mm USING(no_mvtent) 
                                                            LEFT JOIN mvtlig AS l USING(no_mvtmagasin)
                                                            LEFT JOIN mvtdet AS d USING(no_mvtlig) 
                                                            LEFT JOIN article AS a USING(no_article)   
                                                            WHERE e.no_mvtent = {0} and mm.no_magasinlien = {1} and mm.no_magasin != mm.no_magasinlien and mm.typeent = 128");

                // Second reception: lines of the store movement whose store is both the reception
                // store and its own linked store.
                metierreccdeMagassinReste.SetAllLibelle("Stock restant : " + GetMvtEntLibelle());
                MiseAJourCommande(ContexteMetier, metierreccdeMagassinReste, @"SELECT a.no_critmod, a.no_libtaille, qt_cde, mm.no_magasinlien, d.pcf, d.paht, d.pvttc, d.pvht, d.manuel
                                                            FROM mvtent AS e
                                                            LEFT JOIN mvtmagasin AS mm USING(no_mvtent) 
                                                            LEFT JOIN mvtlig AS l USING(no_mvtmagasin)
                                                            LEFT JOIN mvtdet AS d USING(no_mvtlig) 
                                                            LEFT JOIN article AS a USING(no_article)   
                                                            WHERE e.no_mvtent = {0} and mm.no_magasin = {1} and mm.no_magasin = mm.no_magasinlien");


                ContexteMetier.Commit();
            }
            catch (Exception e)
            {
                // On any failure the transaction is rolled back and the error is wrapped under the
                // message "RollBack", with the original kept as the inner exception.
                ContexteMetier.RollBack();
                throw new Exception("RollBack", e);
            }

            return erreur;
        }

        /// <summary>
        /// Sets date, reception store, collection, the orders from _DicCde and the purchase
        /// coefficient on the reception, then adds one line per query row and saves. The query must
        /// take the movement number as {0} and the store number as {1}.
        /// </summary>
        private void MiseAJourCommande(ContexteMetier ContexteMetier, MetierRecCde metierreccde, String query)
        {
            metierreccde.SetAllDateEnt(GetMvtEntDateValeur());
            metierreccde.SetMagasinReception(GetMagasinReception());
            metierreccde.SetAllNoCollection(GetMvtEntNoCollection());
            List<long> listcde = new List<long>();
            listcde.AddRange(_DicCde.Keys);
            metierreccde.AddEntCde(ContexteMetier, listcde);
            metierreccde.SetAllCoefPa(_no_coefpaception);
            ContexteMetier.SQLReader(String.Format(query, GetMvtEntNoMvtEnt(), GetMagasinReception()), (data) =>
            {
                // Columns 4, 5 and 6 hold pcf, paht and pvttc in the SELECT. Column 7 is never
                // read.
                decimal? pcf = data.DataReader.GetDecimal(4);
                decimal? paht = data.DataReader.GetDecimal(5);
                decimal? pvttc = data.DataReader.GetDecimal(6);
                // pvht starts as null and no column fills it, so it stays null whatever the flags
                // are.
                decimal? pvht = null;
                // Column 8 is manuel, read as bit flags. Bit 1 keeps pcf and paht, and bit 2 keeps
                // pvttc. For example, 3 keeps all three prices, 1 drops pvttc, and 0 drops them
                // all.
                int flagPrix = data.DataReader.GetInt32(8);
                if ((flagPrix & 1) != 1)
                {
                    paht = null;
                    pcf = null;
                }
                if ((flagPrix & 2) != 2)
                {
                    pvttc = null;
                    pvht = null;
                }
                // With exactly one order, rows from a store other than the reception store lose
                // every price, and every row is booked to the reception store. With several
                // orders, each row keeps the store number from its own column.
                if (listcde.Count == 1)
                {
                    if (GetMagasinReception().Value != data.DataReader.GetInt64(3))
                    {
                        paht = null;
                        pcf = null;
                        pvttc = null;
                        pvht = null;
                    }
                }
                metierreccde.Add(data.DataReader.GetInt64(0),
                    data.DataReader.GetInt64(1),
                    data.DataReader.GetInt32(2),
                    listcde.Count == 1 ? GetMagasinReception().Value : data.DataReader.GetInt64(3),
                    pcf,
                    paht,
                    pvttc,
                    pvht);
            });
            // Saving without a final Commit here relies on the caller's transaction, as in
            // MiseAJourDesCde.
            metierreccde.Sauvegarde(ContexteMetier, null);

        }
    }
}
