/*
 * Builds, finds and prints invoices for sale lines, store stock movements and batch runs. Creation
 * paths first look for an invoice already linked to the source row. When none exists, they read
 * the emitting store or company from the database, fill a new MetierFacture, save it, and return
 * it or its number. Printing paths build a report key from invoice type, version, international
 * flag, country suffix and the user's format number, then resolve it to a configured report
 * description through broader and broader fallbacks. Invoices are then marked printed through the
 * replicator, and AutoCreateAllFactures drives periodic batch creation from user parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepCommon;
using RepMetier;
using RepGestionSQL;
using RepGestionBase;
using System.Net.Mail;
using LoadResources;
using CustomReports;
using CustomReports.Description;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : CMetier
    {
        private TClassTable _Facture;
        #region Constructeur
        private TypeRecepteurFacture _Type;

        #region RepGestionV3
        /// <summary>
        /// Choix de l'adresse à utilsier pour l'édition d'un bon
        /// </summary>
        public long SelectedAddr;
        #endregion

        /// <summary>
        /// Set to true only by ModifyFromNoFacture and ModifyFromNoLigVte, which flag the cloned
        /// object that refers to an earlier invoice.
        /// </summary>
        private bool _Annulation;
        private RepGestionBase.Replication.InsInsertMagic InstrutionFraisService;
        private RepGestionBase.Replication.InsInsertMagic InstrutionFraisServiceLien;
        #endregion
        /// <summary>
        /// Stamps the print date of the given invoices with the current time using one conditional
        /// UPDATE, sent through the replicator with high priority and the Immediat job type rather
        /// than executed directly.
        /// </summary>
        public static void SetFacturesPrinted(ContexteMetier ctx, IEnumerable<string> Nos)
        {
            // The condition only touches rows whose print date is empty or earlier than now, so
            // repeated calls move the stamp forward; the invoice numbers are joined into the IN
            // list by StringSQL.GenerationIN.
            var update = new RepGestionBase.Replication.InstructionUpdateWithCondition("facture", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("dateimpression", DateTime.Now) }, string.Format("no_facture IN ({0}) AND (dateimpression < '{1}' OR dateimpression IS NULL)", StringSQL.GenerationIN(Nos), StringSQL.FormatSQLDate(DateTime.Now))) { Erreur = false };

            var ins = new RepGestionBase.Replication.Instructions();
            ins.Add(update);
            ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Immediat);
        }

        /// <summary>
        /// Formate un identifiant numérique pour une requête SQL
        /// </summary>
        /// <param name="value">Identifiant</param>
        /// <returns>L'identifiant formaté, ou NULL s'il n'est pas numérique</returns>
        private static string ToSQLNumber(string value)
        {
            long number;
            // Parsing as long and reprinting with the invariant culture lets only a plain integer
            // reach the SQL text: "42" gives "42", while "", "abc" or a value beyond the long
            // range gives "NULL", and a column compared with = NULL matches no row.
            if (long.TryParse(value, out number))
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        ///  Obtient le format de facture voulu
        /// </summary>
        /// <param name="ctx">Contexte Metier</param>
        /// <param name="searchedFormatName">Nom du format recherché</param>
        /// <param name="no">Numéro de format</param>
        /// <returns>Un format d'impression</returns>
        private static CustomReportDesc ObtainFactureFormat(ContexteMetier ctx, string searchedFormatName, string no = null)
        {
            // When no format number is passed, it is taken after the last underscore of the key:
            // "FACTURE_GROS_INT_2" gives "2", and a key with no underscore yields the whole key
            // because LastIndexOf returns -1.
            if (no == null)
            {
                var i = searchedFormatName.LastIndexOf('_');
                no = searchedFormatName.Substring(i + 1, searchedFormatName.Length - i - 1);
            }

            // Parameter names are looked up in lower case, so the later "_int_" tests and every
            // fallback key work on the lowered string.
            searchedFormatName = searchedFormatName.ToLower();
            string format = ctx.UserParams.GetString(CustomReport.GetParamName(searchedFormatName));
            // First fallback: the same key without the international marker, so
            // "facture_gros_int_2" is retried as "facture_gros_2".
            if (format == null || format == "")
            {
                {
                    var newFL = searchedFormatName;
                    if (newFL.Contains("_int_"))
                        newFL = newFL.Replace("_int_", "_");
                    format = ctx.UserParams.GetString(CustomReport.GetParamName(newFL));
                }
                // Second fallback drops type, version and country and tries the generic detail
                // format for the number, the international variant first when the key has one: for
                // "facture_gros_b_int_2" that is "facture_detail_int_2", then "facture_detail_2".
                if (format == null || format == "")
                {
                    if (searchedFormatName.Contains("_int_"))
                    {
                        format = ctx.UserParams.GetString(CustomReport.GetParamName("facture_detail_int_" + no));
                        if (format == null || format == "")
                            format = ctx.UserParams.GetString(CustomReport.GetParamName("facture_detail_" + no));
                    }
                    else
                        format = ctx.UserParams.GetString(CustomReport.GetParamName("facture_detail_" + no));
                    if (format == null || format == "")
                    {
                        // Last fallback reruns the whole chain with format number "1"; the
                        // recursion stops there because no is then "1", and the already lowered
                        // key is reused so only the generic lookups change.
                        if (no != "1")
                            return ObtainFactureFormat(ctx, searchedFormatName, "1");
                    }
                }
            }
            // A found parameter value is the report name handed to
            // CustomReport.GetConfigurationFor; when every level is empty the method returns null,
            // which callers must handle.
            if (format != null && format != "")
            {
                var desc = CustomReport.GetConfigurationFor(ctx, format, true);

                return desc;
            }
            return null;
        }

        /// <summary>
        /// Resolves the report description for one invoice from an InfosFacture summary: Client or
        /// Famille receivers give the wholesale key when the invoice has store movements and the
        /// detail key otherwise, and every other receiver gives the internal key.
        /// </summary>
        public static CustomReportDesc GetCustomReportDescFromFactureInfo(ContexteMetier Contexte, MetierFacture.InfosFacture Infos)
        {
            string FormatDeBase = "";
            string suffixeLngClient = "_" + Contexte.UserParams.LocalComportement.NumFormatFacture;
            string suffixInt = "";
            if (Infos.International())
            {
                suffixInt = "_INT";
            }
            // The invoice is loaded only to read TypeVersion, which adds the "_B" part of the key.
            MetierFacture Mfac = LoadFromNoFacture(Contexte, Infos.NoFacture.ToString());

            if (Infos.Type == MetierFacture.TypeRecepteurFacture.Client || Infos.Type == MetierFacture.TypeRecepteurFacture.Famille)
            {
                if (Infos.NbMvtMagasin > 0)
                {
                    FormatDeBase = "FACTURE_GROS";
                }
                else
                {
                    FormatDeBase = "FACTURE_DETAIL";
                }
            }
            else
            {
                FormatDeBase = "FACTURE_INTERNE";
            }
            // The invoice is marked printed here, before the format is resolved, so it is stamped
            // even when ObtainFactureFormat finds nothing and returns null.
            MetierFacture.SetFacturesPrinted(Contexte, new string[] { Infos.NoFacture.ToString() });

            // Each non-zero country id overwrites the previous one, so the company country wins
            // over the store country, which wins over the client country; with all three at zero
            // the suffix is empty.
            long numPays = 0;
            if (Infos.NoPaysCli != 0)
            {
                numPays = Infos.NoPaysCli;
            }
            if (Infos.NoPaysMag != 0)
            {
                numPays = Infos.NoPaysMag;
            }
            if (Infos.NoPaysSoc != 0)
            {
                numPays = Infos.NoPaysSoc;
            }

            string paysName = MetierFacture.GetPaysNomFacture(numPays);
            // Key order is base, optional "_B", optional "_INT", country suffix, then "_" and the
            // user's format number: FACTURE_DETAIL with "_INT", no country and number 3 gives
            // "FACTURE_DETAIL_INT_3"; ObtainFactureFormat relies on the number coming last.
            FormatDeBase += ((Mfac.TypeVersion == 1) ? "_B" : "") + suffixInt + paysName + suffixeLngClient;

            return ObtainFactureFormat(Contexte, FormatDeBase);
        }

        /// <summary>
        /// Obtient les objets customReports associés à la liste de facture données
        /// </summary>
        /// <param name="ctx">Contexte Metier</param>
        /// <param name="noFactures">Numero de factures</param>
        /// <returns></returns>
        public static CustomReport[] GetFacturesReports(ContexteMetier ctx, IEnumerable<string> noFactures, ref bool ModeEcole, string Motif, ManagedReports.Elements.EMElementLibrary library = null)
        {
            // A null list returns null, while an empty list yields an empty array.
            if (noFactures == null)
                return null;

            // ModeEcole is reset, then OR-ed over all invoices, so it ends true if any invoice of
            // the batch is flagged.
            ModeEcole = false;
            var s = new List<CustomReport>();
            // Invoices are grouped by report key so that each distinct key produces a single
            // report built over all of its invoice numbers.
            var formatFactures = new Dictionary<string, List<string>>();

            foreach (var f in noFactures)
            {
                var fac = LoadFromNoFacture(ctx, f);
                
                // CompteTicket runs with the caller's Motif for each invoice as it is visited,
                // before grouping and before any report is built.
                MetierFacture.CompteTicket(ctx, Convert.ToInt64(f), Motif);
                
                
                ModeEcole |= fac.GetModeEcole().Value;
                string suffixeLngClient = "_" + ctx.UserParams.LocalComportement.NumFormatFacture;
                string suffixInt = "";
                // Here the international flag comes from comparing buyer and seller country
                // strings case-insensitively, not from InfosFacture as in
                // GetCustomReportDescFromFactureInfo.
                if (fac.GetFactureAcPays().ToLower() != fac.GetFactureVdPays().ToLower())
                {
                    suffixInt = "_INT";
                }
                string FormatDeBase = "";
                // Only the three sale types are printable; any other invoice type aborts the whole
                // batch with NotImplementedException.
                switch (fac.GetFactureType())
                {
                    case MetierFacture.TypeFacture.VteDetail:
                        FormatDeBase = "FACTURE_DETAIL";
                        break;
                    case MetierFacture.TypeFacture.VteEnGros:
                        FormatDeBase = "FACTURE_GROS";
                        break;
                    case MetierFacture.TypeFacture.VteInterne:
                        FormatDeBase = "FACTURE_INTERNE";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                
                // The country id comes from GetNoPays on the invoice itself rather than from the
                // company, store, client precedence used in GetCustomReportDescFromFactureInfo.
                string paysName = GetPaysNomFacture(fac.GetNoPays(ctx));
                FormatDeBase += ((fac.TypeVersion == 1) ? "_B" : "") + suffixInt + paysName + suffixeLngClient;
                // A key seen for the first time opens a new group and later invoices with the same
                // key join it: three detail invoices and one wholesale invoice give two groups,
                // hence two reports.
                if (!formatFactures.ContainsKey(FormatDeBase))
                    formatFactures.Add(FormatDeBase, new List<string>());
                var l = formatFactures[FormatDeBase];
                l.Add(f);
            }

            // The element library is read from the database at most once per call and only when
            // there is something to print; a library passed by the caller is reused as is.
            if (formatFactures.Count > 0)
            {
                if (library == null)
                {
                    library = ManagedReports.Elements.EMElementLibrary.CreateFromBdd(ctx, false);
                }
            }

            // A missing format for any group throws, and since marking happens in the next loop,
            // none of the batch is then stamped as printed.
            foreach (var pair in formatFactures)
            {
                var format = ObtainFactureFormat(ctx, pair.Key);
                if (format != null)
                {
                    var rep = new CustomReport(format);
                    // Build receives every invoice number of the group at once, so one report
                    // covers several invoices.
                    rep.Build(ctx, library, null, pair.Value.ToArray());
                    s.Add(rep);
                }
                else
                    throw new Exception(LoadPack.Translate("Aucun modèle de document défini pour l'impression des factures !"));
            }
            // Print dates are set per group only after every report was built successfully.
            foreach (var pair in formatFactures)
            {
                MetierFacture.SetFacturesPrinted(ctx, pair.Value);
            }
            return s.ToArray();
        }
        /// <summary>
        /// Maps a country id to the country part of the report key; ids are compared as raw
        /// numbers, and any id not listed, including 0, gives an empty suffix so the key carries no
        /// country part.
        /// </summary>
        public static string GetPaysNomFacture(Int64 no_pays)
        {
            string s = "";
            switch (no_pays)
            {
                case 573440:
                case 737280:
                case 4096000:
                case 4112384:
                    s = "_TPS";
                    break;
                case 589824:
                case 622592:
                case 704512:
                    s = "_TPSTVP";
                    break;
                case 606208:
                case 638976:
                case 655360:
                case 671744:
                case 720896:
                    s = "_TVH";
                    break;
                case 688128:
                    s = "_TPSTVQ";
                    break;
                case 3637248:
                    s = "_SUISSE";
                    break;
                case 327680:
                    s = "_BELGIQUE";
                    break;
                case 2572288:
                    s = "_LUXEMBOURG";
                    break;
                default:
                    s = "";
                    break;
            }

            return s;
        }
        /// <summary>
        /// Fonction de raccourci pour obtenir le Rapport d'impresion pour cette facture
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public CustomReport GetFactureReport(ContexteMetier ctx, ref bool ModeEcole, string Motif, ManagedReports.Elements.EMElementLibrary library = null)
        {
            // obtention de la première facture
            var reps = GetFacturesReports(ctx, new string[] { Convert.ToString(this.GetFactureNoFacture()) }, ref ModeEcole, Motif, library);

            // With a single invoice number there is only one key, so at most one report comes back
            // and the first element is it.
            if (reps.Length > 0)
                return reps[0];
            else
                return null;
        }
        /// <summary>
        /// Renvoie lenuméro de Facture pour une ligne de Vente
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="no_ligvte"></param>
        /// <param name="IgnoreCanceled">True pour ignorer les facture annulées</param>
        /// <returns></returns>
        public static string GetNoFactureFromLigVte(ContexteMetier ctx, string no_ligvte, bool IgnoreCanceled)
        {
            // Stays empty when no invoice row is read, which the creation methods treat as "no
            // invoice yet".
            string facture = "";
            var sqlquery = "";
            // With IgnoreCanceled only invoices that are not cancelled and have no no_last_facture
            // count, the column the Modify methods set on an invoice that refers to an earlier
            // one; a line whose invoice was cancelled then looks uninvoiced.
            if (IgnoreCanceled)
                sqlquery = String.Format("SELECT facture.no_facture FROM ligvtefacture LEFT JOIN facture ON (ligvtefacture.no_facture = facture.no_facture) WHERE t_annulation = false and no_last_facture is null AND no_ligvte = {0}", ToSQLNumber(no_ligvte));
            else
                sqlquery = String.Format("SELECT no_facture FROM ligvtefacture WHERE no_ligvte = {0}", ToSQLNumber(no_ligvte));
            // Each row handed to the callback overwrites facture, so with several linked invoices
            // the one read last is returned.
            ctx.SQLReader(sqlquery, data =>
            {
                facture = data.DataReader.GetString(0);
            });
            return facture;
        }

        /// <summary>
        /// Crée OU recupere la facture d'une ligvte si elle existe déjà
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="no_ligvte"></param>
        /// <param name="IgnoreCanceled">Ignore les facture annulées et en génère une nouvelle</param>
        /// <returns >La facture</returns>
        public static MetierFacture CreateOrFacture(ContexteMetier ctx, string no_ligvte, DateTime? DateExigibilite, String NomClient, String Addr1, String Addr2, String Addr3, String Ville, String CodePostal, String Pays, String RaisonSociale, String NAF, String siret, String tva_intra, bool IgnoreCanceled)
        {
            // A missing sale line number gives null without touching the database.
            if (no_ligvte == null || no_ligvte == "")
                return null;

            string facture = GetNoFactureFromLigVte(ctx, no_ligvte, IgnoreCanceled);

            // FactCliMode decides whether the new invoice is issued by the company or by the
            // store; it is read even when an existing invoice is returned.
            ModeFacturationMembre activeMembre = (ModeFacturationMembre)ctx.UserParams.GetValue("FactCliMode");

            if (facture == "")
            {
                Int64 no_magasin = 0;
                Int64 no_societe = 0;

                // The sale line is joined to its sale header and store to get both emitter ids;
                // with no matching row both stay 0.
                new SQLDirectReader(ctx.Pool, string.Format("SELECT e.no_magasin, m.no_societe FROM ligvte AS l LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte) LEFT JOIN magasin AS m ON (e.no_magasin = m.no_magasin) WHERE l.no_ligvte = {0}", ToSQLNumber(no_ligvte))).OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        no_magasin = result.DataReader.GetInt64(0);
                        no_societe = result.DataReader.GetInt64(1);
                    }
                }).Execute(ctx.ProgressTraitment);

                // Creation is refused with null when the store or company is missing, when both
                // the client name and the company name are empty, or when postal code, city or
                // country is empty; an empty name with a non-empty company name still passes.
                if (no_magasin == 0 || no_societe == 0 || ((NomClient == "" && RaisonSociale == "") || (CodePostal == "" || Ville == "" || Pays == "")))
                {
                    return null;
                }

                var obj = new MetierFacture();
                // The due date defaults to now when the caller gives none.
                obj.SetFactureDateExigibilite(DateExigibilite ?? DateTime.Now);
                // Any mode other than Societe or Magasin throws before anything is saved.
                switch (activeMembre)
                {
                    case ModeFacturationMembre.Societe:
                        obj.SetFactureNoSocieteE(no_societe);
                        break;
                    case ModeFacturationMembre.Magasin:
                        obj.SetFactureNoMagasinE(no_magasin);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                obj.SetFactureAcNom(NomClient);
                obj.SetFactureAcAddr1(Addr1);
                obj.SetFactureAcAddr2(Addr2);
                obj.SetFactureAcAddr3(Addr3);
                obj.SetFactureAcCodePoste(CodePostal);
                obj.SetFactureAcVille(Ville);
                obj.SetFactureAcPays(Pays);
                obj.SetFactureAcRaisonSociale(RaisonSociale);
                obj.SetFactureAcCodeNaf(NAF);
                obj.SetFactureAcSiret(siret);
                obj.SetFactureAcTvaintra(tva_intra);

                obj.AddLigVte(ctx, Convert.ToInt64(no_ligvte));
                // Validation problems reported by ListCheckData return null before Sauvegarde, so
                // no invoice is written.
                if (obj.ListCheckData(ctx).Count > 0)
                {
                    return null;
                }
                obj.Sauvegarde(ctx, true);
                // The new number is read back after saving, and both branches return an object
                // reloaded through LoadFromNoFacture.
                facture = obj.GetFactureNoFacture().ToString();
            }

            return LoadFromNoFacture(ctx, facture);
        }


        /// <summary>
        /// Crée OU recupere la facture d'une ligvte si elle existe déjà
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="no_ligvte"></param>
        /// <param name="IgnoreCanceled">Ignore les facture annulées et en génère une nouvelle</param>
        /// <returns >La facture</returns>
        public static MetierFacture CreateOrFacture(ContexteMetier ctx, string no_ligvte, bool IgnoreCanceled, DateTime? DateExigibilite, string no_membre = null, String NomClient = null, String Addr1 = null, String Addr2 = null, String Addr3 = null, String Ville = null, String CodePostal = null, String Pays = null, String RaisonSociale = null, String NAF = null, String siret = null, String tva_intra = null)
        {
            // Same flow as the overload above, but the invoice is tied to a member and address
            // fields are optional; IgnoreCanceled is the third parameter here, so positional calls
            // must follow this order.
            if (no_ligvte == null || no_ligvte == "")
                return null;

            string facture = GetNoFactureFromLigVte(ctx, no_ligvte, IgnoreCanceled);

            ModeFacturationMembre activeMembre = (ModeFacturationMembre)ctx.UserParams.GetValue("FactCliMode");

            if (facture == "")
            {
                Int64 no_magasin = 0;
                Int64 no_societe = 0;

                // The extra join on carte supplies the member number as column 0, which shifts
                // store and company to columns 1 and 2; an explicit no_membre from the caller is
                // kept.
                new SQLDirectReader(ctx.Pool, string.Format("SELECT c.no_membre, e.no_magasin, m.no_societe FROM ligvte AS l LEFT JOIN carte AS c ON (c.no_carte = l.no_carte) LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte) LEFT JOIN magasin AS m ON (e.no_magasin = m.no_magasin) WHERE l.no_ligvte = {0}", ToSQLNumber(no_ligvte))).OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        if(no_membre == null)
                            no_membre = result.DataReader.GetString(0);
                        no_magasin = result.DataReader.GetInt64(1);
                        no_societe = result.DataReader.GetInt64(2);
                    }
                }).Execute(ctx.ProgressTraitment);

                // Unlike the other overload, address completeness is not checked; only store,
                // company and member are required.
                if (no_magasin == 0 || no_societe == 0 || no_membre == null)
                {
                    return null;
                }

                var obj = new MetierFacture();
                obj.SetFactureDateExigibilite(DateExigibilite ?? DateTime.Now);
                switch (activeMembre)
                {
                    case ModeFacturationMembre.Societe:
                        obj.SetFactureNoSocieteE(no_societe);
                        break;
                    case ModeFacturationMembre.Magasin:
                        obj.SetFactureNoMagasinE(no_magasin);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // Convert.ToInt64 requires no_membre to hold a numeric string.
                obj.SetFactureNoMembre(Convert.ToInt64(no_membre));

                obj.SetFactureAcNom(NomClient);
                obj.SetFactureAcAddr1(Addr1);
                obj.SetFactureAcAddr2(Addr2);
                obj.SetFactureAcAddr3(Addr3);
                obj.SetFactureAcCodePoste(CodePostal);
                obj.SetFactureAcVille(Ville);
                obj.SetFactureAcPays(Pays);
                obj.SetFactureAcRaisonSociale(RaisonSociale);
                obj.SetFactureAcCodeNaf(NAF);
                obj.SetFactureAcSiret(siret);
                obj.SetFactureAcTvaintra(tva_intra);

                obj.AddLigVte(ctx, Convert.ToInt64(no_ligvte));
                if (obj.ListCheckData(ctx).Count > 0)
                {
                    return null;
                }
                obj.Sauvegarde(ctx, true);
                facture = obj.GetFactureNoFacture().ToString();
            }

            return LoadFromNoFacture(ctx, facture);
        }


        /// <summary>
        /// Crée OU renvoi la facture d'un transfert si il existe déjà
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="no_mvtmagasin"></param>
        /// <param name="DateExigibilite"></param>
        /// <returns></returns>
        public static string CreateOrReturnNoFactureTra(ContexteMetier ctx, string no_mvtmagasin, DateTime? DateExigibilite)
        {
            // Returns an invoice number rather than an object for a store movement: an existing
            // link in mvtmagasinfacture is reused, otherwise an invoice is created.
            if (no_mvtmagasin == null || no_mvtmagasin == "")
                return null;
            string facture = null;

            new SQLDirectReader(ctx.Pool, String.Format("SELECT no_facture FROM mvtmagasinfacture WHERE mvtmagasin = {0}", ToSQLNumber(no_mvtmagasin))).OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
            {
                while (result.DataReader.Read())
                {
                    facture = result.DataReader.GetString(0);
                }
            }).Execute(ctx.ProgressTraitment);

            if (facture == null)
            {
                // Two separate settings apply: FactTraMode for transfers between stores and
                // FactTraMembreMode for sales to members.
                ModeFacturationTra modeTra = (ModeFacturationTra)ctx.UserParams.GetValue("FactTraMode");
                ModeFacturationTra modeGros = (ModeFacturationTra)ctx.UserParams.GetValue("FactTraMembreMode");

                Int64 no_emet = 0;
                Int64 no_recept = 0; ;
                bool gros = false;
                // Only the movement row whose maj equals 2 is read; when none matches, both ids
                // stay 0 and the method returns null.
                var SQLString = string.Format("SELECT mm.no_magasin, mage.no_societe, mm.typeent, mm.no_magasinlien, magr.no_societe, me.no_membre, mm.maj FROM mvtmagasin AS mm LEFT JOIN magasin AS mage ON (mm.no_magasin = mage.no_magasin) LEFT JOIN magasin AS magr ON (mm.no_magasinlien = magr.no_magasin) LEFT JOIN mvtent AS me ON (mm.no_mvtent = me.no_mvtent) WHERE mm.no_mvtmagasin = {0} AND mm.maj = {1}", ToSQLNumber(no_mvtmagasin), 2);
                new SQLDirectReader(ctx.Pool, SQLString).OnData(delegate(SQLDirectReader reader, SQLReaderResult result)
                {
                    while (result.DataReader.Read())
                    {
                        // The movement type picks the parties: a stock emission bills the
                        // receiving store (column 3) or its company (column 4) from the emitting
                        // store (0) or company (1), and a client sale is wholesale and bills the
                        // member (column 5), with the emitter chosen by FactTraMembreMode; other
                        // types leave both ids at 0.
                        switch ((MetierMvt.TypeRealMvt)result.DataReader.GetInt32(2))
                        {
                            case MetierMvt.TypeRealMvt.EmissionStock:
                                if (modeTra == ModeFacturationTra.Magasin)
                                {
                                    no_emet = result.DataReader.GetInt64(0);
                                    no_recept = result.DataReader.GetInt64(3);
                                }
                                else
                                {
                                    no_emet = result.DataReader.GetInt64(1);
                                    no_recept = result.DataReader.GetInt64(4);
                                }
                                break;
                            case MetierMvt.TypeRealMvt.VenteClient:
                                gros = true;
                                if (modeGros == ModeFacturationTra.Magasin)
                                {
                                    no_emet = result.DataReader.GetInt64(0);
                                    no_recept = result.DataReader.GetInt64(5);
                                }
                                else
                                {
                                    no_emet = result.DataReader.GetInt64(1);
                                    no_recept = result.DataReader.GetInt64(5);
                                }
                                break;
                        }
                    }
                }).Execute(ctx.ProgressTraitment);

                // Without both an emitter and a receiver nothing is created.
                if (no_emet == 0 || no_recept == 0)
                {
                    return null;
                }
                else
                {
                    var obj = new MetierFacture();
                    obj.SetFactureDateExigibilite(DateExigibilite ?? DateTime.Now);
                    // For wholesale the receiver is the member; for a transfer it is the linked
                    // store or company matching the transfer mode, and an unexpected mode throws.
                    if (gros)
                    {
                        switch (modeGros)
                        {
                            case ModeFacturationTra.Societe:
                                obj.SetFactureNoSocieteE(no_emet);
                                break;
                            case ModeFacturationTra.Magasin:
                                obj.SetFactureNoMagasinE(no_emet);
                                break;
                            default:
                                throw new NotImplementedException();
                        }

                        obj.SetFactureNoMembre(ctx, no_recept);
                    }
                    else
                    {
                        switch (modeTra)
                        {
                            case ModeFacturationTra.Societe:
                                obj.SetFactureNoSocieteE(no_emet);
                                obj.SetFactureNoSociete(ctx, no_recept);
                                break;
                            case ModeFacturationTra.Magasin:
                                obj.SetFactureNoMagasinE(no_emet);
                                obj.SetFactureNoMagasin(ctx, no_recept);
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                    }
                    // Any failure while attaching the movement returns null before Sauvegarde, so
                    // no invoice is saved.
                    try
                    {
                        obj.AddMvtMagasin(ctx, Convert.ToInt64(no_mvtmagasin));
                    }
                    catch
                    {
                        return null;
                    }
                    obj.Sauvegarde(ctx, true);
                    facture = obj.GetFactureNoFacture().ToString();

                }
            }

            // Null means no invoice could be found or created; otherwise this is the existing or
            // newly saved number.
            return facture;
        }

        /// <summary>
        /// Retourne un objet MetierFacture son noFacture.
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_Facture"></param>
        public static MetierFacture LoadFromNoFacture(ContexteMetier Contexte, string No_Facture)
        {
            
            // Always returns the object, never null; a non-numeric number becomes NULL in the
            // filter, so the Load query matches no row.
            var FactureObj = new MetierFacture();
            FactureObj.Load(Contexte, new ChampWhere("facture", String.Format("facture.no_facture = {0}", ToSQLNumber(No_Facture))));
            

            return FactureObj;
        }

        /// <summary>
        /// Retourne un objet MetierFacture Valide pour cette LigVte.
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_LigVte"></param>
        public static MetierFacture LoadFromNoLigVte(ContexteMetier Contexte, string No_LigVte)
        {
            var FactureObj = new MetierFacture();

            // Uses the same filter as GetNoFactureFromLigVte with IgnoreCanceled: not cancelled
            // and no no_last_facture.
            FactureObj.Load(Contexte, new ChampWhere("facture", String.Format("facture.no_facture in (SELECT no_facture FROM LigVteFacture WHERE no_ligvte = {0}) AND facture.t_annulation = false and facture.no_last_facture is null", ToSQLNumber(No_LigVte))));

            return FactureObj;
        }


        /// <summary>
        /// Retourne un objet MetierFacture correspondant à l'annulation de la facture "No_Facture".
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_Facture"></param>
        public static MetierFacture ModifyFromNoFacture(ContexteMetier Contexte, string No_Facture)
        {
            // Loads the invoice, turns the object into a new copy with CloneNew, links the copy to
            // the original through no_last_facture, and flags it with _Annulation.
            var FactureObj = new MetierFacture();
            FactureObj.Load(Contexte, new ChampWhere("facture", String.Format("facture.no_facture = {0}", ToSQLNumber(No_Facture))));
            FactureObj.CloneNew();
            // Int64.Parse throws on a non-numeric number, whereas the filter above would simply
            // have matched nothing.
            FactureObj.SetFactureNoLastFacture(Contexte, Int64.Parse(No_Facture));
            FactureObj._Annulation = true;
            return FactureObj;
        }

        /// <summary>
        /// Retourne un objet MetierFacture pour la ligne de vente "No_LigVte".
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_LigVte"></param>
        public static MetierFacture ModifyFromNoLigVte(ContexteMetier Contexte, string No_LigVte)
        {
            var FactureObj = new MetierFacture();
            FactureObj.Load(Contexte, new ChampWhere("facture", String.Format("facture.no_facture in (SELECT no_facture FROM LigVteFacture WHERE no_ligvte = {0}) AND facture.t_annulation = false and facture.no_last_facture is null", ToSQLNumber(No_LigVte))));
            // The loaded invoice's number is captured before CloneNew so the link refers to the
            // loaded row, whatever CloneNew changes on the object.
            var last = FactureObj.GetFactureNoFacture();
            FactureObj.CloneNew();
            FactureObj.SetFactureNoLastFacture(Contexte, last);
            FactureObj._Annulation = true;
            return FactureObj;
        }

        /// <summary>
        /// Génère l'ensemble des factures correspondant à l'intervalle de temps renseigné dans les préférences.
        /// </summary>
        /// <param name="Contexte"></param>
        public static void AutoCreateAllFactures(ContexteMetier Contexte)
        {
            // Batch invoicing is skipped entirely when IsolatedMode or ModeEcoleCaisse is set.
            if (Contexte.IsolatedMode || Contexte.ModeEcoleCaisse)
                return;
            // All logging of the run goes into the scope opened by UseLog and closed at the end of
            // the using block.
            using (Contexte.UseLog("Facturation auto", true, true, false, false, null))
            {
                var logs = Contexte.Logs;
                List<string> FactureCliGenerateds = new List<string>();
                var dateNow = DateTime.Today;
                // Sale-line invoices: the period comes from FactDebitInterval with its week or
                // month start, anchored on today.
                if (Contexte.UserParams.GetBool("AutoFactDebit"))
                { // Vente au détail
                    MetierFacture.IntervaleFacturation intervale = (IntervaleFacturation)Contexte.UserParams.GetValue("FactDebitInterval");
                    int debitDelay = Contexte.UserParams.GetInt32("FactDebitDelay");
                    bool debitOnlyCredit = Contexte.UserParams.GetBool("FactDebitOnlyCredit");
                    MetierFacture.ModeFacturationMembre modeCliente = (ModeFacturationMembre)Contexte.UserParams.GetValue("FactCliMode");
                    System.DayOfWeek FactDebitStartWeek = (System.DayOfWeek)Contexte.UserParams.GetValue("FactDebitWeekStart");
                    int FactDebitMonthStart = Contexte.UserParams.GetInt32("FactDebitMonthStart");
                    var dates = GetDatesWithIntervaleFacturation(intervale, dateNow, FactDebitStartWeek, FactDebitMonthStart);
                    FactureCliGenerateds.AddRange(AutoCreateFactDebits(Contexte, dates.Item1, dates.Item2, debitOnlyCredit, modeCliente, debitDelay));
                    // For a daily interval the 59 previous days are also processed one by one (i
                    // from 1 to 59), so days not covered by earlier runs are handled too; other
                    // intervals process only the current period.
                    if (intervale == IntervaleFacturation.Journaliere)
                    {
                        for (int i = 1; i < 60; ++i)
                        {
                            dates = GetDatesWithIntervaleFacturation(intervale, dateNow.AddDays(-i), FactDebitStartWeek, FactDebitMonthStart);
                            FactureCliGenerateds.AddRange(AutoCreateFactDebits(Contexte, dates.Item1, dates.Item2, debitOnlyCredit, modeCliente, debitDelay));
                        }
                    }
                    Contexte.Logs.Debug("Création de {0} factures de ventes au détail", FactureCliGenerateds.Count);
                }
                List<string> FactureTraGenerateds = new List<string>();
                bool autoFactTraNoCoef = Contexte.UserParams.GetBool("AutoFactTraNoCoef");
                bool autoFactTra = Contexte.UserParams.GetBool("AutoFactTra");
                // Transfer invoicing runs if either AutoFactTra or AutoFactTraNoCoef is set, and
                // both flags are passed to AutoCreateFactTra; its false argument differs from the
                // true passed by the member-sale call below.
                if (autoFactTra || autoFactTraNoCoef)
                {
                    MetierFacture.IntervaleFacturation intervaleTra = (IntervaleFacturation)Contexte.UserParams.GetValue("FactTraInterval");
                    MetierFacture.ModeFacturationTra modeTra = (ModeFacturationTra)Contexte.UserParams.GetValue("FactTraMode");
                    System.DayOfWeek FactTraStartWeek = (DayOfWeek)Contexte.UserParams.GetValue("FactTraWeekStart");
                    int FactTraMonthStart = Contexte.UserParams.GetInt32("FactTraMonthStart");
                    int factTraDelay = Contexte.UserParams.GetInt32("FactTraDelay");
                    var dates = GetDatesWithIntervaleFacturation(intervaleTra, dateNow, FactTraStartWeek, FactTraMonthStart);
                    FactureTraGenerateds.AddRange(AutoCreateFactTra(Contexte, dates.Item1, dates.Item2, modeTra, factTraDelay, false, autoFactTra, autoFactTraNoCoef));
                    if (intervaleTra == IntervaleFacturation.Journaliere)
                    {
                        for (int i = 1; i < 60; ++i)
                        {
                            dates = GetDatesWithIntervaleFacturation(intervaleTra, dateNow.AddDays(-i), FactTraStartWeek, FactTraMonthStart);
                            FactureTraGenerateds.AddRange(AutoCreateFactTra(Contexte, dates.Item1, dates.Item2, modeTra, factTraDelay, false, autoFactTra, autoFactTraNoCoef));
                        }
                    }
                    Contexte.Logs.Debug("Création de {0} factures de ventes internes", FactureTraGenerateds.Count);
                }
                List<string> FactureGrosGenerateds = new List<string>();
                if (Contexte.UserParams.GetBool("AutoFactTraMembre"))
                {
                    MetierFacture.IntervaleFacturation intervaleTraGros = (IntervaleFacturation)Contexte.UserParams.GetValue("FactTraMembreInterval");
                    MetierFacture.ModeFacturationTra modeTraGros = (ModeFacturationTra)Contexte.UserParams.GetValue("FactTraMembreMode");
                    int factTraMembreDelay = Contexte.UserParams.GetInt32("FactTraMembreDelay");
                    System.DayOfWeek FactTraMembreStartWeek = (DayOfWeek)Contexte.UserParams.GetValue("FactTraMembreWeekStart");
                    int FactTraMembreMonthStart = Contexte.UserParams.GetInt32("FactTraMembreMonthStart");
                    // The member-sale block uses the overload without an explicit date, and its
                    // daily loop uses DateTime.Today directly instead of dateNow; the two differ
                    // only if the run crosses midnight.
                    var dates = GetDatesWithIntervaleFacturation(intervaleTraGros, FactTraMembreStartWeek, FactTraMembreMonthStart);
                    FactureGrosGenerateds.AddRange(AutoCreateFactTra(Contexte, dates.Item1, dates.Item2, modeTraGros, factTraMembreDelay, true));
                    if (intervaleTraGros == IntervaleFacturation.Journaliere)
                    {
                        for (int i = 1; i < 60; ++i)
                        {
                            dates = GetDatesWithIntervaleFacturation(intervaleTraGros, DateTime.Today.AddDays(-i), FactTraMembreStartWeek, FactTraMembreMonthStart);
                            FactureGrosGenerateds.AddRange(AutoCreateFactTra(Contexte, dates.Item1, dates.Item2, modeTraGros, factTraMembreDelay, true));
                        }
                    }
                    Contexte.Logs.Debug("Création de {0} factures de ventes en gros", FactureGrosGenerateds.Count);
                }
                // The info log lists the generated numbers only when at least one invoice was
                // created in any category.
                if (FactureCliGenerateds.Count > 0 || FactureTraGenerateds.Count > 0 || FactureGrosGenerateds.Count > 0)
                {
                    logs.Info(LoadPack.Translate("Génération automatique de factures"));
                    if (FactureCliGenerateds.Count > 0)
                    {
                        logs.Info(LoadPack.StringFormat("Création de {0} factures de ventes au détail : {1}", FactureCliGenerateds.Count, StringSQL.GenerationINCote(FactureCliGenerateds)));
                    }
                    if (FactureTraGenerateds.Count > 0)
                    {
                        logs.Info(LoadPack.StringFormat("Création de {0} factures de ventes internes : {1}", FactureTraGenerateds.Count, StringSQL.GenerationINCote(FactureTraGenerateds)));
                    }
                    if (FactureGrosGenerateds.Count > 0)
                    {
                        logs.Info(LoadPack.StringFormat("Création de {0} factures de ventes en gros : {1}", FactureGrosGenerateds.Count, StringSQL.GenerationINCote(FactureGrosGenerateds)));
                    }
                }
            }
        }
    }
}
