using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IOLicence;
using TemplateObjet.ParamsControl;

namespace PlugIns
{
    /// <summary>
    /// The plug-ins of the program: every non-abstract Plugin class of the assemblies in the
    /// program's folder, ordered by priority. Plug-ins whose specific need the installation does
    /// not declare, or whose licence options the licence does not grant, stay out.
    /// </summary>
    public static partial class PluginManager
    {
        private static readonly List<Plugin> _Plugins = new List<Plugin>();

        /// <summary>The loaded plug-ins, lowest priority first.</summary>
        public static Plugin[] Plugins
        {
            get { lock (_Plugins) return _Plugins.ToArray(); }
        }

        /// <summary>Every entry of the loaded plug-ins, in plug-in order.</summary>
        public static PluginEntry[] Entries
        {
            get { return Plugins.SelectMany(p => p.Entries.Where(e => e != null)).ToArray(); }
        }

        /// <summary>Plug-ins left out, with the reason (name: reason).</summary>
        public static List<string> Ecartes { get; } = new List<string>();

        /// <summary>
        /// Loads the plug-ins of the folder. specificsNeeds: the needs the installation declares
        /// (from the settings); licence: the licence in force; onLoading: told each plug-in's name
        /// as it loads (the splash window shows it).
        /// </summary>
        public static Plugin[] LoadFromFolder(string folder, IEnumerable<string> specificsNeeds, IOLicence.IOLicence licence, Action<string> onLoading = null)
        {
            HashSet<string> needs = new HashSet<string>((specificsNeeds ?? new string[0]).Select(s => s.Trim().ToLowerInvariant()).Where(s => s != ""));
            List<Plugin> found = new List<Plugin>();
            lock (_Plugins)
            {
                _Plugins.Clear();
                Ecartes.Clear();
            }
            foreach (Type t in FindPluginTypes(folder))
            {
                Plugin p;
                try
                {
                    p = (Plugin)Activator.CreateInstance(t);
                }
                catch (Exception e)
                {
                    Ecartes.Add(t.FullName + ": " + (e.InnerException ?? e).Message);
                    continue;
                }
                string need = p.SpecificsNeed.Trim().ToLowerInvariant();
                if (need != "" && !needs.Contains(need))
                {
                    Ecartes.Add(p.Name + ": besoin spécifique \"" + need + "\" non déclaré");
                    continue;
                }
                if (p.LicenceNeed.Length > 0 && (licence == null || !licence.ContainsAll(p.LicenceNeed)))
                {
                    Ecartes.Add(p.Name + ": option de licence absente (" + string.Join(", ", p.LicenceNeed) + ")");
                    continue;
                }
                found.Add(p);
            }
            // Stable order: by priority, then by name.
            found = found.OrderBy(p => p.Priority).ThenBy(p => p.Name, StringComparer.Ordinal).ToList();
            foreach (Plugin p in found)
            {
                if (onLoading != null)
                    onLoading(p.Name);
                PluginEntry[] unused = p.Entries;
                lock (_Plugins)
                    _Plugins.Add(p);
            }
            return Plugins;
        }

        /// <summary>Each plug-in declares its parameters in the set.</summary>
        public static void SetParamsList(ParamsSet set)
        {
            foreach (Plugin p in Plugins)
                p.SetParamsList(set);
        }

        /// <summary>Each plug-in receives the stored values.</summary>
        public static void ApplyParams(IParamsValues values)
        {
            foreach (Plugin p in Plugins)
                p.ApplyParams(values);
        }

        /// <summary>Non-abstract Plugin classes of the .dll/.exe files of the folder.</summary>
        public static List<Type> FindPluginTypes(string folder)
        {
            List<Type> types = new List<Type>();
            List<string> files = Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")).OrderBy(f => f, StringComparer.Ordinal).ToList();
            foreach (string file in files)
            {
                Assembly a = LoadAssembly(file);
                if (a == null)
                    continue;
                // Only assemblies that reference PlugIns can hold plug-ins.
                if (a != typeof(Plugin).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == typeof(Plugin).Assembly.GetName().Name))
                    continue;
                Type[] ts;
                try
                {
                    ts = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    ts = e.Types.Where(x => x != null).ToArray();
                }
                foreach (Type t in ts)
                    if (typeof(Plugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                        types.Add(t);
            }
            return types;
        }

        private static Assembly LoadAssembly(string file)
        {
            AssemblyName name;
            try
            {
                name = AssemblyName.GetAssemblyName(file);
            }
            catch
            {
                return null; // not a .NET assembly
            }
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                if (AssemblyName.ReferenceMatchesDefinition(loaded.GetName(), name) && loaded.GetName().Name == name.Name)
                    return loaded;
            try
            {
                return Assembly.LoadFrom(file);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The loaded plug-ins, in loading order (what the filter catalogue walks through).
        /// </summary>
        public static IEnumerable<Plugin> DefaultManager
        {
            get { return Plugins; }
        }
    }
}
