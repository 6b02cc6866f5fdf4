using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Liste des lignes filles d'une table sous une ligne parente (les lignes qui portent sa clé).
    /// </summary>
    public partial class TClassTables : TClassTable, IEnumerable<TClassTable>
    {
        readonly List<TClassTable> _Lignes = new List<TClassTable>();
        readonly List<TClassTable> _Supprimees = new List<TClassTable>();

        public TClassTables(TClassTable Parent, TRefTable RefTable)
        {
            _Parent = Parent;
            _RefTable = RefTable;
            _ContexteCMetier = Parent?.ContexteCMetierInterne;
            Parent?._Listes.Add(this);
        }

        public TClassTables(TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier) : this(Parent, RefTable)
        {
            _ContexteCMetier = ContexteCMetier ?? _ContexteCMetier;
        }

        public new Comportement Comportement => new Comportement(_RefTable);

        /// <summary>
        /// Nouvelle ligne de la liste (les classes dérivées rendent leur type de ligne).
        /// </summary>
        public virtual TClassTable NewClassTable()
        {
            return new TClassTable(this, _Parent, _RefTable, _ContexteCMetier);
        }

        /// <summary>
        /// Ajoute une ligne nouvelle à la liste.
        /// </summary>
        public TClassTable AddNewClassTable()
        {
            var l = NewClassTable();
            _Lignes.Add(l);
            _ContexteCMetier?.Metier?.RaiseAddNewClassTable(this, l);
            return l;
        }

        public int Count => _Lignes.Count;

        public TClassTable this[int Index] => _Lignes[Index];

        /// <summary>
        /// La ligne de ce numéro magique (null si absente).
        /// </summary>
        public TClassTable this[MagicNumber Magic] => _Lignes.FirstOrDefault(l => l.MagicNumber == Magic || (Magic != null && Magic.IsAlloue && l.MagicNumber.Valeur == Magic.Valeur));

        /// <summary>
        /// Retire de la liste la ligne de ce numéro magique ; elle est supprimée à la sauvegarde.
        /// </summary>
        public void Delete(MagicNumber Magic)
        {
            var l = this[Magic];
            if (l != null) Delete(l);
        }

        public void Delete(TClassTable Ligne)
        {
            if (!_Lignes.Remove(Ligne)) return;
            Ligne.Delete();
            if (!Ligne.IsCreation) _Supprimees.Add(Ligne);
        }

        /// <summary>
        /// Retire toutes les lignes ; les lignes lues sont supprimées à la sauvegarde.
        /// </summary>
        public void RemoveAll()
        {
            // A list filled by events (EcritureEvt) is a buffer of rows: emptied, not deleted.
            if (IsTamponEvt) { Oublier(); return; }
            foreach (var l in _Lignes.ToList()) Delete(l);
        }

        public void Remove(TClassTable Ligne) => Delete(Ligne);

        public IEnumerator<TClassTable> GetEnumerator() => _Lignes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _Lignes.GetEnumerator();

        /// <summary>
        /// Lit les lignes filles de la ligne parente.
        /// </summary>
        internal void Lire(ContexteMetier Contexte, ChampWhere[] ChampWheres)
        {
            // KeepClassTables: the rows held in memory stay (a row read again keeps its copy).
            var gardees = TypeRW == RepCommon.TypeRW.KeepClassTables ? _Lignes.ToList() : new List<TClassTable>();
            _Lignes.Clear();
            _Lignes.AddRange(gardees);
            _Supprimees.Clear();
            // A list filled by events is not read with its parent row.
            if (IsTamponEvt) return;
            var cw = ChampWheres?.FirstOrDefault(c => c != null && (c.Table == _RefTable.Alias || c.Table == _RefTable.Table));
            string cond = _Parent?.Lien(InfoColonnes.Dernier, _RefTable, out bool _);
            if (cond == null && _Parent != null) return;
            if (cw != null && cw.Condition != "") cond = cond == null ? cw.Condition : "(" + cond + ") AND (" + cw.Condition + ")";
            string ordre = cw != null && cw.OrderBy != "" ? cw.OrderBy : _RefTable.Alias + "." + (InfoColonnes.Dernier?.ClePrimaire(_RefTable.Table) ?? "no_" + _RefTable.Table);
            foreach (var d in TClassTable.Lire(Contexte, _RefTable, cond, ordre))
            {
                var l = NewClassTable();
                l.Charger(d);
                if (gardees.Any(g => g.PrimaryKey != 0 && g.PrimaryKey == l.PrimaryKey)) continue;
                _Lignes.Add(l);
                l.LireFilles(Contexte, ChampWheres);
            }
        }

        internal override void Ecritures(List<Instruction> Liste, bool ErreurStop)
        {
            foreach (var l in _Supprimees) l.Ecritures(Liste, ErreurStop);
            foreach (var l in _Lignes) l.Ecritures(Liste, ErreurStop);
        }

        /// <summary>
        /// Chaque ligne devient une copie nouvelle ; les lignes retirées sont oubliées.
        /// </summary>
        public override void CloneNew()
        {
            _Supprimees.Clear();
            foreach (var l in _Lignes) l.CloneNew();
        }

        internal override void Valider()
        {
            _Supprimees.Clear();
            foreach (var l in _Lignes) l.Valider();
        }
    }
}
