/*
 * Checks stock alerts at a set interval, records which articles trigger them and mails a summary.
 * EntryPoint is called repeatedly but only works every N calls, where N is the user parameter
 * IntervalleVerifAlertesStock. On a working call it reads every alerte row that is not in
 * quarantine and is still inside its day window into a dictionary keyed by alert number. For each
 * alert it removes alerte_article links whose article no longer passes the alert's filter. It then
 * compares each article's sales since the alert date with its stock, using the alert type and
 * coefficient, inserts or updates alerte_article rows, and mails the lines gathered so far. One
 * pooled connection is held for the whole pass and released in the finally block.
 */
using logger;
using Filters;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using TemplateObjet;
using System.Data;
using norteRo.Metier.Mouvement;

namespace norteRo.StockMini
{
    public class ScanStockIdealAlerts
    {
        /// <summary>
        /// Supplies a fresh RepEnvironment on each call and again for the mail context.
        /// </summary>
        private RepGestionBase.ReplicationDaemon _ParentDaemon;

        /// <summary>
        /// Progress handle passed to every reader and Operation, and polled by CancelCheck inside
        /// the read loops.
        /// </summary>
        private TemplateObjet.ProgressTraitment _Traitment;

        /// <summary>
        /// Counts calls between two working passes; reset to 0 each time a pass runs.
        /// </summary>
        private int _NbTicks;

        public ScanStockIdealAlerts(TemplateObjet.ProgressTraitment Traitment, RepGestionBase.ReplicationDaemon ParentDaemon)
        {
            _ParentDaemon = ParentDaemon;
            _Traitment = Traitment;
        }

        public void EntryPoint()
        {
            // The environment is created before the interval test because the interval is read
            // from its UserParams.
            RepEnvironment contexte = _ParentDaemon.CreateEnvironment();
            
            _NbTicks++;
            // Example with an interval of 5: calls 1 to 4 return here and call 5 runs the scan.
            // With an interval of 1 or less the counter is never below it, so every call runs.
            if (_NbTicks > 0 && _NbTicks < contexte.UserParams.GetInt32("IntervalleVerifAlertesStock"))
            {
                return;
            }
            _NbTicks = 0;


            // This connection is shared by the first alert read and by every Operation below, and
            // it must be given back with Delock, which the finally block does on every exit path.
            DbConnection SqlDirect = contexte.Daemon.SqlPool.GetConnection(_Traitment);
            try
            {
                Dictionary<string, Alerte> dicoAlertes = new Dictionary<string, Alerte>();
                List<string> listeAlertes = new List<string>();
                // An alert stays active while date plus nb_jours has not passed, so date D with
                // nb_jours 10 runs through D + 10; nb_jours = 0 keeps it active with no end.
                string sqlRequestAlertes = "SELECT a.no_alerte, a.date, a.filtre, a.nb_jours, a.type_alerte, a.valeur, a.libelle FROM alerte AS a WHERE a.quarantaine = 0 " +
                 " AND (a.date + a.nb_jours >= current_date OR a.nb_jours = 0)";
                
                SQLDirectReader reader = new SQLDirectReader(SqlDirect, sqlRequestAlertes);
                // Columns are read by position, in the SELECT order. Dictionary.Add throws if the
                // same no_alerte comes back twice.
                reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        _Traitment.CancelCheck();
                        Alerte al = new Alerte();
                        al.date = SqlDataResult.DataReader.GetDateTime(1);
                        al.XmlFilter = SqlDataResult.DataReader.GetString(2);
                        al.jours = SqlDataResult.DataReader.GetInt32(3);
                        al.type = (TypeAlerte)SqlDataResult.DataReader.GetInt32(4);
                        // The valeur column holds the XML of a ParamsAlerte, which gives the
                        // coefficient used in the comparisons below.
                        al.param = ParamsAlerte.LoadFromXML(SqlDataResult.DataReader.GetString(5));
                        al.libelle = SqlDataResult.DataReader.GetString(6);

                        dicoAlertes.Add(SqlDataResult.DataReader.GetString(0), al);
                    }
                };
                reader.Execute(_Traitment);
            
