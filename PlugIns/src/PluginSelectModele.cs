using System;
using System.Windows.Forms;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// An action offered on a chosen model (the model screens list these): opens the form given
    /// with the model's number (no_critmod).
    /// </summary>
    public partial class PluginSelectModele : PluginEntry
    {
        public PluginSelectModele(string label, Type formType, params CSTRights[] rights) : base("", label, rights)
        {
            FormType = formType;
        }

        public Type FormType { get; protected set; }

        /// <summary>Opens the form for the model: constructor (string no_critmod) when the form has
        /// one, otherwise the plain constructor.</summary>
        public Form Open(Form owner, string noCritMod)
        {
            Form f = FormType.GetConstructor(new Type[] { typeof(string) }) != null
                ? (Form)Activator.CreateInstance(FormType, noCritMod)
                : (Form)Activator.CreateInstance(FormType);
            if (owner != null) f.Show(owner); else f.Show();
            return f;
        }
    }
}
