/*
 * Builds or updates five PostgreSQL materialized views that total ordered, delivered, stocked,
 * received and sold quantities per brand, collection and classification, the last three also per
 * shop. Each view is created if absent, given a unique index on its grouping keys, then refreshed,
 * all through the replication context's SQL executor. The five views do not read one another, so
 * the blocks are independent. Because of IF NOT EXISTS, editing a query here does not change a
 * view that already exists in the database.
 */
using RepGestionBase;



namespace norteRo.Utilitaire
{
    public class MaterialView
    {
        /// <summary>
        /// Runs every statement in sequence on the given context. Each REFRESH recomputes the whole
        /// view from the source tables, not concurrently, so readers of that view wait until it
        /// finishes.
        /// </summary>
        public static void traitement(ContexteReplicateur ctx)
        {
            // Order lines per brand, collection and classification: countref counts distinct
            // critmod values and qt_cde sums ordered quantities. The classification key comes from
            // no_classificationlien and is renamed no_classification.
            ctx.SQLExecute(@"CREATE MATERIALIZED VIEW IF NOT EXISTS showroom_commande_N_Cde AS SELECT COALESCE(count(distinct l.no_critmod), 0) as countref, COALESCE( sum(l.qt_cde) ,0) as qt_cde, m.no_marque, e.no_collection, no_classificationlien as  no_classification
 FROM ligcde as l
 LEFT JOIN entcde as e USING (no_entcde)
 LEFT JOIN critmod as c USING (no_critmod)
 LEFT JOIN modele as m USING (no_modele)
 LEFT JOIN classification USING(no_classification)
 WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and c.no_saison != 32768
 GROUP BY m.no_marque, e.no_collection, no_classificationlien");
            // The index columns are exactly the GROUP BY keys, so each row already has a unique
            // key combination and the index can be built.
            ctx.SQLExecute(@"CREATE UNIQUE INDEX IF NOT EXISTS index_showroom_commande_N_Cde
  ON showroom_commande_N_Cde(no_marque, no_classification, no_collection);");
            ctx.SQLExecute(@"REFRESH MATERIALIZED VIEW showroom_commande_N_Cde");
            
            // Same grouping over movement lines, summing delivered quantity, with an extra filter
            // keeping flag_type below 63.
            ctx.SQLExecute(@"CREATE MATERIALIZED VIEW IF NOT EXISTS showroom_commande_N_Liv AS SELECT COALESCE( sum(l.qt_liv) ,0) as qt_liv, m.no_marque, e.no_collection, no_classificationlien as no_classification
 FROM ligmvt as l
 LEFT JOIN entmvt as e USING (no_entmvt)
 LEFT JOIN critmod as c USING (no_critmod)
 LEFT JOIN modele as m USING (no_modele)
 LEFT JOIN classification USING(no_classification)
 WHERE c.quarantaine = 0 and e.quarantaine = 0 and not e.annulation and e.maj = 2 and e.flag_type < 63  and c.no_saison != 32768
 GROUP BY m.no_marque, e.no_collection, no_classificationlien");
            ctx.SQLExecute(@"CREATE UNIQUE INDEX IF NOT EXISTS index_showroom_commande_N_Liv
  ON showroom_commande_N_Liv(no_marque, no_classification, no_collection);");
            ctx.SQLExecute(@"REFRESH MATERIALIZED VIEW showroom_commande_N_Liv");
            
            // The derived table em keeps each distinct pair of collection and critmod seen in
            // movement lines, so an article counts once per collection it appears in. pastock is
            // cost times stock summed: pamp 10 with stock 3 adds 30.
            ctx.SQLExecute(@"CREATE MATERIALIZED VIEW IF NOT EXISTS showroom_Hierarchie_stock AS SELECT COALESCE(SUM(a.pamp* a.stock), 0) as pastock,
COALESCE(SUM(a.stock), 0) as stock,
a.no_magasin, co.no_collection, no_classificationlien as no_classification, no_marque
FROM (SELECT DISTINCT e.no_collection, l.no_critmod FROM entmvt as e JOIN ligmvt as l USING(no_entmvt)) as em
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN critmod as c USING(no_critmod)
LEFT JOIN article as a USING(no_critmod)
LEFT JOIN modele as m USING(no_modele)
LEFT JOIN classification USING(no_classification)
WHERE c.no_saison != 32768
GROUP BY a.no_magasin, co.no_collection, no_classificationlien, no_marque");
            ctx.SQLExecute(@"CREATE UNIQUE INDEX IF NOT EXISTS index_showroom_Hierarchie_stock
ON showroom_Hierarchie_stock(no_magasin, no_collection, no_classification, no_marque);");
            ctx.SQLExecute(@"REFRESH MATERIALIZED VIEW showroom_Hierarchie_stock");
            
            // Sums detail quantities of types 64 or 128 dated from the collection's date_debut up
            // to, but not including, the next later collection's start. When no later collection
            // exists, a far-future fallback date closes the window.
            ctx.SQLExecute(@"CREATE MATERIALIZED VIEW IF NOT EXISTS showroom_Hierarchie_liv AS  SELECT COALESCE(SUM(d.qt_mvt), 0) as recus,
a.no_magasin, co.no_collection, no_classificationlien as no_classification, no_marque		
FROM (SELECT DISTINCT e.no_collection, l.no_critmod FROM entmvt as e JOIN ligmvt as l USING(no_entmvt)) as em
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN critmod as c USING(no_critmod)
LEFT JOIN article as a USING(no_critmod)
LEFT JOIN modele as m USING(no_modele) 
LEFT JOIN classification USING(no_classification)
LEFT JOIN mvtdet as d ON(d.no_article = a.no_article  and (t_typeent = 64 or t_typeent = 128))
WHERE t_datevaleur >= co.date_debut and t_datevaleur < COALESCE((SELECT date_debut FROM collection as c1 WHERE c1.date_debut > co.date_debut order by date_debut limit 1 ), '2100-01-01'::date)	and c.no_saison != 32768		 
GROUP BY a.no_magasin, co.no_collection, no_classificationlien, no_marque");
            ctx.SQLExecute(@"CREATE UNIQUE INDEX IF NOT EXISTS index_showroom_Hierarchie_liv
ON showroom_Hierarchie_liv(no_magasin, no_collection, no_classification, no_marque);");
            ctx.SQLExecute(@"REFRESH MATERIALIZED VIEW showroom_Hierarchie_liv");
            
            // Sales fall within the collection's analysis dates, both ends included. These sums
            // have no COALESCE, so a group may hold NULL. pavte weights quantity by the sale
            // line's pamp.
            ctx.SQLExecute(@"CREATE MATERIALIZED VIEW IF NOT EXISTS showroom_Hierarchie_vte AS SELECT SUM(qt_vte) as qt_vte, SUM(qt_vte * d.pamp) as pavte,  
a.no_magasin, co.no_collection, no_classificationlien as no_classification, no_marque		
FROM (SELECT DISTINCT e.no_collection, l.no_critmod FROM entmvt as e JOIN ligmvt as l USING(no_entmvt)) as em
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN critmod as c USING(no_critmod)
LEFT JOIN article as a USING(no_critmod)
LEFT JOIN modele as m USING(no_modele) 
LEFT JOIN classification USING(no_classification)
LEFT JOIN detvte as d ON(d.no_article = a.no_article)
WHERE date_vte >= co.analysedatedebut and  date_vte <= co.analysedatefin and c.no_saison != 32768	 		 
GROUP BY a.no_magasin, co.no_collection, no_classificationlien, no_marque");
            ctx.SQLExecute(@"CREATE UNIQUE INDEX IF NOT EXISTS index_showroom_Hierarchie_vte
ON showroom_Hierarchie_vte(no_magasin, no_collection, no_classification, no_marque);");
            ctx.SQLExecute(@"REFRESH MATERIALIZED VIEW showroom_Hierarchie_vte");
            
        }
    }
}
