/*
 * Builds the program's menu bar from the plug-in entries that the given rights allow, and a status
 * bar with the connected user and the licence. Menu paths are matched level by level on a key that
 * ignores '&', surrounding spaces and case, so entries from different plug-ins share the same
 * menus, and missing levels are created on the way. An item can be placed after a named sibling.
 * Separators are tidied once all entries are in. Each click goes through Ouvrir, which turns a
 * failure into a message box, and FindItem reads the finished menu with the same key.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using IOLicence;
using LienSGBDM;
using PlugIns;

namespace Polaris
{
    /// <summary>
    /// The program's main window: one menu item per menu entry of the plug-ins the user has the
    /// rights for (label paths split on '|', separators), each opening the window it names.
    /// </summary>
    public class MainWindow : Form
    {
        private readonly MenuStrip _Menu = new MenuStrip();
        private readonly StatusStrip _Status = new StatusStrip();

        public MainWindow(PluginEntry[] entries, IORights rights)
        {
            Text = LoadResources.LoadPack.ProductName;
            ClientSize = new Size(1024, 700);
            StartPosition = FormStartPosition.CenterScreen;
            IsMdiContainer = false;
            MainMenuStrip = _Menu;
            Controls.Add(_Menu);
            Controls.Add(_Status);
            // The menus are built before the status labels, and the user label stays empty when no
            // user is connected.
            BuildMenus(entries, rights);
            RepClient.RepUser user = SGBDM.Replicateur.CurrentUser;
            _Status.Items.Add(new ToolStripStatusLabel(user == null ? "" : LoadResources.LoadPack.StringFormat("Utilisateur : {0}", user.Nom)));
            _Status.Items.Add(new ToolStripStatusLabel(SGBDM.Replicateur.CurrentLicence.Valide
                ? LoadResources.LoadPack.StringFormat("Licence {0}", SGBDM.Replicateur.CurrentLicence.LicenceID)
                : LoadResources.LoadPack.Translate("Sans licence")));
            // Registers this window as WindowsManager.Manager's main window once its menus exist.
            WindowsManager.Manager.MainWindow = this;
        }

        public MenuStrip Menu
        {
            get { return _Menu; }
        }

        /// <summary>
        /// This is the matching key for menu texts: "&amp;Outils " and "outils" both give "outils".
        /// </summary>
        private static string Key(string text)
        {
            return text.Replace("&", "").Trim().ToLowerInvariant();
        }

        /// <summary>The menu item of the path (created when absent).</summary>
        private ToolStripItemCollection MenuOf(string[] levels, int count)
        {
            // Walks the first count levels, so with count 0 the menu bar itself is returned. For
            // "&Outils|&Paramètres..." with count 1, the "&Outils" item is found or created and
            // its drop-down is returned.
            ToolStripItemCollection items = _Menu.Items;
            for (int i = 0; i < count; i++)
            {
                ToolStripMenuItem found = items.OfType<ToolStripMenuItem>().FirstOrDefault(m => Key(m.Text) == Key(levels[i]));
                if (found == null)
                {
                    found = new ToolStripMenuItem(levels[i]);
                    items.Add(found);
                }
                items = found.DropDownItems;
            }
            return items;
        }

        private void BuildMenus(PluginEntry[] entries, IORights rights)
        {
            foreach (PluginEntry e in entries)
            {
                // A model action starts from the "Modèles" menu, on a model chosen in a list.
                PluginSelectModele action = e as PluginSelectModele;
                // This item is added before the IsMenuEntry test, so a model action gets its
                // "Modèles" item even when it is not a menu entry.
                if (action != null && action.IsAllowed(rights))
                    MenuOf(new[] { LoadResources.LoadPack.Translate("&Modèles") }, 1).Add(action.Label, null, delegate { new ChoixModele(action).Show(this); });
                if (!e.IsMenuEntry || !e.IsAllowed(rights))
                    continue;
                PluginMenuSeparator sep = e as PluginMenuSeparator;
                if (sep != null)
                {
                    string[] p = sep.MenuPath;
                    // A separator with no path, or with an empty first level, is dropped.
                    // Otherwise it goes at the end of the menu that its whole path names.
                    if (p.Length == 0 || p[0] == "")
                        continue;
                    MenuOf(p, p.Length).Add(new ToolStripSeparator());
                    continue;
                }
                string[] levels = e.Path;
                // Every level but the last names the parent menu, so a one-level path puts the
                // item on the menu bar itself.
                ToolStripItemCollection parent = MenuOf(levels, levels.Length - 1);
                ToolStripMenuItem item = new ToolStripMenuItem(levels[levels.Length - 1]);
                item.Tag = e;
                PluginEntry entry = e;
                item.Click += delegate { Ouvrir(entry); };
                int at = -1;
                // Only the last level of InsertAfter is compared, and the last matching sibling
                // wins. When none matches, at stays -1 and the item is appended.
                if (e.InsertAfter != "")
                {
                    string after = Key(e.InsertAfter.Split('|').Last());
                    for (int i = 0; i < parent.Count; i++)
                        if (parent[i] is ToolStripMenuItem && Key(parent[i].Text) == after)
                            at = i + 1;
                    // Entries already placed after the same one keep their order.
                    while (at >= 0 && at < parent.Count && parent[at].Tag is PluginEntry && ((PluginEntry)parent[at].Tag).InsertAfter == e.InsertAfter)
                        at++;
                }
                if (at >= 0)
                    parent.Insert(at, item);
                else
                    parent.Add(item);
            }
            // Separators are tidied only after all entries are in, because the items around a
            // separator may come from later entries.
            foreach (ToolStripMenuItem top in _Menu.Items.OfType<ToolStripMenuItem>())
                CleanSeparators(top.DropDownItems);
        }

        /// <summary>No separator first, last or twice in a row.</summary>
        private static void CleanSeparators(ToolStripItemCollection items)
        {
            // Runs backwards, so a removal never shifts an index still to be visited: [sep, A,
            // sep, sep, B, sep] becomes [A, sep, B].
            for (int i = items.Count - 1; i >= 0; i--)
            {
                bool sep = items[i] is ToolStripSeparator;
                if (sep && (i == 0 || i == items.Count - 1 || items[i - 1] is ToolStripSeparator))
                    items.RemoveAt(i);
            }
            foreach (ToolStripMenuItem m in items.OfType<ToolStripMenuItem>())
                CleanSeparators(m.DropDownItems);
        }

        /// <summary>Opens the entry's window; an error is shown, the program goes on.</summary>
        public Form Ouvrir(PluginEntry entry)
        {
            try
            {
                return entry.Open(this);
            }
            catch (Exception ex)
            {
                // The inner exception's message is shown when there is one, and the title is the
                // entry's last path level without '&'.
                Exception inner = ex.InnerException ?? ex;
                MessageBox.Show(this, inner.Message, entry.Path.Last().Replace("&", ""), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>The item of a menu path ("&amp;?|&amp;A propos..."), null when absent.</summary>
        public ToolStripMenuItem FindItem(string path)
        {
            ToolStripItemCollection items = _Menu.Items;
            ToolStripMenuItem found = null;
            foreach (string level in path.Split('|'))
            {
                found = items.OfType<ToolStripMenuItem>().FirstOrDefault(m => Key(m.Text) == Key(level));
                if (found == null)
                    return null;
                items = found.DropDownItems;
            }
            return found;
        }
    }
}
