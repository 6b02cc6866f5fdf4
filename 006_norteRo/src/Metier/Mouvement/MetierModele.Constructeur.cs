/*
 * Builds and edits a product model held as a tree of TClassTable rows: a root modele table
 * (_Modele) with critmod child rows, each carrying level, season, collection, packing-grid and
 * article data. Callers add a criterion with AddCritMod and pass the returned magic number to the
 * SetCritMod* setters, which write fields or attach new sub-tables on that row. The constructor
 * subscribes three event handlers. Before saving, they replicate changed pm flags and make
 * articles of one criterion that share a size share one dispotaille field; after saving, inside
 * the transaction, they apply a pending size-grid change by remapping dispotaille rows and save
 * the barcode companion. ListCheckData gathers numeric error codes from the criteria, the pending
 * grid change, the barcode companion and IsProtected. Nested VieProduit and InfoVieProduit look up
 * and sum per-store stock and movement counters, and Modele is a flat described record of a model
 * and one criterion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;

using logger;


using TemplateObjet.API;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using RepGestionBase.Replication;
using RepCommon;
using static RepCommon.Constantes;
using static RepMetier.CMetier;
using PlugIns;
using System.Threading;
using System.ComponentModel;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Pour charger : Figer le champ de recherche obligatoire  "code_modele "!!!!!!!, permet que le programme optimise en fonction des cartes de puce
    /// </summary>
    public partial class MetierModele : CMetier
    {
        #region Genérale

        /// <summary>
        /// Donner les critères du code barre a une variante 
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="Numero">Le niveau (1 2 3 4), si vous mettez 1, dans no_critmod il faudra mettre 10 pour retrouver la variante avec la fonction CritMod.Search("")</param>
        /// <param name="No_Interne">Valeur du no_interne si Null (ou en valeur par défaut) ne positionne pas le niveau, si LibTaille = 0 (ou Libelle = "") alors il fige la variante à la valeur 16384</param>
        /// <param name="Libelle">Nom du niveau</param>
        /// <example>
        /// <para> Si vous modifier le niveau 2 avec l'identifiant 12, ca n'aura pas d'incidence sur le niveau 3 avec l'identifiant 12</para>
        /// <para>'Magic de la critmod</para>
        /// <para>Dim MagicCritmod As MagicNumber = No_Metier.NextChild("critmod")</para>
        /// <para>'Mise a jour du niveau 2 (ATTENTION ca ne va pas archiver le critere comme tout les autre champ)</para>
        /// <para>oMetierModele.SetCritMod(MagicCritmod, 2, 12)</para>
        /// </example>
        public void SetCritModNiveau(MagicNumber MagicCritmod, Byte Numero, long? No_Interne = 16384, string Libelle = "")
        {
            // Only levels 1 to 4 exist, matching the niveau1 to niveau4 sub-tables; any other
            // value throws before the critmod row is touched.
            if (Numero < 1 || Numero > 4)
            {
                throw new UEG_Exception(16777378, new object[] { LoadResources.LoadPack.Translate("Le niveau doit être comprise entre 1 et 4") });
            }

            // The label is stored lowercased and trimmed, so "  Rouge " becomes "rouge"; a null
            // label skips this and stays null.
            if (Libelle != null)
                Libelle = Libelle.ToLower().Trim();

            TClassTable CritMod = (TClassTable)_Modele.GetTables("critmod")[MagicCritmod];
            // A brand-new level table is built on each call and attached under the key "niveau"
            // plus the number, e.g. "niveau2" for Numero 2.
            TClassTable Niveau = new TClassTable(new Ref_Niveau(Numero), _ContexteCMetier);
            CritMod.SetTableWrite("niveau" + Numero.ToString(), Niveau);

            // An empty label pins the level to the id 16384 with an empty text, whatever
            // No_Interne holds.
            if (Libelle == "")
            {
                Niveau["libelle"] = "";
                Niveau.SetNotCreation(16384);
                return;
            }
            else if (No_Interne != 0 && No_Interne != null)
            {
                // With a label and a non-zero id the level points to that existing id; since
                // No_Interne defaults to 16384, calling with only a label such as "Rouge" attaches
                // "rouge" to id 16384 rather than creating a level.
                Niveau["libelle"] = Libelle;
                Niveau.SetNotCreation((long)No_Interne);
                return;
            }
            else if (Libelle != "")
            {
                // Reached with a label when No_Interne is 0 or null: the level key is cleared and
                // the row is marked for creation, e.g. (m, 3, 0, "Bleu") creates a level 3 "bleu".
                // A null label with a zero or null id also lands here, because null differs from
                // "".
                Niveau["libelle"] = Libelle;
                Niveau["no_niveau" + Numero.ToString()] = null;
                Niveau.SetCreation();
                return;
            }
            Niveau["libelle"] = "";
            Niveau.SetNotCreation(16384);
        }
        /// <summary>
        /// Modifie la Saison 
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_Saison">No_saison définit dans le paramétrage des saisons</param>
        /// <param name="Libelle">No_saison = 0 , définit le libellé de saison</param>
        public void SetCritModSaison(MagicNumber MagicCritmod, long? No_Saison, string Libelle = "")
        {
            // The season is rebuilt as a new sub-table on every call; unlike SetCritModNiveau, the
            // label is lowercased without a null check, so Libelle must not be null.
            TClassTable Saison = new TClassTable(new Ref_Saison(), _ContexteCMetier);
            Saison["no_saison"] = No_Saison;

            Saison["libelle"] = Libelle.ToLower().Trim();
            ((TClassTable)_Modele.GetTables("critmod")[MagicCritmod]).SetTableWrite("saison", Saison);
        }
        /// <summary>
        /// Modifie le colisagerayon
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_ColisGrille"></param>
        /// <history>13.2F Creation 14/03/2016</history>
        public void SetCritModNoColisGrille(MagicNumber MagicCritmod, long? No_ColisGrille)
        {
            // Plain field write on the critmod row; the four numbered variants below do the same
            // for no_colisgrille1 to no_colisgrille4, and a null argument is written as null.
            _Modele.GetTables("critmod")[MagicCritmod]["no_colisgrille"] = No_ColisGrille;
        }
        /// <summary>
        /// Modifie le colisagerayon
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_ColisGrille"></param>
        /// <history>13.2F Creation 14/03/2016</history>
        public void SetCritModNoColisGrille1(MagicNumber MagicCritmod, long? No_ColisGrille)
        {
            _Modele.GetTables("critmod")[MagicCritmod]["no_colisgrille1"] = No_ColisGrille;
        }
        /// <summary>
        /// Modifie le colisagerayon
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_ColisGrille"></param>
        /// <history>13.2F Creation 14/03/2016</history>
        public void SetCritModNoColisGrille2(MagicNumber MagicCritmod, long? No_ColisGrille)
        {
            _Modele.GetTables("critmod")[MagicCritmod]["no_colisgrille2"] = No_ColisGrille;
        }
        /// <summary>
        /// Modifie le colisagerayon
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_ColisGrille"></param>
        /// <history>13.2F Creation 14/03/2016</history>
        public void SetCritModNoColisGrille3(MagicNumber MagicCritmod, long? No_ColisGrille)
        {
            _Modele.GetTables("critmod")[MagicCritmod]["no_colisgrille3"] = No_ColisGrille;
        }
        /// <summary>
        /// Modifie le colisagerayon
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_ColisGrille"></param>
        /// <history>13.2F Creation 14/03/2016</history>
        public void SetCritModNoColisGrille4(MagicNumber MagicCritmod, long? No_ColisGrille)
        {
            _Modele.GetTables("critmod")[MagicCritmod]["no_colisgrille4"] = No_ColisGrille;
        }
        /// <summary>
        /// Modifie la gestion en vrac
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="Vrac">Vrac ou non</param>
        public void SetCritModVrac(MagicNumber MagicCritmod, bool Vrac)
        {
            _Modele.GetTables("critmod")[MagicCritmod]["vrac"] = Vrac;
        }
        /// <summary>
        /// Modifie le prix différent par taille
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="PM">Actif ou non</param>
        public void SetCritModPrixDif(MagicNumber MagicCritmod, bool PM)
        {
            // The pm flag is also the one critmod field replicated on its own by the before-save
            // handler when it changes on an already keyed row.
            _Modele.GetTables("critmod")[MagicCritmod]["pm"] = PM;
        }
        /// <summary>
        /// Modifie la Collection 
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_Collection">No_Collection est la clé primaire de la Collection associée</param>
        /// <param name="Libelle">Permet d'ajouter le libellé dans l'assosiation avec le libellé de la variante</param>
        public void SetCritModCollection(MagicNumber MagicCritmod, long? No_Collection, string Libelle = "")
        {
            // Same pattern as the season: a new collection sub-table holding the key and a
            // lowercased label, so Libelle must not be null here either.
            TClassTable Collection = new TClassTable(new Ref_Collection(), _ContexteCMetier);
            Collection["no_collection"] = No_Collection;
            Collection["libelle"] = Libelle.ToLower().Trim();
            ((TClassTable)_Modele.GetTables("critmod")[MagicCritmod]).SetTableWrite("collection", Collection);
        }
        /// <summary>
        /// Modifie l'état de quarantaine du critere
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="Quarantaine"></param>
        public void SetCritModQuarantaine(MagicNumber MagicCritmod, TypeQuarantaine Quarantaine)
        {
            // The enum is stored as its int value.
            _Modele.GetTables("critmod")[MagicCritmod]["quarantaine"] = (int)Quarantaine;
        }
        /// <summary>
        /// Modifie la référence de la sequence photo
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_SequencePhoto"></param>
        public void SetCritModNoSequencePhoto(MagicNumber MagicCritmod, long? No_SequencePhoto)
        {
            // Zero means no photo sequence and is stored as null; a null argument is also written
            // as null by the assignment below.
            if (No_SequencePhoto == 0)
            {
                _Modele.GetTables("critmod")[MagicCritmod]["no_sequencephoto"] = null;
                return;
            }

            _Modele.GetTables("critmod")[MagicCritmod]["no_sequencephoto"] = No_SequencePhoto;
        }
        /// <summary>
        /// Modifie la référence de la sequence photo
        /// </summary>
        /// <param name="MagicCritmod">Magic du critère</param>
        /// <param name="No_SequencePhoto"></param>
        public void SetCritModNoSequencePhoto(MagicNumber MagicCritmod, String No_SequencePhoto)
        {
            // An empty string or the "%nil%" marker becomes "0", which the long overload then
            // stores as null; any other non-numeric text makes Convert.ToInt64 throw a
            // FormatException.
            if (No_SequencePhoto == "" || No_SequencePhoto == "%nil%")
                No_SequencePhoto = "0";

            SetCritModNoSequencePhoto(MagicCritmod, Convert.ToInt64(No_SequencePhoto));
        }

        /// <summary>
        /// La ligne de l'ajoute est automatiquement faite
        /// </summary>
        public MagicNumber AddCritMod()
        {
            TClassTable Critmod;
            // The returned magic number is the handle that every SetCritMod* setter and
            // DeleteCritMod expects.
            Critmod = _Modele.GetTables("critmod").AddNewClassTable();
            return Critmod.MagicNumber;
        }

        /// <summary>
        /// Delete Critmod
        /// </summary>
        /// <param name="MagicCritMod">Magic de la critmod à supprimer</param>
        public void DeleteCritMod(MagicNumber MagicCritMod)
        {
            ((TClassTable)_Modele.GetTables("critmod")).Delete(MagicCritMod);
            // _SavedPhotos is keyed by the critmod magic, so its entry is dropped together with
            // the row to keep both in step.
            if (_SavedPhotos.ContainsKey(MagicCritMod.Magic))
                _SavedPhotos.Remove(MagicCritMod.Magic);
        }

        public void DeleteCritMod()
        {
            // Removing every critmod row also empties the photo map, matching the single-row
            // overload.
            _Modele.GetTables("critmod").RemoveAll();
            _SavedPhotos.Clear();
        }
        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur, classe du metier ne permet pas la modification des données
        /// </summary>
        public MetierModele() : this(null)
        {
        }

        /// <summary>
        /// Keyed by critmod magic number; entries are removed whenever the matching critmod row is
        /// deleted.
        /// </summary>
        private Dictionary<uint, long> _SavedPhotos = new Dictionary<uint, long>();
        /// <summary>
        /// Both constructors end here, with plugins possibly null since the parameterless one
        /// passes null; the three handlers subscribed below carry the model's update and save-time
        /// logic.
        /// </summary>
        public MetierModele(List<PluginMetier> PluginMetiers)
            : base(PluginMetiers)
        {
            this.EvMiseAjourVariable += delegate (object sender, MetierEventArgs e)
              {
                  // Whenever the update event fires while a grid change is pending,
                  // SetModeleGrilleTaille is called again with the pending grid number.
                  if (_NewNo_Grille_Taille != null)
                  {
                      SetModeleGrilleTaille(_NewNo_Grille_Taille);
                  }
              };

            this.EvAvantSauvegarde += delegate (object sender, ContexteMetierEventArgs e)
           {
               // Replication of pm changes is done only when the model row reports IsPrimaryKey.
               if (_Modele.IsPrimaryKey)
               {
                   Instructions Instructions = new Instructions();
                   foreach (TClassTable Critmod in (TClassTable)_Modele.GetTables("critmod"))
                   {
                       // Only keyed critmod rows whose pm field was modified produce an update,
                       // addressed by their no_critmod.
                       if (Critmod.IsPrimaryKey && Critmod.IsGetModificationChamp("pm"))
                           Instructions.Add(new InsUpdateMagic("critmod", new Field[] { new Field("pm", (bool)Critmod["pm"]) }, (long)Critmod["no_critmod"]));
                   }

                   // Nothing is sent to the replicator when no pm flag changed.
                   if (Instructions.Count > 0)
                       e.ContexteMetier.SendToReplicateur(Instructions, RepPriorities, JobTypes);
               }

               // Runs on every save: for each critmod, keyed by its magic, each size no_libtaille
               // is mapped to one no_dispotaille magic field, so all articles of the same size
               // within a criterion end up sharing it.
               Dictionary<uint, Dictionary<long, MagicField>> DicDispotaille = new Dictionary<uint, Dictionary<long, MagicField>>();
               foreach (TClassTable CritMod in (TClassTable)_Modele.GetTables("critmod"))
               {
                   if (!DicDispotaille.ContainsKey(CritMod.MagicNumber.Magic))
                       DicDispotaille.Add(CritMod.MagicNumber.Magic, new Dictionary<long, MagicField>());
                   Dictionary<long, MagicField> magics = DicDispotaille[CritMod.MagicNumber.Magic];
                   foreach (TClassTable Article in (TClassTable)CritMod.GetTables("article"))
                   {
                       // The first loop prefers a field that already holds a value: the first
                       // article of a size with a non-null no_dispotaille claims that size.
                       // no_libtaille must be non-null, since it is cast to long.
                       if (Article["no_dispotaille"] != null && !magics.ContainsKey((long)Article["no_libtaille"]))
                           magics.Add((long)Article["no_libtaille"], Article.GetMagicField("no_dispotaille"));
                   }
                   // The second loop gives sizes still unclaimed the current article's own field,
                   // then points every article at its size's field. Example: articles A and B both
                   // size 5, A's dispotaille null and B's 42; loop one maps 5 to B's field, loop
                   // two sets A to it too.
                   foreach (TClassTable Article in (TClassTable)CritMod.GetTables("article"))
                   {
                       if (!magics.ContainsKey((long)Article["no_libtaille"]))
                       {
                           magics.Add((long)Article["no_libtaille"], Article.GetMagicField("no_dispotaille"));
                       }
                       Article.SetMagicField("no_dispotaille", magics[(long)Article["no_libtaille"]]);
                   }
               }

               // The resulting map is kept in _DicDispotaille after the pass.
               _DicDispotaille = DicDispotaille;
           };
            this.EvApresSauvegardeAvantCommit += delegate (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                // Inside the save transaction, a pending grid change is applied only once the
                // model has a number, by passing the remapping instructions to SauvegardeParBlock
                // with 1000 as its first argument.
                if (_NewNo_Grille_Taille != null)
                {
                    if (GetModeleNoModele() != null)
                    {
                        SauvegardeParBlock(1000, _ModificationGrille(e.ContexteMetier, (long)_NewNo_Grille_Taille, (long)GetModeleNoModele()));
                    }
                }
                // The barcode companion is saved, with true as second argument, only when its own
                // checks return no code; its codes also appear, shifted by 10, in ListCheckData.
                if (_MetierGencod != null && _MetierGencod.ListCheckData(e.ContexteMetier).Count == 0)
                    _MetierGencod.Sauvegarde(e.ContexteMetier, true);
            };
        }

        /// <summary>
        /// Builds the dispotaille size remapping: old sizes come from the model NoModele, either
        /// this instance or one loaded for that number, and new sizes come from this instance's
        /// _NewListeTaille, paired by position.
        /// </summary>
        private Instructions _ModificationGrille(ContexteMetier ContexteMetier, long NewNo_Grille_Taille, long NoModele)
        {
            MetierModele MetierModele = this;
            // For another model number, a fresh MetierModele is loaded and GetTailles is called on
            // it so that its _EncoursListeTaille is filled.
            if (GetModeleNoModele() != NoModele)
            {
                MetierModele = LoadFromModele(ContexteMetier, NoModele.ToString(), false);
                MetierModele.GetTailles(ContexteMetier, false, true, false);
            }

            Instructions Instructions = new Instructions();
            // Index i of the current size list is paired with index i of the new list, so
            // _NewListeTaille must be at least as long as every position that holds an old
            // no_libtaille.
            for (int i = 0; i < MetierModele._EncoursListeTaille.Count; i++)
            {
                if (MetierModele._EncoursListeTaille[i].No_LibTaille != null)
                {
                    if (_NewListeTaille[i].No_LibTaille != null)
                    {

                        // Each pair becomes one conditional update of the dispotaille rows of that
                        // model's criteria, from the old size id to the new one. Example: old [10,
                        // 11], new [20, 21] gives 10 to 20 and 11 to 21; a null on either side
                        // skips that position. Erreur is false and ForceUpdateMaster is true on
                        // every instruction.
                        Instructions.Add(new InstructionUpdateWithCondition("dispotaille",
                            new Field[] { new Field("no_libtaille", (long)_NewListeTaille[i].No_LibTaille) },
                           "no_libtaille = {0} AND no_critmod IN(SELECT no_critmod FROM critmod WHERE no_modele = {1})",
                            new Field("no_libtaille", (long)MetierModele._EncoursListeTaille[i].No_LibTaille),
                            new Field("no_modele", (long)NoModele))
                        { Erreur = false, ForceUpdateMaster = true }
                        );

                    }
                }
            }
            return Instructions;
        }

        /// <summary>
        /// The parameter NewNo_Grille_Taille is passed on to build the remapping. The
        /// model row's grid number is only updated for a different model, and only when there is at
        /// least one remapping instruction.
        /// </summary>
        public Instructions ModificationGrille(ContexteMetier ContexteMetier, long NewNo_Grille_Taille, long NoModele)
        {
            Instructions Instructions = new Instructions();
            Instructions.Add(_ModificationGrille(ContexteMetier, NewNo_Grille_Taille, (long)NoModele));
            if (Instructions.Count > 0)
            {
                // The modele row's grid number is written only for another model; for this
                // instance's own number it is left out here.
                if (GetModeleNoModele() != NoModele)
                {
                    Instructions.Add(new InstructionUpdate("modele", new Field("no_grille_taille", NewNo_Grille_Taille), NoModele.ToString()));
                }

            }
            return Instructions;
        }


        #endregion

        #region Modele commun

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            // This override is where _Modele is created from Ref_Modele under Parent, and it is
            // the single root table returned; every accessor in the class reads through it.
            _Modele = new TClassTable(Parent, new Ref_Modele(), ContexteCMetier);
            return new TClassTable[] { _Modele };
        }

        #endregion


        #region Verification

        /// <summary>
        /// Compares every pair of full criteria with different magic numbers on their four level
        /// labels, ignoring case, so "Rouge/M" and "rouge/m" count as duplicates. The loop does not
        /// stop at the first match, and GetCritModsFull is called again for each outer item, so
        /// cost grows with the square of the criterion count.
        /// </summary>
        public bool CheckDoublon()
        {
            bool Result = false;
            foreach (CritMod a in GetCritModsFull())
            {
                foreach (CritMod b in GetCritModsFull())
                {
                    if (b.MagicCritMod.Magic != a.MagicCritMod.Magic)
                    {
                        if (a.Niveau1.ToLower() == b.Niveau1.ToLower() && a.Niveau2.ToLower() == b.Niveau2.ToLower() && a.Niveau3.ToLower() == b.Niveau3.ToLower() && a.Niveau4.ToLower() == b.Niveau4.ToLower())
                        {
                            Result = true;
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Each int that ListCheckData returns is one of these codes; an empty list means none of
        /// the checks below raised a code.
        /// </summary>
        [ErreurAttribut(
        @" 4 : La modèle est protégée
                          8 : Le modèle n'a aucun critère
                          9 : Il y a au moins deux critères identiques. Vérifier les crières en quarantaine 
                         10 : Modification de grille de taille impossible
                         11 : Erreur sur le paramétrages de modification de grille de taille
                         12 : Des codes sont des doublons
                         13 : Les codes sont déjà utilisé, seulement si MoveCode = false
                         14 : Protégé")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> List = new List<int>();

            // Code 8 when there is no critmod row at all.
            if (((TClassTable)_Modele.GetTables("critmod")).Count <= 0)
            {
                List.Add(8);
            }

            if (CheckDoublon())
            {
                List.Add(9);
            }

            // Grid checks run only while a new grid is pending; code 11 means either size list is
            // missing.
            if (_NewNo_Grille_Taille != null)
            {
                if (_EncoursListeTaille == null || _NewListeTaille == null)
                {
                    List.Add(11);
                }
                else
                {
                    //Vérification du paramétrage
                    int i = 0;
                    // Walks the current sizes with a 1-based counter: each size that Existe needs
                    // an entry with a no_libtaille at the same position in the new list, else code
                    // 10 is added once and the walk stops. Example: three existing sizes and a
                    // two-entry new list fail at i = 3.
                    foreach (Taille _Taille in _EncoursListeTaille)
                    {
                        i++;
                        if (_Taille.Existe)
                        {
                            if (i > _NewListeTaille.Count)
                            {
                                List.Add(10);
                                break;
                            }
                            else
                            {
                                if (_NewListeTaille[i - 1].No_LibTaille == null)
                                {
                                    List.Add(10);
                                    break;
                                }
                            }
                        }
                    }
                }

            }

            if (_MetierGencod != null)
            {
                // Barcode codes are shifted by 10 so they sit beside this class's own codes: code
                // 2 becomes 12 and code 3 becomes 13, while code 1 is dropped.
                foreach (int lignes in _MetierGencod.ListCheckData(ContexteMetier))
                {
                    if (lignes != 1)
                        List.Add(lignes + 10);

                }
            }
            // Code 14 is raised only outside importation.
            if (IsProtected() && !_Importation)
            {
                List.Add(14);
            }

            return List;
        }
        #endregion

        #region Protection

        /// <summary>
        /// Test la protection des enregistrements de critmod avec [protected]=true ou pour les enregistrement de modèle dont est associé aux critmod (qu un est suffit)
        /// </summary>
        public bool IsProtected()
        {
            // Protection applies only when a brand table is loaded, its protected flag is true, no
            // import is running and the model already has a no_modele, so a model not yet numbered
            // is never reported protected.
            if (_Modele.GetTable("marque") != null)
            {
                if (_Modele.GetTable("marque")["protected"] != null && ((bool)_Modele.GetTable("marque")["protected"] && !_Importation))
                {
                    if (_Modele["no_modele"] != null)
                    {
                        // On a protected brand, changing any of these five identifying fields from
                        // its old value counts as protected.
                        if (
                           (long?)_Modele["no_marque"] != (long?)_Modele.GetOldValue("no_marque") ||
                           (long?)_Modele["no_classification"] != (long?)_Modele.GetOldValue("no_classification") ||
                           (long?)_Modele["no_sous_famille"] != (long?)_Modele.GetOldValue("no_sous_famille") ||

                           (long?)_Modele["no_grille_taille"] != (long?)_Modele.GetOldValue("no_grille_taille") ||
                           (string)_Modele["code_modele"] != (string)_Modele.GetOldValue("code_modele")

                            )
                        {
                            return true;
                        }
                        else
                        {
                            // If none of them changed, a single protected criterion is enough.
                            foreach (CritMod Critmod in GetCritMods())
                            {
                                if (Critmod.IsProtected)
                                    return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion




        #region Autre membres hérités

        /// <summary>
        /// Retourne le No_critmod en String ( String.Format("{0}", This.No_Critmod) )
        /// </summary>
        /// <returns></returns>
        public override string RetourRef()
        {
            // Reads the first critmod row, so at least one must exist and its no_critmod must be
            // set.
            return ((TClassTable)_Modele.GetTables("critmod"))[0]["no_critmod"].ToString();
        }

        /// <summary>
        /// En base Instruction de suppression du modèle
        /// </summary>
        /// <param name="No_Metier">No_critmod de la fiche à supprimer</param>
        /// <param name="Quarantaine">La valeur à positionner en état de quarantaine </param> 
        /// <returns></returns>
        public override Instructions InstructionDelete(string No_Metier, TypeQuarantaine Quarantaine)
        {
            Instructions Instructions = new Instructions();
            // Deletion is a quarantine of the criterion row named by No_Metier.
            Instructions.Add(new InstructionQuarantaine("critmod", No_Metier, Quarantaine));
            // For a Cession the parent modele row, found through the criterion's no_modele, is
            // quarantined in the same instruction list.
            if (Quarantaine == TypeQuarantaine.Cession)
                Instructions.Add(new InstQuanrantaineWithCondition("modele", "modele.no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {0})", Quarantaine, new Field("no_critmod", No_Metier)));
            return Instructions;
        }

        public override void CloneNew()
        {
            base.CloneNew();
            // After the base clone, article rows are stripped from every criterion, so the copy
            // keeps its criteria but no articles.
            foreach (TClassTable CritMod in ((TClassTable)_Modele.GetTables("critmod")))
                CritMod.GetTables("article").RemoveAll();

        }

        #endregion

        #region Modele : Propriété

        /// <summary>
        /// Pass-through to the modele row's field, cast to string on read; garantiedure below works
        /// the same way.
        /// </summary>
        public string garantielegale
        {
            get { return (string)_Modele["garantielegale"]; }
            set { _Modele["garantielegale"] = value; }
        }

        public string garantiedure
        {
            get { return (string)_Modele["garantiedure"]; }
            set { _Modele["garantiedure"] = value; }
        }
        #endregion

        #region Constantes

        /// <summary>
        /// At most two holders at a time can be inside this semaphore; it and the fields below are
        /// static, so every instance shares them.
        /// </summary>
        private static SemaphoreSlim Semaphore = new SemaphoreSlim(2);
        /// <summary>
        /// Static string-to-long maps named after reference tables; being static, their contents
        /// are shared by every MetierModele.
        /// </summary>
        private static Dictionary<string, long> _Marque = new Dictionary<string, long>();
        private static Dictionary<string, long> _Classification = new Dictionary<string, long>();
        private static Dictionary<string, long> _Saison = new Dictionary<string, long>();
        private static Dictionary<string, long> _GrilleTaille = new Dictionary<string, long>();
        private static Dictionary<string, long> _Collection = new Dictionary<string, long>();
        private static Dictionary<string, long> _Pays = new Dictionary<string, long>();
        private static Dictionary<string, long> _Taxes = new Dictionary<string, long>();
        private static Dictionary<string, long> _Tailles = new Dictionary<string, long>();
        /// <summary>
        /// Static lock object shared by all instances.
        /// </summary>
        private static object _lockobjet = new object();
        /// <summary>
        /// Starts at DateTime(1,1,1), the smallest DateTime value, so any real date compares later.
        /// </summary>
        private static DateTime datemodif = new DateTime(1, 1, 1);


        /// <summary>
        /// Read-only view over a list of InfoVieProduit plus a ModeleSuivi; the internal
        /// constructor keeps creation inside the assembly.
        /// </summary>
        public class VieProduit
        {
            private List<InfoVieProduit> _List;
            public ModeleSuivi ModeleSuivi { get; internal set; }
            internal VieProduit(ModeleSuivi ModeleSuivi, List<InfoVieProduit> list)
            {
                this.ModeleSuivi = ModeleSuivi;
                _List = list;
            }

            /// <summary>
            /// Linear search on store, criterion key and order; returns null when the criterion has
            /// no no_critmod yet or nothing matches.
            /// </summary>
            public InfoVieProduit GetInfoVieProduit(long no_Magasin, TClassTable critMod, int ordre)
            {
                if (critMod["no_critmod"] != null)
                {
                    long no_critmod = (long)critMod["no_critmod"];

                    foreach (InfoVieProduit infovieproduit in _List)
                    {
                        if (infovieproduit.NoMagasin == no_Magasin && infovieproduit.NoCritmod == no_critmod && infovieproduit.Order == ordre)
                        {
                            return infovieproduit;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Matches on store, criterion and size taken from an entry line; unlike the overload
            /// above, a miss returns a new Empty instance instead of null, so callers can read
            /// counters without a null check.
            /// </summary>
            public InfoVieProduit GetInfoVieProduit(MetierEntrer.Detail detail)
            {
                if (detail.Ligne.No_CritMod != null)
                {
                    long no_Critmod = (long)detail.Ligne.No_CritMod;
                    foreach (InfoVieProduit infovieproduit in _List)
                    {
                        if (infovieproduit.NoMagasin == detail.Ligne.No_Magasin && infovieproduit.NoCritmod == no_Critmod && infovieproduit.NoLibtaille == detail.No_LibTaille)
                        {
                            return infovieproduit;
                        }
                    }
                }
                return InfoVieProduit.Empty;
            }

            /// <summary>
            /// Sums every entry of one criterion and order across all stores, starting from a fresh
            /// Empty with NoCritmod and Order set and NoMagasin and NoArticle left at 0. Example:
            /// two stores with Stock 5 and 3 give Stock 8.
            /// </summary>
            public InfoVieProduit GetInfoVieProduitTotalMagasin(long no_critmod, int ordre)
            {
                InfoVieProduit result = InfoVieProduit.Empty;
                result.NoCritmod = no_critmod;
                result.Order = ordre;

                foreach (InfoVieProduit infovieproduit in _List)
                {
                    if (infovieproduit.NoCritmod == no_critmod && infovieproduit.Order == ordre)
                    {
                        result.Add(infovieproduit);
                    }
                }

                return result;
            }


        }

        /// <summary>
        /// Per-article, per-store counters whose setters are internal, so values are filled only
        /// inside the assembly.
        /// </summary>
        public class InfoVieProduit
        {
            public long NoArticle { get; internal set; }
            public long NoCritmod { get; internal set; }
            public long NoLibtaille { get; internal set; }

            public int Order { get; internal set; }

            public long NoMagasin { get; internal set; }

            public int Cde { get; internal set; }
            public int Std { get; internal set; }
            public int Qlv { get; internal set; }
            public int Qvt { get; internal set; }
            public int Qvs { get; internal set; }
            public int Qrc { get; internal set; }
            public int Qrd { get; internal set; }
            public int Qsm { get; internal set; }
            public int QRev { get; internal set; }
            public int Stock { get; internal set; }
            /// <summary>
            /// Stock less QRev: Stock 10 and QRev 3 give 7.
            /// </summary>
            public int StockDispo
            {
                get
                {
                    return Stock - QRev;
                }
            }
            public int Qtraem { get; internal set; }
            public int Qtrarep { get; internal set; }
            public int Qcim { get; internal set; }
            public int Qcip { get; internal set; }


            /// <summary>
            /// Cde plus Qcip plus Qtrarep; e.g. 4, 1 and 2 give 7.
            /// </summary>
            public int CdeFull
            {
                get
                {
                    return Cde + Qcip + Qtrarep;
                }
            }


            /// <summary>
            /// Same as LivFull plus Qtrarep.
            /// </summary>
            public int LivFullTheoric
            {
                get
                {
                    return Qlv + Qrc - Qrd + Qtrarep;
                }
            }

            /// <summary>
            /// Qlv plus Qrc minus Qrd: 10, 2 and 3 give 9.
            /// </summary>
            public int LivFull
            {
                get
                {
                    return Qlv + Qrc - Qrd;
                }
            }


            public InfoVieProduit(long no_article, long no_critmod, long no_libtaille, long no_magasin, int ordre)
            {
                NoArticle = no_article;
                NoCritmod = no_critmod;
                NoLibtaille = no_libtaille;

                NoMagasin = no_magasin;
                Order = ordre;
            }

            /// <summary>
            /// A new all-zero instance on every read, so changing the returned object, as
            /// GetInfoVieProduitTotalMagasin does, never alters another caller's copy.
            /// </summary>
            public static InfoVieProduit Empty
            {
                get
                {
                    return new InfoVieProduit(0, 0, 0, 0, 0);
                }
            }

            /// <summary>
            /// Adds every counter of another entry into this one while leaving the identifiers
            /// untouched; the derived properties then follow from the summed counters.
            /// </summary>
            internal void Add(InfoVieProduit infovieproduit)
            {
                Cde += infovieproduit.Cde;
                Std += infovieproduit.Std;
                Qlv += infovieproduit.Qlv;
                Qvt += infovieproduit.Qvt;
                Qvs += infovieproduit.Qvs;
                Qrc += infovieproduit.Qrc;
                Qrd += infovieproduit.Qrd;
                Qsm += infovieproduit.Qsm;

                QRev += infovieproduit.QRev;
                Stock += infovieproduit.Stock;

                Qtraem += infovieproduit.Qtraem;
                Qtrarep += infovieproduit.Qtrarep;
                Qcim += infovieproduit.Qcim;
                Qcip += infovieproduit.Qcip;
            }
        }


        [Description("Description des produits")]
        public partial class Modele
        {
            /// <summary>
            /// Flat record combining model fields with one criterion's fields, each public field
            /// carrying a Description attribute.
            /// </summary>
            [Description("Codele modèle")]
            public String CodeModele;
            [Description("Clé primaire de modèle")]
            public long? NoModele;
            [Description("Nom de la grille")]
            public String LibelleModele;
            [Description("Catégorie 1")]
            public String Categorie1;
            [Description("Catégorie 2")]
            public String Categorie2;
            [Description("Catégorie 3")]
            public String Categorie3;
            [Description("Catégorie 4")]
            public String Categorie4;

            [Description("Clé primaire de la grille")]
            public long? NoGrilleTaille;

            [Description("Clé primaire de marque")]
            public long? NoMarque;
            [Description("Clé primaire de classification")]
            public long? NoClassification;

            [Description("Clé primaire de du pays d'origine, (Attention ne supporte que les pays par défaut du programme)")]
            public long? NoPays;

            [Description("Eco-Taxe HT")]
            public decimal EcotaxeHt;

            [Description("Type de modèle")]
            public TypeModeles? TypeModele;

            [Description("Encombrement")]
            public int? Encombrement;
            [Description("Poids")]
            public int? Poids;
            [Description("Volume")]
            public int[] volume;
            [Description("Code douane")]
            public String Codedouane;

            [Description("Unite")]
            public SystemeMetrique? Unite;

            [Description("Taille en vente du système métrique")]
            public int? TailleEnVente;

            [Description("Taille en achat du système métrique")]
            public int? TailleEnAchat;

            #region Critmod
            [Description("Etat de quarantaine")]
            public bool? QuarantaineModele;

            [Description("Date en UTC de la dernière modification")]
            public DateTime? LastModifModele;

            [Description("Clé primaire du critère")]
            public long? NoCritmod;
            [Description("Libellé du critère")]
            public String LibelleCritere;

            [Description("Niveau 1")]
            public String Niveau1;
            [Description("Niveau 2")]
            public String Niveau2;
            [Description("Niveau 3")]
            public String Niveau3;
            [Description("Niveau 4")]
            public String Niveau4;
            [Description("Saison")]
            public String Saison;
            [Description("Collection")]
            public String Collection;

            [Description("Clé primaire de collection")]
            public long? NoCollection;

            [Description("Pris différent par taille actif ou non")]
            public bool? PM;


            [Description("Etat de quarantaine")]
            public bool? QuarantaineCritere;

            [Description("Date en UTC de la dernière modification du critère")]
            public DateTime? LastModifCritere;
            #endregion

            [Description("Date en UTC de la dernière modification de tous les éléments")]
            public DateTime? LastModifAll;            

            public override string ToString()
            {
                // The model code, a space, then the FormatString.SansChaineVide result over the
                // four level labels.
                return CodeModele + " " + FormatString.SansChaineVide(Niveau1, Niveau2, Niveau3, Niveau4);
            }
        }


        #endregion
    }
}
