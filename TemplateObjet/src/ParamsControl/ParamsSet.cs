using System;
using System.Collections.Generic;
using System.Linq;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// L'arbre des paramètres que chaque plug-in remplit dans SetParamsList : catégories (pages),
    /// paramètres et dépendances entre paramètres.
    /// </summary>
    public partial class ParamsSet
    {
        readonly List<ParamCategory> _Categories = new List<ParamCategory>();
        readonly Dictionary<string, Param> _Params = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
        readonly List<Param> _Ordre = new List<Param>();
        readonly List<ParamDependency> _Dependencies = new List<ParamDependency>();

        /// <summary>
        /// Nom du plug-in qui remplit l'arbre en ce moment (renseigné par l'hôte).
        /// </summary>
        public string CurrentOwner = "";

        /// <summary>
        /// Plug-in qui a déclaré chaque paramètre.
        /// </summary>
        public readonly Dictionary<string, string> Owners = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<ParamCategory> Categories => _Categories;
        public IReadOnlyList<Param> Params => _Ordre;
        public IReadOnlyList<ParamDependency> Dependencies => _Dependencies;

        /// <summary>
        /// Ajoute une catégorie ; une catégorie déjà déclarée sous ce nom est gardée.
        /// </summary>
        public void AddCategory(ParamCategory Category)
        {
            if (Category == null || _Categories.Any(c => c.Name == Category.Name)) return;
            _Categories.Add(Category);
        }

        /// <summary>
        /// Ajoute un paramètre ; un second paramètre du même nom remplace le premier.
        /// </summary>
        public void AddParam(Param Param)
        {
            if (Param == null) return;
            if (_Params.TryGetValue(Param.Name, out var old)) _Ordre.Remove(old);
            _Params[Param.Name] = Param;
            _Ordre.Add(Param);
            Owners[Param.Name] = CurrentOwner;
        }

        public void AddDependency(ParamDependency Dependency)
        {
            if (Dependency != null) _Dependencies.Add(Dependency);
        }

        public Param GetParam(string Name) => Name != null && _Params.TryGetValue(Name, out var p) ? p : null;

        public bool Contains(string Name) => GetParam(Name) != null;

        public ParamCategory GetCategory(string Name) => _Categories.FirstOrDefault(c => c.Name == Name);

        /// <summary>
        /// Catégories filles d'une catégorie ("" : racines), dans leur ordre.
        /// </summary>
        public IEnumerable<ParamCategory> GetChildren(string Parent)
        {
            Parent = Parent ?? "";
            return _Categories.Where(c => c.Parent == Parent).OrderBy(c => c.Ordre);
        }

        /// <summary>
        /// Paramètres d'une catégorie, dans leur ordre.
        /// </summary>
        public IEnumerable<Param> GetParams(string Category)
        {
            return _Ordre.Where(p => p.Category == Category).OrderBy(p => p.Ordre);
        }

        /// <summary>
        /// Catégories nommées par des paramètres ou des sous-catégories sans être déclarées.
        /// </summary>
        public IEnumerable<string> CategoriesOrphelines()
        {
            var noms = new HashSet<string>(_Categories.Select(c => c.Name));
            return _Ordre.Select(p => p.Category).Concat(_Categories.Select(c => c.Parent))
                .Where(n => !string.IsNullOrEmpty(n) && !noms.Contains(n)).Distinct();
        }

        /// <summary>
        /// Vrai si le paramètre est modifiable compte tenu de ses dépendances et des valeurs données.
        /// </summary>
        public bool IsEnabled(string Name, Func<string, object> Valeur)
        {
            foreach (var d in _Dependencies.Where(x => x.Param == Name))
                if (!Equals(Param.ToStored(Valeur(d.DependOf)), Param.ToStored(d.Value)))
                    return false;
            return true;
        }
    }
}
