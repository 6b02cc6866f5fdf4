using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using norteRo;
using piu_Ventes;

namespace Ventes
{
    /// <summary>
    /// The articles of a past sale (found by its receipt number at the till): the cashier selects
    /// lines and takes them back, each selected line being added to the current debit as a return
    /// of its quantity at the price it was sold.
    /// </summary>
    public class ListArticle : VForm
    {
        readonly MetierDebit _MetierDebit;
        readonly long? _No_LigVte;
        readonly ListView _Liste = new ListView();
        readonly Button _Retour = new Button();
        readonly Button _Fermer = new Button();
        List<MetierDebit.DetVte> _Lignes = new List<MetierDebit.DetVte>();

        public ListArticle(MetierDebit MetierDebit, long? No_LigVte)
        {
            _MetierDebit = MetierDebit;
            _No_LigVte = No_LigVte;

            Text = LoadPack.Translate("Articles de la vente");
            ClientSize = new Size(560, 320);
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;

            _Liste.View = View.Details;
            _Liste.FullRowSelect = true;
            _Liste.MultiSelect = true;
            _Liste.HideSelection = false;
            _Liste.SetBounds(8, 8, 544, 268);
            _Liste.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _Liste.Columns.Add(LoadPack.Translate("Code"), 110);
            _Liste.Columns.Add(LoadPack.Translate("Désignation"), 250);
            _Liste.Columns.Add(LoadPack.Translate("Qté"), 50, HorizontalAlignment.Right);
            _Liste.Columns.Add(LoadPack.Translate("Prix"), 60, HorizontalAlignment.Right);
            _Liste.Columns.Add(LoadPack.Translate("Total"), 70, HorizontalAlignment.Right);
            _Liste.DoubleClick += delegate { Reprendre(); };

            _Retour.Text = LoadPack.Translate("&Retour");
            _Retour.SetBounds(376, 284, 84, 28);
            _Retour.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _Retour.Click += delegate { Reprendre(); };

            _Fermer.Text = LoadPack.Translate("&Fermer");
            _Fermer.SetBounds(468, 284, 84, 28);
            _Fermer.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _Fermer.Click += delegate { Close(); };
            CancelButton = _Fermer;

            Controls.Add(_Liste);
            Controls.Add(_Retour);
            Controls.Add(_Fermer);

            Load += delegate { Charger(); };
        }

        /// <summary>The articles of the sale line the sale view points at (its number as the view holds it).</summary>
        public ListArticle(MetierDebit MetierDebit, ulong No_LigVte) : this(MetierDebit, (long)No_LigVte)
        {
        }

        /// <summary>The lines shown (those of the past sale).</summary>
        public IReadOnlyList<MetierDebit.DetVte> Lignes => _Lignes;

        /// <summary>Reads the lines of the past sale into the list.</summary>
        public void Charger()
        {
            _Liste.Items.Clear();
            if (_No_LigVte == null)
                return;
            SGBDM.Action(this, delegate (ContexteFrontEnd c)
            {
                _Lignes = MetierDebit.LoadFromLigVte(c, _No_LigVte.Value).GetDetVtes();
            });
            foreach (MetierDebit.DetVte d in _Lignes)
            {
                var item = new ListViewItem(new[] { d.Code, d.Libelle, d.QT_Vte.ToString(CultureInfo.CurrentCulture),
                    d.PV.ToString("N2", CultureInfo.CurrentCulture), d.PVT.ToString("N2", CultureInfo.CurrentCulture) });
                item.Tag = d;
                _Liste.Items.Add(item);
            }
        }

        /// <summary>
        /// Adds the selected lines (articles only) to the current debit as returns; the window
        /// closes once they are added.
        /// </summary>
        public void Reprendre()
        {
            var choisies = new List<MetierDebit.DetVte>();
            foreach (ListViewItem item in _Liste.SelectedItems)
            {
                var d = (MetierDebit.DetVte)item.Tag;
                if (d.No_CritMod != null && d.QT_Vte > 0)
                    choisies.Add(d);
            }
            if (choisies.Count == 0 || _MetierDebit == null)
                return;
            bool fait = false;
            SGBDM.Action(this, delegate (ContexteFrontEnd c)
            {
                foreach (MetierDebit.DetVte d in choisies)
                    _MetierDebit.AddDetail(c, d.No_CritMod, d.No_LibTaille, d.Code, QueVeuxTu.TAction.Retour, d.QT_Vte, d.PV);
                fait = true;
            });
            if (fait)
                Close();
        }
    }
}
