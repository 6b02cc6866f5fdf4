using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Une ligne d'une table d'un objet métier : ses valeurs (indexeur), les valeurs lues (suivi des
    /// changements), ses tables filles (listes TClassTables et lignes liées TClassTable), son
    /// numéro magique. La sauvegarde écrit les colonnes changées et accessibles en écriture.
    /// </summary>
    public partial class TClassTable
    {
        protected TClassTable _Parent;
        protected TClassTables _ParentList;
        protected TRefTable _RefTable;
        protected CMetier.ContexteCMetier _ContexteCMetier;
        protected Comportement _Comportement;

        /// <summary>
        /// La dernière instruction d'écriture construite par ConstructionWrite.
        /// </summary>
        protected Instruction _Instruction;

        Dictionary<string, object> _Valeurs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, object> _Lues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, object> _Defauts = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<TClassTables> _Listes = new List<TClassTables>();
        internal readonly List<TClassTable> _Liees = new List<TClassTable>();
        readonly List<AutoCalcul> _AutoCalculs = new List<AutoCalcul>();

        /// <summary>
        /// Le numéro magique de la ligne (clé connue ou à allouer).
        /// </summary>
        public MagicNumber MagicNumber { get; protected set; } = new MagicNumber();

        /// <summary>
        /// Vrai tant que la ligne n'existe pas en base.
        /// </summary>
        public bool IsCreation { get; protected set; } = true;

        /// <summary>
        /// Vrai si la ligne doit être supprimée à la sauvegarde.
        /// </summary>
        public bool IsDeleted { get; protected set; }

        /// <summary>
        /// Ligne liée à une ligne parente (ou racine si Parent est null).
        /// </summary>
        public TClassTable(TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Parent = Parent;
            _RefTable = RefTable;
            _ContexteCMetier = ContexteCMetier ?? Parent?._ContexteCMetier;
            Parent?._Liees.Add(this);
            Construction();
        }

        public TClassTable(TClassTable Parent, TRefTable RefTable) : this(Parent, RefTable, Parent?._ContexteCMetier) { }

        public TClassTable(TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier) : this((TClassTable)null, RefTable, ContexteCMetier) { }

        /// <summary>
        /// Ligne d'une liste de lignes filles.
        /// </summary>
        public TClassTable(TClassTables ParentList, TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier)
        {
            _ParentList = ParentList;
            _Parent = Parent;
            _RefTable = RefTable;
            _ContexteCMetier = ContexteCMetier ?? Parent?._ContexteCMetier;
            Construction();
        }

        void Construction()
        {
            _Comportement = new Comportement(_RefTable);
            _EnConstruction = true;
            try
            {
                _RefTable.RaiseConstruction(this);
            }
            finally
            {
                _EnConstruction = false;
            }
        }

        bool _EnConstruction;

        /// <summary>
        /// Vrai quand une valeur a été donnée à la ligne hors de sa construction : une ligne liée
        /// nouvelle (référence non trouvée) n'est insérée que si elle a été remplie.
        /// </summary>
        bool _Remplie;

        #region Description

        public TRefTable RefTable => _RefTable;

        internal CMetier.ContexteCMetier ContexteCMetierInterne => _ContexteCMetier;

        public Comportement Comportement => _Comportement;

        public TClassTable Parent => _Parent;

        public TClassTables ParentList => _ParentList;

        public CMetier Metier => _ContexteCMetier?.Metier;

        public string Table => _RefTable.Table;

        public string Alias => _RefTable.Alias;

        /// <summary>
        /// Les listes de lignes filles.
        /// </summary>
        public IReadOnlyList<TClassTables> ClassTables => _Listes;

        /// <summary>
        /// Les lignes liées (une ligne par table).
        /// </summary>
        public IReadOnlyList<TClassTable> LiensTClassTable => _Liees;

        #endregion

        #region Valeurs

        /// <summary>
        /// Valeur d'une colonne (null si NULL ou inconnue). L'écriture convertit la valeur vers le
        /// type de la colonne quand le schéma est connu.
        /// </summary>
        public virtual object this[string Colonne]
        {
            get
            {
                if (!_Valeurs.TryGetValue(Colonne, out object v)) return null;
                // A column pointing at another row (SetMagicField, SetPointeurMemoire) reads as
                // that row's key: null until it is allotted.
                if (v is MagicField mf) return mf.IsNew ? null : ConvertirPourColonne(Colonne, mf.Valeur);
                return v;
            }
            set
            {
                _Valeurs[Colonne] = ConvertirPourColonne(Colonne, value);
                if (!_EnConstruction) _Remplie = true;
                Metier?.RaiseMiseAJourVariable(this, Colonne);
            }
        }

        object ConvertirPourColonne(string Colonne, object Valeur)
        {
            if (Valeur == null || Valeur is DBNull) return null;
            string type = InfoColonnes.Dernier?.Type(Table, Colonne);
            if (type == null) return Valeur is Enum ? Convert.ToInt32(Valeur) : Valeur;
            try
            {
                object v = InfoColonnes.Convertir(Valeur, type);
                return v is DBNull ? null : v;
            }
            catch (FormatException)
            {
                return Valeur;
            }
            catch (InvalidCastException)
            {
                return Valeur;
            }
        }

        /// <summary>
        /// Valeur par défaut d'une colonne : prise par la ligne nouvelle, et quand la colonne lue est NULL.
        /// </summary>
        public void SetLecture(string Colonne, object Defaut)
        {
            object v = ConvertirPourColonne(Colonne, Defaut);
            _Defauts[Colonne] = v;
            if (IsCreation && !_Valeurs.ContainsKey(Colonne)) _Valeurs[Colonne] = v;
        }

        /// <summary>
        /// Colonne calculée à l'insertion de la ligne (numéro suivant...) ; la valeur calculée est
        /// reprise par la ligne après la sauvegarde.
        /// </summary>
        public void AddAutoCalcul(AutoCalcul Auto)
        {
            _AutoCalculs.RemoveAll(a => string.Equals(a.Name, Auto.Name, StringComparison.OrdinalIgnoreCase));
            _AutoCalculs.Add(Auto);
        }

        /// <summary>
        /// Valeur lue en base (avant les changements).
        /// </summary>
        public object GetOldValue(string Colonne)
        {
            return _Lues.TryGetValue(Colonne, out object v) ? v : null;
        }

        public object GetValue(string Colonne) => this[Colonne];

        public bool ContainsKey(string Colonne) => _Valeurs.ContainsKey(Colonne);

        public IEnumerable<string> Colonnes => _Valeurs.Keys;

        /// <summary>
        /// Vrai si une des colonnes a changé depuis la lecture (ou a une valeur sur une ligne nouvelle).
        /// </summary>
        public bool GetIsModifDonnee(params string[] Colonnes)
        {
            foreach (string c in Colonnes)
            {
                object v = this[c];
                if (IsCreation) { if (v != null) return true; continue; }
                if (!EgalValeur(v, GetOldValue(c))) return true;
            }
            return false;
        }

        /// <summary>
        /// Vrai si une colonne de la ligne a changé.
        /// </summary>
        public bool IsModification => IsCreation || _Valeurs.Keys.Any(c => !EgalValeur(_Valeurs[c], GetOldValue(c)));

        internal static bool EgalValeur(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (Equals(a, b)) return true;
            if (IsNombre(a) && IsNombre(b)) return Convert.ToDecimal(a) == Convert.ToDecimal(b);
            return string.Equals(Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture), Convert.ToString(b, System.Globalization.CultureInfo.InvariantCulture));
        }

        static bool IsNombre(object o) => o is long || o is int || o is short || o is decimal || o is double || o is float || o is byte;

        /// <summary>
        /// Vrai si la ligne est nouvelle et que la colonne (sa clé) n'a pas de valeur.
        /// </summary>
        public bool IsNew(string Colonne) => IsCreation && this[Colonne] == null;

        /// <summary>
        /// Clé de la ligne (0 si elle n'est pas encore allouée).
        /// </summary>
        public long PrimaryKey
        {
            get
            {
                object v = this[_Comportement.NomNo_Interne];
                if (v != null) return Convert.ToInt64(v);
                return MagicNumber.ValeurLong ?? 0;
            }
        }

        /// <summary>
        /// Champ magique d'une colonne clé : la clé de cette ligne (allouée à l'écriture) ou celle
        /// de la ligne liée de cette clé, sinon la valeur de la colonne.
        /// </summary>
        public MagicField GetMagicField(string Colonne)
        {
            if (string.Equals(Colonne, _Comportement.NomNo_Interne, StringComparison.OrdinalIgnoreCase))
                return new MagicField(Colonne, this[Colonne] ?? "", MagicNumber);
            foreach (var l in _Liees)
                if (string.Equals(Colonne, l._Comportement.NomNo_Interne, StringComparison.OrdinalIgnoreCase))
                    return new MagicField(Colonne, this[Colonne] ?? l[Colonne] ?? "", l.MagicNumber);
            if (_Parent != null && string.Equals(Colonne, _Parent._Comportement.NomNo_Interne, StringComparison.OrdinalIgnoreCase) && this[Colonne] == null)
                return new MagicField(Colonne, "", _Parent.MagicNumber);
            return new MagicField(Colonne, this[Colonne] ?? "");
        }

        #endregion

        #region Tables filles

        /// <summary>
        /// La liste des lignes filles de la table (nom ou alias) ; cherche aussi dans les lignes liées.
        /// </summary>
        public TClassTables GetTables(string Nom)
        {
            var r = ChercheListe(Nom);
            if (r == null) throw new ArgumentException("Table fille inconnue : " + Nom + " (dans " + Table + ")");
            return r;
        }

        internal TClassTables ChercheListe(string Nom)
        {
            foreach (var l in _Listes)
                if (l.RefTable.Alias == Nom || l.RefTable.Table == Nom) return l;
            foreach (var l in _Liees)
            {
                var r = l.ChercheListe(Nom);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>
        /// La ligne liée de la table (nom ou alias), ou cette ligne si c'est elle.
        /// </summary>
        public TClassTable GetTable(string Nom)
        {
            if (Alias == Nom || Table == Nom) return this;
            foreach (var l in _Liees)
            {
                var r = l.GetTable(Nom);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>
        /// Ajoute une ligne nouvelle à la liste fille de la table.
        /// </summary>
        public TClassTable AddNewClassTable(string Nom) => GetTables(Nom).AddNewClassTable();

        /// <summary>
        /// Marque la ligne (et ses lignes filles) à supprimer.
        /// </summary>
        public virtual void Delete()
        {
            IsDeleted = true;
            foreach (var l in _Listes) l.RemoveAll();
        }

        /// <summary>
        /// Fait de la ligne (et de ses lignes filles) une copie nouvelle : mêmes valeurs, nouvelle
        /// clé à allouer ; la sauvegarde suivante l'insère. Les lignes liées (références) restent.
        /// </summary>
        public virtual void CloneNew()
        {
            string cle = _Comportement.NomNo_Interne;
            _Valeurs.Remove(cle);
            if (_Parent != null && _ParentList != null) _Valeurs.Remove(_Parent._Comportement.NomNo_Interne);
            _Lues.Clear();
            MagicNumber = new MagicNumber();
            IsCreation = true;
            IsDeleted = false;
            foreach (var l in _Listes) l.CloneNew();
        }

        #endregion

        #region Lecture

        /// <summary>
        /// Lit la ligne qui vérifie la condition de cette table puis ses lignes filles.
        /// </summary>
        public virtual void Read(ContexteMetier Contexte, params ChampWhere[] ChampWheres)
        {
            var cw = ChampWheres?.FirstOrDefault(c => c != null && (c.Table == Alias || c.Table == Table));
            string cond = cw?.Condition ?? "";
            if (cond == "")
            {
                object cle = this[_Comportement.NomNo_Interne];
                if (cle == null) return;
                cond = Alias + "." + _Comportement.NomNo_Interne + " = " + Convert.ToInt64(cle);
            }
            var lignes = Lire(Contexte, _RefTable, cond, cw?.OrderBy);
            if (lignes.Count > 0)
            {
                Charger(lignes[0]);
                LireFilles(Contexte, ChampWheres);
            }
        }

        public void Read(ContexteMetier Contexte, ChampWhere[] ChampWheres, List<ChampWhere> Autres)
        {
            Read(Contexte, ChampWheres.Concat(Autres ?? new List<ChampWhere>()).ToArray());
        }

        /// <summary>
        /// Lit les lignes de la table qui vérifient la condition (SQL donné).
        /// </summary>
        internal static List<Dictionary<string, object>> Lire(ContexteMetier Contexte, TRefTable Ref, string Condition, string OrderBy)
        {
            InfoColonnes.Get(Contexte.SqlConnection, Contexte.SqlTransaction);
            string sql = "SELECT " + Ref.Alias + ".* FROM " + Ref.Table + (Ref.Alias != Ref.Table ? " AS " + Ref.Alias : "")
                + (string.IsNullOrWhiteSpace(Condition) ? "" : " WHERE " + Condition)
                + (string.IsNullOrWhiteSpace(OrderBy) ? "" : " ORDER BY " + OrderBy);
            var res = new List<Dictionary<string, object>>();
            Contexte.SQLReader(sql, data =>
            {
                // called once per row
                {
                    var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < data.DataReader.FieldCount; i++)
                    {
                        object v = data.DataReader.GetValue(i);
                        d[data.DataReader.GetName(i)] = v is DBNull ? null : v;
                    }
                    res.Add(d);
                }
            });
            return res;
        }

        /// <summary>
        /// Prend les valeurs lues : la ligne devient une ligne existante sans changement.
        /// </summary>
        internal void Charger(Dictionary<string, object> Ligne)
        {
            _Valeurs.Clear();
            _Lues.Clear();
            foreach (var kv in Ligne)
            {
                object v = kv.Value;
                if (v == null && _Defauts.TryGetValue(kv.Key, out object d)) v = d;
                _Valeurs[kv.Key] = v;
                _Lues[kv.Key] = v;
            }
            IsCreation = false;
            IsDeleted = false;
            object cle = this[_Comportement.NomNo_Interne];
            MagicNumber = cle != null ? new MagicNumber(Convert.ToString(cle)) : new MagicNumber();
        }

        /// <summary>
        /// Lit les lignes liées (par la clé qu'elles portent ici ou par la clé d'ici qu'elles
        /// portent) puis les listes filles (lignes qui portent la clé de cette ligne).
        /// </summary>
        internal void LireFilles(ContexteMetier Contexte, ChampWhere[] ChampWheres)
        {
            var schema = InfoColonnes.Dernier;
            foreach (var l in _Liees)
            {
                var cw = ChampWheres?.FirstOrDefault(c => c != null && (c.Table == l.Alias || c.Table == l.Table));
                string cond = Lien(schema, l._RefTable, out bool parClePortee);
                if (cw != null && cw.Condition != "") cond = cond == null ? cw.Condition : "(" + cond + ") AND (" + cw.Condition + ")";
                if (cond == null) continue;
                var lignes = Lire(Contexte, l._RefTable, cond, cw?.OrderBy);
                if (lignes.Count > 0)
                {
                    l.Charger(lignes[0]);
                    l.LireFilles(Contexte, ChampWheres);
                }
            }
            foreach (var liste in _Listes)
                liste.Lire(Contexte, ChampWheres);
        }

        /// <summary>
        /// Condition SQL qui lie une table fille à cette ligne (null si aucun lien).
        /// </summary>
        internal string Lien(InfoColonnes Schema, TRefTable Fille, out bool ParClePortee)
        {
            ParClePortee = false;
            string cleIci = _Comportement.NomNo_Interne;
            string cleFille = Schema?.ClePrimaire(Fille.Table) ?? ("no_" + Fille.Table);
            if (Schema != null && Schema.ExisteColonne(Fille.Table, cleIci) && this[cleIci] != null)
                return Fille.Alias + "." + cleIci + " = " + Convert.ToInt64(this[cleIci]);
            if (Schema != null && Schema.ExisteColonne(Table, cleFille) && this[cleFille] != null)
            {
                ParClePortee = true;
                return Fille.Alias + "." + cleFille + " = " + Convert.ToInt64(this[cleFille]);
            }
            return null;
        }

        #endregion

        #region Ecriture

        /// <summary>
        /// Construit les instructions d'écriture de la ligne (Pos : position dans le lot).
        /// </summary>
        protected virtual List<Instruction> ConstructionWrite(Fields Fields, ref int Pos, bool ErreurStop)
        {
            var list = new List<Instruction>();
            ConstructionWrite(Fields, list, Pos, ErreurStop);
            Pos += list.Count;
            return list;
        }

        /// <summary>
        /// Ajoute à EnCours l'instruction d'écriture de la ligne : insertion d'une ligne nouvelle
        /// (clé allouée sur son numéro magique), mise à jour d'une ligne lue.
        /// </summary>
        protected virtual void ConstructionWrite(Fields Fields, List<Instruction> EnCours, int Pos, bool ErreurStop)
        {
            string cle = _Comportement.NomNo_Interne;
            var sansCle = Fields.Where(f => !string.Equals(f.Name, cle, StringComparison.OrdinalIgnoreCase)).ToList();
            // The subclasses that add instructions read the row's number from Fields (ReturnObject).
            if (cle != null && Fields.ReturnObject(cle) == null) Fields.Add(new MagicField(cle, this[cle] ?? "", MagicNumber));
            // TYPE_MANUAL (and the insert of a new row of any table): the table class may write
            // its own instruction (null: plain insert/update).
            Instruction manuelle = _RefTable.TypeInsWrite != TypeInsWrite.TYPE_MANUAL && !IsCreation ? null
                : _RefTable.OnCreateInstructionForManual(this, Table, IsCreation ? new Fields(new Field[] { new MagicField(cle, this[cle] ?? "", MagicNumber) }.Concat(sansCle)) : new Fields(sansCle));
            if (manuelle != null)
                _Instruction = manuelle;
            else if (IsCreation)
            {
                var champs = new List<Field> { new MagicField(cle, this[cle] ?? "", MagicNumber) };
                champs.AddRange(sansCle);
                if (_RefTable.TypeInsWrite == TypeInsWrite.TYPE_INSERTTOUPDATE)
                    _Instruction = new InstInsertToUpdateMagic(Table, champs);
                else
                    _Instruction = new InsInsertMagic(Table, champs.ToArray());
            }
            else
                _Instruction = new InsUpdateMagic(Table, sansCle, MagicNumber);
            _Instruction.ErreurStop = ErreurStop;
            EnCours.Add(_Instruction);
        }

        /// <summary>
        /// Les champs à écrire : toutes les valeurs d'une ligne nouvelle, les valeurs changées
        /// d'une ligne lue, pour les colonnes accessibles en écriture.
        /// </summary>
        protected virtual Fields ChampsAEcrire()
        {
            var schema = InfoColonnes.Dernier;
            var f = new Fields();
            foreach (var kv in _Valeurs)
            {
                if (!(IsCreation ? _Comportement.IsEcritureCreation(kv.Key) : _Comportement.IsEcriture(kv.Key))) continue;
                if (schema != null && schema.ExisteTable(Table) && !schema.ExisteColonne(Table, kv.Key)) continue;
                if (IsCreation ? kv.Value == null : EgalValeur(kv.Value, GetOldValue(kv.Key))) continue;
                f.Add(new Field(kv.Key, kv.Value ?? Field.Nil));
            }
            if (IsCreation)
                foreach (var a in _AutoCalculs)
                    if (this[a.Name] == null)
                    {
                        f.RemoveAll(x => string.Equals(x.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                        f.Add(a);
                    }
            return f;
        }

        /// <summary>
        /// Ajoute les instructions de la ligne et de ses filles : lignes liées portées par cette
        /// ligne d'abord, puis la ligne, puis les listes filles (qui portent sa clé).
        /// </summary>
        internal virtual void Ecritures(List<Instruction> Liste, bool ErreurStop)
        {
            var schema = InfoColonnes.Dernier;
            var tardives = new List<TClassTable>();
            foreach (var l in _Liees)
            {
                Lien(schema, l._RefTable, out bool parClePortee);
                string cleFille = l._Comportement.NomNo_Interne;
                bool portee = parClePortee || (schema != null && schema.ExisteColonne(Table, cleFille) && !schema.ExisteColonne(l.Table, _Comportement.NomNo_Interne));
                if (portee) l.Ecritures(Liste, ErreurStop);
                else tardives.Add(l);
            }
            if (IsDeleted)
            {
                foreach (var liste in _Listes) liste.Ecritures(Liste, ErreurStop);
                if (!IsCreation && PeutEcrire) Liste.Add(new InstructionDelete(Table, MagicNumber) { ErreurStop = ErreurStop });
                return;
            }
            bool lieeVide = IsCreation && _Parent != null && _ParentList == null && !_Remplie && _AutoCalculs.Count == 0;
            if (PeutEcrire && !lieeVide)
            {
                var champs = ChampsAEcrire();
                AjouteCles(champs, schema);
                if (IsCreation || champs.Count > 0)
                {
                    if (!(IsCreation && _RefTable.TypeInsWrite == TypeInsWrite.WUpdate) && !(!IsCreation && (_RefTable.TypeInsWrite == TypeInsWrite.INSERT || _RefTable.TypeInsWrite == TypeInsWrite.Read || _RefTable.TypeInsWrite == TypeInsWrite.Forbidden)))
                    {
                        int pos = Liste.Count;
                        Liste.AddRange(ConstructionWrite(champs, ref pos, ErreurStop));
                    }
                }
            }
            foreach (var l in tardives) l.Ecritures(Liste, ErreurStop);
            foreach (var liste in _Listes) liste.Ecritures(Liste, ErreurStop);
        }

        bool PeutEcrire => _Comportement.HasEcriture;

        /// <summary>
        /// Relie les clés des lignes nouvelles : la clé du parent portée par une ligne fille, la clé
        /// d'une ligne liée portée par cette ligne.
        /// </summary>
        void AjouteCles(Fields Champs, InfoColonnes Schema)
        {
            // A new row's own key, allotted on its magic number (a table's own instruction reads it).
            string cle = _Comportement.NomNo_Interne;
            if (IsCreation && Champs.ReturnObject(cle) == null) Champs.Add(new MagicField(cle, this[cle] ?? "", MagicNumber));
            if (_Parent != null)
            {
                string cp = _Parent._Comportement.NomNo_Interne;
                if ((Schema == null || Schema.ExisteColonne(Table, cp)) && this[cp] == null && !string.Equals(cp, _Comportement.NomNo_Interne, StringComparison.OrdinalIgnoreCase))
                {
                    Champs.RemoveAll(f => f.Name == cp);
                    Champs.Add(new MagicField(cp, "", _Parent.MagicNumber));
                }
            }
            foreach (var l in _Liees)
            {
                string cl = l._Comportement.NomNo_Interne;
                // A new row also takes the key of a linked row written just before by its own
                // object (the article that a reception makes, saved with the model first).
                if (Schema != null && Schema.ExisteColonne(Table, cl) && this[cl] == null && !l.IsDeleted && (l.IsCreation ? l._Remplie || l._AutoCalculs.Count > 0 : IsCreation && l.MagicNumber.IsAlloue))
                {
                    Champs.RemoveAll(f => f.Name == cl);
                    Champs.Add(new MagicField(cl, "", l.MagicNumber));
                }
            }
        }

        /// <summary>
        /// Après une sauvegarde réussie : la ligne prend sa clé allouée et devient une ligne lue.
        /// </summary>
        internal virtual void Valider()
        {
            string cle = _Comportement.NomNo_Interne;
            if (MagicNumber.IsAlloue && this[cle] == null) _Valeurs[cle] = ConvertirPourColonne(cle, MagicNumber.Valeur);
            if (_Parent != null)
            {
                string cp = _Parent._Comportement.NomNo_Interne;
                if (this[cp] == null && _Parent.MagicNumber.IsAlloue && (InfoColonnes.Dernier?.ExisteColonne(Table, cp) ?? false))
                    _Valeurs[cp] = ConvertirPourColonne(cp, _Parent.MagicNumber.Valeur);
            }
            foreach (var l in _Liees)
            {
                l.Valider();
                string cl = l._Comportement.NomNo_Interne;
                if (this[cl] == null && l.MagicNumber.IsAlloue && (InfoColonnes.Dernier?.ExisteColonne(Table, cl) ?? false))
                    _Valeurs[cl] = ConvertirPourColonne(cl, l.MagicNumber.Valeur);
            }
            if (IsCreation)
                foreach (var a in _AutoCalculs)
                    if (this[a.Name] == null && a.Calcule != null) _Valeurs[a.Name] = ConvertirPourColonne(a.Name, a.Calcule);
            _Lues.Clear();
            foreach (var kv in _Valeurs) _Lues[kv.Key] = kv.Value;
            if (!IsDeleted) IsCreation = false;
            foreach (var p in _Partages) p.IsCreation = IsCreation;
            foreach (var liste in _Listes) liste.Valider();
        }

        #endregion

        public override string ToString() => Table + "#" + MagicNumber;
    }
}
