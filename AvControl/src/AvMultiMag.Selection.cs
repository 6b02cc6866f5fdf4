using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace AvControl
{
    // The checked stores as numbers, all stores at once, and
    // the notice of a change of the choice.
    public partial class AvMultiMag
    {
        /// <summary>Raised when the checked stores change.</summary>
        public event EventHandler EvChangeSelection;

        bool _SuiviChoix, _EnSelectionTous;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (_SuiviChoix) return;
            _SuiviChoix = true;
            // ItemCheck comes before the check changes: the notice is sent once it is done.
            _Liste.ItemCheck += (s, e) =>
            {
                if (_EnSelectionTous || !IsHandleCreated) return;
                BeginInvoke((MethodInvoker)(() => EvChangeSelection?.Invoke(this, EventArgs.Empty)));
            };
        }

        /// <summary>Numbers of the checked stores.</summary>
        public List<long> GetNoMagains()
        {
            return GetListMags().Select(n => Convert.ToInt64(n, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>Checks every store, then raises EvChangeSelection once.</summary>
        public void SelectTousMagasin()
        {
            Charger();
            _EnSelectionTous = true;
            try
            {
                for (int i = 0; i < _Numeros.Count; i++)
                {
                    _Inclus.Add(_Numeros[i]);
                    _Liste.SetItemChecked(i, true);
                }
            }
            finally
            {
                _EnSelectionTous = false;
            }
            EvChangeSelection?.Invoke(this, EventArgs.Empty);
        }
    }
}
