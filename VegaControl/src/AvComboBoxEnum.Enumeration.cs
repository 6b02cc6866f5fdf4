using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Drop-down list of the members of an enumeration named by its type string
    /// ("Namespace.Type, Assembly"): each item is the member itself (SelectedItem is the enum
    /// value), shown by its [Description] when it has one, lines in alternate colours.
    /// </summary>
    public partial class AvComboBoxEnum : ComboBox
    {
        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

        string _Enumeration = "";

        /// <summary>Type of the enumeration listed; setting it fills the list.</summary>
        public string Enumeration
        {
            get { return _Enumeration; }
            set
            {
                _Enumeration = value ?? "";
                Items.Clear();
                Type t = TrouveEnum(_Enumeration);
                if (t == null) return;
                foreach (object v in Enum.GetValues(t)) Items.Add(v);
            }
        }

        /// <summary>The enumeration type of a name "Namespace.Type, Assembly" (loaded beside the program if needed).</summary>
        public static Type TrouveEnum(string Nom)
        {
            if (string.IsNullOrWhiteSpace(Nom)) return null;
            string[] parts = Nom.Split(',');
            Type t = null;
            try { t = Type.GetType(Nom.Trim(), false); } catch { }
            if (t == null)
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = a.GetType(parts[0].Trim(), false);
                    if (t != null) break;
                }
            return t != null && t.IsEnum ? t : null;
        }

        /// <summary>Text of an enumeration member: its [Description], else its name.</summary>
        public static string Libelle(object Valeur)
        {
            if (Valeur == null) return "";
            FieldInfo f = Valeur.GetType().GetField(Valeur.ToString());
            var d = f?.GetCustomAttribute<DescriptionAttribute>();
            return d != null ? LoadResources.LoadPack.Translate(d.Description) : Valeur.ToString();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0) { base.OnDrawItem(e); return; }
            bool pair = e.Index % 2 == 0;
            bool choisi = (e.State & DrawItemState.Selected) != 0;
            Color fond = choisi ? SystemColors.Highlight : pair ? BackColor_ligne1 : BackColor_ligne2;
            Color texte = choisi ? SystemColors.HighlightText : pair ? ForeColor_ligne1 : ForeColor_ligne2;
            using (var b = new SolidBrush(fond)) e.Graphics.FillRectangle(b, e.Bounds);
            TextRenderer.DrawText(e.Graphics, Libelle(Items[e.Index]), Font, e.Bounds, texte, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
        }
    }
}
