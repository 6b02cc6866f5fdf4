using System;
using System.Globalization;
using System.Windows.Forms;
using RepCommon;

namespace Ventes.Statistiques
{
    /// <summary>
    /// The selection bar of a statistics screen: a period (du/au) and a range of tills (caisses),
    /// started from the ParameCaisse the screen is given. Lecture (or the "Lire" button) raises
    /// EvActionCommande with the query of the sales days (entvte) selected.
    /// </summary>
    public class BlockDePassage : UserControl
    {
        readonly DateTimePicker _Du = new DateTimePicker { Name = "vDateDu", Format = DateTimePickerFormat.Short, Width = 100 };
        readonly DateTimePicker _Au = new DateTimePicker { Name = "vDateAu", Format = DateTimePickerFormat.Short, Width = 100 };
        readonly NumericUpDown _CaisseDeb = new NumericUpDown { Name = "vCaisseDeb", Minimum = 0, Maximum = 99, Width = 45 };
        readonly NumericUpDown _CaisseFin = new NumericUpDown { Name = "vCaisseFin", Minimum = 0, Maximum = 99, Value = 99, Width = 45 };
        readonly Button _Lire = new Button { Name = "vLire", Text = "Lire", AutoSize = true };
        ParameCaisse _ParameCaisse = new ParameCaisse();

        /// <summary>Raised by Lecture with the query of the sales selected.</summary>
        public event EventHandler<CommandeEventArgs> EvActionCommande;

        public BlockDePassage()
        {
            var barre = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            barre.Controls.Add(new Label { Text = "Du", AutoSize = true, Anchor = AnchorStyles.Left });
            barre.Controls.Add(_Du);
            barre.Controls.Add(new Label { Text = "au", AutoSize = true, Anchor = AnchorStyles.Left });
            barre.Controls.Add(_Au);
            barre.Controls.Add(new Label { Text = "Caisses", AutoSize = true, Anchor = AnchorStyles.Left });
            barre.Controls.Add(_CaisseDeb);
            barre.Controls.Add(new Label { Text = "à", AutoSize = true, Anchor = AnchorStyles.Left });
            barre.Controls.Add(_CaisseFin);
            barre.Controls.Add(_Lire);
            Controls.Add(barre);
            _Lire.Click += (s, e) => Lecture();
            Height = 32;
        }

        /// <summary>The period, tills and store the bar starts on (the controls show it).</summary>
        public ParameCaisse ParameCaisse
        {
            get
            {
                _ParameCaisse.DateDeb = _Du.Value.Date;
                _ParameCaisse.DateFin = _Au.Value.Date;
                _ParameCaisse.CaisseDeb = (int)_CaisseDeb.Value;
                _ParameCaisse.CaisseFin = (int)_CaisseFin.Value;
                return _ParameCaisse;
            }
            set
            {
                _ParameCaisse = value ?? new ParameCaisse();
                _Du.Value = _ParameCaisse.DateDeb.Date;
                _Au.Value = _ParameCaisse.DateFin.Date;
                _CaisseDeb.Value = Math.Max(0, Math.Min(99, _ParameCaisse.CaisseDeb));
                _CaisseFin.Value = Math.Max(0, Math.Min(99, _ParameCaisse.CaisseFin));
            }
        }

        /// <summary>
        /// The query of the sales days selected: those of the period (whole days), whose till
        /// (its last two digits) is in the range, of the store when one is set. Its values are
        /// typed numbers and dates written in the invariant form.
        /// </summary>
        public string Commande
        {
            get
            {
                ParameCaisse p = ParameCaisse;
                DateTime du = p.DateDeb <= p.DateFin ? p.DateDeb : p.DateFin;
                DateTime au = p.DateDeb <= p.DateFin ? p.DateFin : p.DateDeb;
                int c1 = Math.Min(p.CaisseDeb, p.CaisseFin), c2 = Math.Max(p.CaisseDeb, p.CaisseFin);
                string sql = string.Format(CultureInfo.InvariantCulture,
                    "SELECT e.no_entvte FROM entvte AS e WHERE e.date_vte >= '{0:yyyy-MM-dd}' AND e.date_vte < '{1:yyyy-MM-dd}' AND e.caisse % 100 BETWEEN {2} AND {3}",
                    du, au.AddDays(1), c1, c2);
                if (p.NoMagasin != null)
                    sql += string.Format(CultureInfo.InvariantCulture, " AND e.no_magasin = {0}", p.NoMagasin.Value);
                return sql;
            }
        }

        /// <summary>Reads the selection: raises EvActionCommande with its query.</summary>
        public void Lecture()
        {
            EvActionCommande?.Invoke(this, new CommandeEventArgs(Commande));
        }
    }
}
