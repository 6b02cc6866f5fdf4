/*
 * Loads product models (Modele) with their sizes and barcodes from a PostgreSQL database in two
 * passes. A first query collects the matching model numbers, and a second query fetches the detail
 * rows for those models. A row callback folds these rows into Modele objects, each holding Taille
 * entries that in turn hold normalized barcodes. One overload looks models up by barcode; the
 * other pages through models by last-change time and model number. Both hold the shared Semaphore
 * for the database work, release it in a finally block, require at least one configured store, and
 * keep only models with an article in one of those stores.
 */
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Text;
using ralrifen_Systeme;
using norteRo;
using static ralrifen_Systeme.MetaCentral;
using System.Diagnostics.CodeAnalysis;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierModele : RepMetier.CMetier
    {
        public partial class Modele
        {
            /// <summary>
            /// Charge les modèles correspondant à un code barre
            /// </summary>
            public static List<Modele> Load(ContexteMetier ContexteMetier ,EtatServeur EtatServeur, string Gencod)
            {
                // The check runs before the try block, so a missing store list throws
                // ArgumentException without taking the semaphore, and the finally block never
                // releases a slot that was not acquired.
                if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                {
                    throw new ArgumentException("Aucun magasin de paramétré");
                }
                // Filled by the row callback; if either query fails, the error is logged below and
                // whatever was added before the failure is still used for the result.
                List<Modele> modeles = new List<Modele>();
                try
                {
                    // Held across both queries and the row folding; the finally block releases it
                    // on every path out of the try.
                    Semaphore.Wait();
                    // Latest change time of a row across model, critmod, season, levels,
                    // categories, code and article, cut to whole seconds; the second query takes
                    // its per-model minimum to order the models.
                    string lastmaj_requet = @" date_trunc('seconds', greatest(m.t_lastmaj, c.t_lastmaj, greatest(s.t_lastmaj, n1.t_lastmaj, 
greatest(n2.t_lastmaj, n3.t_lastmaj, greatest(n4.t_lastmaj, greatest(c1.t_lastmaj, c2. t_lastmaj, greatest(c3.t_lastmaj, c4.t_lastmaj,
 greatest(cd.t_lastmodif, COALESCE(a.t_dateinsert, cd.t_lastmodif)))))))))";
                    // Placeholder only: it is never added to the list and exists so the first
                    // row's critmod comparison has something to compare with.
                    Modele modele = new Modele();
                    Modele.Taille taille = new Modele.Taille();
                    // Column index just past the model and critmod columns, set when a new Modele
                    // is read, so later rows of the same critmod can jump straight to the size
                    // columns.
                    int maxcpt = 0;
                    // Model numbers found by the first query; the second query is restricted to
                    // them.
                    List<long> no_modeles = new List<long>();

                    // Finds the numbers of models that have a type 1 code equal to the barcode.
                    // The barcode is trimmed and stripped of leading zeros, so " 000123" is
                    // searched as '123'. Backslashes and single quotes are doubled because the
                    // value sits inside an E'' string literal, where both are special.
                    string Requet = string.Format(@"SELECT distinct c.no_modele FROM modele as m 
LEFT JOIN critmod as c USING(no_modele)
LEFT JOIN critcode as cc USING(no_critmod)
LEFT JOIN code as cd ON(cd.no_code = cc.no_code) 
WHERE cd.type = 1 and cd.code = E'{0}'
", Gencod.Trim().TrimStart(new char[] { '0' }).Replace("\\", "\\\\").Replace("'", "''"));
                    ContexteMetier.Logs.Debug(Requet);
                    // Collects one model number per row for the IN list of the second query.
                    ContexteMetier.SQLReader(Requet, 12,
                        50, 50, dlegate_datareader =>
                        {
                            no_modeles.Add(dlegate_datareader.DataReader.GetInt64(0));
                        });
                    // Loads one row per combination of critmod, size and barcode for the models
                    // found above, limited to models with an article in a configured store.
                    // Columns 0 to 33 describe the model and critmod, 34 to 37 the size with its
                    // two prices, and 38 the barcode. The ORDER BY keeps all rows of a critmod
                    // together, and all rows of a size together within it, which the callback
                    // relies on.
                    Requet = string.Format(@"SELECT distinct c.no_critmod, c.no_modele, m.code_modele, m.libelle, c1.libelle, c2.libelle, c3.libelle, c4.libelle, m.no_grille_taille, m.no_marque, m.no_classification, m.no_pays, m.flag, m.encombrement, m.poids, m.volume, m.codedouane, m.unite, m.tailleenvente, m.tailleenachat, m.quarantaine != 0, m.t_lastmodif,
                    c.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle, s.libelle, co.libelle, co.no_collection, c.pm, c.quarantaine != 0, c.t_lastmodif, 
                    MIN({1}) OVER (PARTITION BY m.no_modele)  
                    ,lt.no_libtaille, lt.libelle, MAX(COALESCE(a.pa_hc, 0)) OVER (PARTITION BY c.no_critmod, lt.no_libtaille), MAX(COALESCE(a.pva, 0)) OVER (PARTITION BY c.no_critmod, lt.no_libtaille), cd.code
FROM modele as m 
LEFT JOIN critmod as c USING(no_modele)
LEFT JOIN saison as s USING(no_saison)
LEFT JOIN categorie1 as c1 USING(no_categorie1)
LEFT JOIN categorie2 as c2 USING(no_categorie2)
LEFT JOIN categorie3 as c3 USING(no_categorie3)
LEFT JOIN categorie4 as c4 USING(no_categorie4)
LEFT JOIN niveau1 as n1 USING(no_niveau1)
LEFT JOIN niveau2 as n2 USING(no_niveau2)
LEFT JOIN niveau3 as n3 USING(no_niveau3)
LEFT JOIN niveau4 as n4 USING(no_niveau4)
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN critcode as cc USING(no_critmod)
LEFT JOIN libtaille as lt USING(no_libtaille)
LEFT JOIN code as cd ON(cd.no_code = cc.no_code)
LEFT JOIN article as a ON(a.no_critmod = c.no_critmod and a.no_libtaille = cc.no_libtaille)
LEFT JOIN magasin as ma USING(no_magasin)
WHERE {0} and cd.type = 1 and c.no_modele IN({2})
ORDER BY MIN({1}) OVER (PARTITION BY m.no_modele), c.no_modele, c.no_critmod, lt.no_libtaille "
, EtatServeur.MetaComportement.Magasins == null ? "" : string.Format("c.no_modele IN(SELECT distinct no_modele FROM critmod LEFT JOIN article USING(no_critmod) LEFT JOIN magasin as mma USING(no_magasin) where mma.code_magasin IN({0})) "
, StringSQL.GenerationIN(EtatServeur.MetaComportement.Magasins)),
 lastmaj_requet, StringSQL.GenerationIN(no_modeles));
                    ContexteMetier.Logs.Debug(Requet);
                    // The callback sees rows in query order and keeps the current modele and
                    // taille between calls, so it must stay in step with the ORDER BY above.
                    ContexteMetier.SQLReader(Requet, 12,
                        50, 50, dlegate_datareader =>
                        {
                            // Reset for every row; it indexes the columns of the current row only.
                            Int32 i = 0;

                            // A change of no_critmod starts a new Modele. Example: rows (critmod
                            // 10, size 3, code A), (10, 3, B), (10, 4, C), (11, 3, D) give two
                            // models: the first with size 3 holding A and B and size 4 holding C,
                            // the second with size 3 holding D.
                            if (modele.NoCritmod != dlegate_datareader.DataReader.GetInt64(0))
                            {
                                modele = new Modele();

                                modele.NoCritmod = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.NoModele = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.CodeModele = dlegate_datareader.DataReader.GetString(i++);
                                modele.LibelleModele = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie1 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie2 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie3 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie4 = dlegate_datareader.DataReader.GetString(i++);
                                modele.NoGrilleTaille = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.NoMarque = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.NoClassification = dlegate_datareader.DataReader.GetInt64(i++);
                                // The index advances even when the country column is null, so the
                                // following reads stay aligned; NoPays is then left as the new
                                // Modele had it.
                                if (!dlegate_datareader.DataReader.IsDBNull(i++))
                                {
                                    modele.NoPays = dlegate_datareader.DataReader.GetInt64(i - 1);
                                }
                                // Only the low four bits of flag give the model type; for flag
                                // 0x23 the type value is 3.
                                modele.TypeModele = (TypeModeles)(dlegate_datareader.DataReader.GetInt32(i++) & 0xF);
                                modele.Encombrement = dlegate_datareader.DataReader.GetInt32(i++);
                                modele.Poids = dlegate_datareader.DataReader.GetInt32(i++);
                                // Same pattern as the country column: the volume array is read
                                // only when present, and the index still moves past it.
                                if (!dlegate_datareader.DataReader.IsDBNull(i++))
                                {
                                    modele.volume = (Int32[])dlegate_datareader.DataReader.GetValue(i - 1);
                                }
                                modele.Codedouane = dlegate_datareader.DataReader.GetString(i++);
                                modele.Unite = (SystemeMetrique)dlegate_datareader.DataReader.GetInt32(i++);
                                modele.TailleEnVente = dlegate_datareader.DataReader.GetInt32(i++);
                                modele.TailleEnAchat = dlegate_datareader.DataReader.GetInt32(i++);
                                modele.QuarantaineModele = dlegate_datareader.DataReader.GetBoolean(i++);
                                modele.LastModifModele = dlegate_datareader.DataReader.GetDateTime(i++);
                                modele.LibelleCritere = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau1 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau2 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau3 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau4 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Saison = dlegate_datareader.DataReader.GetString(i++);
                                modele.Collection = dlegate_datareader.DataReader.GetString(i++);
                                modele.NoCollection = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.PM = dlegate_datareader.DataReader.GetBoolean(i++);
                                modele.QuarantaineCritere = dlegate_datareader.DataReader.GetBoolean(i++);
                                modele.LastModifCritere = dlegate_datareader.DataReader.GetDateTime(i++);
                                // Per-model minimum of the last-change expression, so every
                                // critmod of one model gets the same value.
                                modele.LastModifAll = dlegate_datareader.DataReader.GetDateTime(i++);
                                modeles.Add(modele);

                                // Here i is 34, the first size column, after reading columns 0 to
                                // 33.
                                maxcpt = i;
                                // Resetting makes the size comparison start over for each critmod,
                                // so a size number shared with the previous critmod still opens a
                                // new Taille on this one.
                                taille = new Modele.Taille();
                            }
                            else
                            {
                                // Later rows of the same critmod skip the model columns, which
                                // repeat unchanged on those rows.
                                i = maxcpt;
                            }
                            // Within a critmod, a change of no_libtaille starts a new Taille
                            // attached to the current modele.
                            if (taille.NoLibTaille != dlegate_datareader.DataReader.GetInt64(i))
                            {
                                taille = new Modele.Taille();
                                taille.NoLibTaille = dlegate_datareader.DataReader.GetInt64(i++);
                                taille.Libelle = dlegate_datareader.DataReader.GetString(i++);
                                // The prices come from window maxima per critmod and size, with 0
                                // when no article exists, so every row of a size carries the same
                                // values and reading them once is enough.
                                taille.PCF = dlegate_datareader.DataReader.GetDecimal(i++);
                                taille.PVA = dlegate_datareader.DataReader.GetDecimal(i++);
                                modele.Tailles.Add(taille);
                            }
                            else
                            {
                                // Skips the four size columns so that i lands on the barcode
                                // column, 38 (34 + 4).
                                i = i + 4;
                            }
                            string gencod = dlegate_datareader.DataReader.GetString(i++);
                            if (gencod != null)
                            {
                                // Each row adds its barcode to the current size, trimmed and
                                // without leading zeros, like the searched barcode.
                                taille.Gencods.Add(gencod.Trim().TrimStart(new char[] { '0' }));
                            }
                        });
                }
                catch (Exception e)
                {
                    // Errors from either query or from reading rows are logged and not rethrown;
                    // the method then returns what was gathered, or null if nothing was.
                    ContexteMetier.Logs.Error(e);
                }
                finally
                {
                    // Releases the slot taken before the queries, whether they completed or threw.
                    Semaphore.Release();
                }
                // Returns null instead of an empty list when no model was found or when loading
                // failed before the first model was added.
                if (modeles.Count > 0)
                    return modeles;
                return null;
            }



            /// <summary>
            /// Charge les articles suivant une date de modification la date est renvoyé par rapport au dernier enregistrement reçu
            /// </summary>
            public static List<Modele> Load(ContexteMetier ContexteMetier, EtatServeur EtatServeur
                , DateTime? DateModif = null, long? NoModele = null, int Limit = 100)
            {
                // As in the barcode overload, this throws before the semaphore is taken.
                if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                {
                    throw new ArgumentException("Aucun magasin de paramétré");
                }
                List<Modele> modeles = new List<Modele>();
                try
                {
                    Semaphore.Wait();
                    // Same last-change expression as in the barcode overload, including the
                    // article insert date.
                    string lastmaj_requet = @" date_trunc('seconds', greatest(m.t_lastmaj, c.t_lastmaj, greatest(s.t_lastmaj, n1.t_lastmaj, 
greatest(n2.t_lastmaj, n3.t_lastmaj, greatest(n4.t_lastmaj, greatest(c1.t_lastmaj, c2. t_lastmaj, greatest(c3.t_lastmaj, c4.t_lastmaj,
 greatest(cd.t_lastmodif, COALESCE(a.t_dateinsert, cd.t_lastmodif)))))))))";

                    // Variant without the article alias, used when ForceAllMagasin removes the
                    // article and store joins from the first query, since a is then not joined.
                    string lastmaj_requet_no_article = @" date_trunc('seconds', greatest(m.t_lastmaj, c.t_lastmaj, greatest(s.t_lastmaj, n1.t_lastmaj, 
