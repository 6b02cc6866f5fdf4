using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Date entry: a date picker whose date cannot go below the date of another AvDate (DateMin),
    /// as a period's end follows its start.
    /// </summary>
    public partial class AvDate : UserControl
    {
        readonly DateTimePicker _Picker = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Fill };
        AvDate _DateMin;

        public AvDate()
        {
            Controls.Add(_Picker);
            Height = _Picker.PreferredHeight;
            _Picker.ValueChanged += (s, e) => OnDateChanged();
        }

        /// <summary>Raised when the date changes.</summary>
        public event EventHandler DateChanged;

        public DateTime Date
        {
            get { return _Picker.Value; }
            set
            {
                DateTime d = value;
                if (d < _Picker.MinDate) d = _Picker.MinDate;
                if (d > _Picker.MaxDate) d = _Picker.MaxDate;
                if (_DateMin != null && d < _DateMin.Date) d = _DateMin.Date;
                _Picker.Value = d;
            }
        }

        /// <summary>The date this one may not precede (null: none).</summary>
        public AvDate DateMin
        {
            get { return _DateMin; }
            set
            {
                if (_DateMin != null) _DateMin.DateChanged -= DateMinChanged;
                _DateMin = value;
                if (_DateMin != null) { _DateMin.DateChanged += DateMinChanged; DateMinChanged(null, EventArgs.Empty); }
            }
        }

        void DateMinChanged(object sender, EventArgs e)
        {
            if (_DateMin != null && _Picker.Value < _DateMin.Date) _Picker.Value = _DateMin.Date;
        }

        protected virtual void OnDateChanged()
        {
            DateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
