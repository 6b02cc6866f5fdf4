using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suite ordonnée d'instructions, appliquées dans l'ordre.
    /// </summary>
    public partial class Instructions : Instruction, IList<Instruction>
    {
        readonly List<Instruction> _List = new List<Instruction>();

        public Instructions() { }

        public Instructions(IEnumerable<Instruction> Liste)
        {
            _List.AddRange(Liste);
        }

        public override void Appliquer(ExecutionReplication X)
        {
            foreach (var i in _List.ToArray())
            {
                i?.Appliquer(X);
                if (i?.InstructionsSuivantes != null)
                    AppliquerSuivantes(X, i);
            }
        }

        /// <summary>
        /// Applies the instructions attached to i after it; an insert gives its key to the
        /// attached inserts whose table has its key column and that do not give it (in any case
        /// of the column name) or give it empty ("").
        /// </summary>
        static void AppliquerSuivantes(ExecutionReplication X, Instruction i)
        {
            var parent = i as InsInsertMagic;
            string pk = parent?.Cle != null ? X.Schema.ClePrimaire(parent.Table) : null;
            foreach (var e in i.InstructionsSuivantes.ToArray())
            {
                if (pk != null) DonneCle(X, e, pk, parent.Cle);
                e?.Appliquer(X);
                if (e?.InstructionsSuivantes != null)
                    AppliquerSuivantes(X, e);
            }
        }

        /// <summary>
        /// Gives the key of a parent row (its key column pk) to e when e inserts into a table that
        /// has that column and does not give it (in any case of the column name) or gives it empty ("").
        /// </summary>
        internal static void DonneCle(ExecutionReplication X, Instruction e, string pk, MagicField cle)
        {
            if (!(e is InsInsertMagic fille) || !X.Schema.ExisteColonne(fille.Table, pk)) return;
            var fk = fille.Fields.FirstOrDefault(f => string.Equals(f.Name, pk, System.StringComparison.OrdinalIgnoreCase));
            if (fk == null) fille.Fields.Add(new MagicField(pk, "", cle.GetMagicNumber()));
            else if (!(fk is MagicField) && "".Equals(fk.Value)) fk.Value = cle.GetMagicNumber();
        }

        public override int NbInstructions
        {
            get
            {
                int n = 0;
                foreach (var i in _List) n += i == null ? 0 : i.NbInstructions;
                return n;
            }
        }

        public Instruction this[int index] { get => _List[index]; set => _List[index] = value; }
        public int Count => _List.Count;
        public bool IsReadOnly => false;
        public void Add(Instruction item) { if (item != null) _List.Add(item); }
        public void AddRange(IEnumerable<Instruction> items) { foreach (var i in items) Add(i); }
        public void Clear() => _List.Clear();
        public bool Contains(Instruction item) => _List.Contains(item);
        public void CopyTo(Instruction[] array, int arrayIndex) => _List.CopyTo(array, arrayIndex);
        public IEnumerator<Instruction> GetEnumerator() => _List.GetEnumerator();
        public int IndexOf(Instruction item) => _List.IndexOf(item);
        public void Insert(int index, Instruction item) => _List.Insert(index, item);
        public bool Remove(Instruction item) => _List.Remove(item);
        public void RemoveAt(int index) => _List.RemoveAt(index);
        public Instruction[] ToArray() => _List.ToArray();
        IEnumerator IEnumerable.GetEnumerator() => _List.GetEnumerator();

        /// <summary>
        /// Découpe en blocs d'au plus Taille instructions.
        /// </summary>
        public List<Instructions> Blocs(int Taille)
        {
            var r = new List<Instructions>();
            Instructions cur = null;
            foreach (var i in _List)
            {
                if (cur == null || (Taille > 0 && cur.Count >= Taille)) r.Add(cur = new Instructions());
                cur.Add(i);
            }
            return r;
        }
    }
}
