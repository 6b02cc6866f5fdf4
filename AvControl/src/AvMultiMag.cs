using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using RepGestionBase;
using TemplateObjet;

namespace AvControl
{
    /// <summary>
    /// Choice of several stores: the stores of the database (not in quarantine), each with a
    /// check box, by code. The list is read when the control is first shown (BrowseGenerated is
    /// raised then); IncludeListMags checks stores by number, GetListMags gives the checked ones.
    /// </summary>
    public partial class AvMultiMag : UserControl
    {
        readonly CheckedListBox _Liste = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        readonly List<string> _Numeros = new List<string>();
        readonly HashSet<string> _Inclus = new HashSet<string>();
        bool _Charge;
        VCtrlHotSpot _HotSpot;

        public AvMultiMag()
        {
            Controls.Add(_Liste);
            _Liste.ItemCheck += (s, e) =>
            {
                string no = _Numeros[e.Index];
                if (e.NewValue == CheckState.Checked) _Inclus.Add(no); else _Inclus.Remove(no);
                if (_HotSpot != null) { _HotSpot.Close(); _HotSpot = null; }
            };
        }

        /// <summary>Filter linked to the choice (null: none).</summary>
        public object LiaisonFiltre { get; set; }

        /// <summary>Raised once the list of stores is built.</summary>
        public event EventHandler BrowseGenerated;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Charger();
        }

        /// <summary>Reads the stores (once) and checks the included ones.</summary>
        public void Charger()
        {
            if (_Charge) return;
            _Charge = true;
            _Liste.Items.Clear();
            _Numeros.Clear();
            RepEnvironment env = RepEnvironment.Current;
            if (env?.Pool == null) return;
            var traitment = new ProgressTraitment();
            DbConnection cnx = env.Pool.GetConnection(traitment);
            try
            {
                using (DbCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = "SELECT no_magasin, code_magasin, nom FROM magasin WHERE COALESCE(quarantaine, 0) = 0 ORDER BY code_magasin, no_magasin";
                    using (DbDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            string no = Convert.ToString(r.GetValue(0));
                            _Numeros.Add(no);
                            _Liste.Items.Add(Convert.ToString(r.GetValue(1)) + " - " + Convert.ToString(r.GetValue(2)), _Inclus.Contains(no));
                        }
                }
            }
            finally
            {
                env.Pool.Delock(cnx);
            }
            BrowseGenerated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Checks these stores (by number), keeping the ones already checked.</summary>
        public void IncludeListMags(IEnumerable<string> Magasins)
        {
            foreach (string no in Magasins ?? new string[0])
            {
                _Inclus.Add(no);
                int i = _Numeros.IndexOf(no);
                if (i >= 0) _Liste.SetItemChecked(i, true);
            }
        }

        /// <summary>Numbers of the checked stores.</summary>
        public List<string> GetListMags()
        {
            if (!_Charge) return _Inclus.ToList();
            return _Numeros.Where(n => _Inclus.Contains(n)).ToList();
        }

        /// <summary>
        /// Checks the choice: true (entry refused) when Obligatoire and no store is checked, the
        /// list then marked with the message (Message, else "choose at least one store").
        /// </summary>
        public bool ControlSaisie(bool Obligatoire, bool Signaler, bool Focus, string Message)
        {
            if (_HotSpot != null) { _HotSpot.Close(); _HotSpot = null; }
            if (!Obligatoire || GetListMags().Count > 0) return false;
            if (Signaler) _HotSpot = new VCtrlHotSpot(_Liste, string.IsNullOrEmpty(Message) ? LoadResources.LoadPack.Translate("Choisissez au moins un magasin") : Message);
            if (Focus && _Liste.CanFocus) _Liste.Focus();
            return true;
        }
    }
}
