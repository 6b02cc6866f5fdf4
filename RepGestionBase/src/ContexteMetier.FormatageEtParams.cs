using System.Collections.Generic;

namespace RepGestionBase
{
    public partial class ContexteMetier
    {
        private Formatage _Formatage;
        private readonly Dictionary<string, object> _ParamsCopy = new Dictionary<string, object>();

        /// <summary>How names and values are written for the reports and the database.</summary>
        public Formatage Formatage => _Formatage ?? (_Formatage = new Formatage());

        /// <summary>
        /// Keeps a value for the treatments run in this context under a name (a later value of the
        /// same name replaces it), e.g. the report chosen for the reservations.
        /// </summary>
        public void AddParamCopy(string Nom, object Valeur)
        {
            lock (_ParamsCopy) _ParamsCopy[Nom] = Valeur;
        }

        /// <summary>The value kept under that name, or null.</summary>
        public object GetParamCopy(string Nom)
        {
            lock (_ParamsCopy) return _ParamsCopy.TryGetValue(Nom, out var v) ? v : null;
        }
    }
}
