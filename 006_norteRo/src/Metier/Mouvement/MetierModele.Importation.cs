/*
 * Imports a list of incoming model records into the product database and returns whether anything
 * went wrong. For each record it first looks for an existing criteria record (critmod) that
 * already owns the record's barcodes, and otherwise searches for a model by brand, classification,
 * categories and code, creating one when nothing matches. Brand, classification, size grid,
 * season, collection, country and size ids are resolved from the incoming numbers through lookup
 * queries, and the cache dictionaries keep found ids for later records. When the size grid
 * changes, update instructions go to the replicator before the model is filled in, given one
 * article per store and size, given its barcodes and saved. A record that fails is logged and
 * flagged, and the loop moves on to the next record.
 */
using logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
        public partial class MetierModele : CMetier
        {
            public partial class Modele
            {
                /// <summary>
                /// Returns true as soon as any record was skipped, partly imported or threw, and
                /// false only when every record went through without a warning path. Failures
                /// inside one record are caught per record so the rest of the list is still
                /// processed.
                /// </summary>
                public static bool Importation(ContexteMetier ContexteMetier, List<Modele> modeles, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur)
                {
                    // At least one store code must be configured, because articles are later
                    // created once per store; with none the method throws before running any
                    // query.
                    if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                        throw new ArgumentException("Aucun magasin de paramétré");

                    // Error flag shared by every record; it is only ever set to true, never reset,
                    // so one failure anywhere makes the whole call report an error.
                    bool erreur = false;
                    try
                    {
                        // Builds a string.Format template that holds only the enabled category
                        // filters, each with its own placeholder {0} to {3}. For example, with
                        // TestCat1 and TestCat3 on it becomes " and c1.libelle = '{0}' and
                        // c3.libelle = '{2}' ", and the unused arguments are ignored when it is
                        // formatted. The leading and trailing spaces let it sit between "no_marque
                        // = N" and "and code_modele".
                        string test_category = " ";
                        if (EtatServeur.MetaComportement.TestCat1)
                            test_category += "and c1.libelle = '{0}' ";
                        if (EtatServeur.MetaComportement.TestCat2)
                            test_category += "and c2.libelle = '{1}' ";
                        if (EtatServeur.MetaComportement.TestCat3)
                            test_category += "and c3.libelle = '{2}' ";
                        if (EtatServeur.MetaComportement.TestCat4)
                            test_category += "and c4.libelle = '{3}' ";

                        // Same template scheme for the four level filters, which use the n1 to n4
                        // aliases of the critmod search further down.
                        string test_niveau = " ";
                        if (EtatServeur.MetaComportement.TestNiv1)
                            test_niveau += "and n1.libelle = '{0}' ";
                        if (EtatServeur.MetaComportement.TestNiv2)
                            test_niveau += "and n2.libelle = '{1}' ";
                        if (EtatServeur.MetaComportement.TestNiv3)
                            test_niveau += "and n3.libelle = '{2}' ";
                        if (EtatServeur.MetaComportement.TestNiv4)
                            test_niveau += "and n4.libelle = '{3}' ";

                        // The classification filter has no quotes because it is formatted with the
                        // numeric classification id.
                        string test_classification = " ";
                        if (EtatServeur.MetaComportement.Testclassif)
                            test_classification += "and no_classification = {0} ";

                        // Maps each store code (column 1, read as int) to its store number (column
                        // 0, read as long). A code returned with two different numbers would make
                        // Add throw, and the outer catch would then end the whole import.
                        Dictionary<int, long> dicMagasin = new();
                        ContexteMetier.SQLReader(
                            $"SELECT distinct no_magasin, code_magasin FROM magasin WHERE code_magasin IN({StringSQL.GenerationIN(EtatServeur.MetaComportement.Magasins)})",
                            data => { dicMagasin.Add(data.DataReader.GetInt32(1), data.DataReader.GetInt64(0)); });

                        // Logs the number of records before processing starts.
                        ContexteMetier.Logs.Info("Importation des modèles : " + modeles.Count);

                        // After the increment at the top of each pass, index is the 1-based
                        // position of the current record, so index - 1 is its position in the
                        // list; the size grid step relies on this.
                        int index = 0;
                        foreach (Modele modele in modeles)
                        {
                            try
                            {
                                index++;
                                // Gathers the barcodes of every size of the record so that one
                                // query can find which existing criteria records already hold
                                // them.
                                List<string> gencods = new List<string>();
                                foreach (Modele.Taille taille in modele.Tailles)
                                    gencods.AddRange(taille.Gencods);

                                //Definition du critmod
                                MetierModele pModele = null;
                                List<long> critmodes = new();
                                // Only codes of type 1 are considered. Zero results means the
                                // barcodes are new, one result points to a candidate criteria, and
                                // more than one means they are spread over several criteria.
                                ContexteMetier.SQLReader(
                                    $"SELECT distinct no_critmod FROM critmod LEFT JOIN critcode USING(no_critmod) LEFT JOIN code USING(no_code) WHERE code IN({StringSQL.GenerationINCote(gencods)}) and type = 1",
                                    data => { critmodes.Add(data.DataReader.GetInt64(0)); });

                            CritMod pCritMod = null;
                            // When the barcodes belong to several criteria, the search is narrowed
                            // to criteria whose model has the same code as the incoming record.
                            if (critmodes.Count > 1)
                            {
                                ContexteMetier.Logs.Warning($"les gencods sont répartie sur plusieurs critère dans la base sur le modèle : {modele.ToString()} [{StringSQL.GenerationINCote(gencods)}]");

                                critmodes.Clear();
                                ContexteMetier.SQLReader(
                                    $"SELECT distinct no_critmod FROM critmod LEFT JOIN modele USING(no_modele) LEFT JOIN critcode USING(no_critmod) LEFT JOIN code USING(no_code) WHERE code IN({StringSQL.GenerationINCote(gencods)}) and type = 1 and code_modele = '{StringSQL.AddSlash(modele.CodeModele ?? "")}'",
                                    data => { critmodes.Add(data.DataReader.GetInt64(0)); });

                                // After narrowing, zero or one match lets the import go on; with
                                // zero the record falls through to the search by brand and code
                                // below.
                                if (critmodes.Count <= 1)
                                    ContexteMetier.Logs.Warning($"Déplacement des gencods vers le modèle : {modele.ToString()} [{StringSQL.GenerationINCote(gencods)}]");
                                else
                                {
                                    // Still several matches after narrowing: the record cannot be
                                    // placed, so it is flagged and skipped.
                                    ContexteMetier.Logs.Warning($"Il est impossible d'importer le modèle : {modele.ToString()} [{StringSQL.GenerationINCote(gencods)}]");
                                    erreur = true;
                                    continue;
                                }
                            }

                            // With exactly one criteria, its model is loaded and its code is
                            // compared with the lowercased incoming code. On a mismatch the
                            // barcodes belong to another model, so pModele is cleared and the
                            // search below picks or creates the target model. A null CodeModele
                            // makes ToLower throw here, which the per-record catch logs as an
                            // error.
                            if (critmodes.Count == 1)
                            {
                                pModele = LoadFromCritMod(ContexteMetier, critmodes[0]);

                                if (pModele.GetModeleCode_Modele() != modele.CodeModele.ToLower())
                                {
                                    ContexteMetier.Logs.Warning($"Déplacement des gencods vers le modèle : {modele.ToString()} [{StringSQL.GenerationINCote(gencods)}]");
                                    critmodes.Clear();
                                    pModele = null;
                                }
                                else
                                    pCritMod = pModele.GetCritMod();
                            }

                            //Recherche marque
                            long? m_marque;
                            // Brand id lookup: the cache is keyed by the incoming brand number as
                            // a string; on a miss the brand is looked up by the tag computed from
                            // that number and the server licence id. A missing brand skips the
                            // record; a found one is cached for later records.
                            if (_Marque.ContainsKey(modele.NoMarque?.ToString()))
                                m_marque = _Marque[modele.NoMarque?.ToString()];
                            else
                            {
                                m_marque = (long?)ContexteMetier.SQLReader($"SELECT no_marque FROM marque WHERE tagmeta = '{ralrifen_Systeme.MetaCentral.GetTag(modele.NoMarque, EtatServeur.ServeurLicenceID)}'");
                                if (m_marque == null)
                                {
                                    ContexteMetier.Logs.Warning($"Le programme n'a pas trouvé la marque : {modele.NoMarque} pour le modèle : {modele.ToString()}");
                                    erreur = true;
                                    continue;
                                }

                                _Marque.Add(modele.NoMarque?.ToString(), m_marque.Value);
                            }

                            //Recherche classification
                            long? m_classification;
                            if (_Classification.ContainsKey(modele.NoClassification?.ToString()))
                                m_classification = _Classification[modele.NoClassification?.ToString()];
                            else
                            {
                                // Classification lookup follows the brand pattern, except that
                                // when no row matches and the incoming number is 16384 that value
                                // is kept as the id and cached instead of failing the record.
                                m_classification = (long?)ContexteMetier.SQLReader($"SELECT no_classification FROM classification WHERE tagmeta = '{ralrifen_Systeme.MetaCentral.GetTag(modele.NoClassification, EtatServeur.ServeurLicenceID)}'");
                                if (m_classification == null)
                                {
                                    if (modele.NoClassification.GetValueOrDefault() == 16384L)
                                        m_classification = 16384L;
                                    else
                                    {
                                        ContexteMetier.Logs.Warning($"Le programme n'a pas trouvé la classification : {modele.NoClassification} pour le modèle : {modele.ToString()}");
                                        erreur = true;
                                        continue;
                                    }
                                }

                                _Classification.Add(modele.NoClassification?.ToString(), m_classification.Value);
                            }

                            // No model has been chosen from the barcodes, so a model is searched
                            // by brand, optional classification, optional categories and code.
                            // Category labels are trimmed, lowercased and escaped before they are
                            // put into the template.
                            if (pModele == null)
                            {
                                //Recher si le code de modèle existe déjà
                                string m_cat1 = "";
                                string m_cat2 = "";
                                string m_cat3 = "";
                                string m_cat4 = "";
                                if (modele.Categorie1 != null)
                                    m_cat1 = StringSQL.AddSlash(modele.Categorie1.Trim().ToLower());
                                if (modele.Categorie2 != null)
                                    m_cat2 = StringSQL.AddSlash(modele.Categorie2.Trim().ToLower());
                                if (modele.Categorie3 != null)
                                    m_cat3 = StringSQL.AddSlash(modele.Categorie3.Trim().ToLower());
                                if (modele.Categorie4 != null)
                                    m_cat4 = StringSQL.AddSlash(modele.Categorie4.Trim().ToLower());

                                // Example: brand 12, Testclassif on with classification 5,
                                // TestCat1 on with "Robe " gives "WHERE no_marque = 12 and
                                // no_classification = 5 and c1.libelle = 'robe' and code_modele =
                                // '...'", with the code also trimmed and lowercased.
                                long? m_modele = (long?)ContexteMetier.SQLReader($"SELECT distinct no_modele\r\nFROM modele\r\nLEFT JOIN categorie1 as c1 USING(no_categorie1)\r\nLEFT JOIN categorie2 as c2 USING(no_categorie2)\r\nLEFT JOIN categorie3 as c3 USING(no_categorie3)\r\nLEFT JOIN categorie4 as c4 USING(no_categorie4)\r\nWHERE no_marque = {m_marque}{string.Format(test_classification, m_classification)}{string.Format(test_category, m_cat1, m_cat2, m_cat3, m_cat4)}and code_modele = '{StringSQL.AddSlash(modele.CodeModele?.Trim().ToLower() ?? "")}'");
                                // A matching model exists, so the next step looks for a criteria
                                // under it whose levels match the enabled level filters.
                                if (m_modele != null)
                                {
                                    string m_not1 = "";
                                    string m_not2 = "";
                                    string m_not3 = "";
                                    string m_not4 = "";
                                    if (modele.Niveau1 != null)
                                        m_not1 = StringSQL.AddSlash(modele.Niveau1.Trim().ToLower());
                                    if (modele.Niveau2 != null)
                                        m_not2 = StringSQL.AddSlash(modele.Niveau2.Trim().ToLower());
                                    if (modele.Niveau3 != null)
                                        m_not3 = StringSQL.AddSlash(modele.Niveau3.Trim().ToLower());
                                    if (modele.Niveau4 != null)
                                        m_not4 = StringSQL.AddSlash(modele.Niveau4.Trim().ToLower());

                                    long? m_critmod = (long?)ContexteMetier.SQLReader($"SELECT distinct no_critmod\r\nFROM critmod\r\nLEFT JOIN niveau1 as n1 USING(no_niveau1)\r\nLEFT JOIN niveau2 as n2 USING(no_niveau2)\r\nLEFT JOIN niveau3 as n3 USING(no_niveau3)\r\nLEFT JOIN niveau4 as n4 USING(no_niveau4)\r\nWHERE no_modele = {m_modele}{string.Format(test_niveau, m_not1, m_not2, m_not3, m_not4)}");

                                    // A matching criteria loads the model through it; otherwise
                                    // the model alone is loaded and a new criteria is added to it.
                                    if (m_critmod != null)
                                    {
                                        pModele = LoadFromCritMod(ContexteMetier, m_critmod.Value);
                                        pCritMod = pModele.GetCritMod();
                                    }
                                    else
                                    {
                                        pModele = LoadFromModeleOnly(ContexteMetier, m_modele.Value);
                                        pCritMod = pModele.GetCritMod(pModele.AddCritMod());
                                    }
                                }
                                // No matching model at all: a new model is built in memory with
                                // one new criteria.
                                if (pModele == null)
                                {
                                    pModele = new MetierModele();
                                    pCritMod = pModele.GetCritMod(pModele.AddCritMod());
                                }
                            }

                            // A record that reaches this point without a criteria is skipped
                            // without setting the error flag.
                            if (pCritMod == null)
                                continue;

                            //Recherche grille de taille
                            long? m_Grille;
                            // Size grid id lookup with the same cache and tag pattern; a missing
                            // grid skips the record.
                            if (_GrilleTaille.ContainsKey(modele.NoGrilleTaille?.ToString()))
                                m_Grille = _GrilleTaille[modele.NoGrilleTaille?.ToString()];
                            else
                            {
                                m_Grille =
                                    (long?)ContexteMetier.SQLReader(
                                        $"SELECT no_grille_taille FROM grille_taille WHERE tagmeta = '{ralrifen_Systeme.MetaCentral.GetTag(modele.NoGrilleTaille, EtatServeur.ServeurLicenceID)}'");
                                if (m_Grille == null)
                                {
                                    ContexteMetier.Logs.Warning(
                                        $"Le programme n'a pas trouvé la grille de taille : {modele.NoGrilleTaille} pour le modèle : {modele.ToString()}");
                                    erreur = true;
                                    continue;
                                }

                                _GrilleTaille.Add(modele.NoGrilleTaille?.ToString(), m_Grille.Value);
                            }

                            // A model with no grid just takes the incoming one. A different
                            // existing grid starts a migration that remaps every size already used
                            // by the model onto the new grid.
                            if (pModele.GetModeleGrilleTaille() == null)
                                pModele.SetModeleGrilleTaille(m_Grille);
                            else if (pModele.GetModeleGrilleTaille() != m_Grille)
                            {
                                bool erreur_grille = false;

                                // Walks forward from the current record over the following records
                                // that share its NoModele and stops at the first one that differs.
                                // For example, if 0-based entries 2, 3 and 4 share a NoModele and
                                // the current record is entry 2 (index 3), entries 2 to 4 are read
                                // and the walk stops at entry 5.
                                int k = index - 1;
                                Modele mod = modeles[k];
                                Dictionary<long, long> dic_tailles = new();
                                HashSet<long> tailles = new();
                                while (k < modeles.Count && mod.NoModele == modele.NoModele)
                                {
                                    foreach (Modele.Taille taille in mod.Tailles)
                                    {
                                        // Finds the size already linked to each size's barcodes.
                                        // Exactly one gives an old-to-new size mapping, more than
                                        // one is a duplicate that blocks the grid change, and none
                                        // adds nothing.
                                        List<long> m_libtaille = ContexteMetier.SqlList<long>($"SELECT distinct no_libtaille FROM critcode LEFT JOIN code USING(no_code) WHERE code IN({StringSQL.GenerationINCote(taille.Gencods)}) and type = 1");
                                        if (m_libtaille.Count == 1)
                                        {
                                            long? m_taille = (long?)ContexteMetier.SQLReader($"SELECT distinct no_libtaille FROM libtaille WHERE tagmeta = '{ralrifen_Systeme.MetaCentral.GetTag(taille.NoLibTaille, EtatServeur.ServeurLicenceID)}'");
                                            if (m_taille != null)
                                            {
                                                // The first mapping found for an old size wins.
                                                // tailles records every target size so the repair
                                                // step below does not map a second old size onto one
                                                // already used.
                                                if (!dic_tailles.ContainsKey(m_libtaille[0]))
                                                    dic_tailles.Add(m_libtaille[0], m_taille.Value);
                                                if(!tailles.Contains(m_taille.Value))
                                                    tailles.Add(m_taille.Value);
                                            }
                                            else
                                            {
                                                ContexteMetier.Logs.Warning($"Le programme n'a pas trouvé la taille : {taille.NoLibTaille} pour le modèle : {modele.ToString()}");
                                                erreur = true;
                                            }
                                        }
                                        else if (m_libtaille.Count > 1)
                                        {
                                            // Conflicting sizes are logged and flag the grid step,
                                            // so no grid instruction is sent for this record.
                                            ContexteMetier.Logs.Warning($"Le programme un taille en double : {StringSQL.GenerationINCote(taille.Gencods)} pour le modèle : {modele.ToString()}");
                                            erreur = true;
                                            erreur_grille = true;
                                        }
                                    }

                                    k++;
                                    if (k >= modeles.Count)
                                        break;
                                    mod = modeles[k];
                                }

                                // A grid conflict skips the record before any instruction is built
                                // or sent.
                                if(erreur_grille)
                                    continue;

                                // The batch first changes the model's grid, then renames each
                                // mapped size in dispotaille, limited to the criteria of this
                                // model.
                                Instructions instructions = new();
                                instructions.Add(new InsUpdateMagic("modele", new Field[] { new Field("no_grille_taille", m_Grille) }, pModele.GetModeleNoModele().Value));

                                List<long> anciennes_tailles = new();
                                foreach (var keyValue in dic_tailles)
                                {
                                    instructions.Add(new InstructionUpdateWithCondition("dispotaille", new Field[] { new Field("no_libtaille", keyValue.Value) }, "no_libtaille = {0} AND no_critmod IN(SELECT no_critmod FROM critmod WHERE no_modele = {1})", new Field[] { new Field("no_libtaille", keyValue.Key), new Field("no_modele", pModele.GetModeleNoModele().Value) }) { ForceUpdateMaster = true, Erreur = false });
                                    anciennes_tailles.Add(keyValue.Key);
                                }

                                // Lists the sizes still used by the model's articles that the
                                // mapping does not cover; these would be left pointing at the old
                                // grid.
                                List<long> issues = ContexteMetier.SqlList<long>($@"SELECT distinct no_libtaille FROM critmod LEFT JOIN article USING(no_critmod) WHERE no_modele = {pModele.GetModeleNoModele().Value} and no_libtaille NOT IN({StringSQL.GenerationIN(anciennes_tailles)})");

                                // Tries to repair each uncovered size by finding a size of the new
                                // grid with the same label. nb_pb counts the sizes that stay
                                // unrepaired: it goes up for each size and back down when a repair
                                // instruction is added. For example, with 3 uncovered sizes of
                                // which 2 are repaired, nb_pb ends at 1 and the record is skipped
                                // without sending anything.
                                if (issues.Count > 0)
                                {
                                    ContexteMetier.Logs.Warning($"Le programme n'a pas toutes les tailles de la grille pour le modèle : {pModele.GetModeleNoModele()}");

                                    int nb_pb = 0;

                                    foreach (long m_issue in issues)
                                    {
                                        long? m_newtaille = (long?)ContexteMetier.SQLReader($@"SELECT distinct ltm.no_libtaille FROM libtaille as ltm LEFT JOIN libtaille as lt USING(libelle) WHERE lt.no_libtaille =  {m_issue} and ltm.no_grille_taille = {m_Grille}");
                                        ContexteMetier.Logs.Warning(
                                            $"Tentative de réparation par libelle de taille {m_issue} vers {m_newtaille?.ToString() ?? "NonTrouver"} pour le modèle : {pModele.GetModeleNoModele()}");
                                        nb_pb++;

                                        // A repair is accepted only when a same-label size exists
                                        // in the new grid and is not already a mapping target.
                                        if (m_newtaille != null && !tailles.Contains(m_newtaille.Value))
                                        {
                                            nb_pb--;
                                            instructions.Add(new InstructionUpdateWithCondition("dispotaille", new Field[] { new Field("no_libtaille", m_newtaille.Value) }, "no_libtaille = {0} AND no_critmod IN(SELECT no_critmod FROM critmod WHERE no_modele = {1})", new Field[] { new Field("no_libtaille", m_issue), new Field("no_modele", pModele.GetModeleNoModele().Value) }) { ForceUpdateMaster = true, Erreur = false });

                                            ContexteMetier.Logs.Warning(
                                                $"Réparation de taille {m_issue} vers {m_newtaille?.ToString() ?? "NonTrouver"} pour le modèle : {pModele.GetModeleNoModele()} : ok");
                                        }
                                    }

                                    if (nb_pb > 0)
                                    {
                                        erreur = true;
                                        continue;
                                    }

                                    try
                                    {
                                        // Sends the whole batch at MID priority as a POST_COMMIT
                                        // job. On an exception the record is flagged and skipped,
                                        // so the model is not filled in or saved.
                                        ContexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.MID, Constantes.JobTypes.POST_COMMIT);
                                    }
                                    catch (Exception e)
                                    {
                                        ContexteMetier.Logs.Warning(e);
                                        erreur = true;
                                        continue;
                                    }

                                    ContexteMetier.Logs.Warning($"Réparation de la grille : OK");
                                }
                                else
                                {
                                    // No uncovered sizes: the batch is sent as is, and an
                                    // exception here goes to the per-record catch.
                                    ContexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.MID, Constantes.JobTypes.POST_COMMIT);
                                }


                                // After the grid change, the in-memory objects are thrown away and
                                // reloaded from the database by id. A criteria that has no number
                                // yet is recreated on the reloaded model; otherwise the model is
                                // reloaded through its criteria.
                                if (pCritMod.No_CritMod == null)
                                {
                                    pModele = LoadFromModeleOnly(ContexteMetier, (long)pModele.GetModeleNoModele());
                                    pCritMod = pModele.GetCritMod(pModele.AddCritMod());
                                }
                                else
                                {
                                    pModele = LoadFromCritMod(ContexteMetier, (long)pCritMod.No_CritMod);
                                    pCritMod = pModele.GetCritMod();
                                }
                            }

                            // Brand, classification and code are always written; the label only
                            // when the record has one.
                            pModele.SetModeleMarque(m_marque);
                            pModele.SetModeleClassification(m_classification);
                            pModele.SetModeleCode_Modele(modele.CodeModele);
                            if (modele.LibelleModele != null)
                                pModele.SetModeleLibelle(modele.LibelleModele);

                            //Création des catégories
                            if (modele.Categorie1 != null)
                                pModele.SetModeleCategorie(1, null, modele.Categorie1);
                            if (modele.Categorie2 != null)
                                pModele.SetModeleCategorie(2, null, modele.Categorie2);
                            if (modele.Categorie3 != null)
                                pModele.SetModeleCategorie(3, null, modele.Categorie3);
                            if (modele.Categorie4 != null)
                                pModele.SetModeleCategorie(4, null, modele.Categorie4);

                            // Country ids are checked against the pays table and cached. A missing
                            // country flags the error but, unlike a missing brand, still lets the
                            // record be saved.
                            if (modele.NoPays.HasValue)
                            {
                                if (_Pays.ContainsKey(modele.NoPays.ToString()))
                                    pModele.SetModelePays(_Pays[modele.NoPays.Value.ToString()]);
                                else
                                {
                                    long? m_pays = (long?)ContexteMetier.SQLReader(
                                        $"SELECT no_pays FROM pays WHERE no_pays = '{modele.NoPays}'");
                                    if (m_pays == null)
                                    {
                                        ContexteMetier.Logs.Warning($"Le programme n'a pas trouvé le pays : {modele.NoPays}");
                                        erreur = true;
                                    }
                                    else
                                    {
                                        pModele.SetModelePays(m_pays);
                                        _Pays.Add(modele.NoPays.Value.ToString(), m_pays.Value);
                                    }
                                }
                            }

                            //Gestion de la TVA
                            pModele.SetModeleGroupeTaxe(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault));

                            //Création de l'etiquette
                            pModele.SetModeleEtiquette(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.EtiquetteDefault));

                            // The optional attributes below are written only when present, so
                            // missing values keep what the loaded model already had. The volume is
                            // taken only when it has exactly three values, and the weight is given
                            // in kilograms.
                            if (modele.TypeModele.HasValue)
                                pModele.SetModeleTypeModeles(modele.TypeModele.Value);
                            if (modele.Encombrement.HasValue)
                                pModele.SetModeleEncombrement(modele.Encombrement.Value);
                            if (modele.Poids.HasValue)
                                pModele.SetModelePoids(modele.Poids.Value, UnitePoid.Kilogramme);
                            if (modele.volume is { Length: 3 })
                                pModele.SetModeleVolume(modele.volume);
                            if (modele.Codedouane != null)
                                pModele.SetModeleCodeDouane(modele.Codedouane);
                            if (modele.Unite.HasValue)
                                pModele.SetModeleUnite(modele.Unite.Value);
                            // Unite is set before this line because the sale size reads the
                            // model's unit, which may have just changed.
                            if (modele.TailleEnVente.HasValue)
                                pModele.SetModeleTailleEnVente(modele.TailleEnVente.Value, pModele.GetModeleUnite());
                            if (modele.TailleEnAchat.HasValue)
                                pModele.SetModeleTailleEnVente(modele.TailleEnAchat.Value, pModele.GetModeleUnite());

                            // Each level given is set on the criteria by label, with no id.
                            if (modele.Niveau1 != null)
                                pCritMod.SetNiveau(1, (long?)null, modele.Niveau1);
                            if (modele.Niveau2 != null)
                                pCritMod.SetNiveau(2, (long?)null, modele.Niveau2);
                            if (modele.Niveau3 != null)
                                pCritMod.SetNiveau(3, (long?)null, modele.Niveau3);
                            if (modele.Niveau4 != null)
                                pCritMod.SetNiveau(4, (long?)null, modele.Niveau4);
                            if (modele.LibelleCritere != null)
                                pCritMod.SetLibelle(modele.LibelleCritere);

                            // Seasons are matched by label, not by tag. A missing season flags the
                            // error but falls back to 32768, and that fallback is cached under the
                            // season key. Later records with the same season then reuse it without
                            // a new warning.
                            if (_Saison.ContainsKey(modele.Saison?.ToString()))
                                pCritMod.SetSaison(_Saison[modele.Saison?.ToString()], "");
                            else
                            {
                                long? m_saison = (long?)ContexteMetier.SQLReader($"SELECT no_saison FROM saison WHERE libelle = '{StringSQL.AddSlash(modele.Saison?.ToString() ?? "")}'");
                                if (m_saison == null)
                                {
                                    ContexteMetier.Logs.Warning($"Le programme n'a pas trouvé la saison : {modele.Saison?.ToString()} pour le modèle : {modele.ToString()}");
                                    erreur = true;

                                    m_saison = 32768L;
                                }

                                pCritMod.SetSaison(m_saison, "");
                                _Saison.Add(modele.Saison?.ToString(), m_saison.Value);
                            }

                            // For an existing criteria, the collection comes from its most recent
                            // non-cancelled movement with flag_type up to 127. When one is found,
                            // SetCollection is not called and the criteria keeps its current
                            // collection.
                            long? m_collection = null;
                            if(pCritMod.No_CritMod != null)
                            {
                                m_collection = (long?)ContexteMetier.SQLReader($"SELECT no_collection FROM entmvt as e LEFT JOIN collection USING(no_collection) LEFT JOIN ligmvt USING(no_entmvt) WHERE flag_type <= 127 and no_critmod = {pCritMod.No_CritMod} and e.annulation = false ORDER BY date_debut desc");
                            }
                            if(m_collection == null)
                            {
                                // With no collection from movements, the incoming collection
                                // number is resolved through the cache or its tag; a missing
                                // collection skips the whole record.
                                if (_Collection.ContainsKey(modele.NoCollection?.ToString()))
                                    pCritMod.SetCollection(_Collection[modele.NoCollection?.ToString()], "");
                                else
                                {
                                    m_collection =
                                    (long?)ContexteMetier.SQLReader(
                                        $"SELECT no_collection FROM collection WHERE tagmeta = '{ralrifen_Systeme.MetaCentral.GetTag(modele.NoCollection, EtatServeur.ServeurLicenceID)}'");
                                    if (m_collection == null)
                                    {
                                        ContexteMetier.Logs.Warning(
                                            $"Le programme n'a pas trouvé la collection : {modele.NoCollection} pour le modèle : {modele.ToString()}");
                                        erreur = true;
                                        continue;
                                    }

                                    pCritMod.SetCollection(m_collection, "");
                                    _Collection.Add(modele.NoCollection?.ToString(), m_collection.Value);
                                }
                            }

                            if (modele.PM.HasValue)
                                pCritMod.SetPrixDif(modele.PM.Value);

                            // One barcode holder is created per record and receives the barcodes
                            // of all its sizes.
                            MetierGencod pGencod = pModele.AddGencod(ContexteMetier, false);

                            foreach (Modele.Taille taille in modele.Tailles)
                            {
                                long? m_taille = null;

                                // Size ids come from the cache or a tag lookup. The continue below
                                // only skips this size, so the record is still saved with its
                                // other sizes and flagged as an error.
                                if (_Tailles.ContainsKey(taille.NoLibTaille?.ToString()))
                                    m_taille = _Tailles[taille.NoLibTaille?.ToString()];
                                else
                                {
                                    m_taille =
                                    (long?)ContexteMetier.SQLReader(
                                        $"SELECT no_libtaille FROM libtaille WHERE tagmeta = '{ralrifen_Systeme.MetaCentral.GetTag(taille.NoLibTaille, EtatServeur.ServeurLicenceID)}'");
                                    if (m_taille == null)
                                    {
                                        ContexteMetier.Logs.Warning(
                                            $"Le programme n'a pas trouvé la taille : {taille.NoLibTaille} pour le modèle : {modele.ToString()}");
                                        erreur = true;
                                        continue;
                                    }
                                }

                                // Creates one article per configured store for this size, with the
                                // size's PCF passed twice and PVA.
                                foreach (KeyValuePair<int, long> valuePair in dicMagasin)
                                    pCritMod.AddArticle(ContexteMetier, valuePair.Value, m_taille.Value, taille.PCF, taille.PCF, taille.PVA);

                                foreach (string gencod in taille.Gencods)
                                {
                                    // Each barcode is attached to the criteria and to the model's
                                    // size object for the resolved size id.
                                    pGencod.AddGencod(pCritMod, pModele.GetTaille(m_taille.Value), gencod);
                                }
                            }

                            ContexteMetier.Logs.Info("Importation du modele : " + modele.ToString());
                            // _Importation is set on the model before Sauvegarde writes it to the
                            // database.
                            pModele._Importation = true;
                                pModele.Sauvegarde(ContexteMetier);
                            }
                            catch (Exception e)
                            {
                                // Any exception while handling one record is logged and flagged,
                                // and the loop goes on with the next record.
                                ContexteMetier.Logs.Error(e);

                                erreur = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions outside the per-record handling, such as the store query, end
                        // the import and are reported through the error flag.
                        ContexteMetier.Logs.Error(e);
                        erreur = true;
                    }

                    // True means at least one record hit a warning or error path; false means all
                    // records were imported cleanly.
                    return erreur;
                }
            }
        }
}
