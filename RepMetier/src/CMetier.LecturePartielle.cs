using RepGestionBase;
namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// True while the main row of the object does not exist in the database (for a list of
        /// rows as main table: while it holds no row read from the database).
        /// </summary>
        public virtual bool IsCreation()
        {
            if (_ClassTables.Length == 0) return true;
            if (_ClassTables[0] is TClassTables l) return l.Count == 0 || l[0].IsCreation;
            return _ClassTables[0].IsCreation;
        }
    }
}

namespace RepMetier
{
    public abstract partial class CMetier
    {
        readonly object _MutexRead = new object();

        /// <summary>
        /// Lock of the object's reads: a partial load and the readers of the rows it refills
        /// take it, so that no one reads a half-refilled object.
        /// </summary>
        public object MutexRead => _MutexRead;

        /// <summary>
        /// Loads a part of the object (Data: what the object needs to know of that part).
        /// </summary>
        public void LoadPartiel(ContexteMetier Contexte, object Data, params ChampWhere[] ChampWheres)
        {
            _LoadPartiel(Contexte, Data, ChampWheres);
        }

        /// <summary>
        /// By default a partial load reads the tables the conditions name, as Load does.
        /// </summary>
        protected virtual void _LoadPartiel(ContexteMetier Contexte, object Data, params ChampWhere[] ChampWheres)
        {
            lock (MutexRead) Load(Contexte, ChampWheres);
        }
    }
}
