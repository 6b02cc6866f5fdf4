/*
 * Merges duplicate reference records: levels, categories, critmod rows, articles and models. It
 * also pages model imports and holds size data. Each Fusion method only reads pairing keys through
 * ContexteMetier.SQLReader and returns an ordered Instructions list; it executes nothing else.
 * Within a list, references to the absorbed key are repointed to the kept key first, then the
 * absorbed row is deleted. Last, a mappage entry records the old key against the kept key, and
 * later merges look that entry up. Higher-level merges reuse lower ones: FusionModele calls
 * _FusionCritmod for each matched critmod pair, and that calls FusionArticle for each matched
 * article pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

using logger;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using RepGestionBase.Replication;
using LoadResources;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierModele : CMetier
    {
        public partial class Modele
        {
            /// <summary>
            /// Pages through models by calling action with a (date, key) cursor until it returns an
            /// empty list. Returns true if any page's Importation reported a change.
            /// </summary>
            public static bool ImportationModele(ContexteMetier ContexteMetier, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur, DateTime? DateRef, Func<DateTime?, long?, List<Modele>> action)
            {
                ContexteMetier.Logs.Info("Importation des modele");
                bool Modifier = false;
                long? lastkey = null;

                // The loop ends only when action returns an empty page, so action must eventually
                // run out of rows past the cursor it is given.
                while (true)
                {
                    // DateRef may be null on the first call, so the progress line is only logged
                    // once a date is known.
                    if (DateRef != null)
                        ContexteMetier.Logs.Info("Importation des modele : {0:d} {1}", DateRef.Value, lastkey);
                    List<Modele> ListModele = action(DateRef, lastkey);

                    if (ListModele.Count == 0)
                        break;

                    // The last element of each page becomes the next cursor, so action must return
                    // rows in the order it pages by. Example: a page ending with NoModele 812 and
                    // LastModifAll of noon gives the next call (noon, 812).
                    lastkey      = ListModele[ListModele.Count - 1].NoModele;
                    DateRef      = ListModele[ListModele.Count - 1].LastModifAll;

                    // Importation is called before the OR, so every page is imported even after an
                    // earlier page already set Modifier to true.
                    bool _Modifier = Importation(ContexteMetier, ListModele, EtatServeur);
                    Modifier = Modifier || _Modifier;
                }
                return Modifier;
            }

            /// <summary>
            /// Starts as an empty list, so a newly built Modele never has a null Tailles.
            /// </summary>
            [Description("Tailles du critère")]
            public List<Taille> Tailles = new List<Taille>();

            /// <summary>
            /// Size line of a model criterion: key, label, catalogue purchase price, sale price and
            /// supplier barcodes. Gencods starts empty rather than null.
            /// </summary>
            public class Taille
            {
                [Description("Clé primaire de la taille")]
                public long? NoLibTaille;

                [Description("Libellé de la taille")]
                public String Libelle;

                [Description("Prix d'achat catalogue")]
                public decimal? PCF;

                [Description("Prix de vente")]
                public decimal? PVA;

                [Description("Gencods fournisseurs")]
                public List<string> Gencods = new List<string>();
            }
        }

        /// <summary>
        /// Builds merge instruction lists. Every public method returns an empty list when the kept
        /// and absorbed keys are equal, because merging a row into itself would delete it.
        /// </summary>
        public class Fusion
        {
            /// <summary>
            /// Table and column names are derived from Niveau. Example: Niveau 2 repoints
            /// no_niveau2 in critmod, detplan, si_niveau2 and ref_niveau2, then deletes the
            /// absorbed row of niveau2.
            /// </summary>
            public Instructions FusionNiveau(ContexteMetier ContexteMetier, int Niveau, long no_niveauConserver, long no_niveauAFusionner)
            {
                string _Niveau = ("niveau" + Niveau.ToString());
                Instructions Instructions = new Instructions();

                if (no_niveauConserver == no_niveauAFusionner)
                    return Instructions;

                Instructions.Add(_Update("critmod", "no_" + _Niveau, no_niveauConserver, no_niveauAFusionner));
                Instructions.Add(_Update("detplan", "no_" + _Niveau, no_niveauConserver, no_niveauAFusionner));
                Instructions.Add(_Update("si_" + _Niveau, "no_" + _Niveau, no_niveauConserver, no_niveauAFusionner));
                Instructions.Add(_Update("ref_" + _Niveau, "no_" + _Niveau, no_niveauConserver, no_niveauAFusionner));
                // The delete comes after all repointing, so no listed table is left pointing at
                // the removed key.
                Instructions.Add(_Delete(_Niveau, no_niveauAFusionner));

                // Records old key to kept key under the table name, which the mappage lookups in
                // this class resolve later.
                Instructions.Add(_InsertMappage(_Niveau, no_niveauConserver, no_niveauAFusionner));
                return Instructions;
            }

            /// <summary>
            /// Same pattern as FusionNiveau for categories. Example: Niveau 1 repoints
            /// no_categorie1 in modele, historique, detplan, si_categorie1 and ref_categorie1
            /// before deleting from categorie1.
            /// </summary>
            public Instructions FusionCategorie(ContexteMetier ContexteMetier, int Niveau, long no_categorieConserver, long no_categorieAFusionner)
            {
                string _Niveau = ("categorie" + Niveau.ToString());
                Instructions Instructions = new Instructions();

                if (no_categorieConserver == no_categorieAFusionner)
                    return Instructions;

                Instructions.Add(_Update("modele", "no_" + _Niveau, no_categorieConserver, no_categorieAFusionner));
                Instructions.Add(_Update("historique", "no_" + _Niveau, no_categorieConserver, no_categorieAFusionner));
                Instructions.Add(_Update("detplan", "no_" + _Niveau, no_categorieConserver, no_categorieAFusionner));
                Instructions.Add(_Update("si_" + _Niveau, "no_" + _Niveau, no_categorieConserver, no_categorieAFusionner));
                Instructions.Add(_Update("ref_" + _Niveau, "no_" + _Niveau, no_categorieConserver, no_categorieAFusionner));
                Instructions.Add(_Delete(_Niveau, no_categorieAFusionner));

                Instructions.Add(_InsertMappage(_Niveau, no_categorieConserver, no_categorieAFusionner));
                return Instructions;
            }

            /// <summary>
            /// Public entry for merging two critmod rows. It first reads the size grid of the model
            /// owning each critmod and refuses to merge across grids.
            /// </summary>
            public Instructions FusionCritmod(ContexteMetier ContexteMetier, long no_critmodConserver, long no_critmodAFusionner)
            {
                List<CoupleFusion> ListeCoupleFusion = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_grille_taille, af.no_grille_taille
FROM modele as c LEFT JOIN critmod as cc USING(no_modele)
LEFT JOIN modele AS af ON(true) LEFT JOIN critmod AS afc ON(afc.no_modele = af.no_modele)
WHERE cc.no_critmod = {0} and afc.no_critmod = {1}",
no_critmodConserver,
no_critmodAFusionner));

                // No row means at least one critmod key matched nothing, so there is nothing to
                // merge.
                if (ListeCoupleFusion.Count == 0)
                    return new Instructions();

                // Only the first row is compared; a mismatch raises UEG_Exception with the
                // translated message.
                if (ListeCoupleFusion[0].no_Conserver != ListeCoupleFusion[0].no_AFusionner)
                    throw new UEG_Exception(16777379, LoadPack.Translate("Les deux modeles à fusionner doivent être dans la même grille de taille"));

                return _FusionCritmod(ContexteMetier, no_critmodConserver, no_critmodAFusionner);
            }

            /// <summary>
            /// Does the critmod merge without the grid check, which callers perform. Order of
            /// steps: sum matching articles' figures, merge each article pair, move leftover
            /// articles, recompute their dispotaille, merge matching dispotaille, then repoint or
            /// delete every dependent table and the critmod itself.
            /// </summary>
            private Instructions _FusionCritmod(ContexteMetier ContexteMetier, long no_critmodConserver, long no_critmodAFusionner)
            {
                Instructions Instructions = new Instructions();

                if (no_critmodConserver == no_critmodAFusionner)
                    return Instructions;

                // Pairs articles of the two critmods with the same size and the same store. The
                // WHERE clause on af drops kept articles without a counterpart, so every row has
                // two keys.
                List<CoupleFusion> ListeCoupleFusion = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_article, af.no_article
FROM article as c
LEFT JOIN article AS af ON(af.no_libtaille = c.no_libtaille and c.no_magasin = af.no_magasin)
WHERE c.no_critmod = {0} and af.no_critmod = {1}",
no_critmodConserver,
no_critmodAFusionner));

                // Folds the absorbed article's figures into its paired kept article. This must be
                // queued before FusionArticle deletes the absorbed articles, since a1 is read from
                // them.
                StringBuilder SqlUpdate = new StringBuilder();

                SqlUpdate.Append("UPDATE article AS a SET ");
                SqlUpdate.Append("cde = a.cde + COALESCE(a1.cde, 0), ");
                SqlUpdate.Append("std = a.std  + COALESCE(a1.std, 0), ");
                SqlUpdate.Append("qlv = a.qlv + COALESCE(a1.qlv, 0), ");
                SqlUpdate.Append("qrc  = a.qrc + COALESCE(a1.qrc, 0), ");
                SqlUpdate.Append("qrd = a.qrd + COALESCE(a1.qrd, 0), ");
                SqlUpdate.Append("qvt = a.qvt + COALESCE(a1.qvt, 0), ");
                SqlUpdate.Append("qvs = a.qvs + COALESCE(a1.qvs, 0), ");
                SqlUpdate.Append("qsm = a.qsm + COALESCE(a1.qsm, 0), ");
                SqlUpdate.Append("qrev = a.qrev + COALESCE(a1.qrev, 0), ");
                SqlUpdate.Append("qloc = a.qloc + COALESCE(a1.qloc, 0), ");
                SqlUpdate.Append("qret = a.qret + COALESCE(a1.qret, 0), ");
                SqlUpdate.Append("qtraem = a.qtraem + COALESCE(a1.qtraem, 0), ");
                SqlUpdate.Append("qtrarep = a.qtrarep + COALESCE(a1. qtrarep, 0), ");
                SqlUpdate.Append("qcim  = a.qcim + COALESCE(a1.qcim , 0), ");
                SqlUpdate.Append("qcip  = a.qcip + COALESCE(a1.qcip , 0), ");
                SqlUpdate.Append("canet = a.canet + COALESCE(a1.canet, 0), ");
                SqlUpdate.Append("paht = a.paht + COALESCE(a1.paht, 0), ");
                SqlUpdate.Append("catheo = a.catheo + COALESCE(a1.catheo, 0), ");
                // Weighted average cost over the combined stock. Example: pamp 10 on stock 4 plus
                // pamp 16 on stock 2 gives SDIV(40 + 32, 6), i.e. 12.
                SqlUpdate.Append("pamp = SDIV(a.pamp * a.stock + COALESCE(a1.pamp * a1.stock, 0), a.stock + COALESCE(a1.stock, 0)), ");
                // Keeps the earliest first sale date and the latest last sale date. COALESCE falls
                // back to the kept article's own date when the absorbed one has none.
                SqlUpdate.Append("premiere_date_vte = least(a.premiere_date_vte, COALESCE(a1.premiere_date_vte, a.premiere_date_vte)), ");
                SqlUpdate.Append("derniere_date_vte  = greatest(a.derniere_date_vte, COALESCE(a1.derniere_date_vte, a.derniere_date_vte)) ");
                SqlUpdate.Append("FROM article AS a1 ");
                SqlUpdate.AppendFormat("WHERE a1.no_critmod = {1} AND a1.no_magasin = a.no_magasin AND a1.no_libtaille = a.no_libtaille AND a.no_critmod = {0}", no_critmodConserver, no_critmodAFusionner);

                Instructions.Add(new InstSQL(SqlUpdate.ToString()));

                // Each pair's absorbed article has its detail rows repointed, is deleted, and gets
                // a mappage entry.
                foreach (CoupleFusion CoupleFusion in ListeCoupleFusion)
                    Instructions.Add(FusionArticle(ContexteMetier, CoupleFusion.no_Conserver, CoupleFusion.no_AFusionner));

                // Articles of sizes or stores with no counterpart remain; they are moved as they
                // are onto the kept critmod.
                Instructions.Add(_Update("article", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                // Resets each article's dispotaille to the row matching its size under its current
                // critmod. The target critmod is resolved through mappage, falling back to the
                // kept key itself when no mapping exists for it.
                Instructions.Add(new InstSQL(string.Format(@"UPDATE article as a set no_dispotaille = (SELECT no_dispotaille FROM dispotaille as d WHERE d.no_libtaille = a.no_libtaille and d.no_critmod = a.no_critmod) WHERE a.no_critmod = COALESCE((SELECT rno_interne FROM mappage WHERE vno_interne = {0} and nomtable = 'critmod'), {0})", no_critmodConserver)));

                // Pairs dispotaille rows of the two critmods by size only.
                List<CoupleFusion> ListeCoupleFusionDispo = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_dispotaille, af.no_dispotaille
FROM dispotaille as c
LEFT JOIN dispotaille AS af ON(af.no_libtaille = c.no_libtaille)
WHERE c.no_critmod = {0} and af.no_critmod = {1}",
no_critmodConserver,
no_critmodAFusionner));

                foreach (CoupleFusion CoupleFusion in ListeCoupleFusionDispo)
                {
                    // Repoints critcode from the absorbed dispotaille to the kept one before that
                    // dispotaille is deleted and mapped.
                    InstructionUpdateWithCondition Instruction = new InstructionUpdateWithCondition("critcode", new Field[] {
                        new Field("no_dispotaille", CoupleFusion.no_Conserver) }, string.Format("{0} = {1}", "no_dispotaille", "{0}"), new Field("no_dispotaille", CoupleFusion.no_AFusionner));

                    Instruction.Erreur = false;
                    Instructions.Add(Instruction);

                    Instructions.Add(_Delete("dispotaille", CoupleFusion.no_AFusionner));
                    Instructions.Add(_InsertMappage("dispotaille", CoupleFusion.no_Conserver, CoupleFusion.no_AFusionner));
                }

                // Dispotaille rows whose size had no counterpart are moved to the kept critmod
                // instead of being deleted.
                Instructions.Add(_Update("dispotaille", "no_critmod", no_critmodConserver, no_critmodAFusionner));

                // Transfers movement, order, sale, code, customer order and rental rows to the
                // kept critmod.
                Instructions.Add(_Update("ligmvt", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("ligcde", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("mvtlig", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("detvte", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("critcode", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("si_ligcdecli", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("location", "no_critmod", no_critmodConserver, no_critmodAFusionner));

                // Inventory rows of the absorbed critmod are deleted rather than moved.
                Instructions.Add(_Delete("invcritmod", "no_critmod", no_critmodAFusionner));
                Instructions.Add(_Delete("invnewcritmod", "no_critmod", no_critmodAFusionner));

                Instructions.Add(_Delete("si_critmod", "no_critmod", no_critmodAFusionner));

                Instructions.Add(_Update("lot", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Delete("location", "no_critmod", no_critmodAFusionner));
                Instructions.Add(_Update("lotcomposant", "no_critmod", no_critmodConserver, no_critmodAFusionner));

                Instructions.Add(_Update("cp_param", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("prioreappro", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("re_critmod", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                Instructions.Add(_Update("ts_params", "no_critmod", no_critmodConserver, no_critmodAFusionner));
                // The critmod row is deleted only after every reference queued above has been
                // moved.
                Instructions.Add(_Delete("critmod", no_critmodAFusionner));
                Instructions.Add(_InsertMappage("critmod", no_critmodConserver, no_critmodAFusionner));

                return Instructions;
            }

            /// <summary>
            /// Merges two articles that may belong to different critmods. It reads both critmods,
            /// sums figures, moves lines whose details reference the absorbed article to the kept
            /// critmod, merges the article, then reconciles dispotaille.
            /// </summary>
            public Instructions FusionArticleGeneral(ContexteMetier ContexteMetier, long no_articleConserver, long no_articleAFusionner)
            {
                Instructions Instructions = new Instructions();

                if (no_articleConserver == no_articleAFusionner)
                    return Instructions;

                // Expects one row holding the kept article's critmod and the absorbed article's
                // critmod. If the kept article does not exist the list is empty and indexing it
                // throws.
                List<CoupleFusion> ListeCoupleFusion = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_critmod, af.no_critmod
FROM article as c
LEFT JOIN article AS af ON(af.no_article = {1})
WHERE c.no_article = {0}",
                    no_articleConserver,
                    no_articleAFusionner));

                long no_critmodConserver = ListeCoupleFusion[0].no_Conserver;
                long no_critmodAFusionner = ListeCoupleFusion[0].no_AFusionner;


                // Same summing as _FusionCritmod, but it only applies when the two articles also
                // share store and size. Otherwise the join finds no a1 row and nothing is updated.
                StringBuilder SqlUpdate = new StringBuilder();

                SqlUpdate.Append("UPDATE article AS a SET ");
                SqlUpdate.Append("cde = a.cde + COALESCE(a1.cde, 0), ");
                SqlUpdate.Append("std = a.std  + COALESCE(a1.std, 0), ");
                SqlUpdate.Append("qlv = a.qlv + COALESCE(a1.qlv, 0), ");
                SqlUpdate.Append("qrc  = a.qrc + COALESCE(a1.qrc, 0), ");
                SqlUpdate.Append("qrd = a.qrd + COALESCE(a1.qrd, 0), ");
                SqlUpdate.Append("qvt = a.qvt + COALESCE(a1.qvt, 0), ");
                SqlUpdate.Append("qvs = a.qvs + COALESCE(a1.qvs, 0), ");
                SqlUpdate.Append("qsm = a.qsm + COALESCE(a1.qsm, 0), ");
                SqlUpdate.Append("qrev = a.qrev + COALESCE(a1.qrev, 0), ");
                SqlUpdate.Append("qloc = a.qloc + COALESCE(a1.qloc, 0), ");
                SqlUpdate.Append("qret = a.qret + COALESCE(a1.qret, 0), ");
                SqlUpdate.Append("qtraem = a.qtraem + COALESCE(a1.qtraem, 0), ");
                SqlUpdate.Append("qtrarep = a.qtrarep + COALESCE(a1. qtrarep, 0), ");
                SqlUpdate.Append("qcim  = a.qcim + COALESCE(a1.qcim , 0), ");
                SqlUpdate.Append("qcip  = a.qcip + COALESCE(a1.qcip , 0), ");
                SqlUpdate.Append("canet = a.canet + COALESCE(a1.canet, 0), ");
                SqlUpdate.Append("paht = a.paht + COALESCE(a1.paht, 0), ");
                SqlUpdate.Append("catheo = a.catheo + COALESCE(a1.catheo, 0), ");
                SqlUpdate.Append("pamp = SDIV(a.pamp * a.stock + COALESCE(a1.pamp * a1.stock, 0), a.stock + COALESCE(a1.stock, 0)), ");
                SqlUpdate.Append("premiere_date_vte = least(a.premiere_date_vte, COALESCE(a1.premiere_date_vte, a.premiere_date_vte)), ");
                SqlUpdate.Append("derniere_date_vte  = greatest(a.derniere_date_vte, COALESCE(a1.derniere_date_vte, a.derniere_date_vte)) ");
                SqlUpdate.Append("FROM article AS a1 ");
                SqlUpdate.AppendFormat("WHERE a1.no_article = {1} AND a1.no_magasin = a.no_magasin AND a1.no_libtaille = a.no_libtaille AND a.no_article = {0}", no_articleConserver, no_articleAFusionner);


                Instructions.Add(new InstSQL(SqlUpdate.ToString()));



                // The query overload injects the absorbed article key into the text. Critcode rows
                // on that article's dispotaille thus move to the kept critmod.
                Instructions.Add(_Update("critcode", "no_critmod", no_critmodConserver, "no_dispotaille IN(SELECT no_dispotaille FROM article WHERE no_article = {0})", "no_article", no_articleAFusionner));


                // These subqueries look up detail rows by the absorbed article. They must run
                // before FusionArticle repoints detmvt, detcde and mvtdet to the kept article, or
                // they would match nothing.
                Instructions.Add(_Update("ligmvt", "no_critmod", no_critmodConserver, "no_ligmvt IN(SELECT no_ligmvt FROM detmvt where no_article = {0})", "no_article", no_articleAFusionner));
                Instructions.Add(_Update("ligcde", "no_critmod", no_critmodConserver, "no_ligcde IN(SELECT no_ligcde FROM detcde where no_article = {0})", "no_article", no_articleAFusionner));
                Instructions.Add(_Update("mvtlig", "no_critmod", no_critmodConserver, "no_mvtlig IN(SELECT no_mvtlig FROM mvtdet where no_article = {0})", "no_article", no_articleAFusionner));

                // Queued before FusionArticle repoints detvte's no_article, while the rows still
                // carry the absorbed key.
                Instructions.Add(_Update("detvte", "no_critmod", no_critmodConserver, "no_article", no_articleAFusionner));

                Instructions.Add(FusionArticle(ContexteMetier, no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("article", "no_critmod", no_critmodConserver, "no_article", no_articleAFusionner));

                // Recomputes the kept article's dispotaille under its critmod. The article key is
                // resolved through mappage when the kept key was itself mapped elsewhere.
                Instructions.Add(new InstSQL(string.Format(@"UPDATE article as a set no_dispotaille = (SELECT no_dispotaille FROM dispotaille as d WHERE d.no_libtaille = a.no_libtaille and d.no_critmod = a.no_critmod) WHERE a.no_article = COALESCE((SELECT rno_interne FROM mappage WHERE vno_interne = {0} and nomtable = 'article'), {0})", no_articleConserver)));

                // Pairs the dispotaille of the kept article with that of the absorbed article.
                // Rows where the absorbed article has no dispotaille are filtered out.
                List<CoupleFusion> ListeCoupleFusionDispo = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_dispotaille, af.no_dispotaille FROM article as a  LEFT JOIN dispotaille as c ON(a.no_dispotaille = c.no_dispotaille)
left join article as aff on(aff.no_article = {1}) LEFT JOIN dispotaille AS af On(af.no_dispotaille = aff.no_dispotaille) WHERE a.no_article = {0} and  af.no_dispotaille is not null",
                    no_articleConserver,
                    no_articleAFusionner));

                foreach (CoupleFusion CoupleFusion in ListeCoupleFusionDispo)
                {
                    InstructionUpdateWithCondition Instruction = new InstructionUpdateWithCondition("critcode", new Field[] {
                        new Field("no_dispotaille", CoupleFusion.no_Conserver) }, string.Format("{0} = {1}", "no_dispotaille", "{0}"), new Field("no_dispotaille", CoupleFusion.no_AFusionner));

                    Instruction.Erreur = false;
                    Instructions.Add(Instruction);

                    Instructions.Add(_Delete("dispotaille", CoupleFusion.no_AFusionner));
                    Instructions.Add(_InsertMappage("dispotaille", CoupleFusion.no_Conserver, CoupleFusion.no_AFusionner));
                }
                // Moves every dispotaille row still on the absorbed article's critmod to the kept
                // critmod.
                Instructions.Add(_Update("dispotaille", "no_critmod", no_critmodConserver, no_critmodAFusionner));

                return Instructions;
            }

            /// <summary>
            /// Repoints detail tables from the absorbed article to the kept one, drops its
            /// inventory rows, deletes it and records the mapping. Quantities are not summed here;
            /// callers queue that update first.
            /// </summary>
            public Instructions FusionArticle(ContexteMetier ContexteMetier, long no_articleConserver, long no_articleAFusionner)
            {
                Instructions Instructions = new Instructions();

                if (no_articleConserver == no_articleAFusionner)
                    return Instructions;

                Instructions.Add(_Update("alerte_article", "no_article", no_articleConserver, no_articleAFusionner));

                Instructions.Add(_Update("detcde", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("detmvt", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("dettar", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("detvte", "no_article", no_articleConserver, no_articleAFusionner));

                Instructions.Add(_Delete("invarticle", "no_article", no_articleAFusionner));
                Instructions.Add(_Delete("invnewarticle", "no_article", no_articleAFusionner));

                Instructions.Add(_Update("lotprix", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("mvtdet", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("pamonnaies", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("si_detcdecli", "no_article", no_articleConserver, no_articleAFusionner));
                Instructions.Add(_Update("soldeprix", "no_article", no_articleConserver, no_articleAFusionner));

                Instructions.Add(_Delete("article", no_articleAFusionner));
                Instructions.Add(_InsertMappage("article", no_articleConserver, no_articleAFusionner));

                return Instructions;
            }

            /// <summary>
            /// Merges two models: checks they share a size grid, merges critmods matched on all
            /// four levels, moves the rest, repoints history, theme and extra tables, then deletes
            /// the absorbed model.
            /// </summary>
            public Instructions FusionModele(ContexteMetier ContexteMetier, long no_modeleConserver, long no_modeleAFusionner)
            {
                Instructions Instructions = new Instructions();

                if (no_modeleConserver == no_modeleAFusionner)
                    return Instructions;

                // ON(true) joins every model with every other, and the WHERE keeps only the two
                // requested. An empty result means either key is missing.
                List<CoupleFusion> ListeCoupleFusion = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_grille_taille, af.no_grille_taille
FROM modele as c
LEFT JOIN modele AS af ON(true)
WHERE c.no_modele = {0} and af.no_modele = {1}",
no_modeleConserver,
no_modeleAFusionner));

                if (ListeCoupleFusion.Count == 0)
                    return new Instructions();

                if (ListeCoupleFusion[0].no_Conserver != ListeCoupleFusion[0].no_AFusionner)
                    throw new UEG_Exception(16777379, LoadPack.Translate("Les deux modèles à fusionner doivent être dans la même grille de taille"));

                // Critmods pair only when all four level keys are equal. In SQL a NULL never
                // equals anything, so a critmod with a NULL level is never paired and is moved
                // whole instead.
                List<CoupleFusion> ListeCoupleFusionCritmod = ReadSQLlisteCoupleFusion(ContexteMetier, string.Format(@"SELECT c.no_critmod, af.no_critmod
FROM critmod as c
LEFT JOIN critmod AS af ON(c.no_niveau1 = af.no_niveau1 and c.no_niveau2 = af.no_niveau2 and c.no_niveau3 = af.no_niveau3 and c.no_niveau4 = af.no_niveau4)
WHERE c.no_modele = {0} and af.no_modele = {1}",
    no_modeleConserver,
    no_modeleAFusionner));

                // Calls the private merge directly, since the grid was already checked for the
                // whole model.
                foreach (CoupleFusion CoupleFusion in ListeCoupleFusionCritmod)
                        Instructions.Add(_FusionCritmod(ContexteMetier, CoupleFusion.no_Conserver, CoupleFusion.no_AFusionner));

                Instructions.Add(_Update("critmod", "no_modele", no_modeleConserver, no_modeleAFusionner));

                Instructions.Add(_Update("historique", "no_modele", no_modeleConserver, no_modeleAFusionner));

                Instructions.Add(_Update("si_modele", "no_modele", no_modeleConserver, no_modeleAFusionner));

                Instructions.Add(_Update("thememodele", "no_modele", no_modeleConserver, no_modeleAFusionner));

                Instructions.Add(_Delete("modele", no_modeleAFusionner));
                Instructions.Add(_InsertMappage("modele", no_modeleConserver, no_modeleAFusionner));

                return Instructions;
            }

            /// <summary>
            /// Builds UPDATE Table SET No_Nom = NewNo with condition No_Nom = {0}, where {0} is
            /// bound to OldNo. The format call leaves "{0}" in the text as a placeholder. Every
            /// builder sets Erreur to false on its instruction.
            /// </summary>
            private Instruction _Update(string Table, string No_Nom, long NewNo, long OldNo)
            {
                InstructionUpdateWithCondition Instruction = new InstructionUpdateWithCondition(Table, new Field[] {
                new Field(No_Nom, NewNo) },
                 string.Format("{0} = {1}", No_Nom, "{0}"), new Field(No_Nom, OldNo));

                Instruction.Erreur = false;
                return Instruction;
            }

            /// <summary>
            /// Same as above, but the condition tests a different column. Example: ("detvte",
            /// "no_critmod", kept, "no_article", 42) sets no_critmod where no_article is 42.
            /// </summary>
            private Instruction _Update(string Table, string No_Nom, long NewNo, string No_Nomold, long OldNo)
            {
                InstructionUpdateWithCondition Instruction = new InstructionUpdateWithCondition(Table, new Field[] {
                new Field(No_Nom, NewNo) },
                 string.Format("{0} = {1}", No_Nomold, "{0}"), new Field(No_Nomold, OldNo));

                Instruction.Erreur = false;
                return Instruction;
            }

            /// <summary>
            /// query is formatted with OldNo directly, so its {0} becomes the literal number before
            /// the instruction is built. Example: "no_article = {0}" with 42 becomes "no_article =
            /// 42"; the Field is still passed.
            /// </summary>
            private Instruction _Update(string Table, string No_Nom, long NewNo, string query, string No_Nomold, long OldNo)
            {
                InstructionUpdateWithCondition Instruction = new InstructionUpdateWithCondition(Table, new Field[] {
                new Field(No_Nom, NewNo) },
                 string.Format(query, OldNo), new Field(No_Nomold, OldNo));


                Instruction.Erreur = false;
                return Instruction;
            }

            /// <summary>
            /// vno_interne holds the absorbed key and rno_interne the kept key, per table name. The
            /// mappage lookups in this class read these columns.
            /// </summary>
            private Instruction _InsertMappage(string Table, long NewNo, long OldNo)
            {
                return new InstMappage(new Field("vno_interne", OldNo),
                    new Field("rno_interne", NewNo),
                    new Field("nomtable", Table));
            }

            /// <summary>
            /// Deletes by key alone. The key is passed as text, and which column it matches is
            /// decided by InstructionDelete.
            /// </summary>
            private Instruction _Delete(string Table, long OldNo)
            {
                InstructionDelete Instruction = new InstructionDelete(Table, OldNo.ToString());

                Instruction.Erreur = false;
                return Instruction;
            }

            /// <summary>
            /// Deletes every row of Table whose No_Nom equals OldNo, with the value bound to {0}.
            /// </summary>
            private Instruction _Delete(string Table, string No_Nom, long OldNo)
            {
                InstructionDeleteWithCondition Instruction = new InstructionDeleteWithCondition(Table, string.Format("{0} = {1}", No_Nom, "{0}"),
                     new Field(No_Nom, OldNo));

                Instruction.Erreur = false;
                return Instruction;
            }


            /// <summary>
            /// Deletes rows matching both columns, with OldNo bound to {0} and Ref to {1}.
            /// </summary>
            private Instruction _Delete(string Table, string No_Nom1, string No_Nom2, long OldNo, long Ref)
            {
                InstructionDeleteWithCondition Instruction = new InstructionDeleteWithCondition(Table, string.Format("{0} = {1} AND {2} = {3}", No_Nom1, "{0}", No_Nom2, "{1}"),
                    new Field(No_Nom1, OldNo), new Field(No_Nom2, Ref));

                Instruction.Erreur = false;
                return Instruction;
            }

            /// <summary>
            /// Resolves rows in tableDouble that would collide after the merge. RefKey values held
            /// by both records have the absorbed record's row deleted, then the remaining rows are
            /// repointed.
            /// </summary>
            private Instructions UpdateDouble(ContexteMetier ContexteMetier, string tableDouble, string RefKey, string tableFusion, long no_Conserver, long no_AFusionner)
            {
                Instructions Instructions = new Instructions();

                // Placeholder words are replaced before string.Format runs. Example: tableDouble
                // "x", RefKey "no_y", tableFusion "z" gives SELECT no_y ... FROM x WHERE no_z =
                // {0} or no_z = {1}. Only the first column is kept.
                List<long> ListeDoublon = ReadSQLliste(ContexteMetier, string.Format(@"SELECT RefKey, Count(*) FROM tableDouble WHERE no_tableFusion = {0} or  no_tableFusion = {1} GROUP BY RefKey HAVING Count(*) > 1"
                    .Replace("tableFusion", tableFusion).Replace("tableDouble", tableDouble).Replace("RefKey", RefKey), no_Conserver, no_AFusionner));

                foreach (var CoupleFusion in ListeDoublon)
                {
                    Instructions.Add(_Delete(tableDouble, "no_" + tableFusion, RefKey, no_AFusionner, CoupleFusion));
                }

                Instructions.Add(_Update(tableDouble, "no_" + tableFusion, no_Conserver, no_AFusionner));

                return Instructions;
            }




            /// <summary>
            /// Collects column 0 of each result row as a long, in reader order.
            /// </summary>
            protected virtual List<long> ReadSQLliste(ContexteMetier ContexteMetier, string Query)
            {
                List<long> liste = new List<long>();

                ContexteMetier.SQLReader(Query,
                (SQLReaderResult SqlDataResult) =>
                {
                    liste.Add(SqlDataResult.DataReader.GetInt64(0));
                });

                return liste;
            }

            /// <summary>
            /// Turns each result row into a pair: column 0 is the kept key and column 1 the
            /// absorbed key.
            /// </summary>
            protected virtual List<CoupleFusion> ReadSQLlisteCoupleFusion(ContexteMetier ContexteMetier, string Query)
            {
                List<CoupleFusion> liste = new List<CoupleFusion>();

                ContexteMetier.SQLReader(Query,
                (SQLReaderResult SqlDataResult) =>
                {
                    liste.Add(new CoupleFusion(SqlDataResult.DataReader.GetInt64(0), SqlDataResult.DataReader.GetInt64(1)));
                });

                return liste;
            }

            /// <summary>
            /// Immutable key pair produced by the pairing queries.
            /// </summary>
            protected class CoupleFusion
            {
                public readonly long no_Conserver;
                public readonly long no_AFusionner;

                public CoupleFusion(long no_Conserver, long no_AFusionner)
                {
                    this.no_Conserver = no_Conserver;
                    this.no_AFusionner = no_AFusionner;
                }
            }
        }

        /// <summary>
        /// Size entry with a trimmed label, a display order, an optional key and an existence flag.
        /// Libelle exposes the order and label together as a two-element array.
        /// </summary>
        public class Taille : IMetierData
        {
            private string _Libelle;
            private int _Ordre;
            private long? _No_libtaille;
            private bool _Existe;

            public string LibTaille
            { get { return _Libelle; } }
            public Object[] Libelle
            { get { return new Object[] { _Ordre, _Libelle }; } }
            public int OrdreTaille
            { get { return _Ordre; } }
            public long? No_LibTaille
            { get { return _No_libtaille; } }
            /// <summary>
            /// Treats "", "." and "?" as no label. The constructor trims, so " ? " also counts as
            /// none.
            /// </summary>
            public bool IsLibelle
            { get { return (LibTaille != "") && (LibTaille != ".") && (LibTaille != "?"); } }
            public bool Existe
            { get { return _Existe; } }

            /// <summary>
            /// Libelle is trimmed unconditionally, so a null label throws NullReferenceException
            /// here.
            /// </summary>
            internal Taille(long? No_LibTaille, int Ordre, string Libelle, bool Existe = false)
            {
                _Libelle = Libelle.Trim();
                _Ordre = Ordre;

                _No_libtaille = No_LibTaille;
                _Existe = Existe;
            }
        }

        /// <summary>
        /// Sorts sizes by where their OrdreTaille appears in the given list. Values not in the list
        /// sort after all listed ones and compare equal among themselves.
        /// </summary>
        private class TrieTailles : IComparer<MetierModele.Taille>
        {
            private List<int> _Order;

            public TrieTailles(List<int> Order)
            {
                _Order = Order;
            }

            public int Compare(MetierModele.Taille x, MetierModele.Taille y)
            {
                // IndexOf uses the first occurrence. Example: with Order [30, 10, 20], order 10
                // ranks 1, order 20 ranks 2, and order 99 gets int.MaxValue.
                int Xorder = _Order.IndexOf(x.OrdreTaille);
                int Yorder = _Order.IndexOf(y.OrdreTaille);

                if (Xorder < 0)
                    Xorder = int.MaxValue;
                if (Yorder < 0)
                    Yorder = int.MaxValue;

                return Xorder.CompareTo(Yorder);
            }
        }
    }
}
