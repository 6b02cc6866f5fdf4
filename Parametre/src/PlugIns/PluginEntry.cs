using System;
using System.Windows.Forms;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// An entry a plug-in offers. Label is a menu path whose levels are separated by '|'
    /// ("&amp;Stock|Stock d'&amp;alerte|Saisie &amp;manuelle"); InsertAfter names the path of an entry
    /// this one follows when that entry exists. Rights: the user must hold all of them.
    /// </summary>
    public abstract partial class PluginEntry
    {
        protected PluginEntry(string insertAfter, string label, params CSTRights[] rights)
        {
            InsertAfter = insertAfter ?? "";
            Label = label ?? "";
            Rights = rights ?? new CSTRights[0];
        }

        public string InsertAfter { get; protected set; }

        public string Label { get; protected set; }

        public CSTRights[] Rights { get; protected set; }

        /// <summary>The plug-in that offers the entry.</summary>
        public Plugin Plugin { get; internal set; }

        /// <summary>True when the entry is an item of the main menu.</summary>
        public virtual bool IsMenuEntry
        {
            get { return false; }
        }

        /// <summary>The menu levels of the label.</summary>
        public string[] Path
        {
            get { return Label.Split('|'); }
        }

        /// <summary>True when the rights given hold every right of the entry.</summary>
        public bool IsAllowed(IORights rights)
        {
            return rights != null && rights.ContainsAll(Rights);
        }

        /// <summary>What the menu item does: opens the entry's window, owned by the main window.</summary>
        public virtual Form Open(Form mainWindow)
        {
            return null;
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
