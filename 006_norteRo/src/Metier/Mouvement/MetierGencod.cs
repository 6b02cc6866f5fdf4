using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System.Data;
using RepCommon;
using logger;

namespace norteRo.Metier.Mouvement
{
    /// <summary>Objet Gencod est un echange de donnée entre Classtable et Metier </summary>
    /// <example>
    /// MetierGencod<br/>
    /// Ce metier ajoute ou met à jour les gencodes d'un modele et de ses tailles
    /// </example>
    /// <code presence="mandatory">MetierGencod</code>
    /// <category>BIGSTOCK</category>
    public class MetierGencod : CMetier
    {
        /// <summary>Objet TClassTable désignant la Table CritCode</summary>
        private TClassTables _CritCodes = null;
        /// <summary>Objet TClassTable désignant le modele</summary>
        private MetierModele _MetierModele = null;
        /// <summary>si MoveCode est vrai les champs de code sont OK même si doublons</summary>
        public readonly bool MoveCode;
        /// <summary>Comportement de la table Code</summary>
        private TTypeDeCode _TypeDeCode = TTypeDeCode.CODEPRIM;
        /// <summary>Comportement de la table Code</summary>
        public TTypeDeCode TypeDeCode
        {
            get { return _TypeDeCode; }
            internal set { _TypeDeCode = value; }
        }