                foreach (KeyValuePair<string, Alerte> kvp in dicoAlertes)
                {
                    string noAlerte = kvp.Key;
                    StringBuilder sqlReq = new StringBuilder();
                    // Columns in order: sales summed (0 when there are none), article, stock with
                    // negatives counted as 0, this alert's existing link (empty when there is
                    // none), then the model code, size label and store name used in the mail text.
                    sqlReq.Append("SELECT COALESCE(SUM(dv.qt_vte), 0), a.no_article, GREATEST(a.stock, 0), aa.no_alerte_article, m.code_modele, lt.libelle, mag.nom ");
                    sqlReq.Append("FROM article AS a ");
                    // Only sales with maj = 2 made after the alert date are summed. Articles with
                    // no sale in that period are kept, with a total of zero.
                    sqlReq.AppendFormat("LEFT JOIN detvte AS dv ON (a.no_article = dv.no_article AND dv.date_vte > '{0}' AND dv.maj = 2) ", StringSQL.FormatSQLDate(kvp.Value.date));
                    sqlReq.Append("LEFT JOIN critmod AS c ON (a.no_critmod = c.no_critmod) ");
                    sqlReq.Append("LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) ");
                    // The join is limited to the current alert, so aa.no_alerte_article is this
                    // alert's link for the article, if one exists.
                    sqlReq.AppendFormat("LEFT JOIN alerte_article AS aa ON (a.no_article = aa.no_article AND aa.no_alerte = '{0}') ", kvp.Key);
                    sqlReq.Append("LEFT JOIN libtaille AS lt ON (a.no_libtaille = lt.no_libtaille) ");
                    sqlReq.Append("LEFT JOIN magasin AS mag ON (a.no_magasin = mag.no_magasin) ");
                    // FilterQuery is given the FROM and JOIN text built so far, then the alert's
                    // XML filter is set; SQLFilter is read only after both steps.
                    FilterComponent filterComponent = new UserFilterComponent(new SqlDirectConnection(contexte.Daemon.SqlPool, SqlDirect), contexte.UserParams, "");
                    filterComponent.FilterQuery(sqlReq.ToString());
                    filterComponent.XMLFilter = kvp.Value.XmlFilter;
                    // Articles already flagged for this alert are left out, so they do not trigger
                    // again; an article with no link counts as not flagged.
                    sqlReq.Append("WHERE (COALESCE(aa.enAlerte, false) = false) ");
                    if (filterComponent.SQLFilter != "")
                    {
                        sqlReq.Append(" AND ");
                        sqlReq.Append(filterComponent.SQLFilter);
                    }
                    // Grouping gives one row per article, with the sales summed.
                    sqlReq.Append("GROUP BY aa.no_alerte, a.no_article, GREATEST(a.stock, 0), aa.no_alerte_article, m.code_modele, lt.libelle, mag.nom");
                    
                    // Finds this alert's links whose article is no longer returned by the alert
                    // filter. When the filter is empty, the test becomes 1=1, so only links to
                    // articles missing from the article table are found.
                    StringBuilder sqlDelete = new StringBuilder("SELECT DISTINCT no_alerte_article FROM alerte_article AS aa ");
                    sqlDelete.Append("WHERE aa.no_article NOT IN (SELECT a.no_article FROM article AS a ");
                    sqlDelete.Append("LEFT JOIN detvte AS dv ON (a.no_article = dv.no_article) ");
                    sqlDelete.Append("LEFT JOIN critmod AS c ON (a.no_critmod = c.no_critmod) ");
                    sqlDelete.Append("LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) ");
                    sqlDelete.Append("LEFT JOIN libtaille AS lt ON (a.no_libtaille = lt.no_libtaille) ");
                    sqlDelete.Append("LEFT JOIN magasin AS mag ON (a.no_magasin = mag.no_magasin) ");
                    sqlDelete.AppendFormat("WHERE {0}) AND aa.no_alerte = {1}", filterComponent.SQLFilter != "" ? filterComponent.SQLFilter : "1=1", noAlerte);
                    List<string> noAlerteArtADel = new List<string>();
                    SQLDirectReader sqlreader = new SQLDirectReader(contexte.Daemon.SqlPool, sqlDelete.ToString());
                    sqlreader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            noAlerteArtADel.Add(SqlDataResult.DataReader.GetString(0));
                        }
                    };
                    sqlreader.Execute(_Traitment);
                    

