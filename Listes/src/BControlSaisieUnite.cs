using System;
using System.Globalization;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Editor of one cell of a list (ListeAvecBouton.ControlSaisies) holding its own entry control
    /// (Saisie: a text box unless given): Donnee is the value of the cell, OnValidating tells
    /// whether the text typed can be taken, Defaut empties the entry. Tab, Enter and Escape typed
    /// in the entry reach the list (KeyDown of the editor); the editor loses the focus with its
    /// entry.
    /// </summary>
    public partial class BControlSaisieUnite : UserControl, IControlSaisie, iDefaut
    {
        /// <summary>What the cashier types to abandon the entry in progress (its first two letters).</summary>
        public static readonly string Abandon = LoadResources.LoadPack.Translate("AB Abandon de la saisie en cours").Substring(0, 2);

        /// <summary>The entry control.</summary>
        protected readonly Control Saisie;

        public BControlSaisieUnite() : this(new TextBox { BorderStyle = BorderStyle.None })
        {
        }

        public BControlSaisieUnite(Control Saisie)
        {
            this.Saisie = Saisie;
            Visible = false;
            BorderStyle = BorderStyle.FixedSingle;
            Saisie.Dock = DockStyle.Fill;
            Controls.Add(Saisie);
            Saisie.PreviewKeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) e.IsInputKey = true;
            };
            Saisie.KeyDown += (s, e) => OnKeyDown(e);
            Saisie.LostFocus += (s, e) => OnLostFocus(e);
        }

        /// <summary>The text typed, trimmed.</summary>
        public string Texte
        {
            get { return (Saisie.Text ?? "").Trim(); }
            set { Saisie.Text = value ?? ""; }
        }

        /// <summary>The value of the cell (the text typed unless the editor reads it).</summary>
        public virtual object Donnee
        {
            get { return Texte; }
            set { Texte = TexteDe(value); }
        }

        public Control Control => this;

        /// <summary>True when the text typed can be taken (the abandon code always can).</summary>
        public virtual bool OnValidating()
        {
            return true;
        }

        /// <summary>Empties the entry.</summary>
        public virtual void Defaut()
        {
            Texte = "";
        }

        /// <summary>True when the text typed is the abandon code.</summary>
        protected bool EstAbandon => Texte.ToUpper() == Abandon;

        /// <summary>Text of a value (the first value of a cell of several; the second when it is the text shown).</summary>
        protected static string TexteDe(object Valeur)
        {
            if (Valeur is object[] a) Valeur = a.Length > 1 && a[1] is string s ? s : (a.Length > 0 ? a[0] : null);
            if (Valeur == null || Valeur is DBNull) return "";
            return Convert.ToString(Valeur, CultureInfo.CurrentCulture);
        }

        /// <summary>The text as an amount (the decimal separator may be a point or a comma).</summary>
        protected static bool LireDecimal(string Texte, out decimal Valeur)
        {
            string t = (Texte ?? "").Trim().Replace(" ", "");
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            t = t.Replace(".", sep).Replace(",", sep);
            return decimal.TryParse(t, NumberStyles.Number, CultureInfo.CurrentCulture, out Valeur);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (Saisie.CanFocus) Saisie.Focus();
            if (Saisie is TextBoxBase t) t.SelectAll();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (Saisie.CanFocus) Saisie.Focus();
        }
    }
}
