using System;
using System.Windows.Forms;
using Listes;
using VegaControl;

namespace AvTextBox
{
    /// <summary>
    /// Editor of a list cell choosing one member of an enumeration (the type given) in a drop-down
    /// list: Donnee is { the member chosen, its text }; a cell holding a member (or such a pair)
    /// selects it.
    /// </summary>
    public partial class AvRControlComboBoxEnum : BControlSaisieUnite
    {
        readonly Type _Enum;

        public AvRControlComboBoxEnum(Type Enumeration) : base(new AvComboBoxEnum { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat })
        {
            _Enum = Enumeration;
            foreach (object v in Enum.GetValues(Enumeration)) Liste.Items.Add(v);
        }

        AvComboBoxEnum Liste => (AvComboBoxEnum)Saisie;

        public override object Donnee
        {
            get
            {
                object v = Liste.SelectedItem;
                return new object[] { v, v == null ? "" : v.ToString() };
            }
            set
            {
                object v = value is object[] a ? (a.Length > 0 ? a[0] : null) : value;
                if (v != null && !(v is DBNull) && !_Enum.IsInstanceOfType(v))
                {
                    try { v = v is string s ? Enum.Parse(_Enum, s, true) : Enum.ToObject(_Enum, v); } catch { v = null; }
                }
                Liste.SelectedItem = v;
                if (v == null && Liste.Items.Count > 0) Liste.SelectedIndex = 0;
            }
        }

        /// <summary>True when a member is chosen.</summary>
        public override bool OnValidating()
        {
            return Liste.SelectedItem != null;
        }

        /// <summary>Back to the first member.</summary>
        public override void Defaut()
        {
            if (Liste.Items.Count > 0) Liste.SelectedIndex = 0;
        }
    }
}
