using System;
using System.Drawing;
using System.Globalization;
using Listes;
using piu_Ventes;
using RepCommon;

namespace Ventes
{
    /// <summary>
    /// The lines of the sale on the sale screen: one line per line of the debit (Liste), with its
    /// code, label, quantity, unit price, discount (percentage and amount), total, status,
    /// defective mark, after-sales reason (RFS, hidden unless the store uses it) and salesperson,
    /// and a total line. The cells of Qte, RemSolde, PVU, Remfixe, PVT, Vendeur, Statut,
    /// Defectueux and RFS are edited in the list by the editors the sale screen adds to
    /// ControlSaisies in this order: 1 quantity, 2 percentage, 3 amount, 4 salesperson, 5 status,
    /// 6 defective, 7 after-sales reason (0 is the list's text editor).
    /// </summary>
    public partial class BDetailVente : BrowseMem<MetierDebit.DetVte>
    {
        public readonly BColumnHeader Code, Libelle, Qte, PVU, RemSolde, Remfixe, PVT, PVTHS, PVTT, PVTSM, Statut, Defectueux, RFS, Vendeur;

        public BDetailVente()
        {
            Code = Colonne("Code", 90, false, 0);
            Libelle = Colonne("Libellé", 200, false, 0);
            Qte = Colonne("Qté", 50, true, 1);
            PVU = Colonne("P.U.", 70, true, 3);
            RemSolde = Colonne("Remise %", 65, true, 2);
            Remfixe = Colonne("Remise", 65, true, 3);
            PVT = Colonne("Total", 80, true, 3);
            PVTHS = Colonne("Total hors solde", 80, false, 0);
            PVTT = Colonne("Total TTC", 80, false, 0);
            PVTSM = Colonne("Total sans marge", 80, false, 0);
            Statut = Colonne("Statut", 70, true, 5);
            Defectueux = Colonne("Défectueux", 70, true, 6);
            RFS = Colonne("RFS", 0, false, 7);
            Vendeur = Colonne("Vendeur", 120, true, 4);
            Columns.AddRange(new[] { Code, Libelle, Qte, PVU, RemSolde, Remfixe, PVT, PVTHS, PVTT, PVTSM, Statut, Defectueux, RFS, Vendeur });
            for (int i = 0; i < Columns.Count; i++) Columns[i].PosIndex = i;

            // Totals kept for the total line only.
            PVTHS.NonVisible = PVTT.NonVisible = PVTSM.NonVisible = RFS.NonVisible = true;
            RFS.Cacher();

            foreach (var c in new[] { PVU, Remfixe, PVT, PVTHS, PVTT, PVTSM })
            {
                c.FormatChamp = ColumnCasing.Decimal;
                c.ColAlign = ContentAlignment.MiddleRight;
            }
            Qte.ColAlign = RemSolde.ColAlign = ContentAlignment.MiddleRight;
            Qte.Formateur = v => v is object[] a ? (a.Length > 1 ? Convert.ToString(a[1], CultureInfo.CurrentCulture) : Convert.ToString(a[0], CultureInfo.CurrentCulture)) : Convert.ToString(v, CultureInfo.CurrentCulture);
            RemSolde.Formateur = v =>
            {
                object f = v is object[] a ? (a.Length > 0 ? a[0] : null) : v;
                return f == null ? "" : Convert.ToDecimal(f).ToString("P2", CultureInfo.CurrentCulture);
            };
            Defectueux.Formateur = v => v is CarteDefaut c ? (c == CarteDefaut.CarteOBSELEC ? LoadResources.LoadPack.Translate("Oui") : "") : Convert.ToString(v, CultureInfo.CurrentCulture);
            Vendeur.Formateur = v => v is object[] a && a.Length > 2 ? (Convert.ToString(a[0], CultureInfo.CurrentCulture) + " - " + Convert.ToString(a[1]) + " " + Convert.ToString(a[2])).Trim() : Convert.ToString(v, CultureInfo.CurrentCulture);
            LigneTotal = true;
        }

        static BColumnHeader Colonne(string Titre, int Largeur, bool Edition, int TypeSaisie)
        {
            return new BColumnHeader
            {
                Text = LoadResources.LoadPack.Translate(Titre),
                Width = Largeur,
                SauvWidth = Largeur > 0 ? Largeur : 120,
                ColonneEdit = Edition,
                TypeSaisie = TypeSaisie,
            };
        }

        /// <summary>Writes the cells of a line of the sale, then the callbacks of the list.</summary>
        public override void OnAppelLigneParLigne(System.Collections.Generic.List<MetierDebit.DetVte> Liste, MetierDebit.DetVte d, BListViewItem Ligne)
        {
            if (d != null)
            {
                Ligne.data[Code.Index].donnee = d.Code;
                Ligne.data[Libelle.Index].donnee = (d.Libelle + (string.IsNullOrEmpty(d.LibMarque) ? "" : " " + d.LibMarque)).Trim();
                Ligne.data[Qte.Index].donnee = new object[] { d.QT_Vte, d.QT_Vte.ToString(CultureInfo.CurrentCulture) };
                Ligne.data[PVU.Index].donnee = d.PVUSaisie;
                Ligne.data[RemSolde.Index].donnee = new object[] { d.P100Solde / 100m, d.P100Solde.ToString("0.##", CultureInfo.CurrentCulture) };
                Ligne.data[Remfixe.Index].donnee = d.PVRemise;
                Ligne.data[PVT.Index].donnee = d.PVT;
                Ligne.data[PVTHS.Index].donnee = d.PVHS;
                Ligne.data[PVTT.Index].donnee = d.PVTTTC_Reel;
                Ligne.data[PVTSM.Index].donnee = d.PVSD;
                Ligne.data[Statut.Index].donnee = d.Statut;
                Ligne.data[Defectueux.Index].donnee = d.Defectueux ? CarteDefaut.CarteOBSELEC : CarteDefaut.CarteNORMAL;
                Ligne.data[RFS.Index].donnee = d.LibelleRFS;
                MetierDebit.Vendeur v = d.Vendeur ?? d.MetierDebit?.GetCaissier();
                Ligne.data[Vendeur.Index].donnee = v == null ? null : new object[] { v.Code_Vendeur, v.Nom, v.Prenom, v.No_Vendeur };
            }
            base.OnAppelLigneParLigne(Liste, d, Ligne);
        }
    }
}