greatest(n2.t_lastmaj, n3.t_lastmaj, greatest(n4.t_lastmaj, greatest(c1.t_lastmaj, c2. t_lastmaj, greatest(c3.t_lastmaj, c4.t_lastmaj,
cd.t_lastmodif)))))))";

                    // With no date given, the cut-off is a far-past date, so paging starts from
                    // the earliest models.
                    if (DateModif == null)
                        DateModif = new DateTime(1900, 1, 1);
                    // As in the barcode overload, the placeholder model and the shared index and
                    // size state carry over between callback calls.
                    Modele modele = new Modele();
                    Modele.Taille taille = new Modele.Taille();
                    int maxcpt = 0;
                    List<long> no_modeles = new List<long>();

                    // Selects one page of model numbers, grouped by model and ordered by each
                    // model's earliest last-change time and then by model number, capped at Limit
                    // models rather than rows. The HAVING clause keeps models whose time is after
                    // DateModif, or equal to it with a model number above NoModele when one is
                    // given; without NoModele, equal times are kept too. Example: models 5, 7 and
                    // 9 share time T; DateModif T with NoModele 7 returns 9 and later times, but
                    // not 5 or 7. With ForceAllMagasin set, the store filter and the article and
                    // store joins are left out.
                    string Requet = string.Format(@"SELECT distinct no_modele FROM (SELECT distinct c.no_modele, MIN({4}) FROM modele as m 
LEFT JOIN critmod as c USING(no_modele)
LEFT JOIN saison as s USING(no_saison)
LEFT JOIN categorie1 as c1 USING(no_categorie1)
LEFT JOIN categorie2 as c2 USING(no_categorie2)
LEFT JOIN categorie3 as c3 USING(no_categorie3)
LEFT JOIN categorie4 as c4 USING(no_categorie4)
LEFT JOIN niveau1 as n1 USING(no_niveau1)
LEFT JOIN niveau2 as n2 USING(no_niveau2)
LEFT JOIN niveau3 as n3 USING(no_niveau3)
LEFT JOIN niveau4 as n4 USING(no_niveau4)
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN critcode as cc USING(no_critmod)
LEFT JOIN libtaille as lt USING(no_libtaille)
LEFT JOIN code as cd ON(cd.no_code = cc.no_code) 
{5}
WHERE {1} cd.type = 1
GROUP BY c.no_modele
HAVING (({2}MIN({4}) = '{0}') or MIN({4}) > '{0}')
ORDER BY MIN({4}), c.no_modele LIMIT {3}
) as crit"
, StringSQL.FormatSQLDateTime((DateTime)DateModif),
EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.ForceAllMagasin ? "" : string.Format("c.no_modele IN(SELECT distinct no_modele FROM critmod LEFT JOIN article USING(no_critmod) LEFT JOIN magasin as mma USING(no_magasin) where mma.code_magasin IN({0})) and "
, StringSQL.GenerationIN(EtatServeur.MetaComportement.Magasins)),
(NoModele == null ? "" : string.Format(" c.no_modele > {0} and ", NoModele)),
Limit, EtatServeur.MetaComportement.ForceAllMagasin ? lastmaj_requet_no_article : lastmaj_requet,
EtatServeur.MetaComportement.ForceAllMagasin ? "" : @" LEFT JOIN article as a ON(a.no_critmod = c.no_critmod and a.no_libtaille = cc.no_libtaille)
LEFT JOIN magasin as ma USING(no_magasin) ");
                    ContexteMetier.Logs.Debug(Requet);
                    // Collects the page's model numbers for the IN list of the second query.
                    ContexteMetier.SQLReader(Requet, 20,
                        10, 10, dlegate_datareader =>
                        {
                            no_modeles.Add(dlegate_datareader.DataReader.GetInt64(0));
                        });

                    // Same detail query and column layout as in the barcode overload, here for the
                    // models of this page. It always keeps the store filter and the article join,
                    // and orders rows by the per-model minimum of the full last-change expression,
                    // then by model, critmod and size.
                    Requet = string.Format(@"SELECT distinct c.no_critmod, c.no_modele, m.code_modele, m.libelle, c1.libelle, c2.libelle, c3.libelle, c4.libelle, m.no_grille_taille, m.no_marque, m.no_classification, m.no_pays, m.flag, m.encombrement, m.poids, m.volume, m.codedouane, m.unite, m.tailleenvente, m.tailleenachat, m.quarantaine != 0, m.t_lastmodif,
                    c.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle, s.libelle, co.libelle, co.no_collection, c.pm, c.quarantaine != 0, c.t_lastmodif, 
                    MIN({4}) OVER (PARTITION BY m.no_modele)  
                    ,lt.no_libtaille, lt.libelle, MAX(COALESCE(a.pa_hc, 0)) OVER (PARTITION BY c.no_critmod, lt.no_libtaille), MAX(COALESCE(a.pva, 0)) OVER (PARTITION BY c.no_critmod, lt.no_libtaille), cd.code
FROM modele as m 
LEFT JOIN critmod as c USING(no_modele)
LEFT JOIN saison as s USING(no_saison)
LEFT JOIN categorie1 as c1 USING(no_categorie1)
LEFT JOIN categorie2 as c2 USING(no_categorie2)
LEFT JOIN categorie3 as c3 USING(no_categorie3)
LEFT JOIN categorie4 as c4 USING(no_categorie4)
LEFT JOIN niveau1 as n1 USING(no_niveau1)
LEFT JOIN niveau2 as n2 USING(no_niveau2)
LEFT JOIN niveau3 as n3 USING(no_niveau3)
LEFT JOIN niveau4 as n4 USING(no_niveau4)
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN critcode as cc USING(no_critmod)
LEFT JOIN libtaille as lt USING(no_libtaille)
LEFT JOIN code as cd ON(cd.no_code = cc.no_code)
LEFT JOIN article as a ON(a.no_critmod = c.no_critmod and a.no_libtaille = cc.no_libtaille)
LEFT JOIN magasin as ma USING(no_magasin)
WHERE {1} and cd.type = 1 and c.no_modele IN({5})
ORDER BY MIN({4}) OVER (PARTITION BY m.no_modele), c.no_modele, c.no_critmod, lt.no_libtaille "
, StringSQL.FormatSQLDateTime((DateTime)DateModif),
EtatServeur.MetaComportement.Magasins == null ? "" : string.Format("c.no_modele IN(SELECT distinct no_modele FROM critmod LEFT JOIN article USING(no_critmod) LEFT JOIN magasin as mma USING(no_magasin) where mma.code_magasin IN({0})) "
, StringSQL.GenerationIN(EtatServeur.MetaComportement.Magasins)),
(NoModele == null ? "" : string.Format(" c.no_modele > {0} and ", NoModele)),
Limit, lastmaj_requet,
StringSQL.GenerationIN(no_modeles));
                    ContexteMetier.Logs.Debug(Requet);
                    ContexteMetier.SQLReader(Requet, 20,
                        10, 10, dlegate_datareader =>
                        {
                            Int32 i = 0;

                            // Rows are folded exactly as in the barcode overload: a new no_critmod
                            // opens a Modele, a new no_libtaille within it opens a Taille, and
                            // each row adds one barcode.
                            if (modele.NoCritmod != dlegate_datareader.DataReader.GetInt64(0))
                            {
                                modele = new Modele();

                                modele.NoCritmod = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.NoModele = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.CodeModele = dlegate_datareader.DataReader.GetString(i++);
                                modele.LibelleModele = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie1 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie2 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie3 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Categorie4 = dlegate_datareader.DataReader.GetString(i++);
                                modele.NoGrilleTaille = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.NoMarque = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.NoClassification = dlegate_datareader.DataReader.GetInt64(i++);
                                // The index advances past a null country so that later columns
                                // stay aligned.
                                if (!dlegate_datareader.DataReader.IsDBNull(i++))
                                {
                                    modele.NoPays = dlegate_datareader.DataReader.GetInt64(i - 1);
                                }
                                // Only the low four bits of flag give the type, as in the barcode
                                // overload.
                                modele.TypeModele = (TypeModeles)(dlegate_datareader.DataReader.GetInt32(i++) & 0xF);
                                modele.Encombrement = dlegate_datareader.DataReader.GetInt32(i++);
                                modele.Poids = dlegate_datareader.DataReader.GetInt32(i++);
                                if (!dlegate_datareader.DataReader.IsDBNull(i++))
                                {
                                    modele.volume = (Int32[])dlegate_datareader.DataReader.GetValue(i - 1);
                                }
                                modele.Codedouane = dlegate_datareader.DataReader.GetString(i++);
                                modele.Unite = (SystemeMetrique)dlegate_datareader.DataReader.GetInt32(i++);
                                modele.TailleEnVente = dlegate_datareader.DataReader.GetInt32(i++);
                                modele.TailleEnAchat = dlegate_datareader.DataReader.GetInt32(i++);
                                modele.QuarantaineModele = dlegate_datareader.DataReader.GetBoolean(i++);
                                modele.LastModifModele = dlegate_datareader.DataReader.GetDateTime(i++);
                                modele.LibelleCritere = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau1 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau2 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau3 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Niveau4 = dlegate_datareader.DataReader.GetString(i++);
                                modele.Saison = dlegate_datareader.DataReader.GetString(i++);
                                modele.Collection = dlegate_datareader.DataReader.GetString(i++);
                                modele.NoCollection = dlegate_datareader.DataReader.GetInt64(i++);
                                modele.PM = dlegate_datareader.DataReader.GetBoolean(i++);
                                modele.QuarantaineCritere = dlegate_datareader.DataReader.GetBoolean(i++);
                                modele.LastModifCritere = dlegate_datareader.DataReader.GetDateTime(i++);
                                // Carries the model's minimum last-change time, the same kind of
                                // value the paging condition above compares with DateModif,
                                // alongside the model number it compares with NoModele.
                                modele.LastModifAll = dlegate_datareader.DataReader.GetDateTime(i++);
                                modeles.Add(modele);

                                // Here i is 34, the first size column, as in the barcode overload.
                                maxcpt = i;
                                taille = new Modele.Taille();
                            }
                            else
                            {
                                i = maxcpt;
                            }
                            // New size within the current critmod; the prices are per-size window
                            // maxima, so the first row's values are kept.
                            if (taille.NoLibTaille != dlegate_datareader.DataReader.GetInt64(i))
                            {
                                taille = new Modele.Taille();
                                taille.NoLibTaille = dlegate_datareader.DataReader.GetInt64(i++);
                                taille.Libelle = dlegate_datareader.DataReader.GetString(i++);
                                taille.PCF = dlegate_datareader.DataReader.GetDecimal(i++);
                                taille.PVA = dlegate_datareader.DataReader.GetDecimal(i++);
                                modele.Tailles.Add(taille);
                            }
                            else
                            {
                                // Skips the four size columns to reach the barcode column.
                                i = i + 4;
                            }
                            string gencod = dlegate_datareader.DataReader.GetString(i++);
                            if (gencod != null)
                            {
                                // The barcode is stored trimmed and without leading zeros.
                                taille.Gencods.Add(gencod.Trim().TrimStart(new char[] { '0' }));
                            }
                        });
                }
                catch (Exception e)
                {
                    // Logged and not rethrown; the partial list built so far is returned.
                    ContexteMetier.Logs.Error(e);
                }
                finally
                {
                    // Released on every path out of the try.
                    Semaphore.Release();
                }
                // Unlike the barcode overload, this returns an empty list rather than null when
                // nothing is found.
                return modeles;
            }
        }

    }
}
