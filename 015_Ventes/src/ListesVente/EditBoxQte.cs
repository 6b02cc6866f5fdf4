using System;
using System.Globalization;
using Listes;
using RepCommon;

namespace Ventes
{
    /// <summary>
    /// Editor of the quantity of a sale line: Donnee is { the quantity, the text typed }. An
    /// article sold by measure (SystemeMetrique other than none or whole numbers) is typed with
    /// Taille decimals and kept in its smallest unit (2,5 with one decimal: 25); its cell is shown
    /// with TailleConvert decimals. A quantity is a non-zero whole number (negative: a return).
    /// </summary>
    public partial class EditBoxQte : BControlSaisieUnite
    {
        public EditBoxQte()
        {
            Saisie.Text = "";
            ((System.Windows.Forms.TextBox)Saisie).TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        /// <summary>Unit system of the article of the line.</summary>
        public SystemeMetrique SystemeMetrique { get; set; }

        /// <summary>Decimals typed for an article sold by measure.</summary>
        public int Taille { get; set; }

        /// <summary>Decimals of the quantity shown for an article sold by measure.</summary>
        public int TailleConvert { get; set; }

        bool ParMesure => SystemeMetrique != SystemeMetrique.Aucun && SystemeMetrique != SystemeMetrique.Entier;

        /// <summary>The quantity typed in the line's unit (null when the text is not one).</summary>
        int? Quantite()
        {
            if (EstAbandon) return null;
            if (!ParMesure || Taille <= 0)
                return int.TryParse(Texte.Replace(" ", ""), NumberStyles.AllowLeadingSign, CultureInfo.CurrentCulture, out int q) ? q : (int?)null;
            if (!LireDecimal(Texte, out decimal m)) return null;
            decimal u = m * (decimal)Math.Pow(10, Taille);
            return u == Math.Round(u) && Math.Abs(u) <= int.MaxValue ? (int)u : (int?)null;
        }

        /// <summary>The text of a quantity of the line's unit.</summary>
        public string Format(int Qte)
        {
            if (!ParMesure || TailleConvert <= 0) return Qte.ToString(CultureInfo.CurrentCulture);
            return (Qte / (decimal)Math.Pow(10, TailleConvert)).ToString("N" + TailleConvert, CultureInfo.CurrentCulture);
        }

        public override object Donnee
        {
            get { return new object[] { Quantite() ?? 0, Texte }; }
            set
            {
                object v = value is object[] a ? (a.Length > 0 ? a[0] : null) : value;
                Texte = v == null || v is DBNull ? "" : Format(Convert.ToInt32(v));
            }
        }

        /// <summary>A non-zero quantity, or the abandon code.</summary>
        public override bool OnValidating()
        {
            if (EstAbandon) return true;
            int? q = Quantite();
            return q.HasValue && q.Value != 0;
        }
    }
}