                    Instructions instructions = new Instructions();
                    // Deletes are sent in batches of 30: once the list passes 29 it is executed
                    // and a new list starts. For example, 65 links give batches of 30, 30 and then
                    // 5 from the block below.
                    foreach (string alerteart in noAlerteArtADel)
                    {
                        instructions.Add(new InstructionDelete("alerte_article", alerteart));
                        if (instructions.Count > 29)
                        {
                            new Operation
                            {
                                Instructions = { instructions }
                            }.TraitementOperation(_Traitment, contexte, SqlDirect);
                            instructions = new Instructions();
                        }
                    }
                    // Sends whatever is left after the last full batch.
                    if (instructions.Count > 0)
                    {
                        new Operation
                        {
                            Instructions = { instructions }
                        }.TraitementOperation(_Traitment, contexte, SqlDirect);
                    }


                    Instructions instructionsAlertes = new Instructions();

                    // Reused for every update: re-flags an existing link and restarts its
                    // date_debut at the time of the scan.
                    Fields champsUpdate = new Fields();
                    champsUpdate.Add(new Field("enalerte", true));
                    champsUpdate.Add(new Field("date_debut", StringSQL.FormatSQLDateTime(DateTime.Now)));

                    // Base fields for a new link. Each row read below adds its article field to
                    // this same collection.
                    Fields champsInsert = new Fields();
                    champsInsert.Add(new Field("no_alerte", kvp.Key));
                    champsInsert.Add(new Field("date_debut", StringSQL.FormatSQLDateTime(DateTime.Now)));
                    champsInsert.Add(new Field("enalerte", true));
                    SQLDirectReader reader2 = new SQLDirectReader(contexte.Daemon.SqlPool, sqlReq.ToString());
                    reader2.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            _Traitment.CancelCheck();
                            int qtVte = SqlDataResult.DataReader.GetInt32(0);
                            string noArt = SqlDataResult.DataReader.GetString(1);
                            // Stock plus the units sold since the alert date. Example: stock 4 and
                            // 6 sold give dispo 10.
                            int dispo = SqlDataResult.DataReader.GetInt32(2) + qtVte;
                            string noalerteArt = SqlDataResult.DataReader.GetString(3);
                            champsInsert.Add(new Field("no_article", noArt));

