using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// A menu item opening a window (the form type given). UniqueInstance: a second click brings
    /// the open window forward instead of opening another one.
    /// </summary>
    public partial class VFormPluginEntry : PluginEntry
    {
        private readonly List<Form> _Opened = new List<Form>();

        public VFormPluginEntry(string insertAfter, string label, string description, Type formType, params CSTRights[] rights)
            : base(insertAfter, label, rights)
        {
            Description = description ?? "";
            FormType = formType;
        }

        public VFormPluginEntry(string insertAfter, string label, Type formType, bool uniqueInstance, params CSTRights[] rights)
            : base(insertAfter, label, rights)
        {
            Description = "";
            FormType = formType;
            UniqueInstance = uniqueInstance;
        }

        public string Description { get; protected set; }

        public Type FormType { get; protected set; }

        public bool UniqueInstance { get; protected set; }

        public override bool IsMenuEntry
        {
            get { return true; }
        }

        /// <summary>The windows this entry opened that are still open.</summary>
        public Form[] OpenedForms
        {
            get { _Opened.RemoveAll(f => f.IsDisposed); return _Opened.ToArray(); }
        }

        /// <summary>Creates the window (or the control, hosted in a window) the entry names.</summary>
        protected virtual Form CreateForm()
        {
            object o = Activator.CreateInstance(FormType);
            Form f = o as Form;
            if (f != null)
                return f;
            Control c = (Control)o;
            f = new Form();
            f.Text = Path[Path.Length - 1].Replace("&", "");
            f.ClientSize = c.Size;
            c.Dock = DockStyle.Fill;
            f.Controls.Add(c);
            return f;
        }

        /// <summary>Opens the window owned by the main window (or brings the open one forward).</summary>
        public override Form Open(Form mainWindow)
        {
            if (UniqueInstance)
            {
                Form[] open = OpenedForms;
                if (open.Length > 0)
                {
                    open[0].Activate();
                    return open[0];
                }
            }
            Form f = CreateForm();
            _Opened.Add(f);
            ShowForm(f, mainWindow);
            return f;
        }

        /// <summary>Shows the window: non-modal, owned by the main window.</summary>
        protected virtual void ShowForm(Form f, Form mainWindow)
        {
            if (mainWindow != null && !mainWindow.IsDisposed)
                f.Show(mainWindow);
            else
                f.Show();
        }
    }
}