        /// <summary>Constructeur</summary>
        private MetierGencod()
        {
            // Saves of this business object run inside a client transaction, which the
            // before-commit replication handler relies on.
            TransactionClient = true;

            RepPriorities = Constantes.RepPriorities.BIGSTOCK;

            //Construction des instructions
            this.EvApresLoad += (object sender, ContexteMetierForLoadEventArgs e) => { };

            Instructions instr = new Instructions();

            //gestion des codes inutiles pour stockage en base
            EvAvantSauvegarde += delegate(object sender, ContexteMetierEventArgs e)
            {
                // The instruction list is shared with the after-save handler, so it is emptied at
                // each save; otherwise deletions from an earlier save would be sent to replication
                // again.
                instr.Clear();
                List<TClassTable> list = new List<TClassTable>();

                //On construit le dictionnaire pour vérifier les doublons
                Dictionary<string, TClassTable> dico = new Dictionary<string, TClassTable>();
                foreach (TClassTable table in _CritCodes)
                {
                    TClassTable tableCode = table.GetTable("code");
                    if (tableCode.AutoCalCuls == null || tableCode.AutoCalCuls.Count == 0)
                    {
                        // A code that is null, blank or exactly "1" (after trimming) counts as
                        // empty and is removed instead of being saved; only rows without an
                        // auto-calculation reach this test, because an auto-calculated code is
                        // still empty at this point.
                        if (tableCode["code"] == null || ((string)tableCode["code"]).Trim() == "" || ((string)tableCode["code"]).Trim() == "1")
                        {
                            // A row already in the database is deleted through replication, and
                            // its old value is put back so the local save writes nothing new for
                            // it before the delete instruction runs.
                            if (tableCode.IsPrimaryKey)
                            {
                                instr.Add(new InstructionDelete("code", ((long)tableCode["no_code"]).ToString()));
                                tableCode["code"] = tableCode.GetOldValue("code");
                            }
                            else
                            {
                                // A row not yet in the database is simply dropped: both the code
                                // row and its critcode parent go into the removal list.
                                list.Add(tableCode);
                                list.Add(table);
                            }
                        }
                        else
                        {
                            string code = (string)tableCode["code"];
                            // On a duplicate, the row already in the database is kept. If the
                            // first one seen was new and this one exists, the new one's critcode
                            // parent is removed and the dictionary points at the existing row;
                            // otherwise the current critcode is removed.
                            if (dico.ContainsKey(code))
                            {
                                if (dico[code].IsPrimaryKey == false && tableCode.IsPrimaryKey == true)
                                {
                                    list.Add(dico[code].Parent);
                                    dico[code] = tableCode;
                                }
                                else
                                {
                                    list.Add(table);
                                }
                            }
                            else
                            {
                                dico.Add(code, tableCode);
                            }
                        }
                    }
                }
                // Deletion is deferred until after the loop because deleting inside the foreach
                // would change _CritCodes while it is being enumerated.
                foreach (TClassTable tTable in list)
                {
                    tTable.Delete();
                }
            };


            // The delete instructions built before the save are sent inside the transaction,
            // before commit, so replication and the local deletion commit or fail together.
            this.EvApresSauvegardeAvantCommit += delegate(object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
                {
                    e.ContexteMetier.SendToReplicateur(instr, GetRepPriorities(), JobTypes);
                };
        }

        /// <summary>Constructeur</summary>
        private MetierGencod(bool MoveCode) : this()
        {
            this.MoveCode = MoveCode;
            // When codes are being moved the object is created fresh at once, so the moved codes
            // are accepted even if they duplicate others.
            if (MoveCode)
                NewMetier(); //Move le magic
        }

        /// <summary>Fonction obligatoire permettant de faire une validation des données.</summary>
        /// <param name="ContexteMetier">Le contexte Metier</param>
        /// <returns>
        /// Return the list of issues encountered
        /// </returns>
        [ErreurAttribut(
        @"1 : Aucun gencod de saisie
                         2 : Des codes sont des doublons
                         3 : Les codes sont déjà utilisé, seulement si MoveCode = false")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> test = new List<int>();
            bool doublond = false;
            bool isAuto = false;

            HashSet<string> listgen = new HashSet<string>();
            List<long> listcritmod = new List<long>();

            long? critmod = null;

            // Collects every critmod in use, including ones not saved yet, so the already-used
            // check compares against this model's own critmods and not only stored ones.
            foreach (TClassTable table in _CritCodes)
            {
                //on prend le critmod pour éviter un problemes de critmod qui ne sont pas enregistré pour l'instant, à cause des checks
                critmod = (long?)table["no_critmod"];
                if (critmod != null && !listcritmod.Contains((long)critmod))
                    listcritmod.Add((long)critmod);

                TClassTable tableCode = table.GetTable("code");

                // A row that is already stored or is auto-calculated counts as an entry, so error
                // 1 is not raised when no code was typed.
                if (tableCode.IsPrimaryKey || (tableCode.AutoCalCuls != null && tableCode.AutoCalCuls.Count != 0))
                    isAuto = true;

                // Codes are trimmed before the duplicate test, so "123" and " 123 " are reported
                // as duplicates (error 2).
                if (tableCode["code"] != null && (string)tableCode["code"] != "")
                {
                    string code = ((string)tableCode["code"]).Trim();
                    if (listgen.Contains(code))
                        doublond = true;
                    else
                        listgen.Add(code);
                }
            }

            // Error 1: no code typed and none stored or auto-calculated.
            if (listgen.Count == 0 && !isAuto)
                test.Add(1);

            if (doublond)
                test.Add(2);

            // Only when codes are not being moved: any stored code of the same type that belongs
            // to a critmod outside this set raises error 3, and when no critmod is known, any
            // match raises it.
            if (!MoveCode)
            {
                ContexteMetier.SQLReader(String.Format("SELECT no_critmod FROM code LEFT JOIN critcode USING(no_code) WHERE code IN({0}) and type = {1}", StringSQL.GenerationINCote(listgen), (int)(TypeDeCode)), delegate(SQLReaderResult data)
                    {
                        //Si code existe mais que le critmod est different oopss
                        if (!listcritmod.Contains(data.DataReader.GetInt64(0)) && listcritmod.Count != 0)
                        {
                            if (!test.Contains(3))
                            {
                                test.Add(3);
                            }
                        }
                        else if (listcritmod.Count == 0 && !test.Contains(3))
                            test.Add(3);
                    });
            }
            return test;
        }

        /// <summary>Cette fonction ajoute les tables nécessaires à l'objet metier.</summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _CritCodes = new TClassTables(Parent, new Ref_Critcode(MoveCode), ContexteCMetier);
            return new TClassTable[]{
                _CritCodes
              };
        }

        /// <summary>Retourne un objet MetierGencod ajouter les infos</summary>
        /// <example>
        /// AddGencod<br/>
        /// Objectif : charge les gencodes du modèle
        /// </example>
        /// <param name="ContexteMetier">DataBase</param>
        /// <param name="MetierModele">le modèle correspondant au gencod</param>  
        /// <param name="MoveCode">les codes ne sont plus à moi </param>   
        public static MetierGencod AddGencod(ContexteMetier ContexteMetier, MetierModele MetierModele, bool MoveCode = false, TTypeDeCode TypeDeCode = TTypeDeCode.CODEPRIM)
        {
            // Sizes must be loaded before the loop below, which looks up each row's size by
            // no_libtaille.
            MetierModele.GetTailles(ContexteMetier, true);

            MetierGencod metier = new MetierGencod(MoveCode);
            metier.TypeDeCode = TypeDeCode;
            List<long> critmods = new List<long>();

            foreach (MetierModele.CritMod critmod in MetierModele.GetCritMods())
            {
                if (critmod.No_CritMod != null)
                    critmods.Add((long)critmod.No_CritMod);
            }

            // With no critmod ids the load is skipped, since an empty IN list would not be valid
            // SQL; the object then starts with no rows.
            if (critmods.Count > 0)
            {
                // Only codes of the requested type are loaded; codes of other types linked to the
                // same critmods stay out of this object.
                metier.Load(ContexteMetier, new ChampWhere("critcode", String.Format("critcode.no_critmod IN({0}) and (SELECT type FROM code WHERE code.no_code = critcode.no_code) = {1}", StringSQL.GenerationIN(critmods), (int)metier.TypeDeCode)));
            }

            metier._MetierModele = MetierModele;
            // Each loaded row gets its size and critmod objects attached, which GetGencod and the
            // size grids read later.
            foreach (TClassTable table in metier._CritCodes)
            {
                TypeGencod gencod = new TypeGencod(table.GetTable("code"), table);
                gencod.Taille = MetierModele.GetTaille((long)table["no_libtaille"]);
                gencod.Critmod = MetierModele.GetCritMod((long)table["no_critmod"]);
            }
            return metier;
        }

        /// <summary>Ajouter un gencode par defaut
        /// </summary>
        /// <param name="Critmod"> Le critmod du modele concerner.</param>
        /// <param name="Taille"> La taille du modele concerner.</param>
        private TypeGencod AddGencod(MetierModele.CritMod Critmod, MetierModele.Taille Taille)
        {
            // Adds a blank code row of this object's type for one critmod and size, used to fill
            // empty cells of the size grid.
            TClassTable table = _CritCodes.AddNewClassTable();

            // The critmod is linked through its memory pointer and not a stored number, so a
            // critmod not yet saved can still own codes.
            table.SetPointeurMemoire(Critmod._CritMod, (MagicField)"no_critmod");

            table["no_libtaille"] = Taille.No_LibTaille;
            TClassTable tableCode = table.GetTable("code");
            tableCode["type"] = (int)TypeDeCode;

            return new TypeGencod(tableCode, table) { Critmod = Critmod, Taille = Taille };
        }

        /// <summary>Ajout un gencode par défaut pour ce modèle</summary>
        /// <example>
        /// MetierGencod <br/>
        /// Object : * After this method, you can use SaveData on Context to save the item.
        /// </example>
        /// <param name="Critmod"> The metier modele is base to create.</param>
        /// <param name="Taille">The number of libTaille of the taille</param>
        /// <param name="TCode">The code type</param>
        /// <returns>typegencode add</returns>
        public TypeGencod AddGencod(MetierModele.CritMod Critmod, MetierModele.Taille Taille, TTypeDeCode TCode)
        {
            TClassTable table = _CritCodes.AddNewClassTable();

            table.SetPointeurMemoire(Critmod._CritMod, (MagicField)"no_critmod");

            table["no_libtaille"] = Taille.No_LibTaille;
            TClassTable tableCode = table.GetTable("code");
            tableCode["type"] = (int)TCode;

            return new TypeGencod(tableCode, table) { Critmod = Critmod, Taille = Taille };
        }


        /// <summary>Est ce que un des gencods est celui-ci
        /// </summary>
        /// <example>
        /// AddGencod <br/>
        /// Object : * Is this gencode 
        /// </example>
        /// <param name="Critmod"> The metier modele is base to create.</param>
        /// <param name="noLibTaille">The number of libTaille of the taille</param>
        public TypeGencod isGencod(MetierModele.CritMod Critmod, long? noLibTaille)
        {
            // A size with no number can never match, so null is returned at once.
            if (noLibTaille == null)
                return null;

            foreach (TClassTable metier in _CritCodes)
            {
                TClassTable tableCode = metier.GetTable("code");
                // Only codes that are filled in and of this object's type are considered; blank
                // placeholder rows never match.
                if (tableCode["code"] != null && ((string)tableCode["code"]).Trim() != "" && (int)tableCode["type"] == (int)TypeDeCode)
                {
                    TypeGencod gencod = new TypeGencod(tableCode, metier);
                    if (gencod.Critmod.Equals(Critmod))
                    {
                        if (gencod.No_Libtaille == (long)noLibTaille)
                        {
                            return gencod;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>Compte le nombre de gencodes pour ce critMod
        /// </summary>
        /// <example>
        /// NbGencod <br/>
        /// Object : * Count how many gencodes contains this critmod 
        /// </example>
        /// <param name="Critmod"> The metier modele is base to create.</param>
        public int NbGencod(MetierModele.CritMod Critmod)
        {
            int count = 0;
            foreach (TClassTable metier in _CritCodes)
            {
                TClassTable tableCode = metier.GetTable("code");
                if (tableCode["code"] != null && ((string)tableCode["code"]).Trim() != "" && (int)tableCode["type"] == (int)TypeDeCode)
                {
                    TypeGencod gencod = new TypeGencod(tableCode, metier);
                    if (gencod.Critmod.Equals(Critmod))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>Ajoute un nouveau gencode à ce metier.</summary>
        /// <example>
        /// AddGencod<br/>
        /// Ajoute un code personnalisé client à ce metier
        /// </example>
        /// <param name="Critmod">Le critMod du modèle.</param>
        /// <param name="Taille">La taille du modèle.</param>
        /// <param name="Code">Le code client.</param>
        public TypeGencod AddGencod(MetierModele.CritMod Critmod, MetierModele.Taille Taille, String Code)
        {
            // Entered codes are trimmed and stripped of leading zeros, so "00123" and "123" are
            // the same code; if every character is a zero, the result is empty.
            Code = Code.Trim().TrimStart(new char[] { '0' });

            // If the code already exists among the rows, that row is moved to the given critmod
            // and size instead of adding a second row with the same code.
            foreach (TClassTable metier in _CritCodes)
            {
                TClassTable tableCode = metier.GetTable("code");
                if (tableCode["code"] != null && ((string)tableCode["code"]).Trim() == Code && (int)tableCode["type"] == (int)TypeDeCode)
                {
                    metier.SetPointeurMemoire(Critmod._CritMod, (MagicField)"no_critmod");
                    metier["no_libtaille"] = Taille.No_LibTaille;
                    return new TypeGencod(tableCode, metier) { Critmod = Critmod, Taille = Taille };
                }
            }

            TClassTable table = _CritCodes.AddNewClassTable();

            table.SetPointeurMemoire(Critmod._CritMod, (MagicField)"no_critmod");

            table["no_libtaille"] = Taille.No_LibTaille;
            TClassTable tableCode2 = table.GetTable("code");
            tableCode2["type"] = (int)TypeDeCode;
            tableCode2["code"] = Code;

            return new TypeGencod(tableCode2, table) { Critmod = Critmod, Taille = Taille };
        }


        /// <summary>Ajoute un nouveau gencode à ce metier.</summary>
        /// <example>
        /// AddGencodAutoCalcul<br/>
        /// Ajoute un auto calcul
        /// </example>
        /// <param name="Critmod">Le critMod du modèle.</param>
        /// <param name="Taille">La taille du modèle.</param>
        /// <param name="Codage">la ligne de codage UPC-A|EAN-13 (EAN-2, EAN-5) 4103897000110200096</param>
        /// <out>null or Typegencod in multidim format</out>
        public TypeGencod AddGencodAutoCalcul(MetierModele.CritMod Critmod, MetierModele.Taille Taille, String Codage)
        {
            TClassTable table = _CritCodes.AddNewClassTable();
            table.SetPointeurMemoire(Critmod._CritMod, "no_critmod");
            table["no_libtaille"] = Taille.No_LibTaille;
            TClassTable tableCode = table.GetTable("code");
            tableCode["type"] = (int)TypeDeCode;
            // The code value is left empty and computed at save time from the coding line; the
            // save handler and ListCheckData skip the empty-code tests for such rows.
            tableCode.AddAutoCalcul(new AutoCodeBarres(Codage, TypeDeCode));

            return new TypeGencod(tableCode, table) { Critmod = Critmod, Taille = Taille };
        }
        /// <summary>Liste des gencodes enregistrés
        /// </summary>
        public Dictionary<uint, List<List<TypeGencod>>> GetGencod(bool limitSaisie)
        {
            Dictionary<uint, List<TypeGencod>> dic = new Dictionary<uint, List<TypeGencod>>();
            Dictionary<uint, List<List<TypeGencod>>> retunlist = new Dictionary<uint, List<List<TypeGencod>>>();

            foreach (TClassTable metier in _CritCodes)
            {
                TypeGencod gencod = new TypeGencod(metier.GetTable("code"), metier);
                if (gencod.Taille != null)
                {
                    if (!dic.ContainsKey(gencod.MagicCritMod.Magic))
                        dic.Add(gencod.MagicCritMod.Magic, new List<TypeGencod>());
                    dic[gencod.MagicCritMod.Magic].Add(gencod);
                }
            }

            foreach (KeyValuePair<uint, List<TypeGencod>> d in dic)
            {
                retunlist.Add(d.Key, _ReturnMultiList(_MetierModele.GetCritMod(MagicNumber.CreateMagic(d.Key)), d.Value, limitSaisie));
            }

            return retunlist;
        }

        /// <summary>
        /// Gives each code a rank within its size. With size A holding codes 111 and 222 and size B
        /// holding 333, ranks are A-0, A-1, B-0, and two pages are built.
        /// </summary>
        private List<List<TypeGencod>> _ReturnMultiList(MetierModele.CritMod CritMod, List<TypeGencod> Liste, bool limitSaisie)
        {
            int ordreTaille = 0;
            long? valeurActuelle = null;

            int MaxX = -1;

            Dictionary<String, TypeGencod> dic = new Dictionary<string, TypeGencod>();

            //Ordonner par ordretaille, puis par gencod
            Liste.Sort
            (
                delegate(TypeGencod x, TypeGencod y)
                {
                    // Sorts by size order, then by code; empty codes sort last because they are
                    // replaced with a string of nines.
                    int n = x.Taille.OrdreTaille.CompareTo(y.Taille.OrdreTaille);
                    if (n != 0)
                    {
                        return n;
                    }

                    string xgencod = x.Gencod;
                    if (xgencod == "" || xgencod == null)
                        xgencod = "99999999999999999999999999999";

                    string ygencod = y.Gencod;
                    if (ygencod == "" || ygencod == null)
                        ygencod = "99999999999999999999999999999";

                    n = xgencod.CompareTo(ygencod);
                    return n;
                }
            );

            foreach (TypeGencod gencod in Liste)
            {
                // A new size number resets the rank and records the largest rank count seen so
                // far, which becomes the page count.
                if (valeurActuelle != gencod.Taille.No_LibTaille)
                {
                    if (MaxX < ordreTaille)
                        MaxX = ordreTaille;
                    ordreTaille = 0;
                    valeurActuelle = gencod.Taille.No_LibTaille;
                }

                //On enregistre les gencode de la colonne actuelle.
                if (gencod.Gencod != "")
                {
                    string key = String.Format("{0}-{1}", gencod.Taille.No_LibTaille, ordreTaille);
                    dic.Add(key, gencod);
                    ordreTaille++;
                }
            }

            // The last size group is not followed by a change of size, so its count is taken into
            // account here.
            if (MaxX < ordreTaille)
                MaxX = ordreTaille;

            return _CreePages(CritMod, dic, MaxX, limitSaisie);
        }

        /// <summary>les gencodes sont ils saisie par l'utilisateur
        /// </summary>
        /// <example>
        /// AddGencod<br/>
        /// Object : * The gencode is found and is it saisie by user
        /// </example>
        /// <param name="No_libtaille"> Le libellé taille.</param>
        /// <param name="CritMod"></param>
        public bool isSaisie(MetierModele.CritMod CritMod, long No_libtaille)
        {
            foreach (TClassTable metier in _CritCodes)
            {
                TypeGencod gencod = new TypeGencod(metier.GetTable("code"), metier);
                // Rows or critmods without a size or critmod pointer are skipped; critmods are
                // compared by magic number and not by reference.
                if (gencod != null && gencod.Critmod != null && gencod.Critmod._CritMod != null && gencod.Taille != null && CritMod._CritMod != null)
                {
                    uint idA = gencod.Critmod._CritMod.MagicNumber.Magic;
                    uint idB = CritMod._CritMod.MagicNumber.Magic;
                    if(idA.Equals(idB))
                    {
                        if (gencod.Taille.No_LibTaille == No_libtaille && gencod.IsGencod)
                        {
                            return true; ;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds max pages in the order of the current size list. A cell with no code gets a new
        /// blank row, but only for sizes that carry a label and a number.
        /// </summary>
        private List<List<TypeGencod>> _CreePages(MetierModele.CritMod CritMod, Dictionary<String, TypeGencod> dicGencod, int max, bool limitSaisie)
        {
            List<List<TypeGencod>> result = new List<List<TypeGencod>>();

            for (int i = 0; i < max; i++)
            {
                result.Add(new List<TypeGencod>());
            }

            for (int i = 0; i < max; i++)
            {
                foreach (MetierModele.Taille tail in _MetierModele._EncoursListeTaille)
                {
                    string key = string.Format("{0}-{1}", tail.No_LibTaille, i);
                    if (dicGencod.ContainsKey(key))
                        result[i].Add(dicGencod[key]);
                    else if (tail.IsLibelle)
                    {

                        if (tail.No_LibTaille != null)
                        {
                            // With limitSaisie, sizes that have no existing article for this
                            // critmod are left out of the page.
                            if (limitSaisie)
                            {
                                if (!CritMod.isArticleExiste((long)tail.No_LibTaille))
                                    continue;
                            }
                            TypeGencod typeGencod = AddGencod(CritMod, tail);
                            // The blank row is recorded in the dictionary too, so it is created
                            // only once for a given size and page.
                            dicGencod.Add(key, typeGencod);
                            result[i].Add(dicGencod[key]);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Ajoute un gencode à ce métier.
        /// </summary>
        /// <example>
        /// AddPageGencod<br/>
        /// Ajoute une page de gencode à ce metier.
        /// </example>
        /// <param name="CritMod">Le critModel du modèle.</param>
        /// <param name="limitSaisie" />
        public List<TypeGencod> AddPageGencod(MetierModele.CritMod CritMod, bool limitSaisie)
        {
            List<TypeGencod> result = new List<TypeGencod>();

            foreach (MetierModele.Taille tail in _MetierModele._EncoursListeTaille)
            {
                if (tail.IsLibelle)
                {
                    if (tail.No_LibTaille != null)
                    {
                        if (limitSaisie)
                        {
                            if (!CritMod.isArticleExiste((long)tail.No_LibTaille))
                                continue;
                        }
                        TypeGencod gencod = AddGencod(CritMod, tail);
                        result.Add(gencod);
                    }
                }
            }
            return result;
        }

        /// <summary>Objet ReferenceTable pour la table CodeS</summary>
        /// <threadsafety static="true" instance="true"/>
        private class Ref_Code : TRefTable
        {
            /// <summary>Constructeur</summary>
            /// <param name="CodeMove"></param>
            public Ref_Code(bool CodeMove)
                : base("code")
            {//constructeur
                // Code rows are written by OnCreateInstructionForManual and not by the default
                // insert.
                TypeInsWrite = TypeInsWrite.TYPE_MANUAL;

                //Construction des fils Table
                EvConstruction += delegate(object sender, EventArgsConstruction e) { };
            }

            /// <summary>
            /// The ON create instruction for manual.
            /// </summary>
            /// <param name="obj">
            /// The obj.
            /// </param>
            /// <param name="table">
            /// The table.
            /// </param>
            /// <param name="fields">
            /// The fields.
            /// </param>
            /// <returns>
            /// </returns>
            /// <exception cref="UEG_Exception">
            /// </exception>
            public override Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
            {
                // Entered codes are inserted, or updated by number or magic number; they cannot be
                // auto-calculated because insert-to-update does not support it.
                if ((int)obj["type"] == (int)TTypeDeCode.CODESAISIES)
                {
                    if (obj.IsCreation)
                    {
                        if (obj.AutoCalCuls == null || obj.AutoCalCuls.Count == 0)
                            return new InstInsertToUpdateMagic(table, fields);
                        throw new UEG_Exception(16777379, LoadResources.LoadPack.Translate("AutoCalCuls n'est pas pris en charge par InsertToUpdate"));
                    }
                    else
                    {
                        // An update on a row with no number yet goes through its magic number, so
                        // it can point at a row created in the same save.
                        if ((long?)obj[obj.Comportement.NomNo_Interne] == null)
                            return new InsUpdateMagic(table, fields, MagicNumber.CreateMagic(obj.GetMagicField(obj.Comportement.NomNo_Interne).MagicID));
                        else
                            return new InsUpdateMagic(table, fields, Convert.ToString(obj[obj.Comportement.NomNo_Interne]));
                    }
                }

                // Every other code type is written through one barcode instruction tied to the
                // critmod and size of the parent row, carrying any auto-calculations.
                InstGencodMagic retour = new InstGencodMagic(fields, obj.Parent.GetMagicField("no_critmod"), (long)obj.Parent["no_libtaille"]);
                if (obj.AutoCalCuls != null && obj.AutoCalCuls.Count != 0)
                    retour.AutoCalCuls.AddRange(obj.AutoCalCuls);
                return retour;
            }
        }//class

        /// <summary>Objet ReferenceTable pour la table Critcode</summary>
        /// <threadsafety static="true" instance="true"/>
        private class Ref_Critcode : TRefTable
        {
            /// <summary>Constructeur</summary>
            public Ref_Critcode(bool CodeMove)
                : base("critcode")
            {//constructeur
                // Each critcode row builds its code child row when it is constructed, so
                // GetTable("code") always finds one.
                TypeInsWrite = TypeInsWrite.TYPE_INSERTTOUPDATE;
                //Construction des fils Table
                EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    new TClassTable(e.Parent, new Ref_Code(CodeMove));
                };
            }
        }//class


        /// <summary>Stocke les informations de type GENCOD</summary>
        /// <example>
        /// MetierGencod<br/>
        /// Structure permettant de stocker une instance de Modele business_object.
        /// </example>
        public class TypeGencod : MetierData
        {
            /// <summary>Table Code</summary>
            private TClassTable _Code;

            /// <summary>La taille de ce gencode
            /// </summary>
            public MetierModele.Taille Taille
            {
                // Size and critmod are kept as extra values on the code row, not as database
                // columns.
                get { return (MetierModele.Taille)_Code["taille"]; }
                internal set { _Code["taille"] = value; }
            }
            /// <summary>Le critMod de ce gencode
            /// </summary>
            public MetierModele.CritMod Critmod
            {
                get { return (MetierModele.CritMod)_Code["critmod"]; }
                internal set { _Code["critmod"] = value; }
            }
            /// <summary>Le numéro interne du code.</summary>
            public Nullable<long> No_Code
            {
                get { return (Nullable<long>)_Code["no_code"]; }
                set { _Code["no_code"] = value; }
            }
            /// <summary>Le gencode sous forme de chaine.
            /// </summary>
            public string Gencod
            {
                // A null code reads as an empty string, and both reading and writing trim spaces.
                get { return _Code["code"] == null ? "" : ((string)_Code["code"]).Trim(); }
                set { _Code["code"] = value.Trim(); }
            }
            /// <summary>Le gencode est un vrai gencode renseigné
            /// </summary>
            public bool IsGencod
            {
                get { return _Code["code"] != null && Gencod != ""; }
            }
            /// <summary>Numéro interne de la taille pour les gencodes sur cette taille.
            /// </summary>
            public long No_Libtaille
            {
                // Throws if the parent row has no size number, because the value is cast to a
                // non-nullable long.
                get { return (long)ParentClassTable["no_libtaille"]; }
            }
            /// <summary>Numéro interne du critMod pour les gencodes sur ce critMod.
            /// </summary>
            public MagicNumber MagicCritMod
            {
                get { return Critmod.MagicCritMod; }
            }
            /// <summary>Constructeur</summary>
            /// <param name="Code">Une ligne de la table Code</param>
            /// <param name="CritCode">Une ligne de la table CritCOde</param>
            public TypeGencod(TClassTable Code, TClassTable CritCode)
                : base(CritCode)
            {//constructeur1
                _Code = Code;
            }//constructeur1
        }//TypeGencode
    }//class
}//namespace
