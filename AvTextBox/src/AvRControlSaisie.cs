using System;
using System.Windows.Forms;
using Listes;

namespace AvTextBox
{
    /// <summary>
    /// Editor of a list cell through a box of the program (a reference search AvRechFile, for
    /// example the after-sales reasons): Donnee is { the text shown, the number chosen as text }
    /// (the text twice for another box); a pair given sets the choice, a value the text.
    /// </summary>
    public partial class AvRControlSaisie : BControlSaisieUnite
    {
        public AvRControlSaisie(Control Saisie) : base(Saisie)
        {
        }

        public override object Donnee
        {
            get
            {
                string texte = Texte;
                return new object[] { texte, Saisie is AvRechFile r ? r.Choix : texte };
            }
            set
            {
                if (value is object[] a && a.Length > 1 && Saisie is AvRechFile r)
                    r.Choix = a[1] == null ? "" : Convert.ToString(a[1]);
                else
                    Texte = TexteDe(value);
            }
        }

        /// <summary>An empty entry or a number of the table (the abandon code too).</summary>
        public override bool OnValidating()
        {
            if (EstAbandon) return true;
            return !(Saisie is AvRechFile r) || r.CheckMustExist(false);
        }
    }
}
