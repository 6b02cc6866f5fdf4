/*
 * Turns barcode reading rows into stock movement entries, one entry per supplier, and reports the
 * results once the transaction commits. LireCode runs once per result row: it skips repeated rows,
 * marks each scanned code row as updated, starts a new line each time the model criteria change,
 * and fills details with prices and quantities. The row-to-row state lives on the bh parent: the
 * supplier dictionary, the set of updated code rows, the last criteria number, the current lines
 * and the current entry. On commit, AfficherBonsCrees can close those entries, then logs each
 * created voucher and every article left with negative stock. EntreeScope and DetailScope hold the
 * state for a flow that adds headers per row, then details whose quantities are negated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet.API;
using LoadResources;
using System.Text;
using RepCommon;
using RepMetier;
using TypeMvt = RepCommon.TypeMvt;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        private sealed partial class bh
        {
            /// <summary>
            /// Commit handler that works on every entry built by the reading, both the per-supplier
            /// entries in dicFournisseur and the order-reception entry metierreccde when it exists.
            /// It closes them if the user option asks for it, then runs two queries over the
            /// collected header numbers to log what was created and which stocks went negative.
            /// </summary>
            internal void AfficherBonsCrees(object sender, RepGestionBase.ContexteMetier.ContextEventCommitArgs e)
            {
                // The closing option is read once per commit from the user parameters, so every
                // entry below is closed or left open alike.
                bool cloture = ((RepGestionBase.ContexteMetier)yg.ContexteMetier).UserParams.GetBool(yg.optionCloture);
                // Header numbers from all entries are gathered into one list so that each of the
                // two queries below can cover them with a single IN clause.
                List<long> noEntetes = new List<long>();
                foreach (MetierEntrer entrer in dicFournisseur.Values)
                {
                    noEntetes.AddRange(entrer.GetNoEntetes());
                    if (cloture)
                    {
                        // Each supplier entry is closed right after its headers are collected; the
                        // result of this Cloture call is not logged, unlike the order-reception
                        // one below.
                        entrer.Cloture(yg.ContexteMetier, false, false);
                    }
                }
                // The order-reception entry is kept apart from the supplier dictionary, so its
                // headers and its closing are handled on their own.
                if (yg.metierreccde != null)
                {
                    noEntetes.AddRange(yg.metierreccde.GetNoEntetes());
                    if (cloture)
                    {
                        yg.ulog.Info(yg.metierreccde.Cloture(yg.ContexteMetier));
                    }
                }

                // Each header row gives its voucher code and collection label, plus the code and
                // collection of a linked order when one exists; both collection joins are LEFT
                // JOINs, so a missing collection still yields a row.
                string sql = string.Format(@"SELECT e.code_ent, ecol.libelle, ec.code_ent, eccol.libelle 
                                             FROM entmvt as e
                                             LEFT JOIN collection as ecol USING(no_collection)
                                             LEFT JOIN entcde as ec USING(no_entcde)  
                                             LEFT JOIN collection as eccol on(eccol.no_collection = ec.no_collection)
                                             WHERE no_entmvt in({0})", StringSQL.GenerationIN(noEntetes));
                ((RepGestionBase.ContexteMetier)yg.ContexteMetier).SQLReader(sql, data =>
                {
                    // Column 2 is the linked order code; a null there means the voucher has no
                    // order behind it, so the shorter message is logged and the row ends.
                    if (data.DataReader.IsDBNull(2))
                    {
                        yg.ulog.Info(LoadPack.StringFormat("Bon n° {0} [{1}] créé.",
                            ProcedureFormatage.PCode(((RepGestionBase.ContexteMetier)yg.ContexteMetier).UserParams, (IDonneeTransform)null, data.DataReader.GetString(0)),
                            data.DataReader.GetString(1)));
                        return;
                    }
                    // Otherwise both the voucher and its order are logged, each code formatted
                    // through PCode with its own collection label.
                    yg.ulog.Info(LoadPack.StringFormat("Bon n° {0} [{1}] créé lié au bon de commande {2} [{3}].",
                        ProcedureFormatage.PCode(((RepGestionBase.ContexteMetier)yg.ContexteMetier).UserParams, (IDonneeTransform)null, data.DataReader.GetString(0)),
                        data.DataReader.GetString(1),
                        ProcedureFormatage.PCode(((RepGestionBase.ContexteMetier)yg.ContexteMetier).UserParams, (IDonneeTransform)null, data.DataReader.GetString(2)),
                        data.DataReader.GetString(3)));
                });

                // The second query walks detail, line and header down to the article, its store,
                // its model criteria, the four level labels and the size label, keeping only
                // articles whose stock is below zero.
                StringBuilder requete = new StringBuilder();
                requete.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, a.stock, ma.code_magasin, lt.ordre, ma.nom, ma.ville, ma.t_nomsociete, co.libelle ");
                requete.Append("FROM detmvt AS d ");
                requete.Append("LEFT JOIN ligmvt AS l ON(d.no_ligmvt = l.no_ligmvt) ");
                requete.Append("LEFT JOIN entmvt AS mm ON(mm.no_entmvt = l.no_entmvt) ");
                requete.Append("LEFT JOIN collection AS co USING(no_collection) ");
                requete.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                requete.Append("LEFT JOIN magasin AS ma ON(a.no_magasin = ma.no_magasin) ");
                requete.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
                requete.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                requete.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
                requete.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                requete.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
                requete.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                requete.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
                // The stock filter is applied to the article's current stock, so these rows
                // reflect stock after the movements just saved.
                requete.AppendFormat("WHERE mm.no_entmvt IN({0}) AND a.stock < 0 ", StringSQL.GenerationIN(noEntetes));
                // Ordering by model, levels and then the size order groups every size of a model
                // together in the log.
                requete.Append("ORDER BY  m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre");

                // Flag captured by the row callback so the heading is written once, and only if at
                // least one negative stock row comes back.
                bool entete = false;
                ((RepGestionBase.ContexteMetier)yg.ContexteMetier).SQLReader(requete.ToString(), SqlDataResult =>
                {
                    if (!entete)
                    {
                        entete = true;
                        yg.ulog.Info(LoadPack.StringFormat("Modèles avec un stock négatif après le(s) mouvement(s)"));
                    }
                    // Format argument {2} is the store and {1} the stock, so the message reads
                    // model description, then store, then stock; SansChaineVide is given the model
                    // code, the four level labels and the size label, with level labels passed
                    // through StylePrenom.
                    yg.ulog.Warning(LoadPack.StringFormat("{0} ,Magasin {2}, stock : {1}",
                        FormatString.SansChaineVide(new string[]
                        {
                            SqlDataResult.DataReader.GetString(0).ToUpper(),
                            FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)),
                            FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)),
                            FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)),
                            FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)),
                            SqlDataResult.DataReader.GetString(5).ToUpper()
                        }),
                        SqlDataResult.DataReader.GetInt32(6),
                        ProcedureFormatage.PMagasin(((RepGestionBase.ContexteMetier)yg.ContexteMetier).UserParams, (IDonneeTransform)null,
                            SqlDataResult.DataReader.GetInt32(7),
                            SqlDataResult.DataReader.GetString(9),
                            SqlDataResult.DataReader.GetString(10),
                            SqlDataResult.DataReader.GetString(11))));
                });
            }
        }

        /// <summary>
        /// Row callback state for reading scanned codes: hcode remembers the rows already handled,
        /// and parent gives access to the options and the shared build state.
        /// </summary>
        private sealed class LectureCodes
        {
            /// <summary>
            /// Keys are the code number followed by a dash, plus the article number when the type
            /// is "prix"; for example code 42 gives "42-", and code 42 with article 17 gives
            /// "42-17".
            /// </summary>
            public HashSet<string> hcode;
            public bh parent;

            /// <summary>
            /// Handles one row of the reading query. A row stops early with a warning when the
            /// barcode, the criteria, the brand or the supplier cannot be found, or when the code
            /// is flagged as a duplicate. Otherwise the row feeds either metierreccde or a line of
            /// the current supplier entry.
            /// </summary>
            internal void LireCode(SQLReaderResult data)
            {
                var reader = data.DataReader;

                // Builds the four message arguments for the row: trimmed code, model in upper
                // case, the non-empty level labels, and the size label in upper case. The size
                // column is passed in because the messages do not all use the same one.
                object[] InfosCode(string colonneTaille)
                {
                    return new object[]
                    {
                        reader.GetString(reader.GetOrdinal("c_code")).Trim(),
                        reader.GetString(reader.GetOrdinal("code_modele")).ToUpper(),
                        FormatString.SansChaineVide(new string[]
                        {
                            reader.GetString(reader.GetOrdinal("niv1")),
                            reader.GetString(reader.GetOrdinal("niv2")),
                            reader.GetString(reader.GetOrdinal("niv3")),
                            reader.GetString(reader.GetOrdinal("niv4"))
                        }),
                        reader.GetString(reader.GetOrdinal(colonneTaille)).ToUpper()
                    };
                }

                long noCode = reader.GetInt64(0);
                // With type "prix" one code can appear once for each article it covers, so the
                // article number is part of the key; every other type keeps one row per code.
                string cle = string.Format("{0}-{1}", noCode, parent.yg.Type == "prix" ? reader.GetString(reader.GetOrdinal("a_no_article")) : "");
                // A key seen before means the row was already handled, so it is dropped without
                // any message.
                if (hcode.Contains(cle))
                {
                    return;
                }
                hcode.Add(cle);

                string codeBarre = reader.GetString(reader.GetOrdinal("t_code"));
                if (codeBarre == null)
                {
                    parent.yg.ulog.Warning(LoadPack.StringFormat("Impossible de définir le code barres"));
                    return;
                }

                long? noCritmod = null;
                // A null criteria number means the barcode matched no known model criteria, so
                // nothing can be built for it.
                if (!reader.IsDBNull(reader.GetOrdinal("cc_no_critmod")))
                {
                    noCritmod = reader.GetInt64(reader.GetOrdinal("cc_no_critmod"));
                }
                if (!noCritmod.HasValue)
                {
                    parent.yg.ulog.Warning(LoadPack.StringFormat("Le code barre : {0} est inconnu", codeBarre.Trim()));
                    return;
                }

                // A cpt above 1 marks a code shared by several items; such codes are reported and
                // skipped.
                if (reader.GetInt32(reader.GetOrdinal("cpt")) > 1)
                {
                    parent.yg.ulog.Warning(LoadPack.StringFormat("Code {0} de type doublon du modèle {1} {2} {3} n'est pas supporté par le programme de mise à jour", InfosCode("taille")));
                    return;
                }

                // qteLue is the quantity read and qteMaj the part already applied. ForceMaj sets
                // qteMaj to zero so the whole read quantity is applied again: with 5 read and 2
                // applied, 3 is applied normally, or 5 under ForceMaj.
                int qteLue = reader.GetInt32(reader.GetOrdinal("t_qte_d"));
                int qteMaj = parent.yg.ForceMaj ? 0 : reader.GetInt32(reader.GetOrdinal("t_qte_m"));
                long noTCode = reader.GetInt64(reader.GetOrdinal("t_no_code"));
                // diccode makes sure each code row gets only one update request, even when several
                // result rows, such as several articles under "prix", point to it.
                if (!parent.diccode.Contains(noTCode))
                {
                    switch (parent.yg.Type)
                    {
                        case "reccde":
                        case "rec":
                        case "mvt":
                            // For reception and movement types, the code row gets maj 2 and
                            // records the read quantity as the applied quantity.
                            parent.ins.Add(new InsUpdateMagic(parent.yg.fileblock + "code", new Field[] { new Field("maj", 2), new Field("qte_m", qteLue) }, noTCode));
                            break;
                        case "prix":
                            // Price readings change no quantity, so only the maj flag is set.
                            parent.ins.Add(new InsUpdateMagic(parent.yg.fileblock + "code", new Field[] { new Field("maj", 2) }, noTCode));
                            break;
                    }
                    parent.diccode.Add(noTCode);
                }

                // When an order-reception entry exists, the row goes there as criteria, size and
                // remaining quantity (read minus applied), and no supplier line is built.
                if (parent.yg.metierreccde != null)
                {
                    long noLibtaille = reader.GetInt64(reader.GetOrdinal("cc_no_libtaille"));
                    parent.yg.metierreccde.Add(noCritmod.Value, noLibtaille, qteLue - qteMaj, null, null, null, null, null);
                    return;
                }

                // Moving to new criteria first saves the entry that holds the previous criteria's
                // lines; this runs before metierentrer is switched to another supplier below, so
                // the entry that gets saved is the one those lines belong to.
                if (noCritmod != parent.old_no_critmod && parent.old_no_critmod.HasValue)
                {
                    parent.metierentrer.Sauvegarde((RepGestionBase.ContexteMetier)parent.yg.ContexteMetier, true);
                }

                // Unless bEt is set, the entry is picked per supplier. When bEt is set, the
                // metierentrer already held by parent is used.
                if (!parent.bEt)
                {
                    long noFournisseur = 0L;
                    string marque = reader.GetString(reader.GetOrdinal("marq_no_marque"));
                    if (marque == null)
                    {
                        parent.yg.ulog.Warning(LoadPack.StringFormat("Impossible de définir la marque du code {0} du modèle {1} {2} {3}", InfosCode("libt_libelle")));
                        return;
                    }
                    // The supplier number mapped to the brand in ListNo_Fournisseurs is used
                    // first; the row's own supplier column is the fallback.
                    if (parent.yg.ListNo_Fournisseurs.ContainsKey(marque))
                    {
                        noFournisseur = Convert.ToInt64(parent.yg.ListNo_Fournisseurs[marque]);
                    }
                    else
                    {
                        int colonneFournisseur = reader.GetOrdinal("lfm_no_fournisseur");
                        if (reader.IsDBNull(colonneFournisseur))
                        {
                            parent.yg.ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} impossible de déterminer un fournisseur", InfosCode("taille")));
                            return;
                        }
                        noFournisseur = reader.GetInt64(colonneFournisseur);
                    }
                    // One entry is created per supplier on first use, for this reading and type,
                    // and then reused for every later row of that supplier.
                    if (!parent.dicFournisseur.ContainsKey(noFournisseur))
                    {
                        parent.dicFournisseur.Add(noFournisseur, MetierEntrer.addenteteMAJBar(parent.yg.Type, parent.yg.ContexteMetier, parent.yg.NoEntBar, noFournisseur, ""));
                    }
                    parent.metierentrer = parent.dicFournisseur[noFournisseur];
                }

                // Consecutive rows with the same criteria share the lines added here. This relies
                // on rows arriving grouped by criteria, since any return to earlier criteria saves
                // the entry and adds lines again.
                if (noCritmod != parent.old_no_critmod)
                {
                    parent.old_no_critmod = noCritmod;
                    parent.lines = parent.metierentrer.AddLigne((RepGestionBase.ContexteMetier)parent.yg.ContexteMetier, null, noCritmod, null, true);
                }

                foreach (Ligne ligne in parent.lines)
                {
                    // For "prix", only the line of the row's own store is filled; every other type
                    // fills all lines.
                    if (!(parent.yg.Type == "prix") || ligne.No_Magasin == reader.GetInt64(reader.GetOrdinal("mag_no_magasin")))
                    {
                        long? noArticle = null;
                        if (!reader.IsDBNull(reader.GetOrdinal("a_no_article")))
                        {
                            noArticle = reader.GetInt64(reader.GetOrdinal("a_no_article"));
                        }

                        Detail detail = null;
                        // With no article for the code, "prix" skips the line. The other types log
                        // a warning and add a detail by size instead of by article.
                        if (!noArticle.HasValue)
                        {
                            switch (parent.yg.Type)
                            {
                                case "prix":
                                    continue;
                                case "reccde":
                                case "rec":
                                case "mvt":
                                    string magasin = ProcedureFormatage.PMagasin(((RepGestionBase.ContexteMetier)parent.yg.ContexteMetier).UserParams, (IDonneeTransform)null,
                                        reader.GetInt32(reader.GetOrdinal("mag_codemag")),
                                        reader.GetString(reader.GetOrdinal("magnom")),
                                        reader.GetString(reader.GetOrdinal("ville")),
                                        reader.GetString(reader.GetOrdinal("t_nomsociete")));
                                    parent.yg.ulog.Warning(LoadPack.StringFormat("Aucun article existant dans le magasin {0} pour le code barres «{1}»", magasin, codeBarre));
                                    long noLibtaille = reader.GetInt64(reader.GetOrdinal("cc_no_libtaille"));
                                    detail = ligne.AddDetail((RepGestionBase.ContexteMetier)parent.yg.ContexteMetier, null, noLibtaille, null, null, null, null);
                                    // For "mvt", the detail made without an article gets neither
                                    // prices nor a quantity; reception types go on to pricing.
                                    if (parent.yg.Type == "mvt")
                                    {
                                        continue;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            detail = ligne.AddDetail((RepGestionBase.ContexteMetier)parent.yg.ContexteMetier, noArticle, null, null, null, null, null);
                        }

                        // A zero purchase price on the code row falls back to the article's
                        // purchase price.
                        decimal prixAchat = reader.GetDecimal(reader.GetOrdinal("t_pa"));
                        decimal prixVente = reader.GetDecimal(reader.GetOrdinal("t_pv"));
                        if (prixAchat == decimal.Zero)
                        {
                            prixAchat = reader.GetDecimal(reader.GetOrdinal("a_pa"));
                        }
                        // A zero sale price on the code row takes the sale price and excluding-tax
                        // price through SetPV; if that leaves PV at zero, the detail's previous PV
                        // is put back.
                        if (prixVente == decimal.Zero)
                        {
                            decimal ancienPv = detail.PV;
                            detail.SetPV(reader.GetDecimal(reader.GetOrdinal("pt_pv")), reader.GetDecimal(reader.GetOrdinal("pt_pvht")));
                            if (detail.PV == decimal.Zero)
                            {
                                detail.PV = ancienPv;
                            }
                        }
                        else
                        {
                            detail.PV = prixVente;
                        }
                        // The catalogue price is stored as-is in PCF, while PA is that price times
                        // the entry's full purchase-price coefficient; for example 10 with a
                        // coefficient of 1.2 gives 12.
                        if (prixAchat != decimal.Zero)
                        {
                            detail.PCF = prixAchat;
                            detail.PA = prixAchat * parent.metierentrer.GetAllCoefPa();
                        }

                        // The zero-price warnings only report; the detail is kept with its prices
                        // as they are.
                        if (detail.PA == decimal.Zero)
                        {
                            parent.yg.ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} le prix d'achat catalogue est à zéro", InfosCode("taille")));
                        }
                        if (detail.PV == decimal.Zero)
                        {
                            parent.yg.ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} le prix de vente est à zéro", InfosCode("taille")));
                        }

                        // Negative differences are clamped to zero: with 2 read and 5 applied,
                        // nothing is added or removed. Reception types add, "mvt" subtracts, and
                        // "prix" sets the quantity to the read count.
                        switch (parent.yg.Type)
                        {
                            case "reccde":
                            case "rec":
                                detail.Qte += Math.Max(qteLue - qteMaj, 0);
                                break;
                            case "mvt":
                                detail.Qte -= Math.Max(qteLue - qteMaj, 0);
                                break;
                            case "prix":
                                detail.Qte = Math.Max(qteLue, 0);
                                break;
                        }

                        // The warning compares the article's current stock plus the detail
                        // quantity; for a "mvt" detail of -3 with stock 2, the result is -1 and
                        // the warning is logged.
                        if (reader.GetInt32(reader.GetOrdinal("a_stock")) + detail.Qte < 0)
                        {
                            parent.yg.ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} le stock est négatif", InfosCode("taille")));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the business context so the callbacks of EntreeScope can reach it.
        /// </summary>
        private sealed class ContexteScope
        {
            public RepGestionBase.ContexteMetier ContexteMetier;
        }

        /// <summary>
        /// Pairs one entry with its context for two callbacks: a per-row header loader and a commit
        /// handler.
        /// </summary>
        private sealed class EntreeScope
        {
            public MetierEntrer metierentrer;
            public ContexteScope contexte;

            /// <summary>
            /// Each row's first column is taken as a header number and added to the entry.
            /// </summary>
            internal void AjouterEntete(SQLReaderResult data)
            {
                metierentrer.AddEntete(data.DataReader.GetInt64(0), null);
            }

            /// <summary>
            /// On commit, an entry not marked as in creation is closed, and each of its headers is
            /// logged with its voucher code and collection label.
            /// </summary>
            internal void OnCommit(object sender, RepGestionBase.ContexteMetier.ContextEventCommitArgs e)
            {
                if (!metierentrer.IsCreation())
                {
                    metierentrer.Cloture(contexte.ContexteMetier, false, false);
                    string sql = string.Format(@"SELECT code_ent, collection.libelle 
                                                 FROM entmvt 
                                                 LEFT JOIN collection USING(no_collection) 
                                                 WHERE no_entmvt in({0})", StringSQL.GenerationIN(metierentrer.GetNoEntetes()));
                    contexte.ContexteMetier.SQLReader(sql, data =>
                    {
                        contexte.ContexteMetier.Logs.Info(LoadPack.StringFormat("Bon n° {0} [{1}] créé.",
                            ProcedureFormatage.PCode(contexte.ContexteMetier.UserParams, (IDonneeTransform)null, data.DataReader.GetString(0)),
                            data.DataReader.GetString(1)));
                    });
                }
            }
        }

        /// <summary>
        /// Per-row detail loader that groups rows into lines by criteria number, like LireCode
        /// does.
        /// </summary>
        private sealed class DetailScope
        {
            /// <summary>
            /// Criteria number of the previous row; null until the first row, so no save happens
            /// before any line exists.
            /// </summary>
            public long? oldcritmode;
            public EntreeScope entree;

            /// <summary>
            /// Expects columns in the order quantity, link, criteria, article; rows must arrive
            /// grouped by criteria, since a change saves the entry.
            /// </summary>
            internal void AjouterDetail(SQLReaderResult data)
            {
                var reader = data.DataReader;
                int qte = reader.GetInt32(0);
                long noLien = reader.GetInt64(1);
                long noCritmod = reader.GetInt64(2);
                long noArticle = reader.GetInt64(3);

                if (oldcritmode.HasValue && oldcritmode.Value != noCritmod)
                {
                    entree.metierentrer.Sauvegarde(entree.contexte.ContexteMetier, true);
                }
                oldcritmode = noCritmod;

                // Gets or adds the line for this criteria and link, and uses the first line
                // returned.
                Ligne ligne = entree.metierentrer.GetAddLignes(entree.contexte.ContexteMetier, noCritmod, noLien, null)[0];
                // The stored quantity is the negated read value; for example a read of 4 gives a
                // detail quantity of -4.
                ligne.AddDetail(entree.contexte.ContexteMetier, noArticle, null, null, null, null, null).Qte = -qte;
            }
        }

        public enum CloneType
        {
            Annule,
            CollectionMagasin,
            Brouillon
        }

        /// <summary>
        /// Flag values combine, so Cde | Reception equals 3 and Aucun (0) means neither.
        /// </summary>
        [Flags]
        public enum TypeEntrer
        {
            Aucun = 0x0,
            Cde = 0x1,
            Reception = 0x2
        }
    }
}
