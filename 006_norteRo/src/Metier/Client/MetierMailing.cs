/*
 * Manages one row of the mailing table as a business object. Its parameters (filters, send
 * methods, voucher settings) and its statistics are stored as XML in the params and stat columns;
 * they are parsed after Load and written back before each save. When an open mailing is saved
 * after its selection changed, the after-save hook turns the filters into a WHERE clause through
 * MailingParams.GetWhere. It then adds or removes mailingmembre links and quarantines the vouchers
 * of removed members. SMS messages name fields as #Field#, resolved against ChampSMS, whose
 * ChampSQL, TypeChamp and ActionChamp attributes give each field's SQL expression, formatting and
 * restrictions. CalculBons creates or updates one voucher per member, Clouture computes closing
 * figures and empties the member list, and the static AutoRetour writes SMS opt-outs and
 * invalid-number reports back to member records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepMetier;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;
using LoadResources;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using System.ComponentModel;
using RepCommon;
using Filters;
using ralrifen_Systeme.Utilitaire;
using Filters.Extractor;
using System.Linq;
using norteRo.Metier.Vente;
using System.Data;
using ralrifen_Systeme.IMail;
using Vega.PolarisMailing;
using System.Net.Http;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using QuarantineState = Filters.Extractor.Filters.QuarantineState;

namespace norteRo.Metier.Client
{
    /// <summary>
    /// Classe métier des mailings.
    /// </summary>
    public class MetierMailing : CMetier, IMetierFiltreMailing
    {
        /// <summary>
        /// Champs disponibles pour l'export
        /// </summary>
        public enum ChampExport
        {
            /// <summary>
            /// Info aucune donnée choisis
            /// </summary>
            [Category("<none>")]
            [ChampSQL("")]
            [TypeChamp(ColumnCasing.PrenomNom)]
            [ActionChamp("")]
            None = -1,
            /// <summary>
            /// Num ident
            /// </summary>
            [Description("Identifiant")]
            [Category("Client")]
            [ChampSQL("m.ident")]
            [TypeChamp(ColumnCasing.Upper)]
            [ActionChamp("")]
            Ident,
            /// <summary>
            /// Nom Client
            /// </summary>
            [Description("Nom")]
            [Category("Client")]
            [ChampSQL("m.nom")]
            [TypeChamp(ColumnCasing.Upper)]
            [ActionChamp("")]
            Nom,
            /// <summary>
            /// Prenom Client
            /// </summary>
            [Description("Prénom")]
            [Category("Client")]
            [ChampSQL("m.prenom")]
            [TypeChamp(ColumnCasing.Pascal)]
            [ActionChamp("")]
            Prenom,
            /// <summary>
            /// Tel Client
            /// </summary>
            [Description("Téléphone portable")]
            [Category("Client")]
            [ChampSQL("m.tel1")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            TelPortable,
            /// <summary>
            /// Tel Client
            /// </summary>
            [Description("Téléphone du bureau")]
            [Category("Client")]
            [ChampSQL("m.tel2")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            TelBureau,
            /// <summary>
            /// Sexe Client
            /// </summary>
            [Description("Sexe")]
            [Category("Client")]
            [ChampSQL("m.sexe")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            Sexe,
            /// <summary>
            /// Mail Client
            /// </summary>
            [Description("E-mail")]
            [Category("Client")]
            [ChampSQL("m.mail")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Mail,
            /// <summary>
            /// Jour de naissance du Client
            /// </summary>
            [Description("Jour de naissance")]
            [Category("Client")]
            [ChampSQL("m.jj1")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            jj1,
            /// <summary>
            /// Jour de l'envent1 du Client
            /// </summary>
            [Description("Jour de \"<Event1>\"")]
            [Category("Client")]
            [ChampSQL("m.jj2")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            jj2,
            /// <summary>
            /// Jour de l'envent2 du Client
            /// </summary>
            [Description("Jour de \"<Event2>\"")]
            [Category("Client")]
            [ChampSQL("m.jj3")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            jj3,
            /// <summary>
            /// Mois de naissance du Client
            /// </summary>
            [Description("Mois de naissance")]
            [Category("Client")]
            [ChampSQL("m.mm1")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            mm1,
            /// <summary>
            /// Mois de l'evenement1 du Client
            /// </summary>
            [Description("Mois de \"<Event1>\"")]
            [Category("Client")]
            [ChampSQL("m.mm2")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            mm2,
            /// <summary>
            /// Mois de l'evenement2 du Client
            /// </summary>
            [Description("Mois de \"<Event2>\"")]
            [Category("Client")]
            [ChampSQL("m.mm3")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            mm3,
            /// <summary>
            /// Annee de naissance du Client
            /// </summary>
            [Description("Année de naissance")]
            [Category("Client")]
            [ChampSQL("m.aa1")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            aa1,
            /// <summary>
            /// Annee de l'evenement du Client
            /// </summary>
            [Description("Année de \"<Event1>\"")]
            [Category("Client")]
            [ChampSQL("m.aa2")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            aa2,
            /// <summary>
            /// Annee de l'evenement2 du Client
            /// </summary>
            [Description("Année de \"<Event2>\"")]
            [Category("Client")]
            [ChampSQL("m.aa3")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            aa3,
            /// <summary>
            /// Critére 1
            /// </summary>
            [Description("Critére 1")]
            [Category("Client")]
            [ChampSQL("m.crit1")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            Crit1,
            /// <summary>
            /// Critére 2
            /// </summary>
            [Description("Critére 2")]
            [Category("Client")]
            [ChampSQL("m.crit2")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            Crit2,
            /// <summary>
            /// Critére 3
            /// </summary>
            [Description("Critére 3")]
            [Category("Client")]
            [ChampSQL("m.crit3")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("")]
            Crit3,
            /// <summary>
            /// Memo sur le client
            /// </summary>
            [Description("Mémo")]
            [Category("Client")]
            [ChampSQL("m.memo")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Memo,
            /// <summary>
            /// Chef
            /// </summary>
            [Description("Chef de famille")]
            [Category("Client")]
            [ChampSQL("m.chef")]
            [TypeChamp(ColumnCasing.Int)]
            [ActionChamp("")]
            Chef,
            /// <summary>
            /// Tarification
            /// </summary>
            [Description("Tarification")]
            [Category("Client")]
            [ChampSQL("m.tarification")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Tarification,
            /// <summary>
            /// Date de creation de la famille
            /// </summary>
            [Description("Date de création")]
            [Category("Famille du client")]
            [ChampSQL("fc.date_create")]
            [TypeChamp(ColumnCasing.Date)]
            [ActionChamp("")]
            date_create,
            /// <summary>
            /// Type de client
            /// </summary>
            [Description("Type de client")]
            [Category("Famille du client")]
            [ChampSQL("(fc.flag << 1) & 15")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            TypeClient,
            /// <summary>
            /// Type de gestion de compte
            /// </summary>
            [Description("Type de gestion de compte")]
            [Category("Famille du client")]
            [ChampSQL("fc.flag & 1")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            TypeGestion,
            /// <summary>
            /// Nom de l'adresse (facature, livraison, ...)
            /// </summary>
            [Description("Nom de l'adresse")]
            [Category("Adresse")]
            [ChampSQL("a.libelle")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Adresse,
            /// <summary>
            /// Adresse 1 du client
            /// </summary>
            [Description("Adresse 1")]
            [Category("Adresse")]
            [ChampSQL("a.adresse1")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Adresse1,
            /// <summary>
            /// Adresse 2 du client
            /// </summary>
            [Description("Adresse 2")]
            [Category("Adresse")]
            [ChampSQL("a.adresse2")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Adresse2,
            /// <summary>
            /// Adresse 3 du client
            /// </summary>
            [Description("Adresse 3")]
            [Category("Adresse")]
            [ChampSQL("a.adresse3")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            Adresse3,
            /// <summary>
            /// Code postal du client
            /// </summary>
            [Description("Code postal")]
            [Category("Adresse")]
            [ChampSQL("a.code_postal")]
            [TypeChamp(ColumnCasing.PrenomNom)]
            [ActionChamp("")]
            Code_Postal,
            /// <summary>
            /// Ville du client
            /// </summary>
            [Description("Ville")]
            [Category("Adresse")]
            [ChampSQL("a.ville")]
            [TypeChamp(ColumnCasing.Pascal)]
            [ActionChamp("")]
            Ville,
            /// <summary>
            /// Raison sociale du client
            /// </summary>
            [Description("Raison sociale")]
            [Category("Adresse")]
            [ChampSQL("a.raisonsociale")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            RaisonSociale,
            /// <summary>
            /// Type de l'adresse
            /// </summary>
            [Description("Type d'adresse")]
            [Category("Adresse")]
            [ChampSQL("a.typeadresse")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            TypeAdresse,
            /// <summary>
            /// Information sur le adresse du client
            /// </summary>
            [Description("Information sur les adresses")]
            [Category("Adresse")]
            [ChampSQL("a.memo")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            InfoAdresse,
            /// <summary>
            /// Telephone 2
            /// </summary>
            [Description("Téléphone 2")]
            [Category("Adresse")]
            [ChampSQL("a.tel1")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            Tel2,
            /// <summary>
            /// Fax
            /// </summary>
            [Description("Fax")]
            [Category("Adresse")]
            [ChampSQL("a.fax")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            Fax,
            /// <summary>
            /// Pays
            /// </summary>
            [Description("Pays")]
            [Category("Adresse")]
            [ChampSQL("p.pays, p.province")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            Pays,

            /// <summary>
            /// Date de Validite de la carte
            /// </summary>
            [Description("Date de validité")]
            [Category("Carte")]
            [ChampSQL("c.date_validite")]
            [TypeChamp(ColumnCasing.Date)]
            [ActionChamp("Carte")]
            Date_Validite,
            /// <summary>
            /// Nombre d'articles actuellement sur la carte
            /// </summary>
            [Description("Nombre d'articles actuellement sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.n_article")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("Carte")]
            N_Article,
            /// <summary>
            /// Vente actuellement sur la carte
            /// </summary>
            [Description("Ventes actuellement sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.vente")]
            [TypeChamp(ColumnCasing.Float)]
            [ActionChamp("Carte")]
            Vente,
            /// <summary>
            /// Nombre de passages actuellement sur la carte
            /// </summary>
            [Description("Nombre de passages actuellement sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.n_passage")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("Carte")]
            N_Passage,
            /// <summary>
            /// Montant Cadeaux actuellement sur la carte
            /// </summary>
            [Description("Montant cadeaux actuellement sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.montant_cadeaux")]
            [TypeChamp(ColumnCasing.Float)]
            [ActionChamp("Carte")]
            Montant_Cadeaux,
            /// <summary>
            /// Total des ventes sur la carte
            /// </summary>
            [Description("Total des ventes sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.total_vente")]
            [TypeChamp(ColumnCasing.Float)]
            [ActionChamp("Carte")]
            Total_Vente,
            /// <summary>
            /// Total des articles vendus sur la carte
            /// </summary>
            [Description("Total des articles vendus sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.total_article")]
            [TypeChamp(ColumnCasing.Float)]
            [ActionChamp("Carte")]
            Total_Article,
            /// <summary>
            /// Total du nombre de passages sur la carte
            /// </summary>
            [Description("Total du nombre de passages du client sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.total_passage")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("Carte")]
            Total_passage,
            /// <summary>
            /// Nombre de points actuellement sur la carte
            /// </summary>
            [Description("Nombre de points actuellement sur la carte")]
            [Category("Carte")]
            [ChampSQL("c.n_point")]
            [TypeChamp(ColumnCasing.NotCheck)]
            [ActionChamp("Carte")]
            N_Point,
            /// <summary>
            /// Date dernier Passage
            /// </summary>
            [Description("Date du dernier passage")]
            [Category("Carte")]
            [ChampSQL("c.date_passage")]
            [TypeChamp(ColumnCasing.Date)]
            [ActionChamp("Carte")]
            Date_Passage,
            /// <summary>
            /// Date cration de la carte
            /// </summary>
            [Description("Date de création de la carte")]
            [Category("Carte")]
            [ChampSQL("c.date_emit")]
            [TypeChamp(ColumnCasing.Date)]
            [ActionChamp("Carte")]
            Date_Emit,
            /// <summary>
            /// Pourcentage de remise habituel
            /// </summary>
            [Description("Pourcentage de remise habituel")]
            [Category("Carte")]
            [ChampSQL("c.p_rem")]
            [TypeChamp(ColumnCasing.Percent)]
            [ActionChamp("Carte")]
            P_Rem,
            /// <summary>
            /// Code barres de la carte
            /// </summary>
            [Description("Code barres")]
            [Category("Carte")]
            [ChampSQL("MAX(cod.code)")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            CodeBarres,
            /// <summary>
            /// Magasins ordinaires
            /// </summary>
            [Description("Magasins")]
            [Category("Famille du client")]
            [ChampSQL("mag.code_magasin, mag.nom, mag.ville, soc.nom")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            Magasin,
            /// <summary>
            /// Montant ou % des bons de remises
            /// </summary>
            [Description("Montant ou % des bons de remise")]
            [Category("Bon de remise")]
            [ChampSQL("COALESCE(b.pourcentage * 100, COALESCE(b.montant, 0))")]
            [TypeChamp(ColumnCasing.Float)]
            [ActionChamp("")]
            MontantBon,
            /// <summary>
            /// Date de validite des bons de remises
            /// </summary>
            [Description("Date de validité du bon")]
            [Category("Bon de remise")]
            [ChampSQL("b.date_validite")]
            [TypeChamp(ColumnCasing.Date)]
            [ActionChamp("")]
            Date_ValiditerBon,
            /// <summary>
            /// Code barres bons de remises
            /// </summary>
            [Description("Code du bon de remise")]
            [Category("Bon de remise")]
            [ChampSQL("cb.code")]
            [TypeChamp(ColumnCasing.None)]
            [ActionChamp("")]
            CodeBarreBon,
            /// <summary>
            /// Code barres bons de remises pour police code barres
            /// </summary>
            [Description("Code du bon de remise pour police code barres")]
            [Category("Bon de remise")]
            [ChampSQL("cb.code")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            CodeBarreBonEnBarre,
            /// <summary>
            /// Code barres pour police code barres
            /// </summary>
            [Description("Code barres pour police code barres")]
            [Category("Carte")]
            [ChampSQL("MAX(cod.code)")]
            [TypeChamp(ColumnCasing.Tel)]
            [ActionChamp("")]
            CodeBarresEnBarre,

        }

        /// <summary>
        /// Characters that GetEncodageChars and CollectIllegalCharsFor7bits accept as 7-bit. Each
        /// message character is tested with string.Contains, so the order here does not matter;
        /// space, \n and \r are included. Adding a character makes messages that contain it count
        /// with the 160/153 sizes in NbSMSFor instead of 70/67, which roughly halves the SMS count
        /// for a long text.
        /// </summary>
        public const string AlphabetSMS1_7 = "@£$¥èéùìòÇØøÅåΔ_ΦΓΛΩΠΨΣΘΞ^{}\\[~]|€ÆæßÉ!«#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà \n\r";
        /// <summary>
        /// Second accepted set, checked together with AlphabetSMS1_7. A character found in either
        /// set keeps the message 7-bit, and a character found in neither forces 16-bit.
        /// </summary>
        public const string AlphabetSMS2 = "\\[]{}~^|€";
        /// <summary>
        /// Requete de selection 
        /// </summary>
        public const string FilterQuery = @"FROM membre AS m " +
                                          @" LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) " +
                                          "LEFT JOIN familleclient AS fc ON(fc.no_familleclient = m.no_familleclient) \r\n" +
                                          "LEFT JOIN adresses AS ad ON(ad.no_adresses = fc.no_adresses) \r\n" +
                                          @"LEFT JOIN carte AS c ON (c.no_membre = m.no_membre)  ";

        /// <summary>
        /// Requete pour l'export des données
        /// </summary>
        public const string ExportQuery =
                        @"mailingmembre AS cm " +
                        @"LEFT JOIN membre As m ON(m.no_membre = cm.no_membre) " +
                        @"LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) " +
                        @"LEFT JOIN adresses AS a ON(a.no_adresses = fc.no_adresses) " +
                        @"LEFT JOIN carte AS c ON(c.no_membre = m.no_membre) " +
                        @"LEFT JOIN codecarte AS co ON (c.no_carte = co.no_carte) " +
                        @"LEFT JOIN code AS cod ON (cod.no_code = co.no_code)  "+
                        @"FULL JOIN bon AS b ON(b.no_bon = cm.no_bon AND b.quarantaine = 0) " +
                        @"LEFT JOIN code AS cb ON(cb.no_code = b.no_code) " +
                        @"LEFT JOIN pays AS p ON(p.no_pays = a.no_pays)";
        /// <summary>
        /// FROM-clause body for a single member, used when no mailing row is involved. Its aliases
        /// m, fc, a, c, co, cod and p are the ones the ChampSQL strings refer to. It has no b or cb
        /// alias, so voucher fields cannot be selected with it, and no mag or soc alias, so every
        /// caller appends the magasin and societe joins itself. ExportQuery is the mailing variant:
        /// it starts from mailingmembre cm and FULL JOINs bon on cm.no_bon, keeping only vouchers
        /// with quarantaine = 0.
        /// </summary>
        public const string ExportQueryMembre =
                        @"membre As m " +
                        @" LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) " +
                        @"LEFT JOIN adresses AS a ON(a.no_adresses = fc.no_adresses) " +
                        @"LEFT JOIN carte AS c ON(c.no_membre = m.no_membre) " +
                        @"LEFT JOIN codecarte AS co ON (c.no_carte = co.no_carte) " +
                        "LEFT JOIN code AS cod ON (cod.no_code = co.no_code) \r\n" +
                        @"LEFT JOIN pays AS p ON(p.no_pays = a.no_pays)";

        /// <summary>
        /// Created only by InitSMS. GetSoldeSMS, SetEnvoiPublicPostage, SetPlanifierEnvoi and
        /// SetAnnulerEnvoi dereference it without a check, so InitSMS must run before any of them.
        /// AutoRetour builds its own SendSMS and does not use this field.
        /// </summary>
        private SendSMS _SendSMS;
        /// <summary>
        /// The single table row behind this object, created in NewClass. Its columns params, stat,
        /// libelle, date_exp, date_clo, maj, percentprepa and no_mailing are read and written
        /// throughout the class.
        /// </summary>
        private TClassTable _Mailing;
        /// <summary>
        /// Set to true only by GetInfoMailing when a recount is forced; nothing in this class sets
        /// it back to false. While it is true, IsModicationFiltre reports a change on every call,
        /// so every later save of this instance recomputes the member list.
        /// </summary>
        private bool _IsModifier = false;

        /// <summary>
        /// Renders Corps for one recipient by replacing #Field# placeholders with values read from
        /// the database. With num given, the recipient is the cachemembre row whose cle equals num
        /// within mailing no_mailing, read through ExportQuery. With num null, the recipient is
        /// member no_membre, read through ExportQueryMembre. code supplies the value of the coderef
        /// field (ChampSMS.Code). no_magasin pins the store join to that store instead of the
        /// family's store. If no row is found, Corps comes back unchanged.
        /// </summary>
        public static string GetPublicPostageClient(ContexteMetier ContexteMetier, string Corps, string num = null, long? no_mailing = null, long? no_membre = null, string code = null, long? no_magasin = null)
        {
            string s_corps = Corps;
            StringBuilder query = new StringBuilder();
            StringBuilder where = new StringBuilder();
            // Becomes true when any selected field's SQL starts with MAX(, which switches the
            // query to GROUP BY further down.
            bool isGroup = false;
            // Champ à la demande
            List<ChampSMS> listec = GetChampExportMessage(Corps);
            // Fields actually placed in the SELECT, in order. Result column i (for i of 1 or more)
            // is mapped back to listeSelect[i-1], so a field skipped from the SELECT must also be
            // left out of this list.
            List<ChampSMS> listeSelect = new List<ChampSMS>();
            if (num != null)
            {
                // Column 0 is never read back. In the member mode the empty literal keeps the
                // field columns starting at index 1, as in the num mode.
                query.Append("SELECT distinct ca.cle");
            }
            else
            {
                query.Append("SELECT distinct ''");
            }
            foreach (ChampSMS cs in listec)
            {
                // Voucher fields (ActionChamp "bon") are dropped whenever no_membre is supplied,
                // even in the num mode. In the member mode the b and cb aliases they need do not
                // exist in ExportQueryMembre.
                if (no_membre.HasValue && ActionChamp.Return(cs).ToLower() == "bon")
                    continue;
                // Fields tagged "magasin" are kept only when an explicit store number is given.
                if (!no_magasin.HasValue && ActionChamp.Return(cs).ToLower() == "magasin")
                    continue;

                listeSelect.Add(cs);
                query.Append(", ");
                // Opens a SQL wrapper chosen by the field's TypeChamp: Upper, Lower, initcap for
                // Pascal and PrenomNom, to_char(COALESCE( for Date, and to_char( for Float and
                // Percent. Tel, None, NotCheck and Int are emitted bare. The closing switch after
                // the expression must stay in step with this one, or the SQL has unbalanced
                // parentheses.
                switch (TypeChamp.Return(cs))
                {
                    case ColumnCasing.Upper:
                        query.Append("Upper(");
                        break;
                    case ColumnCasing.Lower:
                        query.Append("Lower(");
                        break;
                    case ColumnCasing.Pascal:
                    case ColumnCasing.PrenomNom:
                        query.Append("initcap(");
                        break;
                    case ColumnCasing.Date:
                        query.Append("to_char(COALESCE(");
                        break;
                    case ColumnCasing.Float:
                    case ColumnCasing.Percent:
                        query.Append("to_char(");
                        break;
                }
                string sql = ChampSQL.Return(cs);
                // The sentinel coderef is not a column. It becomes a quoted literal holding code,
                // with single quotes doubled (code A'B gives 'A''B'), or an empty literal when
                // code is null.
                if (sql == "coderef")
                {
                    query.Append("'");
                    if (code != null) { query.Append(code.Replace("'", "''")); }
                    query.Append("'");
                }
                else
                {
                    query.Append(sql);
                }
                // Only an expression that starts with MAX( counts. An aggregate nested deeper,
                // such as COALESCE(MAX(...)), would not switch on grouping.
                isGroup |= ChampSQL.Return(cs).IndexOf("MAX(") == 0;
                // Closes the wrapper. A null date is replaced by the fixed far-future date in the
                // SQL and then formatted DD/MM/YYYY. Float uses the FM9999999990.00 pattern, so 3
                // gives 3.00 with no padding. Percent multiplies by 100 first, so 0.15 gives 15.00
                // %.
                switch (TypeChamp.Return(cs))
                {
                    case ColumnCasing.Date:
                        query.Append(", '2100-12-31' :: date), 'DD/MM/YYYY')");
                        break;
                    case ColumnCasing.Upper:
                    case ColumnCasing.Lower:
                    case ColumnCasing.Pascal:
                    case ColumnCasing.PrenomNom:
                        query.Append(")");
                        break;
                    case ColumnCasing.Float:
                        query.Append(", 'FM9999999990.00')");
                        break;
                    case ColumnCasing.Percent:
                        query.Append(" * 100, 'FM9999999990.00') || ' %'");
                        break;
                }
            }
            // codeiso must stay the last selected column, because the reader takes it at
            // FieldCount - 1 and stops the field loop before it.
            query.Append(", codeiso FROM ");
            if (num != null)
            {
                query.Append(ExportQuery);
                // Supplies the ca.cle value that the WHERE clause matches against num.
                query.Append(" LEFT JOIN cachemembre as ca ON(m.no_membre = ca.no_membre)");
                if (!no_magasin.HasValue)
                {
                    // Without an explicit store, the store is the one on the client family
                    // (fc.no_magasin); otherwise every row is joined to the given store number.
                    query.Append(" LEFT JOIN magasin AS mag ON(mag.no_magasin = fc.no_magasin) LEFT JOIN societe AS soc ON(mag.no_societe = soc.no_societe)");
                }
                else
                {
                    query.AppendFormat(" LEFT JOIN magasin AS mag ON(mag.no_magasin = {0}) LEFT JOIN societe AS soc ON(mag.no_societe = soc.no_societe)", no_magasin);
                }
                where.AppendFormat(" WHERE ca.cle = '{0}' and cm.no_mailing = {1}", num.Replace("'", "''"), no_mailing);
            }
            else
            {
                query.Append(ExportQueryMembre);
                if (!no_magasin.HasValue)
                {
                    query.Append(" LEFT JOIN magasin AS mag ON(mag.no_magasin = fc.no_magasin) LEFT JOIN societe AS soc ON(mag.no_societe = soc.no_societe)");
                }
                else
                {
                    query.AppendFormat(" LEFT JOIN magasin AS mag ON(mag.no_magasin = {0}) LEFT JOIN societe AS soc ON(mag.no_societe = soc.no_societe)", no_magasin);
                }
                where.AppendFormat(" WHERE m.no_membre = {0}", no_membre);
            }
            query.Append(where);
            // Grouping is on codeiso, m.tel2 and m.tel1 plus the raw SQL of every field that is
            // not a MAX( expression; the casing wrappers are not repeated here. Corps is parsed
            // again, so voucher or store fields that were skipped from the SELECT are still added
            // to the GROUP BY.
            if (isGroup)
            {
                query.Append(" GROUP BY codeiso, m.tel2, m.tel1 ");
                foreach (ChampSMS cs in GetChampExportMessage(Corps))
                {
                    if (ChampSQL.Return(cs).IndexOf("MAX(") != 0)
                    {
                        query.Append(", ");
                        query.Append(ChampSQL.Return(cs));
                    }
                }
            }
            int cpt = 0;

            // The delegate runs once per result row.
            ContexteMetier.SQLReader(query.ToString(), delegate(SQLReaderResult data)
            {
                string codeiso = data.DataReader.GetString(data.DataReader.FieldCount - 1).ToLower();

                // Starts at 1 to skip the key or placeholder column and stops before the trailing
                // codeiso column.
                for (int i = 0; i < data.DataReader.FieldCount - 1; i++)
                {
                    if (i == 0)
                        continue;
                    // A null value leaves its placeholder in the text, so a later row can still
                    // fill it.
                    string strchamp = data.DataReader.GetString(i);
                    if (strchamp != null)
                    {
                        // The match uses the enum member's exact spelling, so #Prenom# is replaced
                        // but #prenom# is not, even though the parser accepts both. Once a row has
                        // replaced a placeholder, later rows find nothing to replace, so the first
                        // row that has a non-null value supplies it.
                        s_corps = s_corps.Replace("#" + listeSelect[i - 1].ToString() + "#", strchamp.Trim());
                    }

                }
                cpt++;
            });
            return s_corps;
        }

        /// <summary>
        /// Permet de savoir quelle type de publipostage sont géré
        /// </summary>
        public bool SupportEnvoie
        {
            // Always reports that sending is supported.
            get
            {
                // scenario par défaut
                return true;
            }
        }

        /// <summary>
        /// Initialisation des SMS
        /// </summary>
        /// <param name="ContexteMetier">Contexte</param>
        public void InitSMS(ContexteMetier ContexteMetier)
        {
            // Must be called before any member that uses _SendSMS; each call replaces the previous
            // instance.
            _SendSMS = new SendSMS(ContexteMetier);
        }

        /// <summary>
        /// Obtenir le solde sms restant
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns></returns>
        public int GetSoldeSMS(ContexteMetier ContexteMetier)
        {
            // Forwards to the SendSMS instance, so it needs InitSMS first.
            return _SendSMS.GetSoldeSMS(ContexteMetier);
        }

        /// <summary>
        /// Retourne la liste des champs présents dans le message (entre #)
        /// </summary>
        /// <param name="Corps">le message</param>
        /// <returns>les champs trouvés</returns>
        private static List<ChampSMS> GetChampExportMessage(string Corps)
        {
            // Scans Corps for #name# pairs and returns the distinct ChampSMS members they name. An
            // opening # starts accumulating characters, including the # itself, and the next #
            // closes the pair. For example, "Hello #Prenom#" yields champ "#Prenom", which trims
            // to prenom and matches Prenom. In "50# off #Nom#", the first # opens and " off " is
            // captured as an unknown name; Nom then falls outside a pair and is not found.
            List<ChampSMS> listec = new List<ChampSMS>();
            Dictionary<string, ChampSMS> dicChamps = new Dictionary<string, ChampSMS>();
            HashSet<ChampSMS> trouves = new HashSet<ChampSMS>();
            // Keys are lower-cased enum names, so the lookup ignores case: #NOM#, #Nom# and #nom#
            // all resolve to Nom.
            foreach (ChampSMS cs in Enum.GetValues(typeof(ChampSMS)))
            {
                dicChamps.Add(Enum.GetName(typeof(ChampSMS), cs).ToLower(), cs);
            }
            int ouvert = 0;
            string champ = "";
            Corps = Corps + " ";
            foreach (char c in Corps)
            {
                if (c == '#' && ouvert == 0)
                {
                    ouvert++;
                }
                else if (c == '#' && ouvert > 0)
                {
                    ouvert = 0;
                    // champ still holds the opening #, so a length of 1 means an empty pair such
                    // as ##, which is ignored.
                    if (champ.Length > 1)
                    {
                        // Spaces inside the pair are trimmed, so "# Nom #" also matches Nom.
                        champ = champ.TrimStart('#').ToLower().Trim();
                        // Unknown names are dropped silently, and a name written twice is returned
                        // once.
                        if (dicChamps.ContainsKey(champ) && !trouves.Contains(dicChamps[champ]))
                        {
                            trouves.Add(dicChamps[champ]);
                        }
                    }
                    champ = "";
                }
                if (ouvert > 0)
                {
                    champ += c.ToString();
                }
            }
            // The order comes from enumerating the HashSet. Callers that build a SELECT and then
            // map columns back must use a single call's result for both.
            listec.AddRange(trouves);
            return listec;
        }

        /// <summary>
        /// Construction des données de publipostage SMS (téléphone puis champs du message)
        /// </summary>
        /// <param name="ContexteMetier">Contexte</param>
        /// <param name="Corps">le message</param>
        /// <param name="Nb_Membre">nombre de clients trouvés</param>
        /// <param name="no_mailing">numéro du mailing</param>
        /// <param name="no_membre">numéro du client</param>
        /// <returns>les données du publipostage</returns>
        public static StringBuilder GetPublicPostage(ContexteMetier ContexteMetier, string Corps, ref int Nb_Membre, long? no_mailing = null, long? no_membre = null)
        {
            // Builds semicolon-separated merge data for an SMS send. The output starts with a
            // header row, followed by one row per recipient: a normalized phone, then each message
            // field in double quotes. With no_membre set, the single recipient is that member;
            // otherwise it is every member of mailing no_mailing. Nb_Membre receives the number of
            // data rows, header excluded.
            StringBuilder publicpostage = new StringBuilder();
            StringBuilder query = new StringBuilder();
            bool isGroup = false;
            // The header starts with Portable, followed by the enum name of each field the message
            // uses, then a newline.
            publicpostage.Append("Portable");
            // Column 0 is the first phone that getValidTelForSms accepts for the member's country,
            // trying tel1 before tel2.
            query.Append("SELECT distinct coalesce(getValidTelForSms(m.tel1, p.no_pays), getValidTelForSms(m.tel2, p.no_pays), null)");
            foreach (ChampSMS cs in GetChampExportMessage(Corps))
            {
                publicpostage.Append(";");
                publicpostage.Append(Enum.GetName(typeof(ChampSMS), cs));
                query.Append(", ");
                switch (TypeChamp.Return(cs))
                {
                    case ColumnCasing.Upper:
                        query.Append("Upper(");
                        break;
                    case ColumnCasing.Lower:
                        query.Append("Lower(");
                        break;
                    case ColumnCasing.Pascal:
                    case ColumnCasing.PrenomNom:
                        query.Append("initcap(");
                        break;
                    case ColumnCasing.Date:
                        query.Append("to_char(COALESCE(");
                        break;
                    case ColumnCasing.Float:
                    case ColumnCasing.Percent:
                        query.Append("to_char(");
                        break;
                }
                query.Append(ChampSQL.Return(cs));
                isGroup |= ChampSQL.Return(cs).IndexOf("MAX(") == 0;
                switch (TypeChamp.Return(cs))
                {
                    case ColumnCasing.Date:
                        query.Append(", '2100-12-31' :: date), 'DD/MM/YYYY')");
                        break;
                    case ColumnCasing.Upper:
                    case ColumnCasing.Lower:
                    case ColumnCasing.Pascal:
                    case ColumnCasing.PrenomNom:
                        query.Append(")");
                        break;
                    case ColumnCasing.Float:
                        query.Append(", 'FM9999999990.00')");
                        break;
                    case ColumnCasing.Percent:
                        query.Append(" * 100, 'FM9999999990.00') || ' %'");
                        break;
                }
            }
            publicpostage.Append("\n");
            // codeiso and phone_prefix are the last two columns and are read at FieldCount - 2 and
            // FieldCount - 1. No field column may be placed after them.
            query.Append(", codeiso, phone_prefix FROM ");
            // Both branches also require a valid SMS phone in WHERE, so every returned row has a
            // non-null column 0.
            if (no_membre.HasValue)
            {
                query.Append(ExportQueryMembre);
                query.Append(" LEFT JOIN magasin AS mag ON(mag.no_magasin = fc.no_magasin) LEFT JOIN societe AS soc ON(mag.no_societe = soc.no_societe)");
                query.AppendFormat(" WHERE m.no_membre = {0} AND coalesce(getValidTelForSms(m.tel1, p.no_pays), getValidTelForSms(m.tel2, p.no_pays), null) is not null", no_membre);
            }
            else
            {
                query.Append(ExportQuery);
                query.Append(" LEFT JOIN magasin AS mag ON(mag.no_magasin = fc.no_magasin) LEFT JOIN societe AS soc ON(mag.no_societe = soc.no_societe)");
                query.AppendFormat(" WHERE cm.no_mailing = {0} AND coalesce(getValidTelForSms(m.tel1, p.no_pays), getValidTelForSms(m.tel2, p.no_pays), null) is not null", no_mailing);
            }
            if (isGroup)
            {
                // Same grouping rule as in GetPublicPostageClient, with phone_prefix added so it
                // can stay in the SELECT.
                query.Append(" GROUP BY codeiso, phone_prefix, m.tel2, m.tel1 ");
                foreach (ChampSMS cs in GetChampExportMessage(Corps))
                {
                    if (ChampSQL.Return(cs).IndexOf("MAX(") != 0)
                    {
                        query.Append(", ");
                        query.Append(ChampSQL.Return(cs));
                    }
                }
            }
            int cpt = 0;

            ContexteMetier.SQLReader(query.ToString(), delegate(SQLReaderResult data)
            {
                // Separators go between rows only. The header already ends with a newline, and the
                // last row gets none.
                if (cpt != 0)
                    publicpostage.Append("\n");
                string codeiso = data.DataReader.GetString(data.DataReader.FieldCount - 2).ToLower();
                string prefix = data.DataReader.GetString(data.DataReader.FieldCount - 1).ToLower();
                // A prefix stored without a plus gets one, so 33 becomes +33. An empty prefix
                // stays empty, which leads to the codeiso lookup below.
                if (prefix.Length > 0 && prefix[0] != '+')
                    prefix = "+" + prefix;

                for (int i = 0; i < data.DataReader.FieldCount - 2; i++)
                {
                    if (i != 0)
                    {
                        publicpostage.Append(";");
                        string strchamp = data.DataReader.GetString(i);
                        if (strchamp != null)
                        {
                            // Each value is trimmed and quoted, with inner quotes doubled: Le
                            // "Bon" becomes "Le ""Bon""". A null value leaves an empty cell after
                            // the semicolon.
                            publicpostage.Append("\"");
                            publicpostage.Append(strchamp.Trim().Replace("\"", "\"\""));
                            publicpostage.Append("\"");
                        }
                    }
                    else
                    {
                        // A number that does not start with + loses its first character and gets a
                        // country code. The stored prefix wins; otherwise fr-fr gives +33, fr-be
                        // +32 and fr-ch +41. With prefix +33, 0612345678 becomes +33612345678.
                        // With no prefix and another codeiso, the number is written as stored.
                        string tel = data.DataReader.GetString(i).Trim();
                        if (tel[0] != '+')
                        {
                            if (prefix != "")
                            {
                                publicpostage.Append(prefix);
                                publicpostage.Append(tel.Substring(1));
                            }
                            else if (codeiso == "fr-fr")
                            {
                                publicpostage.Append("+33");
                                publicpostage.Append(tel.Substring(1));
                            }
                            else if (codeiso == "fr-be")
                            {
                                publicpostage.Append("+32");
                                publicpostage.Append(tel.Substring(1));
                            }
                            else if (codeiso == "fr-ch")
                            {
                                publicpostage.Append("+41");
                                publicpostage.Append(tel.Substring(1));
                            }
                            else
                            {
                                publicpostage.Append(tel);
                            }
                        }
                        else
                        {
                            publicpostage.Append(tel);
                        }
                    }
                }
                cpt++;
            });
            // cpt counts data rows only, so a mailing with no reachable member returns the header
            // alone and sets Nb_Membre to 0.
            Nb_Membre = cpt;
            return publicpostage;
        }

        /// <summary>
        /// Envoi du publipostage SMS du mailing
        /// </summary>
        /// <param name="ContexteMetier">Contexte</param>
        /// <param name="Corps">le message</param>
        /// <param name="ExpeditionDate">date d'expédition</param>
        /// <param name="EnvoiAuto">envoi automatique</param>
        /// <returns>la campagne créée</returns>
        public Campaign SetEnvoiPublicPostage(ContexteMetier ContexteMetier, string Corps, DateTime? ExpeditionDate = null, bool EnvoiAuto = false)
        {
            // Requires InitSMS. The send date defaults to the mailing's date_exp, and a date
            // already past is moved to the current time, so a campaign is never scheduled in the
            // past. The merge data is read from mailingmembre under this mailing's number, so the
            // mailing must already be saved with its members.
            int nb_membre = 0;
            if (!ExpeditionDate.HasValue)
                ExpeditionDate = GetMailingDateExp();
            if (!ExpeditionDate.HasValue || ExpeditionDate.Value < DateTime.Now)
                ExpeditionDate = DateTime.Now;

            StringBuilder publipostage = GetPublicPostage(ContexteMetier, Corps, ref nb_membre, GetMailingNoMailing());
            return _SendSMS.SetEnvoiPublicPostage(ContexteMetier, GetMailingLibelle(), Corps, publipostage, ExpeditionDate ?? DateTime.Now, EnvoiAuto);
        }

        /// <summary>
        /// Planifier un envoi
        /// </summary>
        public Campaign SetPlanifierEnvoi(ContexteMetier ContexteMetier, int id_travail)
        {
            // Forwards to the SendSMS instance; InitSMS must have run.
            return _SendSMS.SetPlanifierEnvoi(ContexteMetier, id_travail);
        }

        /// <summary>
        /// Annuler un envoi
        /// </summary>
        public Campaign SetAnnulerEnvoi(ContexteMetier ContexteMetier, int id_travail)
        {
            // Forwards to the SendSMS instance; InitSMS must have run.
            return _SendSMS.SetAnnulerEnvoi(ContexteMetier, id_travail);
        }

        /// <summary>
        /// Gestionnaire des SMS
        /// </summary>
        public SendSMS SendSMS
        {
            get { return _SendSMS; }
        }

        /// <summary>
        /// Traitement des retours SMS : STOP et numéros invalides
        /// </summary>
        /// <param name="ContexteMetier">Contexte</param>
        /// <param name="max">historique sur 12 mois au lieu d'un mois</param>
        public static void AutoRetour(ContexteMetier ContexteMetier, bool max = false)
        {
            // Uses its own SendSMS, so this static routine does not depend on InitSMS. It runs in
            // two phases: first the account's stop list, then the invalid-number reports of recent
            // campaigns.
            SendSMS sendSMS = new SendSMS(ContexteMetier);
            ULog log = ContexteMetier.Logs.CreateLogOperation("SMS-RET");

            using (ContexteMetier.Doing("Contrôle des STOPS SMS"))
            {
                // The asynchronous work is run and then waited on with GetResult, so this method
                // blocks until the stop list has been handled, and any exception from the HTTP
                // calls surfaces here.
                Task.Run(async () =>
                {
                    using (HttpClient httpClient = UMessageSMS.CreateSmsApiHttpClient(ContexteMetier.IOLicence))
                    {
                        AccountsClient accountsClient = new AccountsClient(httpClient);
                        // The stop list is plain text, one number per line. An empty string skips
                        // the whole phase, including the delete call at the end.
                        string blacklist = await accountsClient.GetAccountBlacklistAsync2(ContexteMetier.IOLicence.CustomerCode, CancellationToken.None);
                        if (blacklist != "")
                        {
                            using (StringReader reader = new StringReader(blacklist))
                            {
                                string ligne;
                                while ((ligne = reader.ReadLine()) != null)
                                {
                                    if (ligne.Trim() == "")
                                        continue;

                                    log.Info("Désactivation de l'envoi des mailings pour {0} (stop sms)", ligne);
                                    Instructions modifs = new Instructions();
                                    // The first three characters of each number are dropped, and
                                    // the rest is matched anywhere in tel1 or tel2, so
                                    // +33612345678 matches a stored 0612345678. Only members
                                    // linked to at least one diffusion list with canal 3 are
                                    // returned; GetFiltreExtraction maps the SMS methods to canal
                                    // 3.
                                    ContexteMetier.SQLReader(String.Format("SELECT no_membre FROM membre as m WHERE (tel1 similar to '%({0})%' or tel2 similar to '%({0})%') AND ((SELECT count(*) FROM clidiffusionlien as df WHERE no_clidiffusion in(SELECT no_clidiffusion FROM clidiffusion WHERE canal = 3) and df.no_membre = m.no_membre) > 0)", ligne.Substring(3).Replace("'", "''")), delegate(SQLReaderResult r)
                                    {
                                        // Removes the member's links to every canal-3 list, which
                                        // stops SMS mailings reaching them, while their other
                                        // channels are left in place.
                                        modifs.Add(new InstructionDeleteWithCondition("clidiffusionlien", "clidiffusionlien.no_membre = {0} and clidiffusionlien.no_clidiffusion IN (SELECT no_clidiffusion FROM clidiffusion WHERE canal = 3)", new Field[] { new Field("no_membre", r.DataReader.GetString(0)) }));
                                    });
                                    if (modifs.Count > 0)
                                    {
                                        // Each stop-list entry is sent to replication as its own
                                        // batch, and only when at least one member matched.
                                        ContexteMetier.SendToReplicateur(modifs, Constantes.RepPriorities.Normal, Constantes.JobTypes.Replication, new string[0], false);
                                    }
                                }
                            }
                            // The processed list is sent back for deletion only after every line
                            // has been handled. An exception earlier leaves the list on the
                            // account, so the next run sees it again.
                            await accountsClient.DeleteAccountBlacklistAsync(ContexteMetier.IOLicence.CustomerCode, new FileParameter(new MemoryStream(Encoding.UTF8.GetBytes(blacklist))));
                        }
                    }
                }).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            // Looks back one month, or twelve when max is true, in UTC.
            List<Campaign> campagnes = sendSMS.GetObtenirHistorique(ContexteMetier, max ? DateTime.UtcNow.AddMonths(-12) : DateTime.UtcNow.AddMonths(-1), DateTime.UtcNow);
            Instructions instructions = new Instructions();

            using (ContexteMetier.Doing("Contrôle des numéros de téléphone"))
            {
                foreach (Campaign campagne in campagnes)
                {
                    // Only campaigns in the Sent state are checked for invalid addresses.
                    if (campagne.Status != CampaignStates.Sent)
                        continue;

                    List<SendSMS.AdresseInvalide> adresses = new List<SendSMS.AdresseInvalide>();
                    log.Info("id de travail {0}", campagne.Id);
                    sendSMS.GetAdressesInvalidesSMS(ContexteMetier, campagne.Id, adresses);
                    foreach (SendSMS.AdresseInvalide adresse in adresses)
                    {
                        // Returns, for each member whose tel1 or tel2 contains the reported number
                        // (first three characters dropped): whether the member has exactly one
                        // canal-3 link, and whether tel1 is the matching phone. The name columns
                        // are read for the log only.
                        string query = String.Format("SELECT no_membre, tel1, tel2, (SELECT count(*) FROM clidiffusionlien as df WHERE no_clidiffusion in(SELECT no_clidiffusion FROM clidiffusion WHERE canal = 3) and df.no_membre = m.no_membre) = 1, tel1 similar to '%({0})%', nom, prenom FROM membre as m WHERE tel1 similar to '%({0})%' or tel2 similar to '%({0})%'", adresse.Tel.Substring(3).Replace("'", "''"));
                        long no_membre = 0;
                        string tel1 = "";
                        string tel2 = "";
                        bool mailingsms = false;
                        bool istel = false;
                        string nom = "";
                        string prenom = "";
                        // When several members share the number, each row overwrites the
                        // variables, so only the last row returned is acted on.
                        ContexteMetier.SQLReader(query, delegate(SQLReaderResult data)
                        {
                            no_membre = data.DataReader.GetInt64(0);
                            tel1 = data.DataReader.GetString(1);
                            tel2 = data.DataReader.GetString(2);
                            mailingsms = data.DataReader.GetBoolean(3);
                            istel = data.DataReader.GetBoolean(4);
                            nom = data.DataReader.GetString(5);
                            prenom = data.DataReader.GetString(6);
                        });
                        // no_membre is still 0 when nothing matched, and the address is then
                        // ignored.
                        if (no_membre != 0)
                        {
                            switch (adresse.CodeDeRetour)
                            {
                                case SendSMS.CodeDeRetour.Stop:
                                    // A stop removes the canal-3 links only when the count was
                                    // exactly one; a member with two or more canal-3 links is left
                                    // unchanged.
                                    if (mailingsms)
                                    {
                                        instructions.Add(new InstructionDeleteWithCondition("clidiffusionlien", "clidiffusionlien.no_membre = {0} and clidiffusionlien.no_clidiffusion IN (SELECT no_clidiffusion FROM clidiffusion WHERE canal = 3)", new Field[] { new Field("no_membre", no_membre) }));
                                        log.Info("Désactivation de l'envoi des mailings pour {0} {1} {2} (id {3})", nom, prenom, istel ? tel1 : tel2, campagne.Id);
                                    }
                                    break;
                                case SendSMS.CodeDeRetour.NumeroInvalide:
                                    if (istel)
                                    {
                                        // An invalid number is marked by prefixing ?! to tel1 or
                                        // tel2, whichever matched. The IndexOf test stops a second
                                        // report from producing ?!?!.
                                        if (tel1.IndexOf("?!") < 0)
                                        {
                                            instructions.Add(new InsUpdateMagic("membre", new Field[] { new Field("tel1", "?!" + tel1) }, no_membre.ToString()));
                                            log.Info("Le numéro de téléphone {2} n'est pas valide pour {0} {1} (id {3})", nom, prenom, istel ? tel1 : tel2, campagne.Id);
                                        }
                                    }
                                    else if (tel2.IndexOf("?!") < 0)
                                    {
                                        instructions.Add(new InsUpdateMagic("membre", new Field[] { new Field("tel2", "?!" + tel2) }, no_membre.ToString()));
                                        log.Info("Le numéro de téléphone {2} n'est pas valide pour {0} {1} (id {3})", nom, prenom, istel ? tel1 : tel2, campagne.Id);
                                    }
                                    break;
                            }
                        }
                        // Instructions are flushed to replication once more than 100 have built
                        // up, which keeps each batch bounded over a long history.
                        if (instructions.Count > 100)
                        {
                            ContexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Normal, Constantes.JobTypes.Replication, new string[0], false);
                            instructions.Clear();
                        }
                    }
                }
                // Sends whatever the last partial batch holds.
                if (instructions.Count > 0)
                {
                    ContexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Normal, Constantes.JobTypes.Replication, new string[0], false);
                    instructions.Clear();
                }
            }
        }

        /// <summary>
        /// Retourne l'encodage nécessaire pour le message (7 ou 16 bits)
        /// </summary>
        public static int GetEncodageChars(string msg)
        {
            // Returns 16 at the first character found in neither alphabet, otherwise 7. An empty
            // message is 7.
            foreach (char c in msg)
            {
                if (!AlphabetSMS1_7.Contains(c) && !AlphabetSMS2.Contains(c))
                    return 16;
            }
            return 7;
        }

        /// <summary>
        /// Retourne les caractères hors de l'alphabet 7 bits
        /// </summary>
        public static List<char> CollectIllegalCharsFor7bits(string msg)
        {
            // Keeps every offending character in message order, duplicates included, so "ab€ж ж"
            // lists ж twice.
            List<char> list = new List<char>();
            foreach (char c in msg)
            {
                if (!AlphabetSMS1_7.Contains(c) && !AlphabetSMS2.Contains(c))
                    list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Nombre de SMS nécessaires pour le message
        /// </summary>
        public static int NbSMSFor(string msg)
        {
            // Counts SMS parts from msg.Length using the sizes for the chosen encoding. A 7-bit
            // message of 200 characters exceeds 160, so it is cut in 153s: 200 - 153 = 47, then 47
            // - 153 < 0, giving 2 parts. A 16-bit message of 71 characters gives 2 parts: 71 - 67
            // = 4, then one more step.
            int tailleSimple, tailleConcat;
            switch (GetEncodageChars(msg))
            {
                case 7:
                    tailleSimple = 160;
                    tailleConcat = 153;
                    break;
                case 8:
                    tailleSimple = 140;
                    tailleConcat = 134;
                    break;
                case 16:
                    tailleSimple = 70;
                    tailleConcat = 67;
                    break;
                default:
                    throw new Exception("Encodage inconnu !");
            }
            int nb = 0;
            int reste = msg.Length;
            // Any length up to the single-message size, including an empty message, costs one SMS.
            if (reste <= tailleSimple)
                return 1;
            // Equivalent to the length divided by the concatenated size, rounded up.
            while (reste > 0)
            {
                nb++;
                reste -= tailleConcat;
            }
            return nb;
        }

        /// <summary>
        /// Nombre de points consommés par le message
        /// </summary>
        public static int PointParSMS(string msg, bool addStopMsg = true)
        {
            // By default the fixed stop text is appended before counting, which adds 11 characters
            // (newline included). A 7-bit message of 150 characters therefore becomes 161 and
            // costs 2 SMS instead of 1.
            if (addStopMsg)
                msg += "\nSTOP 36000";
            return NbSMSFor(msg);
        }

    /// <summary>
    /// Attribute that holds the SQL expression selected for an export or SMS field. Tag exposes it
    /// to AttributeEnum, and the static Return methods read it from an enum member. The
    /// parameterless constructor leaves the expression empty.
    /// </summary>
    public class ChampSQL : Attribute, IAttributeEnum
    {
        /// <summary>
        /// Libellé complet du Type
        /// </summary>
        public string ChampSql
        {
            get { return _ChampSql; }
        }

        private string _ChampSql = "";

        public ChampSQL()
        {
            ;
        }

        public ChampSQL(string ChampSql)
        {
            _ChampSql = ChampSql;
        }

        #region members de IAttributeEnum

        public object Tag
        {
            get { return _ChampSql; }
        }

        /// <summary>
        /// Throws UEG_Exception with PasDAttribut when the enum member has no ChampSQL attribute,
        /// so every field member must carry one.
        /// </summary>
        public static string Return(MetierMailing.ChampExport ChampExport)
        {
            object result = AttributeEnum<ChampSQL>.Return(ChampExport);
            if (result == null)
                throw new UEG_Exception(UErreur.PasDAttribut, "ChampSQL " + ChampExport.ToString());

            return (string)result;
        }
        public static string Return(MetierMailing.ChampSMS ChampExport)
        {
            object result = AttributeEnum<ChampSQL>.Return(ChampExport);
            if (result == null)
                throw new UEG_Exception(UErreur.PasDAttribut, "ChampSQL " + ChampExport.ToString());

            return (string)result;
        }
        #endregion
    }

    /// <summary>
    /// Attribute giving the formatting style applied to a field's SQL expression. The query
    /// builders read it through Return to pick Upper, initcap, to_char and so on.
    /// </summary>
    public class TypeChamp : Attribute, IAttributeEnum
    {
        /// <summary>
        /// Libellé du style de majusule minsucule (dans la BDD)
        /// </summary>
        public ColumnCasing Style
        {
            get { return _Style; }
        }

        /// <summary>
        /// When the attribute is used without an argument, the style is PrenomNom, which the
        /// builders wrap in initcap.
        /// </summary>
        private ColumnCasing _Style = ColumnCasing.PrenomNom;

        public TypeChamp()
        {
            ;
        }

        public TypeChamp(ColumnCasing _Style)
        {
            this._Style = _Style;
        }

        #region members de IAttributeEnum

        public object Tag
        {
            get { return _Style; }
        }

        /// <summary>
        /// Throws UEG_Exception when the attribute is missing, just like ChampSQL.Return.
        /// </summary>
        public static ColumnCasing Return(MetierMailing.ChampExport ChampExport)
        {
            object result = AttributeEnum<TypeChamp>.Return(ChampExport);
            if (result == null)
                throw new UEG_Exception(UErreur.PasDAttribut, "TypeChamp " + ChampExport.ToString());

            return (ColumnCasing)result;
        }
        public static ColumnCasing Return(MetierMailing.ChampSMS ChampExport)
        {
            object result = AttributeEnum<TypeChamp>.Return(ChampExport);
            if (result == null)
                throw new UEG_Exception(UErreur.PasDAttribut, "TypeChamp " + ChampExport.ToString());

            return (ColumnCasing)result;
        }
        #endregion

    }

    /// <summary>
    /// Attribute holding a tag that GetPublicPostageClient compares, lower-cased, with "bon" and
    /// "magasin" to decide whether a field can be selected in the current mode.
    /// </summary>
    public class ActionChamp : Attribute, IAttributeEnum
    {
        /// <summary>
        /// Jointure supplémentaire
        /// </summary>
        public string Champ
        {
            get { return _Champ; }
        }

        private string _Champ = "";

        public ActionChamp()
        {
            ;
        }

        public ActionChamp(string Champ)
        {
            _Champ = Champ;
        }

        #region members de IAttributeEnum

        public object Tag
        {
            get { return _Champ; }
        }

        public static string Return(MetierMailing.ChampExport ChampExport)
        {
            // Unlike the other two attributes, this returns null rather than throwing when the
            // attribute is missing. GetPublicPostageClient calls ToLower on the result, so every
            // ChampSMS member needs an ActionChamp.
            return (string)AttributeEnum<ActionChamp>.Return(ChampExport);
        }
        public static string Return(MetierMailing.ChampSMS ChampSMS)
        {
            return (string)AttributeEnum<ActionChamp>.Return(ChampSMS);
        }
        #endregion
    }

    /// <summary>
    /// Type de méthode pour les mailings
    /// </summary>
    public enum TypeEnvoi
    {
        /// <summary>
        /// Information pour la methode "Export pour toutes démarches"
        /// </summary>
        [Description("Export Général")]
        Export = 0,
        /// <summary>
        /// Information pour la methode "SMS"
        /// </summary>
        [Description("SMS")]
        SMS = 1,
        /// <summary>
        /// Information pour la methode "Application Mobile"
        /// </summary>
        [Description("")]
        Mobile = 2,
        /// <summary>
        /// Information pour la methode "Export pour E-Mailing"
        /// </summary>
        [Description("Export pour courriel (e-mail)")]
        ExportEmail = 10,
        /// <summary>
        /// Information pour la methode "Export pour courrier"
        /// </summary>
        [Description("Export pour courrier postal")]
        ExportCourrier = 12,
        /// <summary>
        /// Information pour la methode "Export pour SMS/MMS"
        /// </summary>
        [Description("Export pour SMS/MMS")]
        ExportSMS = 11,
        /// <summary>
        /// Information pour la methode "Export pour appel téléphonique"
        /// </summary>
        [Description("Export pour appel téléphonique")]
        ExportAppel = 19,
    }

    /// <summary>
    /// Types des informations ramenées par les mailings
    /// </summary>
    public enum TypeInfo
    {
        /// <summary>
        /// étiquette (nombre de familles)
        /// </summary>
        [Description("nombre de familles")]
        N_Fam_Lue = 1,
        /// <summary>
        /// étiquette (nombre de familles sélectionnées)
        /// </summary>
        [Description("nombre de familles sélectionnées")]
        N_Fam_Sel,
        /// <summary>
        /// étiquette (nombre de clients)
        /// </summary>
        [Description("nombre de clients")]
        N_Cl_Lue,
        /// <summary>
        /// étiquette (nombre de clients sélectionnés)
        /// </summary>
        [Description("nombre de clients sélectionnés")]
        N_Cl_Sel,
        /// <summary>
        /// étiquette (nombre de clients avec E-Mail)
        /// </summary>
        [Description("nombre de clients avec E-Mail")]
        N_Cl_Mail,
        /// <summary>
        /// étiquette (nombre de clients avec téléphone portable)
        /// </summary>
        [Description("nombre de clients avec téléphone portable")]
        N_Cl_SMS,
        /// <summary>
        /// étiquette (nombre de bons générés pour ce mailing)
        /// </summary>
        [Description("nombre de bons générés pour ce mailing")]
        N_Bon_G,
        /// <summary>
        /// étiquette (nombre de clients en retour)
        /// </summary>
        [Description("nombre de clients en retour")]
        N_Cl_Ret,
        /// <summary>
        /// étiquette (Montant)
        /// </summary>
        [Description("C.A.")]
        CA,
        /// <summary>
        /// étiquette (nombre d'articles vendus)
        /// </summary>
        [Description("Quantités")]
        Qte,
        /// <summary>
        /// étiquette (nombre de clients sur l'application mobile)
        /// </summary>
        [Description("nombre de clients sur l'application mobile")]
        N_Cl_MOBILE,
    }

    /// <summary>
    /// Champs utilisés pour l'envoi SMS
    /// </summary>
    public enum ChampSMS
    {
        /// <summary>
        /// Num ident
        /// </summary>
        [Description("Identifiant")]
        [Category("Client")]
        [ChampSQL("m.ident")]
        [TypeChamp(ColumnCasing.Upper)]
        [ActionChamp("")]
        Ident,
        /// <summary>
        /// Nom Client
        /// </summary>
        [Description("Nom")]
        [Category("Client")]
        [ChampSQL("m.nom")]
        [TypeChamp(ColumnCasing.Upper)]
        [ActionChamp("")]
        Nom,
        /// <summary>
        /// Prenom Client
        /// </summary>
        [Description("Prénom")]
        [Category("Client")]
        [ChampSQL("m.prenom")]
        [TypeChamp(ColumnCasing.Pascal)]
        [ActionChamp("")]
        Prenom,
        /// <summary>
        /// Tel Client
        /// </summary>
        [Description("Téléphone portable")]
        [Category("Client")]
        [ChampSQL("m.tel1")]
        [TypeChamp(ColumnCasing.Tel)]
        [ActionChamp("")]
        TelPortable,
        /// <summary>
        /// Tel Client
        /// </summary>
        [Description("Téléphone du bureau")]
        [Category("Client")]
        [ChampSQL("m.tel2")]
        [TypeChamp(ColumnCasing.Tel)]
        [ActionChamp("")]
        TelBureau,
        /// <summary>
        /// Mail Client
        /// </summary>
        [Description("E-mail")]
        [Category("Client")]
        [ChampSQL("m.mail")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        Mail,
        /// <summary>
        /// Jour de naissance du Client
        /// </summary>
        [Description("Jour de naissance")]
        [Category("Client")]
        [ChampSQL("m.jj1")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        jj1,
        /// <summary>
        /// Jour de l'envent1 du Client
        /// </summary>
        [Description("Jour de \"<Event1>\"")]
        [Category("Client")]
        [ChampSQL("m.jj2")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        jj2,
        /// <summary>
        /// Jour de l'envent2 du Client
        /// </summary>
        [Description("Jour de \"<Event2>\"")]
        [Category("Client")]
        [ChampSQL("m.jj3")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        jj3,
        /// <summary>
        /// Mois de naissance du Client
        /// </summary>
        [Description("Mois de naissance")]
        [Category("Client")]
        [ChampSQL("m.mm1")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        mm1,
        /// <summary>
        /// Mois de l'evenement1 du Client
        /// </summary>
        [Description("Mois de \"<Event1>\"")]
        [Category("Client")]
        [ChampSQL("m.mm2")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        mm2,
        /// <summary>
        /// Mois de l'evenement2 du Client
        /// </summary>
        [Description("Mois de \"<Event2>\"")]
        [Category("Client")]
        [ChampSQL("m.mm3")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        mm3,
        /// <summary>
        /// Annee de naissance du Client
        /// </summary>
        [Description("Année de naissance")]
        [Category("Client")]
        [ChampSQL("m.aa1")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        aa1,
        /// <summary>
        /// Annee de l'evenement du Client
        /// </summary>
        [Description("Année de \"<Event1>\"")]
        [Category("Client")]
        [ChampSQL("m.aa2")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        aa2,
        /// <summary>
        /// Annee de l'evenement du Client
        /// </summary>
        [Description("Année de \"<Event2>\"")]
        [Category("Client")]
        [ChampSQL("m.aa3")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        aa3,
        /// <summary>
        /// Critére 1
        /// </summary>
        [Description("Critére 1")]
        [Category("Client")]
        [ChampSQL("m.crit1")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        Crit1,
        /// <summary>
        /// Critére 2
        /// </summary>
        [Description("Critére 2")]
        [Category("Client")]
        [ChampSQL("m.crit2")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        Crit2,
        /// <summary>
        /// Critére 3
        /// </summary>
        [Description("Critére 3")]
        [Category("Client")]
        [ChampSQL("m.crit3")]
        [TypeChamp(ColumnCasing.NotCheck)]
        [ActionChamp("")]
        Crit3,
        /// <summary>
        /// Memo sur le client
        /// </summary>
        [Description("Mémo")]
        [Category("Client")]
        [ChampSQL("m.memo")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        Memo,
        /// <summary>
        /// Adresse 1 du client
        /// </summary>
        [Description("Adresse 1")]
        [Category("Adresse")]
        [ChampSQL("a.adresse1")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        Adresse1,
        /// <summary>
        /// Adresse 2 du client
        /// </summary>
        [Description("Adresse 2")]
        [Category("Adresse")]
        [ChampSQL("a.adresse2")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        Adresse2,
        /// <summary>
        /// Adresse 3 du client
        /// </summary>
        [Description("Adresse 3")]
        [Category("Adresse")]
        [ChampSQL("a.adresse3")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        Adresse3,
        /// <summary>
        /// Code postal du client
        /// </summary>
        [Description("Code postal")]
        [Category("Adresse")]
        [ChampSQL("a.code_postal")]
        [TypeChamp(ColumnCasing.PrenomNom)]
        [ActionChamp("")]
        Code_Postal,
        /// <summary>
        /// Ville du client
        /// </summary>
        [Description("Ville")]
        [Category("Adresse")]
        [ChampSQL("a.ville")]
        [TypeChamp(ColumnCasing.Pascal)]
        [ActionChamp("")]
        Ville,
        /// <summary>
        /// Raison sociale du client
        /// </summary>
        [Description("Raison sociale")]
        [Category("Adresse")]
        [ChampSQL("a.raisonsociale")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        RaisonSociale,
        /// <summary>
        /// Telephone 2
        /// </summary>
        [Description("Téléphone 2")]
        [Category("Adresse")]
        [ChampSQL("a.tel1")]
        [TypeChamp(ColumnCasing.Tel)]
        [ActionChamp("")]
        Tel2,
        /// <summary>
        /// Fax
        /// </summary>
        [Description("Fax")]
        [Category("Adresse")]
        [ChampSQL("a.fax")]
        [TypeChamp(ColumnCasing.Tel)]
        [ActionChamp("")]
        Fax,
        /// <summary>
        /// Pays
        /// </summary>
        [Description("Pays")]
        [Category("Adresse")]
        [ChampSQL("p.pays")]
        [TypeChamp(ColumnCasing.Tel)]
        [ActionChamp("")]
        Pays,
        /// <summary>
        /// Date de Validite de la carte
        /// </summary>
        [Description("Date de validité")]
        [Category("Carte")]
        [ChampSQL("c.date_validite")]
        [TypeChamp(ColumnCasing.Date)]
        [ActionChamp("Carte")]
        Date_Validite,
        /// <summary>
        /// Code barres de la carte
        /// </summary>
        [Description("Code barres")]
        [Category("Carte")]
        [ChampSQL("MAX(cod.code)")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        CodeBarres,
        /// <summary>
        /// Magasins ordinaires
        /// </summary>
        [Description("Magasins")]
        [Category("Famille du client")]
        [ChampSQL("mag.nom")]
        [TypeChamp(ColumnCasing.Tel)]
        [ActionChamp("")]
        Magasin,
        /// <summary>
        /// Montant ou % des bons de remises
        /// </summary>
        [Description("Montant ou % des bons de remise")]
        [Category("Bon de remise")]
        [ChampSQL("COALESCE(b.pourcentage * 100, COALESCE(b.montant, 0))")]
        [TypeChamp(ColumnCasing.Float)]
        [ActionChamp("bon")]
        MontantBon,
        /// <summary>
        /// Date de validite des bons de remises
        /// </summary>
        [Description("Date de validité du bon")]
        [Category("Bon de remise")]
        [ChampSQL("b.date_validite")]
        [TypeChamp(ColumnCasing.Date)]
        [ActionChamp("bon")]
        Date_ValiditerBon,
        /// <summary>
        /// Code barres bons de remises
        /// </summary>
        [Description("Code du bon de remise")]
        [Category("Bon de remise")]
        [ChampSQL("cb.code")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("bon")]
        CodeBarreBon,

        /// <summary>
        /// Code du mailing
        /// </summary>
        [Description("Code du service")]
        [Category("Référence")]
        [ChampSQL("coderef")]
        [TypeChamp(ColumnCasing.None)]
        [ActionChamp("")]
        Code
    }

        #region Classe internes
        /// <summary>
        /// Parametres du mailing
        /// </summary>
        public class MailingParams : SerializableXml<MailingParams>
        {
            /// <summary>
            /// Type de bon de remise
            /// </summary>
            public InfoBon Bons;
            /// <summary>
            /// Selection de tous les clients
            /// </summary>
            public bool AllClient;
            /// <summary>
            /// filtre general  où l'utilisateur ne peut pas le redéfinir
            /// </summary>
            public string FiltreGeneral;

            /// <summary>
            /// Retourne la liste des requetes qui serviront à sélectionner les client du mailing
            /// </summary>
            /// <returns>le where du select</returns>
            internal string GetFiltreExtraction()
            {
                // Translates the send methods into the diffusion channels a member must belong to:
                // ExportCourrier gives canal 1, ExportEmail 2, SMS and ExportSMS 3, and
                // ExportAppel 4. Export and Mobile add nothing. For Methods {SMS, ExportSMS,
                // ExportEmail}, s becomes {3, 2} and the result is a df.canal IN(...) test over 3
                // and 2 in parentheses. The text refers to alias df, so callers must have joined
                // clidiffusion as df.
                List<int> s = new List<int>();
                foreach (TypeEnvoi t in Methods)
                {
                    switch (t)
                    {
                        case TypeEnvoi.ExportEmail:
                            // Inside the switch, continue moves on to the next method, so each
                            // canal is listed once even when two methods map to it.
                            if (s.Contains(2)) { continue; }
                            s.Add(2);
                            break;
                        case TypeEnvoi.ExportCourrier:
                            if (s.Contains(1)) { continue; }
                            s.Add(1);
                            break;
                        case TypeEnvoi.SMS:
                        case TypeEnvoi.ExportSMS:
                            if (s.Contains(3)) { continue; }
                            s.Add(3);
                            break;
                        case TypeEnvoi.ExportAppel:
                            if (s.Contains(4)) { continue; }
                            s.Add(4);
                            break;
                    }
                }
                string res = "(";
                if (s.Count > 0)
                    res += String.Format("df.canal IN({0})", RepCommon.StringSQL.GenerationIN(s));
                // res is still just "(" only when no method produced a channel, and the
                // restriction then reduces to true.
                if (res == "(")
                    return "true";
                return res + ")";
            }
            /// <summary>
            /// liste des filtres délimitant les clients
            /// </summary>
            public List<MailingFilter> Filters = new List<MailingFilter>();
            /// <summary>
            /// Methodes avec lesquels sera envoyé le mailing
            /// </summary>
            public TypeEnvoi[] Methods = new TypeEnvoi[0];
            /// <summary>
            /// les champs à envoyer
            /// </summary>
            public List<ChampExport> Champs = new List<ChampExport>();
            /// <summary>
            /// chemin de la sortie de l'export
            /// </summary>
            public string OutExportFile = "";
            /// <summary>
            /// Message SMS
            /// </summary>
            public string SmsMessage = "";
            /// <summary>
            /// Exclure les clients intéressé ou non intéressé suivant le media
            /// </summary>
            public bool ExludeClient = true;

            /// <summary>
            /// Constructeur, nécessaire pour la désérialization
            /// </summary>
            public MailingParams()
            {
            }

            /// <summary>
            /// création des paramètres pour le mailing
            /// </summary>
            /// <param name="ChampsToExport">champs à exporté</param>
            /// <param name="OutExportFile"></param>
            /// <param name="SmsMessage">Message SMS</param>
            /// <param name="Filters">Filtre du mailing</param>
            /// <param name="Methods">Methode d'envoie pour le mailing</param>
            /// <param name="Bons">information sur le bon de remise</param>
            public MailingParams(List<ChampExport> ChampsToExport, string OutExportFile, string SmsMessage, List<MailingFilter> Filters, TypeEnvoi[] Methods, InfoBon Bons)
            {
                // Keeps the given list and array references as they are. Later changes made by the
                // caller to those objects show up in these parameters.
                Champs = ChampsToExport;
                this.OutExportFile = OutExportFile;
                this.SmsMessage = SmsMessage;
                this.Filters = Filters;
                this.Methods = Methods;
                this.Bons = Bons;
            }

            /// <summary>
            /// retourne le "where" des toutes les requetes des filtres pour le mailing SQL standard
            /// </summary>
            /// <param name="ContexteMetier">Contecte métier</param>
            /// <returns>la chaine du "where"</returns>
            public string GetWhere(ContexteMetier ContexteMetier)
            {
                // Builds the WHERE condition that selects the mailing's members. Filters with
                // empty XML are skipped. The first remaining filter opens "m.quarantaine = 0 AND
                // m.no_membre IN (". With AllClient, the set starts as all non-quarantined members
                // (plus FiltreGeneral and the channel test), and the first filter is added or
                // subtracted. Without AllClient, the first filter's members start the set whatever
                // its Add flag. Later filters follow with UNION when Add is set and EXCEPT
                // otherwise, evaluated left to right: [+A, -B, +C] gives (A EXCEPT B) UNION C.
                StringBuilder builder = new StringBuilder();

                bool b = true;
                foreach (MailingFilter myFilter in this.Filters)
                {
                    // Each filter gets a fresh component based on FilterQuery, with quarantined
                    // data excluded, and its SQL is derived from that filter's XML alone.
                    FilterComponent myFiltre = ContexteMetier.CreateFilter("");

                    myFiltre.FilterQuery(MetierMailing.FilterQuery);
                    myFiltre.IncludeQuarantineDatas = QuarantineState.No;
                    myFiltre.XMLFilter = myFilter.XmlFilter;

                    if (myFiltre.XMLFilter != "")
                    {
                        // The filter query is run right away by AddWhere, so the resulting
                        // condition embeds member numbers rather than the filter SQL itself.
                        string query = "SELECT m.no_membre " + myFiltre.FilteredSQLQuery + " WHERE " + myFiltre.SQLFilter;
                        if (b)
                        {
                            b = false;
                            builder.Append("m.quarantaine = 0 AND m.no_membre IN (");
                            if (AllClient)
                            {
                                // Joins clidiffusion as df because GetFiltreExtraction may be
                                // appended here and refers to that alias.
                                builder.Append("SELECT no_membre FROM membre as m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) WHERE m.quarantaine = 0");
                                if (FiltreGeneral != null)
                                {
                                    builder.Append(" AND ");
                                    builder.Append(FiltreGeneral);
                                }
                                if (ExludeClient)
                                {
                                    builder.Append(" AND ");
                                    builder.Append(GetFiltreExtraction());
                                    builder.Append(" ");
                                }
                                if (myFilter.Add)
                                {
                                    builder.Append(" UNION ");
                                }
                                else
                                {
                                    builder.Append(" EXCEPT ");
                                }
                            }
                            AddWhere(ContexteMetier, query, builder);
                        }
                        else
                        {
                            if (myFilter.Add)
                            {
                                builder.Append(" UNION ");
                            }
                            else
                            {
                                builder.Append(" EXCEPT ");
                            }
                            AddWhere(ContexteMetier, query, builder);
                        }
                    }
                }
                // The parenthesis is closed only when the IN list was opened, that is, when at
                // least one filter had XML.
                if (!b) { builder.Append(")"); }

                // With no usable filter, AllClient selects every non-quarantined member,
                // restricted by FiltreGeneral and by the channel test when ExludeClient is set.
                // Otherwise the condition is false and nobody is selected.
                if (builder.Length == 0)
                {
                    if (AllClient)
                    {
                        builder.Append("m.quarantaine = 0");
                        if (FiltreGeneral != null)
                        {
                            builder.Append(" AND ");
                            builder.Append(FiltreGeneral);
                        }
                        if (ExludeClient)
                        {
                            builder.Append(" AND ");
                            builder.Append(GetFiltreExtraction());
                            builder.Append(" ");
                        }
                    }
                    else
                    {
                        builder.Append("false");
                    }
                }

                return builder.ToString();
            }

            /// <summary>
            /// Runs the filter query now, restricted to the chosen channels when ExludeClient is
            /// set, and appends a subquery listing the returned member numbers. FiltreGeneral is
            /// added to that subquery when it is set.
            /// </summary>
            private void AddWhere(ContexteMetier ContexteMetier,string query,StringBuilder where)
            {
                if (ExludeClient)
                {
                    query = query + " AND " + GetFiltreExtraction() + " ";
                }

                List<long> list = new List<long>();
                
                ContexteMetier.SQLReader(query, delegate(SQLReaderResult data)
                {
                     list.Add(data.DataReader.GetInt64(0));
                });

                // An empty result still emits a valid subquery, IN(0), so the surrounding UNION or
                // EXCEPT chain stays well formed and contributes no members.
                if (list.Count > 0)
                {
                    where.AppendFormat("SELECT no_membre FROM membre WHERE no_membre IN({0})",RepCommon.StringSQL.GenerationIN(list));
                    if (FiltreGeneral != null)
                    {
                        where.Append(" AND ");
                        where.Append(FiltreGeneral);
                    }
                }
                else
                {
                    where.Append("SELECT no_membre FROM membre WHERE no_membre IN(0)");                    
                }
            }
        }

        /// <summary>
        /// Filtre pour le mailing
        /// </summary>
        public class MailingFilter
        {
            /// <summary>
            /// Fonction d'ajout ou d'exclusion
            /// </summary>
            public bool Add;
            /// <summary>
            /// Xml qui représente le filtre
            /// </summary>
            public string XmlFilter = "";
            /// <summary>
            /// nom informatif des filtres
            /// </summary>
            public string Name = "";
            /// <summary>
            /// Constructeur : MailingFilter
            /// </summary>
            /// <param name="Add">Fonction d'ajout ou d'exclusion</param>
            /// <param name="XmlFilter">Xml qui représente le filtre</param>
            /// <param name="Name">nom informatif des filtres</param>
            public MailingFilter(bool Add, string XmlFilter, string Name)
            {
                // The name is kept as given; Modification and CreateMailingFilter are what compute
                // it with CalculLib.
                this.Add = Add;
                this.XmlFilter = XmlFilter;
                this.Name = Name;
            }

            /// <summary>
            /// Conscrtucteur par défaut
            /// </summary>
            public MailingFilter()
            {
            }

            /// <summary>
            /// conversion en chaine
            /// </summary>
            /// <returns>equivaut Name</returns>
            public override string ToString()
            {
                // Lists show filters by the label that CalculLib built.
                return Name;
            }

            /// <summary>
            /// Modifié un filtre
            /// </summary>
            /// <param name="FilterComponent"></param>
            /// <param name="ParamsValues"></param>
            public void Modification(FilterComponent FilterComponent, IParamsValues ParamsValues)
            {
                // Replaces the XML and rebuilds the label, keeping the existing Add flag.
                XmlFilter = FilterComponent.XMLFilter;
                Name = CalculLib(Add, FilterComponent, ParamsValues);
            }

            /// <summary>
            /// Builds the display label: "+ " or "- " from Add, then the category labels of each
            /// sub-component that has XML, separated by ", ". A label with a leading comma loses
            /// it, so labels Ville and ,Age with Add true give "+ Ville, Age".
            /// </summary>
            private static string CalculLib(bool Add, FilterComponent FilterComponent, IParamsValues ParamsValues)
            {
                StringBuilder builder = new StringBuilder();
                if (Add)
                    builder.Append("+ ");
                else
                    builder.Append("- ");
                bool b = true;
                foreach (FilterComponent myComponent in FilterComponent.FilterComponents.Values)
                {
                    if (myComponent.XMLFilter != "")
                    {
                        if (b) b = false; else builder.Append(", ");
                        string t = myComponent.GetLibelleCategoriesList(ParamsValues);
                        if (t.StartsWith(","))
                            t = t.Substring(1);
                        builder.Append(t);
                    }
                }

                return builder.ToString().Trim();
            }

            /// <summary>
            /// Création d'un filtre
            /// </summary>
            /// <param name="Add">fonction ajouter ou exclure</param>
            /// <param name="FilterComponent"></param>
            /// <param name="ParamsValues"></param>
            /// <returns>le Filtre</returns>
            public static MailingFilter CreateMailingFilter(bool Add, FilterComponent FilterComponent, IParamsValues ParamsValues)
            {
                // Stores the component's XML and the computed label, so the filter can be rebuilt
                // later from XmlFilter alone.
                return new MailingFilter(Add, FilterComponent.XMLFilter, CalculLib(Add, FilterComponent, ParamsValues));
            }
        }
        #endregion
        /// <summary>
        /// The parameters edited through GetMailingParams. They are serialized into the params
        /// column before saving.
        /// </summary>
        internal MailingParams _Params = new MailingParams();
        /// <summary>
        /// The parameters as last loaded or saved, which IsModicationFiltre compares with _Params.
        /// </summary>
        private MailingParams _ParamsOLD = new MailingParams();
        /// <summary>
        /// Statistics serialized into the stat column. GetInfoMailing fills them and returns their
        /// list.
        /// </summary>
        private InfoMailings _InfoMailings = new InfoMailings();

        /// <summary>
        /// Type de bon de remise
        /// </summary>
        public enum TypeDeBon
        {
            /// <summary>
            /// valeur fixe avec ou sans cumul
            /// </summary>
            Fix,
            /// <summary>
            /// Pourcentage suivant max de vente sur un laps de temps
            /// </summary>
            Pourcentage,
            /// <summary>
            /// Pourcentage fixe du prix le plus cher
            /// </summary>
            PourcentageFix
        }

        #region Bon de remise

        /// <summary>
        /// Information sur le bon de remise
        /// </summary>
        public class InfoBon
        {
            /// <summary>
            /// Date Début période d'achats
            /// </summary>
            public DateTime DateDebut;
            /// <summary>
            /// Date Fin période d'achats
            /// </summary>
            public DateTime DateFin;
            /// <summary>
            /// Type de bon de remise
            /// </summary>
            public TypeDeBon Type;
            /// <summary>
            /// Montant
            /// </summary>
            public decimal Montant;
            /// <summary>
            /// Date de Validité
            /// </summary>
            public DateTime DateValid;
            /// <summary>
            /// document xml décrivant l'arrondi des bons de remise
            /// </summary>
            public string ArrondiXML;
            /// <summary>
            /// si il y a une génération de bon
            /// </summary>
            public bool GenerationBon;
            /// <summary>
            /// nombre de jour de validité du bon
            /// </summary>
            public int NJour;
            /// <summary>
            /// Pourcentage appliqué sur l'article le plus cher
            /// </summary>
            public bool PlusCher;
            /// <summary>
            /// Seuil d'utilisation du bon
            /// </summary>
            public decimal Seuil;

            /// <summary>
            /// Retourne la méthode de generation de bon
            /// </summary>
            /// <returns>0 = aucune durée, 1 = période, 2 = nombre de jours</returns>
            public int GetTypeDateGenerate()
            {
                // A fixed validity date, meaning neither DateTime.MinValue nor DateTime.MaxValue,
                // takes priority over a day count. A freshly built InfoBon has DateValid at its
                // default MinValue and NJour 0, so it returns 0 and its vouchers get no validity
                // date.
                if (DateValid != DateTime.MaxValue && DateValid != DateTime.MinValue)
                    return 1;
                if (NJour != 0)
                    return 2;
                return 0;
            }
            /// <summary>
            /// Numéro de la monnaie utilisé
            /// </summary>
            public long? NoMonnaies = 16384L;

            /// <summary>
            /// Le constructeur par defaut pour la sérialisation/deserialisation
            /// </summary>
            public InfoBon()
            {
            }

            /// <summary>
            /// Constructeur
            /// </summary>
            /// <param name="NoMonnaies">numéro de la monnaie</param>
            /// <param name="DateDebut">date de début de période</param>
            /// <param name="DateFin">date de fin de période</param>
            /// <param name="Type">type des bons de remises</param>
            /// <param name="Montant">montant</param>
            /// <param name="DateValid">date de validité du bon</param>
            /// <param name="ArrondiXML">information sur les arrondis</param>
            public InfoBon(long? NoMonnaies, DateTime DateDebut, DateTime DateFin, TypeDeBon Type, decimal Montant, DateTime DateValid, string ArrondiXML)
            {
                // NoMonnaies may be null here, which ListCheckData reports as error 3 when
                // vouchers are generated.
                this.NoMonnaies = NoMonnaies;
                this.DateDebut = DateDebut;
                this.DateFin = DateFin;
                this.Type = Type;
                this.Montant = Montant;
                this.DateValid = DateValid;
                this.ArrondiXML = ArrondiXML;
            }
        }

        /// <summary>
        /// Métier des bons de remise utilisé par le mailing
        /// </summary>
        private class localMetierBon : MetierBon
        {
            public new void BlockSauvegarde()
            {
                base.BlockSauvegarde();
            }

            /// <summary>
            /// Loads the bon row with the given number into a new instance, which CalculBons then
            /// modifies and saves.
            /// </summary>
            public static localMetierBon LoadFromBon(ContexteMetier Contexte, long No_Bon)
            {
                localMetierBon metierbon = new localMetierBon();
                metierbon.Load(Contexte, new ChampWhere("bon", string.Format("bon.no_bon = {0}", No_Bon), "", ""));
                return metierbon;
            }

            public MagicField GetMagicField()
            {
                // CalculBons passes this field to the mailingmembre update, so that the link row
                // receives this voucher's no_bon.
                return ClassTables[0].GetMagicField("no_bon");
            }
        }


        #endregion
        #region REF_TABLE
        /// <summary>
        /// Table reference for "mailing". On construction of a new row it sets datecreation and
        /// date_exp to the current time and percentprepa and maj to 0.
        /// </summary>
        private class Ref_Mailing : TRefTable
        {
            public Ref_Mailing()
                : base("mailing")
            {
                EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    e.Parent["datecreation"] = DateTime.Now;
                    e.Parent.SetLecture("percentprepa", 0);
                    e.Parent.SetLecture("maj", 0);
                    e.Parent["date_exp"] = DateTime.Now;
                };
            }
        }
        #endregion

        /// <summary>
        /// Lecture des parametres du mailing en cours
        /// </summary>
        private void _InitParams()
        {
            // Reads params from the current row.
            string strparams = (string) _Mailing["params"];
            // Both copies come from the same XML, so right after a load or save IsModicationFiltre
            // sees no difference. Any failure to parse, including an empty or malformed column,
            // silently falls back to default parameters for both.
            try
            {
                _Params = SerializableXml<MailingParams>.LoadFromXML(strparams);
                _ParamsOLD = SerializableXml<MailingParams>.LoadFromXML(strparams);
            }
            catch
            {
                _Params = new MailingParams();
                _ParamsOLD = new MailingParams();
            }
        }
        /// <summary>
        /// Métier de la donnée Mailing
        /// </summary>
        public MetierMailing()
        {
            // Set before any event is hooked.
            TransactionClient = true;
            #region Evenement
            // Runs after each Load: parses params and stat. A stat column that cannot be parsed
            // gives empty statistics instead of an error.
            EvApresLoad += delegate(object sender, ContexteMetierForLoadEventArgs e)
                {
                    _InitParams();

                    string strstats = (string)_Mailing["stat"];
                    try
                    {
                        _InfoMailings = SerializableXml<InfoMailings>.LoadFromXML(strstats);
                    }
                    catch
                    {
                        _InfoMailings = new InfoMailings();
                    }
                };

            // Keeps the params column in step with _Params whenever row variables are refreshed.
            EvMiseAjourVariable += delegate(object sender, MetierEventArgs e)
            {
                AvSauvegardeElementsParam();
            };

            // Before saving, writes params, recomputes statistics through AvSauvegardeElements
            // (which also sets maj to -1 and percentprepa to 0), and sets up the two progress
            // steps that the after-save hook reports into.
            EvAvantSauvegarde += delegate(object sender, ContexteMetierEventArgs e)
                {
                    AvSauvegardeElementsParam();
                    AvSauvegardeElements(e.ContexteMetier);
                    e.ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                    e.ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Publipostage"), LoadPack.Translate("Rechercher des clients du publipostage"), false)); 
                    e.ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des clients du publipostage dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
                    e.ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 10);
                };

            // Reloads params after saving, so _ParamsOLD matches what was stored and the next
            // IsModicationFiltre call reports no change unless _IsModifier is set.
            EvApresSauvegarde += delegate(object sender, ContexteMetierNoReturnsEventArgs e)
                {
                    _InitParams();
                };

            // Runs after the mailing row is saved but before the commit. For a mailing with no
            // date_clo whose selection changed, it rebuilds mailingmembre from GetWhere. On
            // creation it inserts every matching member. On modification it inserts matching
            // members, deletes the links of members that no longer match, and quarantines those
            // members' vouchers. Percentage updates and flushes are batched along the way. In
            // every case it ends by setting maj to 2 and percentprepa to 100.
            EvApresSauvegardeAvantCommit += delegate(object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
                {
                    MagicField myMf = _Mailing.GetMagicField("no_mailing");
                    Instructions instructions = new Instructions();
                    int numberStep = 0;
                    if (_Mailing["date_clo"] == null && IsModicationFiltre())
                    {
                        //Add membre in table
                        string where = _Params.GetWhere(e.ContexteMetier);
                        // HashSet removes duplicates, so each member or voucher is handled once,
                        // even when the joins return repeated rows.
                        HashSet<long> currentMembres = new HashSet<long>(),
                            remouveMembres = new HashSet<long>(),
                            remouvebons = new HashSet<long>();

                        // IsCreation is checked here and _Mailing.IsCreation inside the loop; they
                        // decide between a plain link insert and InstInsertToUpdateMagic.
                        if (IsCreation())
                        {
                            e.ContexteMetier.SQLReader("SELECT distinct m.no_membre FROM membre as m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) WHERE " + where, delegate(SQLReaderResult SqlDataResult)
                            {
                                currentMembres.Add(SqlDataResult.DataReader.GetInt64(0));
                            });
                        }
                        else
                        {
                            // Collects the matching members that have no mailingmembre row or at
                            // least one row belonging to another mailing, reading through a FULL
                            // JOIN to mailingmembre. The update-style insert then leaves a member
                            // already linked to this mailing with a single link.
                            e.ContexteMetier.SQLReader(String.Format("SELECT distinct m.no_membre FROM membre AS m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) FULL JOIN mailingmembre AS mm USING(no_membre)  WHERE (mm.no_mailing <> {0} or mm.no_mailing is null) and {1}", GetMailingNoMailing(), where), delegate(SQLReaderResult SqlDataResult)
                            {
                                currentMembres.Add(SqlDataResult.DataReader.GetInt64(0));
                            });

                            // Members linked to this mailing that the current condition no longer
                            // selects.
                            e.ContexteMetier.SQLReader(String.Format("SELECT mm.no_membre FROM mailingmembre AS mm WHERE mm.no_mailing = {0} EXCEPT SELECT m.no_membre FROM membre AS m WHERE m.no_membre IN(SELECT distinct m.no_membre FROM membre as m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) WHERE {1})", GetMailingNoMailing(), where), delegate(SQLReaderResult SqlDataResult)
                            {
                                remouveMembres.Add(SqlDataResult.DataReader.GetInt64(0));
                            });

                            // Vouchers held by the removed members in this mailing, quarantined
                            // further down instead of deleted.
                            e.ContexteMetier.SQLReader(String.Format("SELECT no_bon FROM mailingmembre AS mm WHERE mm.no_mailing = {0} and no_bon is not null AND no_membre IN({1})", GetMailingNoMailing(), RepCommon.StringSQL.GenerationIN(remouveMembres)), delegate(SQLReaderResult SqlDataResult)
                            {
                                remouvebons.Add(SqlDataResult.DataReader.GetInt64(0));
                            });
                        }

                        // max is the total work for the progress bar. When it is 0, none of the
                        // loops run, so the percentage divisions that use it are never reached.
                        int max = currentMembres.Count + remouveMembres.Count + remouvebons.Count, num = 0, ppourcent = 0;

                        e.ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, max);
                        
                        foreach (long no_membre in currentMembres)
                        {
                            // If Create
                            if (_Mailing.IsCreation)
                            {
                                instructions.Add(new InstInsertLienMagic("mailingmembre", new Field[]{myMf,
                                            new Field("no_membre", no_membre)
                                        }, true));
                            }
                            else
                            {// If Modify
                            instructions.Add(new InstInsertToUpdateMagic("mailingmembre", new Field[]{myMf,
                                            new Field("no_membre", no_membre)
                                        }));
                            }

                           num++;
                           // An update of percentprepa is queued only when the integer percentage
                           // changes. With max = 400, that happens every fourth item, so at most
                           // about 100 progress updates are added.
                           if (ppourcent != (num * 100) / max)
                           {
                               ppourcent = (num * 100) / max;
                               InsUpdateMagic ium = new InsUpdateMagic("mailing", new Field[] { new Field("percentprepa", ppourcent) }, myMf);
                               instructions.Add(ium);
                           }

                            // More than 100 queued instructions are written through
                            // SauvegardeParBlock and cleared. numberStep counts these writes for
                            // the second progress step.
                            if (instructions.Count > 100)
                            {
                                numberStep++;
                                SauvegardeParBlock(200, instructions);
                                instructions.Clear();
                            }
                        }
                        List<string> remouveMembresString = new List<string>();
                        foreach (long no_membre in remouveMembres)
                        {
                            remouveMembresString.Add(no_membre.ToString());
                            num++;
                            if (ppourcent != (num * 100) / max)
                            {
                                ppourcent = (num * 100) / max;
                                InsUpdateMagic ium = new InsUpdateMagic("mailing", new Field[] { new Field("percentprepa", ppourcent) }, myMf);
                                instructions.Add(ium);
                            }

                            // Deletions go out in groups of 101 member numbers, each restricted to
                            // this mailing's number, so links to other mailings are untouched.
                            if (remouveMembresString.Count > 100)
                            {
                                numberStep++;
                                InstructionDeleteMasse idm = new InstructionDeleteMasse("mailingmembre", remouveMembresString, "no_mailing = {1} AND no_membre IN({0})", new Field("no_mailing", GetMailingNoMailing().Value));
                                instructions.Add(idm);
                                SauvegardeParBlock(200, instructions);
                                instructions.Clear();
                                remouveMembresString.Clear();
                            }
                        }
                        // Flushes the last partial group of deletions.
                        if (remouveMembresString.Count > 0)
                        {
                            numberStep++;
                            InstructionDeleteMasse idm = new InstructionDeleteMasse("mailingmembre", remouveMembresString, "no_mailing = {1} AND no_membre IN({0})", new Field("no_mailing", GetMailingNoMailing().Value));
                            instructions.Add(idm);
                            SauvegardeParBlock(200, instructions);
                            instructions.Clear();
                            remouveMembresString.Clear();
                        }

                        List<string> remouvebonsString = new List<string>();
                        foreach (long no_bon in remouvebons)
                        {
                            remouvebonsString.Add(no_bon.ToString());
                            num++;
                            if (ppourcent != (num * 100) / max)
                            {
                                ppourcent = (num * 100) / max;
                                InsUpdateMagic ium = new InsUpdateMagic("mailing", new Field[] { new Field("percentprepa", ppourcent) }, myMf);
                                instructions.Add(ium);
                            }

                            if (remouveMembresString.Count > 100)
                            {
                                numberStep++;
                                InstQuarantaineMasse iqm = new InstQuarantaineMasse("bon", remouvebonsString, TypeQuarantaine.Utilisateur);
                                instructions.Add(iqm);
                                SauvegardeParBlock(200, instructions);
                                instructions.Clear();
                                remouveMembresString.Clear();
                            }
                        }
                        // Quarantines the remaining vouchers of removed members with user
                        // quarantine, so they stay in the database but are no longer active.
                        if (remouvebonsString.Count > 0)
                        {
                            numberStep++;
                            InstQuarantaineMasse iqm = new InstQuarantaineMasse("bon", remouvebonsString, TypeQuarantaine.Utilisateur);
                            instructions.Add(iqm);
                            SauvegardeParBlock(200, instructions);
                            instructions.Clear();
                            remouveMembresString.Clear();
                        }
                    }
                    // Always queued, even when the selection was not recomputed, so a completed
                    // save leaves maj at 2 and percentprepa at 100.
                    InsUpdateMagic myIns = new InsUpdateMagic("mailing", new Field[] { new Field("maj", 2), new Field("percentprepa", 100) }, myMf);
                    instructions.Add(myIns);
                    SauvegardeParBlock(200, instructions);
                    e.ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, numberStep);
                };
            #endregion
        }

        private void AvSauvegardeElementsParam()
        {
            // Serializes the current parameters into the row.
            _Mailing["params"] = _Params.ToXml();
        }

        private void AvSauvegardeElements(ContexteMetier ContexteMetier)
        {
            // Recomputes statistics with default arguments; the counting query runs only when the
            // mailing is open and its selection changed.
            GetInfoMailing(ContexteMetier);
            _Mailing["stat"] = _InfoMailings.ToXml();
            // maj -1 and percentprepa 0 mark member preparation as pending. The after-save hook
            // sets 2 and 100 once the links are written.
            _Mailing["maj"] = -1;
            _Mailing["percentprepa"] = 0;
        }

        #region CMetier
        /// <summary>
        /// Nouvelle classe
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // Creates the only table row of this object, which every accessor below reads through
            // _Mailing.
            _Mailing = new TClassTable(Parent, new Ref_Mailing(), ContexteCMetier);

            return new TClassTable[] { _Mailing };
        }

        #endregion

        #region get / set

        /// <summary>
        /// Numéro du mailing
        /// </summary>
        /// <returns></returns>
        public long? GetMailingNoMailing()
        {
            // Null until the mailing has been saved and given a number.
            return (long?)_Mailing["no_mailing"];
        }

        /// <summary>
        /// Retourne le libellé du mailing
        /// </summary>
        /// <returns>le libellé</returns>
        public string GetMailingLibelle()
        {
            return (string)_Mailing["libelle"];
        }

        /// <summary>
        /// Retourne la date d'expiration du mailing
        /// </summary>
        /// <returns>la date d'expiration</returns>
        public DateTime GetMailingDateExp()
        {
            // Unboxes without a null check. Ref_Mailing sets date_exp when a row is constructed,
            // and SetMailingDateExp keeps only the date part.
            return (DateTime)_Mailing["date_exp"];
        }

        /// <summary>
        /// Retourne la date de Clôture
        /// </summary>
        /// <returns>la date de clôture</returns>
        public DateTime? GetMailingDateClo()
        {
            return (DateTime?)_Mailing["date_clo"];
        }

        /// <summary>
        /// Retourne les parametres du mailing
        /// </summary>
        /// <returns>les parametres du mailing</returns>
        public MailingParams GetMailingParams()
        {
            // Returns the live object, so changes made by callers go straight into what is saved
            // and compared.
            return _Params;
        }

        /// <summary>
        /// Retourne la liste des "Filtres" à utiliser
        /// </summary>
        /// <returns>liste des filtres</returns>
        public List<MailingFilter> GetMailingFilters()
        {
            return GetMailingParams().Filters;
        }

        /// <summary>
        /// Retourne le "where" des select
        /// </summary>
        /// <returns>le "where"</returns>
        public string GetMailingWhere(ContexteMetier ContexteMetier)
        {
            return GetMailingParams().GetWhere(ContexteMetier);
        }
        /// <summary>
        /// Ajouter ou retirer un filtre
        /// </summary>
        /// <param name="Add">Fonction même dans le filtre , ou pas dans le filtre</param>
        /// <param name="FilterComponent">le filtre en lui même</param>
        /// <param name="ParamsValues">La liste des paramètres pour le filtre</param>
        public void AddFilters(bool Add, FilterComponent FilterComponent, IParamsValues ParamsValues)
        {
            GetMailingParams().Filters.Add(MailingFilter.CreateMailingFilter(Add, FilterComponent, ParamsValues));
        }

        /// <summary>
        /// supprimer le filtre
        /// </summary>
        /// <param name="MailingFilter"></param>
        public void RemoveFilters(MailingFilter MailingFilter)
        {
            GetMailingParams().Filters.Remove(MailingFilter);
        }

        /// <summary>
        /// Retourne s'il faut faire une mise à jour après
        /// </summary>
        /// <returns>état de la mise à jours</returns>
        public OpMaj GetMailingMaj()
        {
            // The stored int is cast directly to OpMaj. The values written in this class are -1
            // while preparation is pending, 0 on a new row and 2 once done.
            return (OpMaj)(int)_Mailing["maj"];
        }

        /// <summary>
        /// Vérification interne
        /// </summary>
        /// <param name="ContexteMetier">le contexte</param>
        /// <returns>Liste des erreurs trouvées</returns>
        [ErreurAttribut("1 Libelle Manquant\r\n                         2 Aucune méthode de définie\r\n                         3 La Monnais du bon n'est pas définie\r\n                         4 Le montant du bon est incorrecte \r\n                         5 aucune client de sélectionné")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Returns error codes matching the ErreurAttribut text. 1 means no label, 2 no send
            // method, 3 voucher generation without a currency, 4 voucher generation with amount 0,
            // and 5 neither AllClient nor any filter. An empty list means the checks passed.
            List<int> l = new List<int>();

            if (GetMailingLibelle() == "" || GetMailingLibelle() == null) { l.Add(1); }
            if (_Params.Methods.Length == 0) { l.Add(2); }
            
            if (GetMailingParams() != null)
            {
                if (GetMailingParams().Bons != null && GetMailingParams().Bons.GenerationBon)
                {
                    if (!GetMailingParams().Bons.NoMonnaies.HasValue) { l.Add(3); }
                    if (GetMailingParams().Bons.Montant == 0) { l.Add(4); }
                }
                if (!GetMailingParams().AllClient && GetMailingParams().Filters.Count == 0) { l.Add(5); }
            }
            return l;
        }


        /// <summary>
        /// Modifier le libellé du mailing
        /// </summary>
        /// <param name="Libelle">le nouveau libellé</param>
        public void SetMailingLibelle(string Libelle)
        {
            // Labels are stored trimmed and lower-cased, so "  Soldes " is saved as "soldes". A
            // null label throws.
            _Mailing["libelle"] = Libelle.Trim().ToLower();
        }

        /// <summary>
        /// Modifier la date d'expiration du mailing
        /// </summary>
        /// <param name="DateExp">la nouvelle date d'expiration</param>
        public void SetMailingDateExp(DateTime DateExp)
        {
            // Only the date part is kept, so the expedition date, voucher emission date and
            // closing period start at midnight.
            _Mailing["date_exp"] = DateExp.Date;
        }

        /// <summary>
        /// Modifier l'état de la mise à jours
        /// </summary>
        /// <param name="Maj">l'état de la mise à jour</param>
        public void SetMailingMaj(OpMaj Maj)
        {
            // Stores the enum as its int value, which GetMailingMaj casts back.
            _Mailing["maj"] = (int)Maj;
        }

        #endregion
        #region MasseDelete
        /// <summary>
        /// Suppression en Masse SQL
        /// </summary>
        /// <param name="ContexteMetier">contexte à utiliser (on suppose qu'une transaction est ouverte)</param>
        /// <param name="no">le numéro de l'élément à supprimé</param>
        public static void MasseDelete(ContexteMetier ContexteMetier, long no)
        {
            // Does nothing when the base check refuses bulk deletion of this mailing.
            if (!CMetier.IsDeleteMasseSQL(ContexteMetier, "mailing", no))
            {
                return;
            }

            ContexteMetier.Transaction(true);
            
            try
            {
                // Deletes every mailingmembre row of the mailing by member and mailing number
                // first, then the mailing row itself, all in one transaction. Any exception rolls
                // back and is thrown again.
                DeleteMasseSQL(
                    ContexteMetier,
                    String.Format("SELECT no_membre, no_mailing FROM mailingmembre  WHERE no_mailing = {0}", no),
                    "mailingmembre",
                    "no_membre = {0} and no_mailing = {1}",
                    "no_membre", "no_mailing");


                DeleteMasseSQL(ContexteMetier, "mailing", no);
                ContexteMetier.Commit();
            }
            catch (Exception e)
            {
                ContexteMetier.RollBack();
                throw e;
            }
        }
        #endregion

        /// <summary>
        /// Chargement d'un Mailing
        /// </summary>
        public static MetierMailing LoadMailing(ContexteMetier Contexte, Int64 No_Mailing)
        {
            MetierMailing MetierMailing = new MetierMailing();

            // Loads the row whose no_mailing matches; EvApresLoad then parses params and stat.
            MetierMailing.Load(Contexte, new ChampWhere("mailing", string.Format("mailing.no_mailing = {0}", No_Mailing), "", ""));

            return MetierMailing;
        }

        /// <summary>
        /// Ajouter un where select à un mailing
        /// </summary>
        /// <param name="query">mailing (query sql)</param>
        /// <param name="where">filtre</param>
        private void AddWhere(StringBuilder query, string where)
        {
            // Appends the WHERE for one counting subquery in ConstructionRequete. A non-empty
            // condition is combined with the quarantine test and, when ExludeClient is set, the
            // channel test. An empty condition gives false without AllClient, and every
            // non-quarantined member (channel test included) with it.
            if (where != "")
            {

                query.AppendFormat(" WHERE ");
                query.Append(where);
                query.Append(" AND m.quarantaine = 0");

                if (_Params.ExludeClient)
                {
                    query.Append(" AND ");
                    query.Append(_Params.GetFiltreExtraction());
                    query.Append(" ");
                }
            }
            else
            {
                if (!_Params.AllClient)
                {
                    query.AppendFormat(" WHERE false ");
                }
                else
                {
                    query.AppendFormat(" WHERE m.quarantaine = 0 ");
                    if (_Params.ExludeClient)
                    {
                        query.Append(" AND ");
                        query.Append(_Params.GetFiltreExtraction());
                        query.Append(" ");
                    }
                }
            }
        }
        #region fonctions externes

        /// <summary>
        /// Calcul les bons
        /// </summary>
        /// <param name="ContexteMetier">Contexte métier</param>
        public void CalculBons(ContexteMetier ContexteMetier)
        {
            // Creates, updates or quarantines one voucher per mailing member inside a transaction.
            // Statistics are refreshed first and saving of this object is blocked. Each member row
            // read from mailingmembre carries its current voucher and, for the percentage types,
            // the member's purchases. The amount is derived for each row, each voucher is saved,
            // and new vouchers are linked back to mailingmembre in batches. Commit ends the run; a
            // CancelException rolls back quietly and any other error rolls back and is thrown
            // again.
            InfoBon m_infobon = GetMailingParams().Bons;
            AvSauvegardeElements(ContexteMetier);
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Publipostage"), LoadPack.Translate("Calcul des bons"), false));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
            
            BeginTransation(ContexteMetier);
            try
            {
                int numberstep = 0;
                string query = "";

                BlockSauvegarde();
                // Three row sources. Without generation, only members whose voucher exists and is
                // not quarantined are read, with purchases 0, so those vouchers all get
                // quarantined below. The Fix type reads every member with purchases 0. The other
                // types read each member's purchase total.
                if (!m_infobon.GenerationBon)
                {
                    query = String.Format("SELECT cl.no_membre, cl.no_bon, 0::numeric FROM mailingmembre AS cl LEFT JOIN bon as b USING(no_bon) WHERE no_mailing = '{0}' AND b.no_bon is not null and b.quarantaine = 0", GetMailingNoMailing());
                }
                else if (m_infobon.Type == TypeDeBon.Fix)
                {// Bon sans cumul
                    query = String.Format("SELECT cl.no_membre, cl.no_bon, 0::numeric FROM mailingmembre AS cl WHERE no_mailing = '{0}'", GetMailingNoMailing());
                }
                else
                {// Bon avec seuil
                    // Purchases are the sum of detvte.pvt on the member's cards for sales between
                    // DateDebut and DateFin in stores whose currency is NoMonnaies. Sales outside
                    // that period or currency fail the join conditions and add 0 through COALESCE.
                    query = String.Format("SELECT cl.no_membre, cl.no_bon, sum(COALESCE(d.pvt, 0)) FROM mailingmembre AS cl FULL JOIN carte AS ca USING(no_membre) LEFT JOIN ligvte as l USING(no_carte) LEFT JOIN entvte as e on(e.no_entvte = l.no_entvte and e.date_vte >= '{1}' AND e.date_vte <= '{2}') LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin and m.no_monnaies = {3}) LEFT JOIN detvte As d ON(d.no_ligvte = l.no_ligvte and e.no_entvte is not null and m.no_magasin is not null)  WHERE no_mailing = '{0} '  GROUP BY cl.no_membre, cl.no_bon", GetMailingNoMailing(), StringSQL.FormatSQLDate(m_infobon.DateDebut), StringSQL.FormatSQLDate(m_infobon.DateFin), m_infobon.NoMonnaies);
                }
                Instructions instructions = new Instructions();
                List<DonneeMailing> listmailing = new List<DonneeMailing>();
                ContexteMetier.SQLReader(query, delegate(SQLReaderResult SqlDataResult)
                {
                    listmailing.Add(new DonneeMailing(SqlDataResult.DataReader.GetInt64(0),
                                                        !SqlDataResult.DataReader.IsDBNull(1) ? (long?)SqlDataResult.DataReader.GetInt64(1) : null,
                                                        SqlDataResult.DataReader.GetDecimal(2)));
                });
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, listmailing.Count);
                MagicField mychMail = _Mailing.GetMagicField("no_mailing");
                Arrondi arrondi = null;
                try
                {
                    // Rounding rules come from ArrondiXML. A missing or unreadable document falls
                    // back to Arrondi.Empty().
                    arrondi = SerializableXml<Arrondi>.LoadFromXML(m_infobon.ArrondiXML);
                }
                catch
                {
                    arrondi = Arrondi.Empty();
                }
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, listmailing.Count);
                foreach (DonneeMailing line in listmailing)
                {
                    decimal montant = 0;
                    if (m_infobon.GenerationBon)
                    {
                        if (m_infobon.Type == TypeDeBon.Fix)
                        {
                            montant = m_infobon.Montant;
                        }
                        else if (m_infobon.Type == TypeDeBon.PourcentageFix)
                        {
                            montant = m_infobon.Montant;
                        }
                        else if (m_infobon.Type == TypeDeBon.Pourcentage)
                        {
                            // Pourcentage gives Montant percent of purchases, rounded to the
                            // user's decimal size. For example, Montant 10 and purchases 250 give
                            // 25 before rounding. PourcentageFix keeps Montant as the percentage
                            // itself.
                            montant = arrondi.Round(m_infobon.Montant * line.achats / 100m, ContexteMetier.UserParams.LocalComportement.TailleDecimal);
                        }
                    }
                    localMetierBon metierbon = null;
                    // A member with no voucher and no positive amount is skipped, so no empty
                    // voucher is created. An existing voucher with no positive amount is
                    // quarantined and its amount set to 0, while a positive amount lifts its
                    // quarantine.
                    if (!line.no_bon.HasValue)
                    {
                        if (montant <= 0)
                            continue;
                        metierbon = new localMetierBon();
                    }
                    else
                    {
                        metierbon = localMetierBon.LoadFromBon(ContexteMetier, line.no_bon.Value);
                        if (montant <= 0)
                        {
                            metierbon.SetBonQuarantaine(TypeQuarantaine.Utilisateur);
                            montant = 0;
                        }
                        else
                        {
                            metierbon.SetBonQuarantaine(TypeQuarantaine.Aucune);
                        }
                    }

                    // The voucher's emission date is the mailing's date_exp.
                    metierbon.SetBonDateEmis(ContexteMetier, GetMailingDateExp());

                    // PourcentageFix stores the value as a percentage, together with the
                    // most-expensive-item flag. The other types store it as an amount.
                    if (m_infobon.Type == TypeDeBon.PourcentageFix)
                    {
                        metierbon.SetBonP100(montant);
                        metierbon.SetBonPlusCher(m_infobon.PlusCher);
                    }
                    else
                    {
                        metierbon.SetBonMontant(montant);
                    }
                    metierbon.SetSeuil(m_infobon.Seuil);
                    metierbon.SetBonTypeBon(ContexteMetier,TType_Bon.MAILING);
                    metierbon.SetBonNoMembre(line.no_membre);
                    metierbon.SetBonNoMonnaies(Convert.ToInt64(m_infobon.NoMonnaies));
                    metierbon.SetBonLibelle(GetMailingLibelle());
  
                    // Validity follows GetTypeDateGenerate: none for 0, DateValid for 1, and
                    // date_exp plus NJour days for 2.
                    switch (m_infobon.GetTypeDateGenerate())
                    {
                        case 0: metierbon.SetBonDateValidite(null); break;
                        case 1: metierbon.SetBonDateValidite(m_infobon.DateValid); break;
                        case 2: metierbon.SetBonDateValidite(GetMailingDateExp().AddDays(m_infobon.NJour)); break;
                    }

                    metierbon.ActiveAutoStepIndex = false;
                    // Each voucher is saved on its own inside the transaction opened by
                    // BeginTransation, so nothing is kept unless the final Commit succeeds.
                    metierbon.Sauvegarde(ContexteMetier, false);
                    numberstep++;
                    // Only new vouchers need linking. The conditional update writes the new no_bon
                    // into the member's mailingmembre row for this mailing.
                    if (!line.no_bon.HasValue)
                    {
                        MagicField bonmagic = metierbon.GetMagicField();
                        InsUpdateConditionMagic iucm = new InsUpdateConditionMagic("mailingmembre", new Field[] { bonmagic }, "no_membre = {0} AND no_mailing = {1}", new Field("no_membre", line.no_membre), mychMail);
                        instructions.Add(iucm);
                    }
                    // Link updates are written in groups of 200, and numberstep counts them
                    // together with the voucher saves for the second progress step.
                    if (instructions.Count >= 200)
                    {
                        numberstep++;
                        SauvegardeParBlock(200, instructions);
                        instructions.Clear();
                    }
                }
                if (instructions.Count > 0)
                {
                    SauvegardeParBlock(200, instructions);
                    instructions.Clear();
                }
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, numberstep);
                // A CancelException during commit rolls back without rethrowing, so a cancelled
                // run returns normally with nothing saved.
                try
                {
                    Commit();
                }
                catch (CancelException)
                {
                    RollBack();
                }
                catch
                {
                    RollBack();
                    throw;
                }
            }
            catch (CancelException)
            {
                RollBack();
            }
            catch
            {
                RollBack();
                throw;
            }
        }
        /// <summary>
        /// One row of the CalculBons query: the member, their current voucher if any, and the
        /// purchase total used by the percentage types.
        /// </summary>
        private class DonneeMailing
        {
            public long no_membre;
            public long? no_bon;
            public decimal achats;

            public DonneeMailing(long no_membre, long? no_bon, decimal achats)
            {
                this.no_membre = no_membre;
                this.no_bon = no_bon;
                this.achats = achats;
            }
        }



        /// <summary>
        ///  Cloture Mailing
        /// </summary>
        /// <param name="ContexteMetier">Contexte Métier</param>
        /// <param name="Cloture">Date de cloture</param>
        public void Clouture(ContexteMetier ContexteMetier, DateTime Cloture)
        {
            // Closing figures are computed first, because GetInfoMailing fills the daily sales
            // only while date_clo is still empty. Assigning date_clo first would skip them.
            GetInfoMailing(ContexteMetier,false,Cloture);
            _Mailing["date_clo"] = Cloture;
           
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Publipostage"), LoadPack.Translate("Clôture en cours"), false));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
            
            // Everything below runs in one transaction with saving of this object blocked, so the
            // member removals and voucher quarantines are committed together.
            BeginTransation(ContexteMetier, true, true);
            // le try catch final
            try
            {
                BlockSauvegarde();

                MagicField myMf = _Mailing.GetMagicField("no_mailing");
                HashSet<long> remouveMembres = new HashSet<long>(), remouvebons = new HashSet<long>();

                // Closing removes every mailingmembre link of the mailing and quarantines every
                // voucher those links held.
                ContexteMetier.SQLReader(String.Format("SELECT mm.no_membre FROM mailingmembre AS mm WHERE mm.no_mailing = {0}", GetMailingNoMailing()), delegate(SQLReaderResult SqlDataResult)
                {
                    remouveMembres.Add(SqlDataResult.DataReader.GetInt64(0));
                });

                ContexteMetier.SQLReader(String.Format("SELECT no_bon FROM mailingmembre AS mm WHERE mm.no_mailing = {0} and no_bon is not null AND no_membre IN({1})", GetMailingNoMailing(), RepCommon.StringSQL.GenerationIN(remouveMembres)), delegate(SQLReaderResult SqlDataResult)
                {
                    remouvebons.Add(SqlDataResult.DataReader.GetInt64(0));
                });

                // With no members, max is 0 and the loops that divide by it do not run.
                int max = remouveMembres.Count + remouvebons.Count, num = 0, ppourcent = 0;

                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, max);

                Instructions instructions = new Instructions();
                int numberStep = 0;
                List<string> remouveMembresString = new List<string>();
                foreach (long no_membre in remouveMembres)
                {
                    remouveMembresString.Add(no_membre.ToString());
                    num++;
                    if (ppourcent != (num * 100) / max)
                    {
                        ppourcent = (num * 100) / max;
                        InsUpdateMagic ium = new InsUpdateMagic("mailing", new Field[] { new Field("percentprepa", ppourcent) }, myMf);
                        instructions.Add(ium);
                    }

                    // Deletions go out in groups of 101 member numbers, each restricted to this
                    // mailing.
                    if (remouveMembresString.Count > 100)
                    {
                        numberStep++;
                        InstructionDeleteMasse idm = new InstructionDeleteMasse("mailingmembre", remouveMembresString, "no_mailing = {1} AND no_membre IN({0})", new Field("no_mailing", GetMailingNoMailing().Value));
                        instructions.Add(idm);
                        SauvegardeParBlock(200, instructions);
                        instructions.Clear();
                        remouveMembresString.Clear();
                    }
                }
                if (remouveMembresString.Count > 0)
                {
                    numberStep++;
                    InstructionDeleteMasse idm = new InstructionDeleteMasse("mailingmembre", remouveMembresString, "no_mailing = {1} AND no_membre IN({0})", new Field("no_mailing", GetMailingNoMailing().Value));
                    instructions.Add(idm);
                    SauvegardeParBlock(200, instructions);
                    instructions.Clear();
                    remouveMembresString.Clear();
                }

                List<string> remouvebonsString = new List<string>();
                foreach (long no_bon in remouvebons)
                {
                    remouvebonsString.Add(no_bon.ToString());
                    num++;
                    if (ppourcent != (num * 100) / max)
                    {
                        ppourcent = (num * 100) / max;
                        InsUpdateMagic ium = new InsUpdateMagic("mailing", new Field[] { new Field("percentprepa", ppourcent) }, myMf);
                        instructions.Add(ium);
                    }

                    if (remouveMembresString.Count > 100)
                    {
                        numberStep++;
                        InstQuarantaineMasse iqm = new InstQuarantaineMasse("bon", remouvebonsString, TypeQuarantaine.Utilisateur);
                        instructions.Add(iqm);
                        SauvegardeParBlock(200, instructions);
                        instructions.Clear();
                        remouveMembresString.Clear();
                    }
                }
                if (remouvebonsString.Count > 0)
                {
                    numberStep++;
                    InstQuarantaineMasse iqm = new InstQuarantaineMasse("bon", remouvebonsString, TypeQuarantaine.Utilisateur);
                    instructions.Add(iqm);
                    SauvegardeParBlock(200, instructions);
                    instructions.Clear();
                    remouveMembresString.Clear();
                }
                // Marks preparation as done, as the after-save hook does.
                InsUpdateMagic myIns = new InsUpdateMagic("mailing", new Field[] { new Field("maj", 2), new Field("percentprepa", 100) }, myMf);
                instructions.Add(myIns);
                SauvegardeParBlock(200, instructions);

                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, numberStep);
                try
                {
                    Commit();
                }
                catch (CancelException)
                {
                    RollBack();
                }
                catch
                {
                    RollBack();
                    throw;
                }
            }
            catch (CancelException)
            {
                RollBack();
            }
            catch
            {
                RollBack();
                throw;
            }
        }


        /// <summary>
        /// Construction de la requete de consultation
        /// </summary>
        /// <param name="ContexteMetier">Contexte</param>
        /// <returns>du sql</returns>
        public string ConstructionRequete(ContexteMetier ContexteMetier)
        {
            // Builds the derived table "(...) AS info" that GetInfoMailing reads. It has four
            // rows, each with key (running order 0 to 3), nom (the TypeInfo number written as a
            // literal) and num. The rows count non-quarantined members, members selected by the
            // mailing condition, selected members with an address accepted by isEMail, and
            // selected members with a valid SMS phone.
            string where = GetMailingWhere(ContexteMetier);
            StringBuilder contexte = new StringBuilder();
            int k = 0;
            
            contexte.Append("(");
            // In each SELECT, {0} is the TypeInfo number placed in nom and {1} is the running key
            // used by ORDER BY.
            contexte.AppendFormat("SELECT {1} AS key, '{0}' AS nom, count(distinct m.no_membre) as num ", (int)TypeInfo.N_Cl_Lue, k++);
            contexte.AppendFormat("FROM membre AS m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) ");
            contexte.AppendFormat(" WHERE m.quarantaine = 0 ");
            contexte.AppendFormat(" UNION ");
            contexte.AppendFormat("SELECT {1} AS key, '{0}' AS nom, count(distinct m.no_membre) as num ", (int)TypeInfo.N_Cl_Sel, k++);
            contexte.AppendFormat("FROM membre AS m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) ");
            AddWhere(contexte, where);
            contexte.AppendFormat(" UNION ");
            // The email and SMS counts use SUM over members already restricted by the subquery, so
            // a selection with no members gives null rather than 0.
            contexte.AppendFormat("SELECT {1} AS key, '{0}' AS nom,  SUM (CASE WHEN isEMail(m.mail) THEN 1 ELSE 0 END) as num ", (int)TypeInfo.N_Cl_Mail, k++);
            contexte.AppendFormat("FROM membre AS m WHERE no_membre IN(SELECT distinct no_membre FROM membre AS m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df USING(no_clidiffusion) ");
            AddWhere(contexte, where);
            contexte.AppendFormat(") UNION ");
            contexte.AppendFormat("SELECT {1} AS key, '{0}' AS nom, SUM (CASE WHEN coalesce(getValidTelForSms(m.tel1, p.no_pays), getValidTelForSms(m.tel2, p.no_pays), null) IS NULL THEN 0 ELSE 1 END) as num ", (int)TypeInfo.N_Cl_SMS, k++);
            contexte.AppendFormat("FROM membre AS m ");
            contexte.AppendFormat("LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) ");
            contexte.AppendFormat("LEFT JOIN adresses AS a ON(a.no_adresses = fc.no_adresses) ");
            contexte.AppendFormat("LEFT JOIN pays AS p ON(p.no_pays = a.no_pays) ");
            contexte.AppendFormat("WHERE m.no_membre IN(SELECT distinct no_membre FROM membre AS m LEFT JOIN clidiffusionlien as cdf USING(no_membre) LEFT JOIN clidiffusion as df  USING(no_clidiffusion)");
            AddWhere(contexte, where);
            contexte.Append(")) AS info");
            return contexte.ToString();
        }

        /// <summary>
        /// Indique si le filtre a été modifié
        /// </summary>
        /// <returns>true si le filtre a été modifié</returns>
        public bool IsModicationFiltre()
        {
            // Reports a change when _IsModifier is set, or when AllClient, ExludeClient, the
            // filter count, or any filter's XML or Add flag differs from _ParamsOLD at the same
            // position. Reordering the same filters therefore counts as a change. Methods,
            // FiltreGeneral, Bons and filter names are not compared.
            if (_IsModifier) { return true; }
            if (_ParamsOLD.AllClient != _Params.AllClient) { return true; }
            if (_ParamsOLD.ExludeClient != _Params.ExludeClient) { return true; }
            if (_ParamsOLD.Filters.Count != _Params.Filters.Count) { return true; }
            for (int i = 0; i < _Params.Filters.Count; i++)
            {
                if (_ParamsOLD.Filters[i].XmlFilter != _Params.Filters[i].XmlFilter) { return true; }
                if (_ParamsOLD.Filters[i].Add != _Params.Filters[i].Add) { return true; }
            }
            return false;
        }




        /// <summary>
        /// Nombre de client sélectionnés par mailing SMS
        /// </summary>
        /// <param name="ContexteMetier">Contexte Métier</param>
        /// <returns>le nombre de cliens sélectionnés</returns>
        public int NombreDeClientSelectionnerSMS(ContexteMetier ContexteMetier)
        {
            // Calls GetInfoMailing, which may run the counting query again. Returns 0 when no
            // N_Cl_SMS entry exists.
            foreach (InfoMailing im in GetInfoMailing(ContexteMetier))
                if (im.TypeInfo == TypeInfo.N_Cl_SMS)
                    return Convert.ToInt32(im.Valeur);

            return 0;
        }


        /// <summary>
        /// Retourne les informations du mailing sous forme de tableau
        /// </summary>
        /// <returns>un tableau d'information du mailing</returns>
        public List<InfoMailing> GetInfoMailing(ContexteMetier ContexteMetier, bool ReCalculSelection = false, DateTime? DateCloture = null)
        {
            // Returns the statistics list, refreshed as needed. Entries of type N_Fam_Lue and
            // N_Fam_Sel are removed from the stored list. The member counts are recounted when the
            // mailing is open and its selection changed, or when ReCalculSelection forces it. The
            // voucher count is reset to 0, then recounted when vouchers are generated and the row
            // already exists. Daily sales are computed only when DateCloture is given and the
            // mailing is not yet closed. The list comes back sorted by TypeInfo.
            Dictionary<TypeInfo, InfoMailing> dic = new Dictionary<TypeInfo, InfoMailing>();
            List<InfoMailing> listsauvegarde = new List<InfoMailing>();
            foreach (InfoMailing im in _InfoMailings.ListInfoMailing)
            {
                if (im.TypeInfo == TypeInfo.N_Fam_Lue || im.TypeInfo == TypeInfo.N_Fam_Sel)
                {
                    listsauvegarde.Add(im);
                }
                else
                {
                    dic.Add(im.TypeInfo, im);
                }
            }
            if (listsauvegarde.Count > 0)
            {
                foreach (InfoMailing im in listsauvegarde)
                {
                    _InfoMailings.ListInfoMailing.Remove(im);
                }
            }

            // && binds tighter than ||, so this reads as (open and changed) or forced.
            if (!GetMailingDateClo().HasValue && IsModicationFiltre() || ReCalculSelection)
            {
                if (ReCalculSelection)
                    _IsModifier = true;
                ContexteMetier.SQLReader(String.Format("SELECT key, nom, num FROM {0} ORDER BY key", ConstructionRequete(ContexteMetier)), delegate(SQLReaderResult data)
                {
                    // The second column is the TypeInfo number and the third the count. Existing
                    // entries are updated in place and new types are appended to the stored list.
                    if (!dic.ContainsKey((TypeInfo)data.DataReader.GetInt32(1)))
                    {
                        InfoMailing info = new InfoMailing((TypeInfo)data.DataReader.GetInt32(1), data.DataReader.GetInt32(2));
                        _InfoMailings.ListInfoMailing.Add(info);
                        dic.Add(info.TypeInfo, info);
                    }
                    else
                    {
                        dic[(TypeInfo)data.DataReader.GetInt32(1)].Valeur = data.DataReader.GetInt32(2);
                    }
                });
            }
            if (dic.ContainsKey(TypeInfo.N_Bon_G))
            {
                // Reset first, so a mailing that no longer generates vouchers reports 0 rather
                // than an old count.
                dic[TypeInfo.N_Bon_G].Valeur = 0;
            }
            if (GetMailingParams().Bons != null && GetMailingParams().Bons.GenerationBon && !IsCreation())
            {
                // Counts this mailing's links whose voucher is not quarantined. The condition on
                // bon.quarantaine in WHERE also drops links with no voucher.
                ContexteMetier.SQLReader(String.Format("SELECT count(*) FROM mailingmembre LEFT JOIN bon USING(no_bon) WHERE no_mailing = {0} and bon.quarantaine = 0", GetMailingNoMailing()), delegate(SQLReaderResult data)
                {
                    if (!dic.ContainsKey(TypeInfo.N_Bon_G))
                    {
                        InfoMailing info = new InfoMailing(TypeInfo.N_Bon_G, data.DataReader.GetInt32(0));
                        _InfoMailings.ListInfoMailing.Add(info);
                        dic.Add(info.TypeInfo, info);
                    }
                    else
                    {
                        dic[TypeInfo.N_Bon_G].Valeur = data.DataReader.GetInt32(0);
                    }
                });
            }

            if (DateCloture.HasValue)
            {
                if (!GetMailingDateClo().HasValue)
                {
                    int retourclient = 0;
                    _InfoMailings.ListInfoMailingJour.Clear();
                    Dictionary<string, InfoMailingJour> dicdate = new Dictionary<string, InfoMailingJour>();
                    // Per sale date and currency, sums the sales of this mailing's members between
                    // date_exp and the closing date. The columns are quantity, pvt total,
                    // discount, (qt_vte * pv) - pvt, currency number, symbol and margin. The OR of
                    // the four quarantine flags equals 0 only when all of them are 0.
                    string query = @"
                SELECT e.date_vte, SUM(qt_vte), sum(pvt), sum(remise), sum((qt_vte * pv) - pvt), m.no_monnaies, m.t_symbole,  sum(SDIV(pvt - remise, taxe1)-(pamp * qt_vte))
                FROM detvte AS d
                LEFT JOIN ligvte AS l USING(no_ligvte)
                LEFT JOIN entvte AS e USING(no_entvte)
                LEFT JOIN magasin AS m USING(no_magasin)
                LEFT JOIN carte AS c USING(no_carte)
                LEFT JOIN mailingmembre AS mm USING(no_membre) LEFT JOIN membre AS me on(me.no_membre = mm.no_membre)
                WHERE e.date_vte >= '{0}' AND e.date_vte <= '{1}' and no_mailing = {2} AND e.quarantaine | m.quarantaine | me.quarantaine | c.quarantaine = 0 GROUP BY e.date_vte, m.no_monnaies, m.t_symbole";

                    ContexteMetier.SQLReader(String.Format(query, StringSQL.FormatSQLDate(GetMailingDateExp()), StringSQL.FormatSQLDate(DateCloture.Value), GetMailingNoMailing()), delegate(SQLReaderResult data)
                    {
                        DateTime d = data.DataReader.GetDateTime(0);
                        long l = data.DataReader.GetInt64(5);
                        // The key joins the date's default text form and the currency number. The
                        // total-sales query below builds it the same way, so both queries fill the
                        // same InfoMailingJour for a given date and currency.
                        string s = String.Format("{0}-{1}", d, l);
                        InfoMailingJour infojour = null;
                        if (!dicdate.ContainsKey(s))
                        {
                            infojour = new InfoMailingJour();
                            infojour.DateVte = d;
                            infojour.No_Monnaies = l;
                            infojour.Symbole = data.DataReader.GetString(6);
                            dicdate.Add(s, infojour);
                        }
                        else
                        {
                            infojour = dicdate[s];
                        }
                        infojour.Qte = data.DataReader.GetInt32(1);
                        infojour.Ca = data.DataReader.GetDecimal(2);
                        infojour.Remise = data.DataReader.GetDecimal(3);
                        infojour.MontantSolde = data.DataReader.GetDecimal(4);

                        
                        infojour.Marge = data.DataReader.GetDecimal(7);
                    });
                    // Number of distinct mailing members with at least one sale in the closing
                    // period, stored as N_Cl_Ret.
                    query = @"
                SELECT  count(distinct mm.no_membre)
                FROM ligvte AS l 
                LEFT JOIN entvte AS e USING(no_entvte)
                LEFT JOIN carte AS c USING(no_carte)
                LEFT JOIN mailingmembre AS mm USING(no_membre) LEFT JOIN membre AS me on(me.no_membre = mm.no_membre)
                WHERE e.date_vte >= '{0}' AND e.date_vte <= '{1}' and no_mailing = {2} AND e.quarantaine | me.quarantaine | c.quarantaine = 0 ";

                    ContexteMetier.SQLReader(String.Format(query, StringSQL.FormatSQLDate(GetMailingDateExp()), StringSQL.FormatSQLDate(DateCloture.Value), GetMailingNoMailing()), delegate(SQLReaderResult data)
                    {
                        retourclient = data.DataReader.GetInt32(0);
                    });
                    if (!dic.ContainsKey(TypeInfo.N_Cl_Ret))
                    {
                        InfoMailing info = new InfoMailing(TypeInfo.N_Cl_Ret, retourclient);
                        _InfoMailings.ListInfoMailing.Add(info);
                        dic.Add(info.TypeInfo, info);
                    }
                    else
                    {
                        dic[TypeInfo.N_Cl_Ret].Valeur = retourclient;
                    }

                    // Same sums over all sales in the period, whoever the customer. An extra 0
                    // column shifts the margin to index 8, and the results go into the T-prefixed
                    // fields for comparison with the mailing members' figures.
                    query = @"
                SELECT e.date_vte, SUM(qt_vte), sum(pvt), sum(remise), sum((qt_vte * pv) - pvt) , m.no_monnaies, m.t_symbole, 0, sum(SDIV(pvt - remise, taxe1)-(pamp * qt_vte))
                FROM detvte AS d
                LEFT JOIN ligvte AS l USING(no_ligvte)
                LEFT JOIN entvte AS e USING(no_entvte)
                LEFT JOIN magasin AS m USING(no_magasin)
                WHERE e.date_vte >= '{0}' AND e.date_vte <= '{1}' GROUP BY e.date_vte, m.no_monnaies, m.t_symbole";

                    ContexteMetier.SQLReader(String.Format(query, StringSQL.FormatSQLDate(GetMailingDateExp()), StringSQL.FormatSQLDate(DateCloture.Value)), delegate(SQLReaderResult data)
                    {
                        DateTime d = data.DataReader.GetDateTime(0);
                        long l = data.DataReader.GetInt64(5);
                        string s = String.Format("{0}-{1}", d, l);
                        InfoMailingJour infojour = null;
                        if (!dicdate.ContainsKey(s))
                        {
                            infojour = new InfoMailingJour();
                            infojour.DateVte = d;
                            infojour.No_Monnaies = l;
                            infojour.Symbole = data.DataReader.GetString(6);
                            dicdate.Add(s, infojour);
                        }
                        else
                        {
                            infojour = dicdate[s];
                        }
                        infojour.TQte = data.DataReader.GetInt32(1);
                        infojour.TCa = data.DataReader.GetDecimal(2);
                        infojour.TRemise = data.DataReader.GetDecimal(3);
                        infojour.TMontantSolde = data.DataReader.GetDecimal(4);

                        
                        infojour.TMarge = data.DataReader.GetDecimal(8);
                    });
                    // The daily list was cleared above, so it holds only this closing's rows.
                    _InfoMailings.ListInfoMailingJour.AddRange(dicdate.Values);

                }
            }

            // Sorted by the numeric TypeInfo value, so the display order follows the enum.
            _InfoMailings.ListInfoMailing.Sort(delegate(InfoMailing X, InfoMailing Y)
                {
                    return ((int)X.TypeInfo).CompareTo((int)Y.TypeInfo);
                });

            return _InfoMailings.ListInfoMailing;
        }
        public List<InfoMailingJour> GetInfoMailingJour()
        {
            // Filled only by a closing computation or by stat XML loaded with the row.
            return _InfoMailings.ListInfoMailingJour;
        }
        public void Conversion(DateTime? DateCloture, int N_Cl_Lus, int N_Cl_Sel, int N_Cl_Ret, int N_Fam_Sel, int N_Article, decimal Ca)
        {
            // Replaces date_clo and the statistics with the supplied values, with no database
            // reads. Ca is cut to an int, so 12.99 is stored as 12.
            _Mailing["date_clo"] = DateCloture;

            _InfoMailings.ListInfoMailing.Clear();
            _InfoMailings.ListInfoMailing.Add(new InfoMailing(TypeInfo.N_Cl_Lue, N_Cl_Lus));
            _InfoMailings.ListInfoMailing.Add(new InfoMailing(TypeInfo.N_Cl_Sel, N_Cl_Sel));
            _InfoMailings.ListInfoMailing.Add(new InfoMailing(TypeInfo.N_Cl_Ret, N_Cl_Ret));
            _InfoMailings.ListInfoMailing.Add(new InfoMailing(TypeInfo.Qte, N_Article));
            _InfoMailings.ListInfoMailing.Add(new InfoMailing(TypeInfo.CA, (int)Ca));

            _InfoMailings.ListInfoMailing.Sort(delegate(InfoMailing X, InfoMailing Y)
                {
                    return ((int)X.TypeInfo).CompareTo((int)Y.TypeInfo);
                });
        }
        #endregion

        /// <summary>
        /// Information sur les mailings
        /// </summary>
        public class InfoMailings : SerializableXml<InfoMailings>
        {
            /// <summary>
            /// Information général de mailing
            /// </summary>
            public List<InfoMailing> ListInfoMailing = new List<InfoMailing>();
            /// <summary>
            /// Information jour de mailing
            /// </summary>
            public List<InfoMailingJour> ListInfoMailingJour = new List<InfoMailingJour>();
        }

        /// <summary>
        /// Information général d'un mailing 
        /// </summary>
        public class InfoMailing
        {
            /// <summary>
            /// Type de l'information
            /// </summary>
            public TypeInfo TypeInfo;
            /// <summary>
            /// Valeur
            /// </summary>
            public decimal Valeur;

            /// <summary>
            /// nombre d'info
            /// </summary>
            public string Name
            {
                // The display name is the Description attribute of the TypeInfo member.
                get { return EnumDescription.ReturnDescription(TypeInfo); }
            }

            /// <summary>
            /// Constructeur par vide, nécessaire à la serailisation/unserialisation
            /// </summary>
            public InfoMailing()
            {

            }

            /// <summary>
            /// Constructeur deux paramètres
            /// </summary>
            /// <param name="TypeInfo">Type de l'information</param>
            /// <param name="Valeur">value de l'information</param>
            public InfoMailing(TypeInfo TypeInfo, int Valeur)
            {
                this.TypeInfo = TypeInfo;
                // Values are stored as decimal, even though this constructor takes an int count.
                this.Valeur = (decimal)Valeur;
            }
        }

        /// <summary>
        /// Information journalière d'un mailing 
        /// </summary>
        public class InfoMailingJour
        {
            /// <summary>
            /// Date de vente
            /// </summary>
            public DateTime DateVte;
            /// <summary>
            /// These fields hold the mailing members' sales for one date and currency, filled by
            /// the first closing query.
            /// </summary>
            public long No_Monnaies;
            public string Symbole;
            public int Qte;
            public decimal Ca;
            public decimal Remise;
            public decimal MontantSolde;
            public decimal Marge;

            /// <summary>
            /// T-prefixed fields hold all sales for the same date and currency, filled by the
            /// total-sales query, so the two groups can be compared.
            /// </summary>
            public int TQte;
            public decimal TCa;
            public decimal TRemise;
            public decimal TMontantSolde;
            public decimal TMarge;
            /// <summary>
            /// Constructeur par vide, nécessaire à la serailisation/unserialisation
            /// </summary>
            public InfoMailingJour()
            {
            }

        }


        /// <summary>
        /// Explicit interface member that forwards to the base CheckData with the same arguments.
        /// </summary>
        bool IMetierFiltreMailing.CheckData(ContexteMetier ContexteMetier, EventHandler<CheckDataEventArgs> EvCheckData)
        {
            return CheckData(ContexteMetier,EvCheckData);
        }
    }
}
