using System;
using System.Reflection;
using IOLicence;
using TemplateObjet.ParamsControl;

namespace PlugIns
{
    /// <summary>
    /// A plug-in of the program. The program's start finds every Plugin class in the assemblies
    /// beside it, orders them by priority (lowest first), lets each one declare its parameters
    /// (SetParamsList), hands it the stored values (ApplyParams) and shows its entries.
    /// </summary>
    public abstract partial class Plugin
    {
        private PluginEntry[] _Entries;

        /// <summary>Name that identifies the plug-in.</summary>
        protected abstract string GetName();

        /// <summary>Order of loading and of the menus: lowest first.</summary>
        protected virtual int GetPriority()
        {
            return 1000;
        }

        /// <summary>Menu entries, tasks and treatments the plug-in offers.</summary>
        protected abstract PluginEntry[] GetEntries();

        /// <summary>
        /// Specific need of an installation ("jaldadex"...): when not empty, the plug-in is loaded
        /// only where the settings declare that need.
        /// </summary>
        protected virtual string GetSpecificsNeed()
        {
            return "";
        }

        /// <summary>Licence options the plug-in needs; without all of them it stays closed.</summary>
        protected virtual IOLicenceOptions[] GetLicenceNeed()
        {
            return new IOLicenceOptions[0];
        }

        /// <summary>Declares the plug-in's parameter categories and parameters.</summary>
        public virtual void SetParamsList(ParamsSet Params)
        {
        }

        /// <summary>Receives the stored parameter values (at start and after each change).</summary>
        public virtual void ApplyParams(IParamsValues ParamsValues)
        {
        }

        public string Name
        {
            get { return GetName(); }
        }

        public int Priority
        {
            get { return GetPriority(); }
        }

        public string SpecificsNeed
        {
            get { return GetSpecificsNeed() ?? ""; }
        }

        public IOLicenceOptions[] LicenceNeed
        {
            get { return GetLicenceNeed() ?? new IOLicenceOptions[0]; }
        }

        /// <summary>The entries (asked once), each knowing its plug-in.</summary>
        public PluginEntry[] Entries
        {
            get
            {
                if (_Entries == null)
                {
                    _Entries = GetEntries() ?? new PluginEntry[0];
                    foreach (PluginEntry e in _Entries)
                        if (e != null) e.Plugin = this;
                }
                return _Entries;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Filter categories (Filters.Extractor.ExtractCategory) that this plug-in adds to the
        /// catalogue; null when it adds none.
        /// </summary>
        public virtual object[] GetFiltersCategories()
        {
            return null;
        }

        /// <summary>
        /// Names of the dynamic-filter resources of this plug-in's assembly, comma separated; null
        /// when it has none.
        /// </summary>
        public virtual string GetFiltersDynamiqueCategories()
        {
            return null;
        }

        /// <summary>
        /// Assembly holding the plug-in (its resources are read from it).
        /// </summary>
        public Assembly Assembly
        {
            get { return GetType().Assembly; }
        }
    }
}
