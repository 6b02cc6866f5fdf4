using System;
using System.Drawing;
using System.Globalization;
using Listes;
using piu_Ventes;
using RepCommon;

namespace Ventes
{
    /// <summary>
    /// The payments of the sale on the sale screen: one line per payment of the debit (Liste),
    /// with its label, its amount (Montant: { amount typed in the payment's currency, amount in
    /// the store's currency }) and its data (DonneeReg: { value, behaviour of the payment }: the
    /// date of a deferred payment, the rate of a foreign currency...). Montant and DonneeReg are
    /// edited in the list by the editors the sale screen adds to ControlSaisies: 1 amount, 2 data.
    /// </summary>
    public partial class BReglementVente : BrowseMem<MetierDebit.ModReg>
    {
        public readonly BColumnHeader Libelle, Montant, DonneeReg;

        public BReglementVente()
        {
            Libelle = new BColumnHeader { Text = LoadResources.LoadPack.Translate("Règlement"), Width = 150 };
            Montant = new BColumnHeader { Text = LoadResources.LoadPack.Translate("Montant"), Width = 90, ColonneEdit = true, TypeSaisie = 1, ColAlign = ContentAlignment.MiddleRight };
            DonneeReg = new BColumnHeader { Text = LoadResources.LoadPack.Translate("Données"), Width = 140, ColonneEdit = true, TypeSaisie = 2 };
            Columns.AddRange(new[] { Libelle, Montant, DonneeReg });
            for (int i = 0; i < Columns.Count; i++) Columns[i].PosIndex = i;
            Montant.Formateur = v =>
            {
                object m = v is object[] a ? (a.Length > 0 ? a[0] : null) : v;
                return m == null ? "" : Convert.ToDecimal(m).ToString("N2", CultureInfo.CurrentCulture);
            };
            DonneeReg.Formateur = v =>
            {
                object d = v is object[] a ? (a.Length > 0 ? a[0] : null) : v;
                if (d is DateTime t) return t.ToString("d", CultureInfo.CurrentCulture);
                if (d is decimal m) return m.ToString("0.####", CultureInfo.CurrentCulture);
                return d == null ? "" : Convert.ToString(d, CultureInfo.CurrentCulture);
            };
        }

        /// <summary>Writes the cells of a payment, then the callbacks of the list.</summary>
        public override void OnAppelLigneParLigne(System.Collections.Generic.List<MetierDebit.ModReg> Liste, MetierDebit.ModReg m, BListViewItem Ligne)
        {
            if (m != null)
            {
                Ligne.data[Libelle.Index].donnee = m.LibelleCourtReg;
                Ligne.data[Montant.Index].donnee = new object[] { m.RgSaisie, m.Rg };
                Ligne.data[DonneeReg.Index].donnee = (object[])m.DataReg;
            }
            base.OnAppelLigneParLigne(Liste, m, Ligne);
        }
    }
}