                            switch (dicoAlertes[noAlerte].type)
                            {
                                case TypeAlerte.PourcentVentesStock:
                                    // Triggers when sales exceed coefficient × dispo. Example:
                                    // coefficient 0.5, dispo 10 and 6 sold: 6 > 5, so it triggers.
                                    if (qtVte > dicoAlertes[noAlerte].param.Coefficient * dispo)
                                    {
                                        listeAlertes.Add(string.Format("Une alerte de type '{0}' a été déclenchée sur le modèle {1} de taille {2} pour le magasin {3}.",
                                            kvp.Value.libelle, SqlDataResult.DataReader.GetString(4), SqlDataResult.DataReader.GetString(5), SqlDataResult.DataReader.GetString(6)));
                                        // With no link yet a new row is inserted; otherwise the
                                        // existing unflagged link is updated.
                                        if (string.IsNullOrEmpty(noalerteArt))
                                        {
                                            instructionsAlertes.Add(new InstructionInsert("alerte_article", champsInsert));
                                        }
                                        else
                                        {
                                            instructionsAlertes.Add(new InstructionUpdate("alerte_article", champsUpdate,  noalerteArt));
                                        }
                                    }
                                    break;
                                case TypeAlerte.PourcentNonVentesStock :
                                    // Applies only once the alert's start day is over, and
                                    // triggers when sales stay below coefficient × dispo. Example:
                                    // coefficient 0.2, stock 9 and 1 sold give dispo 10, and 1 <
                                    // 2, so it triggers.
                                    if (DateTime.Today > (dicoAlertes[noAlerte].date).Date && qtVte < dicoAlertes[noAlerte].param.Coefficient * dispo)
                                    {
                                        listeAlertes.Add(string.Format("Une alerte de type '{0}' a été déclenchée sur le modèle {1} de taille {2} pour le magasin {3}.",
                                            kvp.Value.libelle, SqlDataResult.DataReader.GetString(4), SqlDataResult.DataReader.GetString(5), SqlDataResult.DataReader.GetString(6)));
                                        if (string.IsNullOrEmpty(noalerteArt))
                                        {
                                            instructionsAlertes.Add(new InstructionInsert("alerte_article", champsInsert));
                                        }
                                        else
                                        {
                                            instructionsAlertes.Add(new InstructionUpdate("alerte_article", champsUpdate, noalerteArt));
                                        }
                                    }
                                    break;
                                default:
                                    // An unknown type throws out of the read and ends the whole
                                    // pass; the finally block still releases the connection.
                                    throw new NotImplementedException("Type d'alerte inconnu");
                            }
                        }
                    };
                    reader2.Execute(_Traitment);
                    
                    // A mail goes out only for an alert that produced at least one write.
                    // listeAlertes is never cleared, so each mail lists every line gathered so far
                    // in this pass.
                    if (instructionsAlertes.Count > 0)
                    {
                        new Operation
                        {
                            Instructions = { instructionsAlertes }
                        }.TraitementOperation(_Traitment, contexte, SqlDirect);

                        ContexteReplicateur Contexte = new ContexteReplicateur(_Traitment, _ParentDaemon.CreateEnvironment(), SqlDirect);
                        ralrifen_Systeme.IMail.MetierMsg MailMsg = new ralrifen_Systeme.IMail.MetierMsg(LoadResources.LoadPack.ProductName, LoadResources.LoadPack.Translate("Alertes de stock"));
                        MailMsg.AppendLine(LoadResources.LoadPack.Translate("Bonjour,"));
                        MailMsg.AppendLine("");
                        MailMsg.AppendLine(LoadResources.LoadPack.Translate("Vous recevez ce message pour vous prévenir que de nouvelles alertes de stock ont été déclenchées dont voici la liste :"));
                        foreach (string str in listeAlertes)
                        {
                            MailMsg.AppendLine(str);
                        }

                        MailMsg.AppendLine(LoadResources.LoadPack.StringFormat("Si vous ne souhaitez plus recevoir ce type de message désabonnez vous de la liste '{0}'", EnumDescription.ReturnDescription(ralrifen_Systeme.IMail.TypeInfoSyst.Alertes)));

                        // Sent to the recipients of the Alertes system list.
                        MailMsg.SystemSend((ContexteMetier)Contexte, ralrifen_Systeme.IMail.TypeInfoSyst.Alertes);
                    }
                }
            }
            finally
            {
                contexte.Daemon.SqlPool.Delock(SqlDirect);
            }
        }

    }

    /// <summary>
    /// Holds one alerte row as read by EntryPoint; date and libelle are reused for the sales cutoff
    /// and the mail text.
    /// </summary>
    class Alerte
    {
        public DateTime date = DateTime.Now;

        public int jours;

        public string XmlFilter = "";

        public TypeAlerte type;

        public ParamsAlerte param;

        public string libelle ="";
    }
}
