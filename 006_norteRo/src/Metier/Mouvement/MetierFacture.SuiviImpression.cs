/*
 * Lists unprinted invoices with the country and mail of the party each one is addressed to, counts
 * ticket prints, and decides whether VAT applies to an invoice. The listing runs one main query,
 * then up to four batched lookups, one per recipient kind, and merges their rows back into the
 * same list by kind and id. The static ticket counter queues an increment and, on a reprint, a
 * signed duplicate row, then sends them as one replicated batch. The instance members work on the
 * in-memory invoice record and on user settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepMetier;
using RepGestionBase;
using RepCommon;
using System.Data;
using RepGestionSQL;
using TemplateObjet.SystemCaches;
using RepGestionBase.Replication;
using System.Windows.Forms;
using CustomReports;
using LoadResources;
using static RepCommon.Constantes;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : CMetier
    {
        /// <summary>
        /// Returns one InfosFacture per invoice whose dateimpression is null, with its recipient
        /// kind and id, the countries of the emitting company and shop, its count of shop
        /// movements, and the recipient's country and mail. An empty NoMagasinE or NoSocieteE skips
        /// that filter. A value that does not parse as a long writes "= NULL", which matches no row
        /// in SQL, so the list comes back empty.
        /// </summary>
        public static List<InfosFacture> GetFacturesNotPrintedForType(ContexteMetier Contexte, TypeRecepteurFacture[] WantedTypes, string NoMagasinE, string NoSocieteE)
        {
            List<InfosFacture> infosList = new List<InfosFacture>();
            StringBuilder sqlTemplate = new StringBuilder();
            sqlTemplate.Append("SELECT f.no_facture, f.no_familleclient, f.no_membre, f.no_societe, f.no_magasin, se.no_pays, me.no_pays, COUNT(mvt.no_mvtmagasin) FROM facture AS f ");
            sqlTemplate.Append("LEFT JOIN societe AS se ON (f.no_societee = se.no_societe) ");
            sqlTemplate.Append("LEFT JOIN magasin AS me ON (me.no_magasin = f.no_magasine) ");
            // The full join only feeds the COUNT in column 7. COUNT skips nulls, so an invoice
            // with no movement gets 0.
            sqlTemplate.Append("FULL JOIN mvtmagasinfacture AS mvt ON (mvt.no_facture = f.no_facture) ");
            sqlTemplate.Append("WHERE f.dateimpression IS NULL ");

            long noMagasinE;
            long noSocieteE;
            if (NoMagasinE != "")
                sqlTemplate.AppendFormat("AND f.no_magasine = {0} ", long.TryParse(NoMagasinE, out noMagasinE) ? noMagasinE.ToString() : "NULL");
            if (NoSocieteE != "")
                sqlTemplate.AppendFormat("AND f.no_societee = {0} ", long.TryParse(NoSocieteE, out noSocieteE) ? noSocieteE.ToString() : "NULL");

            var allTypes = Enum.GetValues(typeof(TypeRecepteurFacture));
            // The recipient filter is added only when a strict subset of the enum is asked for. A
            // null array, or one as long as the enum, keeps every recipient kind.
            if (WantedTypes != null && allTypes.Length > WantedTypes.Length)
            {
                int counter = 0;
                sqlTemplate.AppendFormat("and (");
                foreach (var type in WantedTypes)
                {
                    Type t = type.GetType();
                    // Each enum member carries a FieldAttribute that names the invoice column
                    // holding that recipient's id. Because of the [0] index, a member without the
                    // attribute throws here.
                    string fieldName = ((FieldAttribute)(t.GetField(Enum.GetName(t, type)).GetCustomAttributes(typeof(FieldAttribute), false)[0])).Field;

                    if (counter > 0)
                    {
                        sqlTemplate.AppendFormat(" OR ");
                    }

                    // The conditions are joined with OR, so an invoice passes if any wanted
                    // recipient column is filled.
                    sqlTemplate.AppendFormat("f.{0} IS NOT NULL", fieldName);
                    counter++;
                }
                sqlTemplate.AppendFormat(") ");
            }
            // f.annee and f.codefacture are grouped so they can be sorted on. codefacture is
            // ordered by its low 14 bits (& 16383) before the bits above (>> 14). For example,
            // 16385 sorts as (1, 1), which comes before 2, sorted as (2, 0).
            sqlTemplate.Append("GROUP BY f.no_facture, f.no_familleclient, f.no_membre, f.no_societe, f.no_magasin, se.no_pays, me.no_pays, f.annee, f.codefacture ORDER BY f.codefsoc, f.annee, f.codefacture & 16383, f.codefacture >> 14 ");

            // These lists gather recipient ids by kind so each kind is resolved with one IN query.
            // An id is added once per invoice, so it can repeat.
            List<long> magsFamille = new List<long>();
            List<long> magsMembre = new List<long>();
            List<long> magsSoc = new List<long>();
            List<long> magsMag = new List<long>();

            SQLDirectReader SqlFacture = new SQLDirectReader(Contexte.Pool, sqlTemplate.ToString());
            SqlFacture.DatasTraitment += (Reader, SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    InfosFacture infos = new InfosFacture();
                    infos.NoFacture = SqlDataResult.DataReader.GetInt64(0);

                    long noFamillecli = SqlDataResult.DataReader.GetInt64(1);
                    long noMembre = SqlDataResult.DataReader.GetInt64(2);
                    long noSoc = SqlDataResult.DataReader.GetInt64(3);
                    long noMag = SqlDataResult.DataReader.GetInt64(4);

                    infos.NoPaysSoc = SqlDataResult.DataReader.GetInt64(5);
                    infos.NoPaysMag = SqlDataResult.DataReader.GetInt64(6);
                    infos.NbMvtMagasin = SqlDataResult.DataReader.GetInt32(7);

                    // The kind is taken from the first positive id, in the order family, member,
                    // company, shop. For example, family 0, member 42, company 7 gives Client with
                    // NoEntity 42. If no id is positive, Type and NoEntity keep their defaults,
                    // the invoice is still listed, and no lookup fills its country or mail.
                    if (noFamillecli > 0)
                    {
                        magsFamille.Add(noFamillecli);
                        infos.Type = TypeRecepteurFacture.Famille;
                        infos.NoEntity = noFamillecli;
                    }
                    else if (noMembre > 0)
                    {
                        magsMembre.Add(noMembre);
                        infos.Type = TypeRecepteurFacture.Client;
                        infos.NoEntity = noMembre;
                    }
                    else if (noSoc > 0)
                    {
                        magsSoc.Add(noSoc);
                        infos.Type = TypeRecepteurFacture.Societe;
                        infos.NoEntity = noSoc;
                    }
                    else if (noMag > 0)
                    {
                        magsMag.Add(noMag);
                        infos.Type = TypeRecepteurFacture.Magasin;
                        infos.NoEntity = noMag;
                    }

                    infosList.Add(infos);
                }
            };
            // Execute must finish before the id lists are read below, since the handler fills
            // them.
            SqlFacture.Execute(Contexte.ProgressTraitment);

            if (magsFamille.Count > 0)
            {
                // The family's mail comes from its member flagged chef, and its country from the
                // family address.
                string strSql = string.Format("SELECT fc.no_familleclient, a.no_pays, m.mail FROM familleclient AS fc LEFT JOIN adresses AS a ON (fc.no_adresses = a.no_adresses) LEFT JOIN membre AS m ON (fc.no_familleclient = m.no_familleclient AND m.chef = true) WHERE fc.no_familleclient IN ({0})", StringSQL.GenerationIN(magsFamille));
                SQLDirectReader readerFamille = new SQLDirectReader(Contexte.Pool, strSql);
                readerFamille.DatasTraitment += (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        long noFamille = SqlDataResult.DataReader.GetInt64(0);
                        long noPays = SqlDataResult.DataReader.GetInt64(1);
                        string mail = SqlDataResult.DataReader.GetString(2);
                        // Each returned row is matched against the whole list, so every invoice
                        // for the same recipient gets the values.
                        foreach (InfosFacture infos in infosList)
                        {
                            if (infos.Type == TypeRecepteurFacture.Famille && infos.NoEntity == noFamille)
                            {
                                infos.NoPaysCli = noPays;
                                // An empty mail leaves MailCli as it was for families and members.
                                // The company and shop lookups below overwrite it unconditionally.
                                if (mail != "")
                                    infos.MailCli = mail;
                            }
                        }
                    }
                };
                readerFamille.Execute(Contexte.ProgressTraitment);
            }

            if (magsMembre.Count > 0)
            {
                // A member's country is taken from the address of the member's family, not from
                // the member.
                string strSql = string.Format("SELECT m.no_membre, a.no_pays, m.mail FROM membre AS m LEFT JOIN familleclient AS fc ON (m.no_familleclient = fc.no_familleclient) LEFT JOIN adresses AS a ON (fc.no_adresses = a.no_adresses) WHERE m.no_membre IN ({0})", StringSQL.GenerationIN(magsMembre));
                SQLDirectReader readerClient = new SQLDirectReader(Contexte.Pool, strSql);
                readerClient.DatasTraitment += (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        long noMembre = SqlDataResult.DataReader.GetInt64(0);
                        long noPays = SqlDataResult.DataReader.GetInt64(1);
                        string mail = SqlDataResult.DataReader.GetString(2);
                        foreach (InfosFacture infos in infosList)
                        {
                            if (infos.Type == TypeRecepteurFacture.Client && infos.NoEntity == noMembre)
                            {
                                infos.NoPaysCli = noPays;
                                if (mail != "")
                                    infos.MailCli = mail;
                            }
                        }
                    }
                };
                readerClient.Execute(Contexte.ProgressTraitment);
            }

            if (magsSoc.Count > 0)
            {
                // Companies supply their own country and mail1.
                string strSql = string.Format("SELECT s.no_societe, s.no_pays, s.mail1 FROM societe AS s WHERE s.no_societe IN ({0})", StringSQL.GenerationIN(magsSoc));
                SQLDirectReader readerSoc = new SQLDirectReader(Contexte.Pool, strSql);
                readerSoc.DatasTraitment += (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        long noSoc = SqlDataResult.DataReader.GetInt64(0);
                        long noPays = SqlDataResult.DataReader.GetInt64(1);
                        foreach (InfosFacture infos in infosList)
                        {
                            if (infos.Type == TypeRecepteurFacture.Societe && infos.NoEntity == noSoc)
                            {
                                infos.NoPaysCli = noPays;
                                infos.MailCli = SqlDataResult.DataReader.GetString(2);
                            }
                        }
                    }
                };
                readerSoc.Execute(Contexte.ProgressTraitment);
            }

            if (magsMag.Count > 0)
            {
                // Shops are resolved like companies, from their own country and mail1.
                string strSql = string.Format("SELECT m.no_magasin, m.no_pays, m.mail1 FROM magasin AS m WHERE m.no_magasin IN ({0})", StringSQL.GenerationIN(magsMag));
                SQLDirectReader readerMag = new SQLDirectReader(Contexte.Pool, strSql);
                readerMag.DatasTraitment += (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        long noMag = SqlDataResult.DataReader.GetInt64(0);
                        long noPays = SqlDataResult.DataReader.GetInt64(1);
                        foreach (InfosFacture infos in infosList)
                        {
                            if (infos.Type == TypeRecepteurFacture.Magasin && infos.NoEntity == noMag)
                            {
                                infos.NoPaysCli = noPays;
                                infos.MailCli = SqlDataResult.DataReader.GetString(2);
                            }
                        }
                    }
                };
                readerMag.Execute(Contexte.ProgressTraitment);
            }

            return infosList;
        }

        /// <summary>
        /// Increments the stored print count of the invoice. When the invoice already had a
        /// positive count, it also records a duplicate print with its reason and signs it. All
        /// changes go out in one replicated batch.
        /// </summary>
        public static void CompteTicket(ContexteMetier ContexteMetier, Int64 no_facture, string Motif)
        {
            Instructions Instructions = new Instructions();

            // The increment is only queued here. It is sent at the end, so the SELECT below reads
            // the count as it was before this call.
            Instructions.Add(new InsUpdateMagic("facture", new[] { new UField("ticket", 1, "+", "") }, no_facture.ToString()));

            Int64 ticket = 0;
            int sens = 0;
            ContexteMetier.SQLReader(string.Format("SELECT ticket, sens FROM facture WHERE no_facture = {0}", no_facture), (data) =>
            {
                ticket = data.DataReader.GetInt64(0);
                sens = data.DataReader.GetInt32(1);
            });

            // For example, a first print reads 0 and writes no duplicate, and the count becomes 1.
            // The next call reads 1 and inserts a duplicate row with ticket 1.
            if (ticket > 0)
            {
                //LIGNES DUPLICATA
                MagicField mnsDuplicata = new MagicField("no_duplicata");
                // mnsDuplicata is shared with the signing instruction so it refers to the id
                // generated by this insert. type_impression is 1 when sens >= 0 and 2 otherwise.
                // no_rev_user is read from the current user's profile.
                Instructions.Add(new InsInsertMagic("duplicata", new[]{
                mnsDuplicata,
                new Field("ticket",ticket),
                new Field("no_facture", no_facture),
                new Field("heure", StringSQL.FormatSQLDateTime(DateTime.Now)),
                new Field("type_impression", sens >= 0 ? 1 : 2),
                new Field("no_rev_user", Convert.ToInt64(ContexteMetier.SQLReader(string.Format("SELECT no_rev_user FROM profil WHERE no_profil = {0}", ContexteMetier.UserParams.No_Profil)))),
                new Field("version", LoadPack.GetVersionLong()),
                new Field("motif", Motif.Trim())
            }));

                //SIGNATURE
                Instructions.Add(new InsSignerVente("duplicata", mnsDuplicata));
            }

            // The batch goes with Finance priority as a NonMultimagPrinc job, so the increment,
            // the duplicate and its signature travel together.
            ContexteMetier.SendToReplicateur(Instructions, RepPriorities.Finance, JobTypes.NonMultimagPrinc, new string[] { }, false);
        }


        /// <summary>
        /// Unboxes the in-memory ticket value as an int.
        /// </summary>
        public int GetFactureTicket()
        {
            return ((int)this._Facture["ticket"]);
        }

        /// <summary>
        /// Increments the ticket count on the in-memory invoice only. A null value becomes 1.
        /// Nothing is written to the database here.
        /// </summary>
        public void CompteTicket()
        {
            if (this._Facture["ticket"] == null)
                this._Facture["ticket"] = 1;
            else
                this._Facture["ticket"] = GetFactureTicket() + 1;
        }

        public bool Annulation
        {
            get
            {
                return this._Annulation;
            }
        }

        /// <summary>
        /// Reads 0 when the invoice has no typeversion value.
        /// </summary>
        public int TypeVersion
        {
            get
            {
                if (_Facture["typeversion"] == null)
                    return 0;
                else
                    return ((int)_Facture["typeversion"]);
            }
        }

        /// <summary>
        /// Returns true when VAT is charged (20% per the existing comments) and false for 0%. Both
        /// countries are looked up by name in the system cache.
        /// </summary>
        public bool IsAcrifTVA(ContexteMetier ContexteMetier)
        {

            // Cancellations, and invoices with any sale line in _DicLigVte, always return true
            // before the countries are checked.
            if (Annulation || _DicLigVte.Count > 0)
            {
                return true;
            }

            Pays PaysClient = ((Pays)(ContexteMetier.UserParams.SystemCache.Pays.GetByNom((string)GetFactureVdPays(), true)));
            Pays PaysAssociation = ((Pays)(ContexteMetier.UserParams.SystemCache.Pays.GetByNom((string)GetFactureAcPays(), true)));

            // The same country number on both sides always means VAT is charged.
            if (PaysClient.No == PaysAssociation.No)//pays identique on rembourse la TVA à 20%
                return true;

            if (PaysClient.UE && PaysAssociation.UE)//pays différents en UE on ne rembourse pas la TVA
              {
                // Between two different EU countries, VAT is dropped only when TvaZeroIntra is set
                // and both intra-community VAT numbers are non-empty.
                if ((ContexteMetier.UserParams.GetBool("TvaZeroIntra"))&&
                    ((string)(GetFactureAcTvaintra()))!=""&&
                    ((string)(GetFactureVdTvaintra()))!="")
                    return false;//TVA à 0%

                return true;//TVA à 20%
            }

            //pays différents hors UE tva à 0%
            if (ContexteMetier.UserParams.GetBool("TvaZeroMonde"))//on accepte le rembourse sans SIRET, avec une TVA à 0%.
                return false;//TVA à 0%

            // This branch is reached whenever at least one of the two countries is outside the EU.
            // Without TvaZeroMonde, VAT is charged.
            return true;//TVA à 20%
        }

    }
}
