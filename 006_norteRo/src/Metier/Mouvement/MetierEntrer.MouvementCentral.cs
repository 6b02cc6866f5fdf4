/*
 * Reads stock movements (orders, receptions and store transfers) one at a time from the local
 * database and writes incoming movements back as orders, receptions, or receptions against an
 * existing order. GetMouvement finds the next header that has no tag yet and the smallest keytlr
 * above the one resolved from TaxMax. It fills a Mouvement from that header, asks MetaCentral for
 * any tag left blank, and adds detail lines only when the movement is not a cancellation.
 * ImportationMouvement handles the cancellation first and skips duplicates, then resolves store,
 * supplier and collection. It groups lines by article criteria and date, and saves them through
 * SauveReception or a MetierRecCde. Both entry methods wait on the shared Semaphore and release it
 * in finally, including on early return or exception.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using ralrifen_Systeme;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : RepMetier.CMetier, IOptionOArondi
    {
        #region INFORMATION
        [Description("Description d'un mouvement de stock")]
        public partial class Mouvement
        {
            /// <summary>
            /// Filled from date_ent for orders and receptions and from datevaleur for store
            /// movements; ImportationMouvement throws ArgumentException when it is null.
            /// </summary>
            [Description("Date du mouvement")]
            public DateTime? DateMouvment;
            /// <summary>
            /// Read with GetInt32 from code_magasin; on import it is turned back into no_magasin,
            /// and an unknown code throws ArgumentException.
            /// </summary>
            [Description("Code du magasin sur le deux systèmes")]
            public long? CodeMagasin;
            [Description("Tag de lien avec le Méta-Central")]
            public string TagMeta;
            /// <summary>
            /// Holds the linked order's tagmeta, or a tag built from its keytlr when that tagmeta
            /// is blank. On import it links a new order (Type 0), or it makes a Type 1 movement
            /// become a reception against that order.
            /// </summary>
            [Description("Tag de lien avec un autre bon au format du Méta-Central")]
            public string TagLien;
            /// <summary>
            /// GetMouvement copies this from the constant first column of whichever query matched.
            /// On import, 0 targets the entcde tables ("cde") and every other value targets the
            /// entmvt tables ("mvt").
            /// </summary>
            [Description("Catégorie de bon : 0 - Commande, 1 - réception et 2 - transfert")]
            public int Type;
            /// <summary>
            /// Stays 0 when the header query returns no row, and GetMouvement then returns null.
            /// </summary>
            [Description("Clé TLR unique")]
            public long Keytlr;
            /// <summary>
            /// Store movements (Type 2) always get AjustementTransfert, because their header query
            /// returns null in the flag_type column.
            /// </summary>
            [Description("Type d'entête du bon")]
            public TypeConvertion TypeEntete;
            /// <summary>
            /// Null when the header has no supplier; a blank supplier tag is replaced by
            /// MetaCentral.GetTag of the supplier number.
            /// </summary>
            [Description("Tag du fournisseur au format du Méta-Central")]
            public string TagFournisseur;
            [Description("Tag de la collection au foarmat du Méta-Central")]
            public string TagCollection;
            /// <summary>
            /// For store movements this is also true when the low 16 bits of soustype are all set,
            /// i.e. (soustype &amp; 65535) = 65535.
            /// </summary>
            [Description("Le bon est annulé : oui/non")]
            public bool Annulation;
            /// <summary>
            /// Filled only when a cancelled counterpart is found; a tag that MetaCentral.TagExiste
            /// accepts makes ImportationMouvement cancel that record.
            /// </summary>
            [Description("Tag de lien du bon annulé au format du Méta-Central")]
            public string TagAnnulation;
            /// <summary>
            /// Copied from the header's tag column and passed to SetAllTag when a reception is
            /// built against an order.
            /// </summary>
            [Description("Tag d'importation")]
            public string TagMvt;
            [Description("Libellé")]
            public string Libelle;

            /// <summary>
            /// Maps an order type to a conversion category. Partiel is tested first, so it wins
            /// over the ordinal comparison; any other value whose number is below Reassort becomes
            /// CdeSaison. Reassort and everything above it become CdeReassort.
            /// </summary>
            public static TypeConvertion GetTypeConvertion(TypeCde TypeCde)
            {
                if(TypeCde == TypeCde.Partiel)
                {
                    return TypeConvertion.CdePartiel;
                }
                else if((int)TypeCde < (int)TypeCde.Reassort)
                {
                    return TypeConvertion.CdeSaison;
                }
                else
                {
                    return TypeConvertion.CdeReassort;
                }
            }

            /// <summary>
            /// Named cases are matched first; any other value falls to the numeric ranges below.
            /// Example: a value numbered 100 that has no case gives Ajustement, and one numbered
            /// 300 gives Aucun.
            /// </summary>
            public static TypeConvertion GetTypeConvertion(TypeMvt TypeMvt)
            {
                switch (TypeMvt)
                {
                    case TypeMvt.Ajustement2:
                        return TypeConvertion.AI;
                    case TypeMvt.Reprise:
                    case TypeMvt.Retour:
                        return TypeConvertion.Retournisseur;
                    case TypeMvt.Reception:
                    case TypeMvt.ReceptionCde:
                        return TypeConvertion.CdeReception;
                    case TypeMvt.Historique:
                    case TypeMvt.Historique2:
                        return TypeConvertion.ChangePrix;
                }
                // These ranges apply only after the switch, so listed values such as Reception
                // never reach them even if their number is below 63.
                if ((int)TypeMvt < 63)
                    return TypeConvertion.Reception;
                if ((int)TypeMvt < 256)
                    return TypeConvertion.Ajustement;
                return TypeConvertion.Aucun;
            }

            /// <summary>
            /// Only CdeReassort and CdePartiel have their own order type; every other category,
            /// including reception and adjustment ones, returns Saison.
            /// </summary>
            public static TypeCde GetTypeCommande(TypeConvertion TypeConvertion)
            {
                switch (TypeConvertion)
                {
                    case TypeConvertion.CdeReassort:
                        return TypeCde.Reassort;
                    case TypeConvertion.CdePartiel:
                        return TypeCde.Partiel;
                }
                return TypeCde.Saison;
            }

            /// <summary>
            /// Not an exact inverse of GetTypeConvertion(TypeMvt). Historique2 and Historique both
            /// map to ChangePrix, and ChangePrix maps back to Historique; likewise Reprise and
            /// Retour both come back as Retour. Categories without a case, such as Ajustement,
            /// CdeSaison or CdeReassort, return TypeMvt.Ajustement.
            /// </summary>
            public static TypeMvt GetTypeMouvement(TypeConvertion TypeConvertion)
            {
                switch (TypeConvertion)
                {
                    case TypeConvertion.Aucun:
                        // Aucun is the only category that cannot be turned into a movement type,
                        // so it throws instead of falling through to the default.
                        throw new ArgumentException("TypeConvertion.Aucun");
                    case TypeConvertion.AI:
                        return TypeMvt.Ajustement2;
                    case TypeConvertion.Retournisseur:
                        return TypeMvt.Retour;
                    case TypeConvertion.CdeReception:
                        return TypeMvt.ReceptionCde;
                    case TypeConvertion.Reception:
                        return TypeMvt.Commande;
                    case TypeConvertion.AjustementTransfert:
                        return TypeMvt.Reception2;
                    case TypeConvertion.ChangePrix:
                        return TypeMvt.Historique;
                }
                return TypeMvt.Ajustement;
            }

            /// <summary>
            /// Returns the next unprocessed movement after the one identified by TaxMax, or null
            /// when none remains. Only stores listed in metacomportement.Magasins are searched, and
            /// only suppliers or brands whose tagmeta starts with the licence prefix are matched.
            /// With LicenceID null the prefix is empty and the pattern is just '%', so every tag
            /// matches.
            /// </summary>
            public static Mouvement GetMouvement(ContexteMetier ContexteMetier, ralrifen_Systeme.MetaCentral.MetaComportement metacomportement, string TaxMax, string LicenceID = null)
            {
                int? type;
                long? no_ent;
                long? keytlrlocal;

                try
                {
                    // Released in the finally block below, so every return path and any exception
                    // give the semaphore back.
                    Semaphore.Wait();
                    long keytlr = 0;
                    // The threshold keytlr starts at 0, so when TaxMax is not a known tag the
                    // search begins from the first record.
                    if (ralrifen_Systeme.MetaCentral.TagExiste(TaxMax))
                    {
                        keytlr = ralrifen_Systeme.MetaCentral.GetKeytlr(TaxMax, ralrifen_Systeme.MetaCentral.GetLicenceID(ContexteMetier)) ?? 0;
                    }

                    no_ent = null;
                    type = null;
                    keytlrlocal = null;
                    // Unions the three header tables, tagged 0 (entcde), 1 (entmvt) and 2
                    // (mvtmagasin). Each row must have a keytlr above the threshold, maj = 2, an
                    // empty tagmeta, no quarantine, and a store in the list. Receptions also
                    // exclude flag_type 143 and values above 256; when they have no supplier, one
                    // of their lines must belong to a matching brand. Store movements need typeent
                    // 64, 128 or 192 and a line of a matching brand. ORDER BY keytlr LIMIT 1
                    // yields at most one row: the lowest qualifying keytlr.
                    ContexteMetier.SQLReader(string.Format(
@"SELECT type, no, keytlr FROM (
SELECT 0 as type, no_entcde as no,  keytlr FROM entcde as e LEFT JOIN magasin USING(no_magasin) WHERE keytlr > {0} and keytlr is not null and code_magasin IN({1}) and maj = 2 and COALESCE(tagmeta, '') = '' and e.quarantaine = 0 and no_fournisseur IN(SELECT no_fournisseur FROM fournisseur WHERE COALESCE(tagmeta, '') like '{2}%')
UNION 
SELECT distinct 1 as type, no_entmvt as no,  keytlr FROM entmvt as e LEFT JOIN magasin USING(no_magasin) WHERE keytlr > {0} and keytlr is not null and code_magasin IN({1}) and maj = 2 and COALESCE(tagmeta, '') = '' and e.quarantaine = 0 and e.flag_type != 143 and e.flag_type <= 256 and (no_fournisseur IN(SELECT no_fournisseur FROM fournisseur WHERE COALESCE(tagmeta, '') like '{2}%') or (no_fournisseur is null and 
(SELECT count(*) FROM ligmvt as l LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) LEFT JOIN marque USING(no_marque) WHERE l.no_entmvt = e.no_entmvt and no_marque IN(SELECT no_marque FROM marque WHERE COALESCE(tagmeta, '') like '{2}%')) > 0))
UNION 
SELECT 2 as type, no_mvtmagasin as no,  keytlr FROM mvtmagasin as e LEFT JOIN magasin USING(no_magasin) WHERE keytlr > {0} and keytlr is not null and code_magasin IN({1}) and maj = 2 and COALESCE(tagmeta, '') = '' and e.quarantaine = 0 and typeent IN(64, 128, 192) and 
(SELECT count(*) FROM mvtlig as l LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) LEFT JOIN marque USING(no_marque) WHERE l.no_mvtmagasin = e.no_mvtmagasin and no_marque IN(SELECT no_marque FROM marque WHERE COALESCE(tagmeta, '') like '{2}%')) > 0
) as r ORDER BY keytlr LIMIT 1",keytlr, RepCommon.StringSQL.GenerationIN(metacomportement.Magasins), LicenceID == null ? "" : ralrifen_Systeme.MetaCentral.GetTagLike(LicenceID)
                    ), data =>
                    {
                        // Runs at most once because of LIMIT 1; the three locals stay null when
                        // nothing qualifies.
                        type = data.DataReader.GetInt32(0);
                        no_ent = data.DataReader.GetInt64(1);
                        keytlrlocal = data.DataReader.GetInt64(2);
                    });

                    // A null no_ent means no pending movement, so null is returned without any
                    // further query.
                    if(no_ent != null)
                    {
                        long? nomvtannulation;
                        string query = "";
                        string query2 = "";
                        string tablemore = "";
                        if (type != null)
                        {
                            switch (type.Value)
                            {
                                // All three header queries return the same 14 columns in the same
                                // order so that one reader callback can walk them. The columns
                                // are: type, store code, date, linked tag, linked keytlr, flag,
                                // supplier number, supplier tag, collection number, collection
                                // tag, cancellation flag, a text or number used for cancellation,
                                // tag and label.
                                case 0:
                                    query = string.Format(@"SELECT 0, code_magasin, e.date_ent,  ec.tagmeta, ec.keytlr, e.flag_type, e.no_fournisseur, f.tagmeta, e.no_collection, co.tagmeta, e.annulation, e.libelle, e.tag, e.libelle FROM entcde as e LEFT JOIN magasin USING(no_magasin) LEFT JOIN fournisseur as f USING(no_fournisseur) LEFT JOIN collection as co USING(no_collection) LEFT JOIN entcde As ec on(ec.no_entcde = e.no_entcdelien) WHERE e.no_entcde = {0}", no_ent);
                                    // Ordered quantity minus cancelled quantity is used as the
                                    // line quantity; date_liv feeds Detail.Date_Pre. The barcode
                                    // is the highest type-1 code of the article's criteria and
                                    // size.
                                    query2 = string.Format(@"SELECT
(SELECT max(code) FROM code LEFT JOIN critcode AS cc USING(no_code) WHERE type = 1 and cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille), d.qt_cde - d.qt_ann, d.pa_hc, d.pa, d.pv, date_liv
FROM entcde LEFT JOIN ligcde USING(no_entcde) LEFT JOIN detcde as d USING(no_ligcde) LEFT JOIN article AS a USING(no_article) WHERE no_entcde = {0}", no_ent);
                                    // tablemore names the header table searched later when a
                                    // cancellation is described in the label.
                                    tablemore = "entcde";
                                    break;
                                case 1:
                                    // Unlike the order query, the linked order is joined through
                                    // the reception's own no_entcde, and the detail date column is
                                    // null.
                                    query = string.Format(@"SELECT 1, code_magasin, e.date_ent, ec.tagmeta, ec.keytlr, e.flag_type, e.no_fournisseur, f.tagmeta, e.no_collection, co.tagmeta, e.annulation, e.libelle, e.tag, e.libelle  FROM entmvt as e LEFT JOIN magasin USING(no_magasin)  LEFT JOIN fournisseur as f USING(no_fournisseur) LEFT JOIN collection as co USING(no_collection) LEFT JOIN entcde As ec USING(no_entcde) WHERE no_entmvt = {0}", no_ent);
                                    query2 = string.Format(@"SELECT
(SELECT max(code) FROM code LEFT JOIN critcode AS cc USING(no_code) WHERE type = 1 and cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille), d.qt_liv, d.pa_hc, d.pa, d.pv, null
FROM entmvt LEFT JOIN ligmvt USING(no_entmvt) LEFT JOIN detmvt as d USING(no_ligmvt) LEFT JOIN article AS a USING(no_article) WHERE no_entmvt = {0}", no_ent);
                                    tablemore = "entmvt";
                                    break;
                                case 2:
                                    // Store movements have no link, flag or supplier columns, so
                                    // those are null. Column 11 holds the number of a cancelled
                                    // movement of the same typeent that points to this one,
                                    // instead of a label.
                                    query = string.Format(@"SELECT 2, code_magasin, datevaleur, null, null, null, null, null, e.no_collection, co.tagmeta, e.annulation or (soustype & 65535) = 65535, (select no_mvtmagasin from mvtmagasin as m left join mvtmagasinlien ml ON(ml.no_mvtmagasinref = m.no_mvtmagasin) WHERE ml.no_mvtmagasinvers = e.no_mvtmagasin and m.annulation = true and (m.typeent = e.typeent)), e.tag, me.libelle FROM mvtmagasin as e LEFT JOIN magasin USING(no_magasin) LEFT JOIN collection as co USING(no_collection) LEFT JOIN mvtent as me USING(no_mvtent) WHERE no_mvtmagasin = {0}", no_ent);
                                    query2 = string.Format(@"SELECT
(SELECT max(code) FROM code LEFT JOIN critcode AS cc USING(no_code) WHERE type = 1 and cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille), d.qt_mvt * d.t_sens , d.pcf, d.paht, d.pvttc, null
FROM mvtmagasin LEFT JOIN mvtlig USING(no_mvtmagasin) LEFT JOIN mvtdet as d USING(no_mvtlig) LEFT JOIN article AS a USING(no_article) WHERE no_mvtmagasin = {0}", no_ent);
                                    tablemore = "mvtmagasin";
                                    break;
                            }
                        }
                        Mouvement mvt = new Mouvement();
                        string infoannulation = "";
                        long no_collection = 0;
                        nomvtannulation = null;
                        ContexteMetier.SQLReader(query
                            , data =>
                            {
                                int i = 0;
                                // Keytlr is assigned only inside this callback; if the header
                                // query returns no row it stays 0, which the check further down
                                // uses to return null.
                                mvt.Keytlr = keytlrlocal.Value;
                                mvt.Type = data.DataReader.GetInt32(i++);
                                // The column index i is advanced with i++ after each read, so
                                // every branch below must consume exactly the same number of
                                // columns, including the skipped ones.
                                mvt.CodeMagasin = data.DataReader.GetInt32(i++);
                                mvt.DateMouvment = data.DataReader.GetDateTime(i++);
                                mvt.TagLien = null;
                                // Columns 3 and 4: a non-blank linked tag is used as is; a blank
                                // one is rebuilt from the linked keytlr in column 4. In the other
                                // two branches column 4 is skipped, so i reaches 5 on every path.
                                if (!data.DataReader.IsDBNull(i++))
                                {
                                    mvt.TagLien = data.DataReader.GetString(i - 1).Trim();
                                    if (mvt.TagLien == "")
                                    {
                                        mvt.TagLien = ralrifen_Systeme.MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(i++), ralrifen_Systeme.MetaCentral.GetLicenceID(ContexteMetier));
                                    }
                                    else
                                    {
                                        i++;
                                    }
                                }
                                else
                                {
                                    i++;
                                }
                                // Column 5 is the header flag. It is read as an order type for
                                // Type 0 and as a movement type for Type 1; a null flag, as
                                // produced for store movements, gives AjustementTransfert.
                                if (!data.DataReader.IsDBNull(i++))
                                {
                                    switch (mvt.Type)
                                    {
                                        case 0:
                                            mvt.TypeEntete = GetTypeConvertion((TypeCde)data.DataReader.GetInt32(i - 1));
                                            break;
                                        case 1:
                                            mvt.TypeEntete = GetTypeConvertion((TypeMvt)data.DataReader.GetInt32(i - 1));
                                            break;
                                    }
                                }
                                else
                                {
                                    mvt.TypeEntete = TypeConvertion.AjustementTransfert;
                                }
                                mvt.TagFournisseur = null;
                                // Columns 6 and 7: when a supplier number exists its tag is read,
                                // and a blank tag is replaced by a lookup on the number at i - 2
                                // (column 6). Without a supplier, column 7 is skipped.
                                if (!data.DataReader.IsDBNull(i++))
                                {
                                    mvt.TagFournisseur = data.DataReader.GetString(i++);
                                    if (mvt.TagFournisseur == null || mvt.TagFournisseur == "")
                                    {
                                        mvt.TagFournisseur = MetaCentral.GetTag(data.DataReader.GetInt64(i - 2), MetaCentral.GetLicenceID(ContexteMetier));
                                    }
                                }
                                else
                                {
                                    i++;
                                }
                                // Columns 8 and 9: the collection number is kept in no_collection
                                // for the cancellation lookup by code_ent. A blank collection tag
                                // is rebuilt from that number.
                                no_collection = data.DataReader.GetInt64(i++);
                                mvt.TagCollection = data.DataReader.GetString(i++);
                                if(mvt.TagCollection == null || mvt.TagCollection == "")
                                {
                                    mvt.TagCollection = MetaCentral.GetTag(no_collection, MetaCentral.GetLicenceID(ContexteMetier));
                                }
                                mvt.Annulation = data.DataReader.GetBoolean(i++);

                                // Column 11 has a different meaning per query. For store movements
                                // it is the cancelled movement's number, or null. For orders and
                                // receptions it is the label, kept in infoannulation and parsed
                                // below for a cancellation reference.
                                if (mvt.TypeEntete == TypeConvertion.AjustementTransfert)
                                {
                                    infoannulation = "";
                                    if (!data.DataReader.IsDBNull(i++))
                                    {
                                        nomvtannulation = data.DataReader.GetInt64(i - 1);
                                    }
                                    else
                                    {
                                        nomvtannulation = null;
                                    }
                                }
                                else
                                {
                                    infoannulation = data.DataReader.GetString(i++);
                                }
                                mvt.TagMvt = data.DataReader.GetString(i++);
                                // The movement's own tag is always computed from its keytlr and
                                // licence, never read from the row, since only rows with an empty
                                // tagmeta are selected.
                                mvt.TagMeta = ralrifen_Systeme.MetaCentral.GetTagKeyTlr(mvt.Keytlr, ralrifen_Systeme.MetaCentral.GetLicenceID(ContexteMetier));
                                mvt.Libelle = data.DataReader.GetString(i++);

                            });


                        // Store movement with a cancelled counterpart: its tag is used, or one
                        // built from its keytlr when the tag is blank.
                        if(nomvtannulation != null)
                        {
                            ContexteMetier.SQLReader(string.Format("SELECT tagmeta, keytlr FROM mvtmagasin WHERE no_mvtmagasin = {0}", nomvtannulation), data =>
                            {
                                mvt.TagAnnulation = data.DataReader.GetString(0);
                                if(mvt.TagAnnulation == null || mvt.TagAnnulation == "")
                                {
                                    mvt.TagAnnulation = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(1), MetaCentral.GetLicenceID(ContexteMetier));
                                }
                            });
                        }
                        else if(infoannulation != null && infoannulation.ToLower().IndexOf("annul") >= 0)
                        {
                            // The label must contain "annul" in any case and have exactly one ':'
                            // and then exactly one '-', for example "Annulation : 12-3". Labels of
                            // any other shape leave TagAnnulation unset.
                            string[] strs = infoannulation.Split(':');
                            if(strs.Length == 2)
                            {
                                strs = strs[1].Trim().Split('-');
                                if(strs.Length == 2)
                                {
                                    // The two numbers are combined as first + (second << 14). For
                                    // "12-3" this gives 12 + 3 × 16384 = 49164, which is then
                                    // looked up in the same header table and collection.
                                    long code_ent = Convert.ToInt64(strs[0]) + (Convert.ToInt64(strs[1]) << 14);
                                    ContexteMetier.SQLReader(string.Format("SELECT tagmeta, keytlr FROM {0} WHERE no_collection = {1} and code_ent = {2}", tablemore, no_collection, code_ent), data =>
                                    {
                                        mvt.TagAnnulation = data.DataReader.GetString(0);
                                        if (mvt.TagAnnulation == null || mvt.TagAnnulation == "")
                                        {
                                            mvt.TagAnnulation = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(1), MetaCentral.GetLicenceID(ContexteMetier));
                                        }
                                    });
                                }
                            }
                        }

                        // A zero Keytlr means the header callback never ran, so there is nothing
                        // to return.
                        if(mvt.Keytlr == 0)
                        {
                            return null;
                        }

                        // A cancellation is returned without detail lines, so ImportationMouvement
                        // has only the cancellation to perform for it.
                        if (MetaCentral.TagExiste(mvt.TagAnnulation) || mvt.Annulation)
                        {
                            return mvt;
                        }

                        // Detail rows come from LEFT JOINs, so a header without lines yields a row
                        // whose barcode is null; such rows are skipped before anything is read.
                        ContexteMetier.SQLReader(query2, data =>
                        {
                            int i = 0;
                            if (data.DataReader.IsDBNull(i))
                                return;
                            Detail detail = new Detail();
                            detail.Code = data.DataReader.GetString(i++).Trim();
                            // For store movements this value is already signed by t_sens, so
                            // outgoing lines arrive negative.
                            detail.Qte = data.DataReader.GetInt32(i++);
                            detail.PCF = data.DataReader.GetDecimal(i++);
                            detail.PA = data.DataReader.GetDecimal(i++);
                            detail.PV = data.DataReader.GetDecimal(i++);
                            
                            // The date column is null for receptions and store movements, so only
                            // order lines carry a Date_Pre.
                            if(!data.DataReader.IsDBNull(i++))
                            {
                                detail.Date_Pre = data.DataReader.GetDateTime(i - 1);
                            }
                            // Lines whose net quantity is zero are dropped, e.g. an order line
                            // with 5 ordered and 5 cancelled.
                            if (detail.Qte != 0)
                            {
                                mvt.Details.Add(detail);
                            }
                        });

                        return mvt;
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    Semaphore.Release();
                }  
            }
            #region IMPORT
            /// <summary>
            /// Writes a Mouvement into the local tables. It handles cancellation first, refuses
            /// duplicates, then resolves store, date, supplier and collection. Lines are grouped by
            /// critmod and date. A reception linked to a known order goes through MetierRecCde;
            /// every other case goes through SauveReception. Meta changes price handling and
            /// whether price changes are imported at all.
            /// </summary>
            public static void ImportationMouvement(ContexteMetier ContexteMetier, Mouvement Mouvement, bool Meta = true)
            {
                try
                {
                    Semaphore.Wait();
                    // Price-change movements are ignored when Meta is true and imported only when
                    // Meta is false.
                    if (Mouvement.TypeEntete == TypeConvertion.ChangePrix)
                    {
                        if (Meta)
                            return;
                    }

                    // Selects the table family: "cde" for orders, "mvt" for every other Type, used
                    // both for the cancellation lookup and the duplicate check.
                    string cde_mvt = "";
                    if (Mouvement.Type == 0)
                        cde_mvt = "cde";
                    else
                        cde_mvt = "mvt";

                    // When the cancelled counterpart is known locally it is cancelled with
                    // MetierEntrer.Annulation. If it cannot be found, the import stops here with a
                    // warning.
                    if (MetaCentral.TagExiste(Mouvement.TagAnnulation))
                    {
                        long? keyannulation = null;

                        if (Mouvement.Type == 0)
                            keyannulation = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagAnnulation, "entcde", "");
                        else
                            keyannulation = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagAnnulation, "entmvt", "");

                        if(keyannulation != null)
                        {
                            ContexteMetier.Logs.Info("Annulation de {0}", Mouvement.TagAnnulation);
                            // Execution continues after the cancellation. A movement built by
                            // GetMouvement carries no details in this case, so the empty-details
                            // check below ends the import.
                            MetierEntrer.Annulation(ContexteMetier, cde_mvt, keyannulation, null, null, Mouvement.TagMeta);
                        }
                        else
                        {
                            ContexteMetier.Logs.Warning("Annulation de {0} non trouvé", Mouvement.TagAnnulation);
                            return;
                        }
                    }
                    else if (Mouvement.Annulation)
                    {
                        // A movement flagged as cancelled but without a known counterpart tag is
                        // not imported.
                        ContexteMetier.Logs.Warning("Annulation de {0} non trouvé", Mouvement.TagAnnulation);
                        return;
                    }

                    // Nothing is written for a movement without lines.
                    if (Mouvement.Details.Count == 0)
                        return;

                    // If the movement's own tag already maps to a local header of the same family,
                    // it was imported before and is skipped.
                    if (MetaCentral.TagExiste(Mouvement.TagMeta))
                    {
                        if(MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagMeta, string.Format("ent{0}", cde_mvt), "") != null)
                        {
                            ContexteMetier.Logs.Warning("Le mouvement existe déja : {0}", Mouvement.TagMeta);
                            return;
                        }
                    }

                    // An unknown store code aborts with an exception after logging, unlike the
                    // supplier and collection lookups below, which only warn.
                    long? no_magasin = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}",
                        Mouvement.CodeMagasin));

                    if(no_magasin == null)
                    {
                        ContexteMetier.Logs.Warning("Impossible de trouver le code magasin : {0}", Mouvement.CodeMagasin);
                        throw new ArgumentException("Code magasin");
                    }

                    if (Mouvement.DateMouvment == null)
                    {
                        ContexteMetier.Logs.Warning("Acune date de définit : {0}", Mouvement.TagMeta);
                        throw new ArgumentException("Date entête");
                    }

                    // GetNoInterne is given the warning text to log when a tag is not found. A
                    // missing supplier is allowed and passed on as null.
                    long? no_fournisseur = MetaCentral.GetNoInterne(ContexteMetier, Mouvement.TagFournisseur, "fournisseur", "Impossible de trouver le fournisseur : {0}");
                    long? no_collection = MetaCentral.GetNoInterne(ContexteMetier, Mouvement.TagCollection, "collection", "Impossible de trouver le collection : {0}, le mouvement sera importé dans la première des collections en date de début");

                    // Fallback collection: the one with the earliest date_debut. With no
                    // collection at all the import ends without writing.
                    if(no_collection == null)
                    {
                        no_collection = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_collection " +
                            " FROM collection ORDER BY date_debut asc limit 1"));
                        
                        if(no_collection == null)
                        {
                            ContexteMetier.Logs.Warning("Impossible de trouver un collection");
                            return;
                        }
                    }
                    MetierEntrer command = null;
                    long? no_entcde = null;
                    // Chooses the builder. Orders get a new command, linked to TagLien when one is
                    // given. Receptions get a plain reception unless TagLien resolves to a local
                    // order; then command stays null and no_entcde drives the order-based path.
                    // Store movements always become a plain reception.
                    switch (Mouvement.Type)
                    {
                        case 0:
                            command = CreateCommand(ContexteMetier);
                            if (Mouvement.TagLien != null && Mouvement.TagLien != "")
                            {
                                command.SetNoEntcdeLienMeta(ContexteMetier, Mouvement.TagLien);
                            }
                            break;
                        case 1:
                            if (Mouvement.TagLien == null || Mouvement.TagLien.Trim() == "")
                            {
                                command = CreateReception(ContexteMetier);
                            }
                            else
                            {
                                no_entcde = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagLien, "entcde", "Impossible de trouver la commande : {0}");
                                if (no_entcde == null)
                                {
                                    command = CreateReception(ContexteMetier);
                                }
                            }
                            break;
                        case 2:
                            command = CreateReception(ContexteMetier);
                            break;
                        default:
                            break;
                    }

                    // Lines are grouped first by no_critmod and then by Date_Pre, so lines for the
                    // same article criteria and date end up in one list.
                    Dictionary<long?, Dictionary<DateTime?, List<Detail>>> dicDateDetail = new Dictionary<long?,
                        Dictionary<DateTime?, List<Detail>>>();

                    foreach (Detail detail in Mouvement.Details)
                    {
                        // The barcode is trimmed, stripped of leading zeros and has its quotes
                        // doubled before the type-1 lookup; a code with no match is logged and its
                        // line dropped.
                        long? pk_critmod = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_critmod FROM critcode LEFT JOIN code USING(no_code) WHERE code = '{0}' and type = 1",
                        detail.Code.Trim().TrimStart('0').Replace("'", "''")));
                        if (pk_critmod == null)
                        {
                            ContexteMetier.Logs.Warning("Impossible de trouver le code barres : {0}", detail.Code);
                            continue;
                        }
                        // A Dictionary rejects a null key, so a missing date becomes
                        // DateTime.MinValue and all undated lines share that group.
                        if (detail.Date_Pre == null)
                            detail.Date_Pre = DateTime.MinValue;
                        if (!dicDateDetail.ContainsKey(pk_critmod))
                            dicDateDetail.Add(pk_critmod, new Dictionary<DateTime?, List<Detail>>());
                        if (!dicDateDetail[pk_critmod].ContainsKey(detail.Date_Pre))
                            dicDateDetail[pk_critmod].Add(detail.Date_Pre, new List<Detail>());
                        dicDateDetail[pk_critmod][detail.Date_Pre].Add(detail);
                    }
                    // When no barcode matched, nothing is saved.
                    if(dicDateDetail.Count == 0)
                    {
                        return;
                    }

                    if(command != null)
                    {
                        SauveReception(ContexteMetier, command, dicDateDetail, Mouvement, no_fournisseur, no_collection, no_magasin, Meta);
                    }
                    else
                    {
                        MetierRecCde ReceptionFromCommande; // Convertion en reception d'une commande
                        ContexteMetier.Logs.Info("Réception {0} sur commande  {1}", Mouvement.TagMeta, Mouvement.TagLien);
                        // Reception on an existing order: the order is loaded, then store, date,
                        // flag, collection, tags and label are applied to every header before
                        // lines are added.
                        ReceptionFromCommande = new MetierRecCde();
                        
                        ReceptionFromCommande.AddEntCde(ContexteMetier, no_entcde);
                        if(no_fournisseur != null)
                            ReceptionFromCommande.SetFourniseurDefaut(no_fournisseur.Value);
                        ReceptionFromCommande.SetMagasinReception(no_magasin.Value);
                        ReceptionFromCommande.SetAllDateEnt(Mouvement.DateMouvment.Value);
                        ReceptionFromCommande.SetAllFlagType(TypeMvt.ReceptionCde);
                        ReceptionFromCommande.SetAllNoCollection(no_collection.Value);
                        ReceptionFromCommande.SetAllTagMeta(Mouvement.TagMeta);
                        ReceptionFromCommande.SetAllTag(Mouvement.TagMvt);
                        ReceptionFromCommande.SetAllLibelle(Mouvement.Libelle);

                        foreach (var pk_dateDetail in dicDateDetail)
                        {
                            foreach (var dateDetail in pk_dateDetail.Value)
                            {
                                foreach (var detail in dateDetail.Value)
                                {
                                    // The size is looked up separately for each line with the
                                    // type-1 code; lines whose code has no size are not added.
                                    long? no_libtaille = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_libtaille FROM critcode LEFT JOIN code USING(no_code) WHERE code = '{0}'{1}", detail.Code.Replace("'", "''"),
                                        string.Format(" and type = {0}", (int)1)));
                                    if (no_libtaille != null)
                                    {

                                        decimal? pcf = null;
                                        decimal? pa = null;
                                        decimal? pvttc = null;
                                        // Order, reception and price-change categories pass their
                                        // prices only when Meta is false. Returns and adjustments
                                        // never pass prices, and any other category passes them in
                                        // every case.
                                        switch (Mouvement.TypeEntete)
                                        {
                                            case TypeConvertion.CdeSaison:
                                            case TypeConvertion.CdeReassort:
                                            case TypeConvertion.Reception:
                                            case TypeConvertion.CdeReception:
                                            case TypeConvertion.ChangePrix:
                                            case TypeConvertion.CdePartiel:
                                                if (Meta)
                                                    break;
                                                if (detail.PCF != null)
                                                    pcf = detail.PCF.Value;
                                                if (detail.PA != null)
                                                    pa = detail.PA.Value;
                                                if (detail.PV != null)
                                                    pvttc = detail.PV.Value;
                                                break;
                                            case TypeConvertion.Retournisseur:
                                                break;
                                            case TypeConvertion.AI:
                                                break;
                                            case TypeConvertion.Ajustement:
                                                break;
                                            case TypeConvertion.AjustementTransfert:
                                                break;
                                            default:
                                                if (detail.PCF != null)
                                                    pcf = detail.PCF.Value;
                                                if (detail.PA != null)
                                                    pa = detail.PA.Value;
                                                if (detail.PV != null)
                                                    pvttc = detail.PV.Value;
                                                break;
                                        }
                                        // Each line is added under its critmod group key with the
                                        // resolved size, its quantity, the store and the chosen
                                        // prices, which stay null when not passed.
                                        ReceptionFromCommande.Add(pk_dateDetail.Key.Value, no_libtaille.Value, (int)detail.Qte, no_magasin, pcf, pa, pvttc, null);
                                    }
                                }
                            }
                        }

                        // Sauvegarde writes the reception before Cloture closes it; the order of
                        // these two calls is kept.
                        ReceptionFromCommande.Sauvegarde(ContexteMetier, null);
                        ReceptionFromCommande.Cloture(ContexteMetier);
                    }

                }
                finally
                {
                    // Releases the semaphore taken at the start of the import on every path,
                    // including the early returns and the ArgumentException throws above.
                    Semaphore.Release();
                }

            }
            #endregion
        }
        #endregion
    }
}
