using System;
using System.Windows.Forms;
using IOLicence;
using PlugIns;

namespace AvForm
{
    /// <summary>
    /// A menu item opening a window or a control (a control is hosted in a VForm titled after
    /// the item). Opened with ShowOwned over the main window.
    /// </summary>
    public partial class PluginMenuEntry : VFormPluginEntry
    {
        public PluginMenuEntry(string insertAfter, string label, Type type, bool uniqueInstance, params CSTRights[] rights)
            : base(insertAfter, label, type, uniqueInstance, rights)
        {
        }

        public PluginMenuEntry(string insertAfter, string label, string description, Type type, params CSTRights[] rights)
            : base(insertAfter, label, description, type, rights)
        {
        }

        protected override Form CreateForm()
        {
            object o = Activator.CreateInstance(FormType);
            Form f = o as Form;
            if (f != null)
                return f;
            Control c = (Control)o;
            VForm host = new VForm();
            host.Text = Path[Path.Length - 1].Replace("&", "");
            host.ClientSize = c.Size;
            c.Dock = DockStyle.Fill;
            host.Controls.Add(c);
            return host;
        }

        protected override void ShowForm(Form f, Form mainWindow)
        {
            VForm v = f as VForm;
            if (v != null)
                v.ShowOwned(mainWindow);
            else
                base.ShowForm(f, mainWindow);
        }
    }
}
