using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// The program's windows: the main window (set by the start) and the open VForms.
    /// </summary>
    public partial class WindowsManager
    {
        public static WindowsManager Manager { get; } = new WindowsManager();

        private readonly List<Form> _Windows = new List<Form>();

        /// <summary>The program's main window (null before it is shown).</summary>
        public Form MainWindow { get; set; }

        /// <summary>The open windows of the program.</summary>
        public Form[] Windows
        {
            get { lock (_Windows) { _Windows.RemoveAll(f => f.IsDisposed); return _Windows.ToArray(); } }
        }

        internal void Register(Form f)
        {
            lock (_Windows)
                _Windows.Add(f);
            f.Disposed += delegate { lock (_Windows) _Windows.Remove(f); };
        }

        /// <summary>The open windows of the type given.</summary>
        public T[] GetWindows<T>() where T : Form
        {
            return Windows.OfType<T>().ToArray();
        }
    }
}
