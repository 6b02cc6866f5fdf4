using System;
using System.Globalization;

namespace AvTextBox
{
    /// <summary>
    /// A month list: Value 1 to 12 for a month, 0 when none is chosen. DataChanged is raised when
    /// the user or the code changes it.
    /// </summary>
    public partial class AvComboMonth : VegaControl.VComboBox
    {
        public event EventHandler DataChanged;

        public AvComboMonth()
        {
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Items.Add("");
            for (int m = 1; m <= 12; m++) Items.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(m));
            SelectedIndex = 0;
        }

        public int Value
        {
            get { return SelectedIndex < 0 ? 0 : SelectedIndex; }
            set { SelectedIndex = value < 0 || value > 12 ? 0 : value; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            DataChanged?.Invoke(this, e);
        }
    }
}
