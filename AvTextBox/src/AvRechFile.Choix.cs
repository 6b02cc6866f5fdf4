using System;
using System.Drawing;

namespace AvTextBox
{
    /// <summary>
    /// A box choosing one row of a reference table (TableToUse) by its number: Choix is the
    /// number as text, NextGenChoix the same as a key (null when nothing is chosen).
    /// </summary>
    public partial class AvRechFile : AvAbstractRecherche
    {
        /// <summary>Reference tables the box can search.</summary>
        public enum table
        {
            RepSAVMotif,
            Caissier,
            /// <summary>Loyalty card types (typecarte).</summary>
            TypeCarte = 31,
        }

        public table TableToUse { get; set; }

        /// <summary>Size of the search window (0,0: its own).</summary>
        public Size FormSize { get; set; }

        /// <summary>Numbers the search leaves out (separated by ';').</summary>
        public string IgnoreRef { get; set; } = "";

        /// <summary>
        /// The key chosen. A cashier's number given is looked up as soon as the caller is done, as
        /// if typed: the box shows his name and EvFinRecherche ends the search.
        /// </summary>
        public override string Choix
        {
            get { return _Choix ?? (Text ?? "").Trim(); }
            set
            {
                _Choix = null; Text = value ?? "";
                if (TableToUse == table.Caissier) BeginInvoke(new Action(() => OnValidating(new System.ComponentModel.CancelEventArgs())));
            }
        }

        public long? NextGenChoix
        {
            get { return long.TryParse(Choix, out long n) ? n : (long?)null; }
            set { Choix = value?.ToString() ?? ""; }
        }

        /// <summary>
        /// Marks the box when a choice is required and missing (or not a number); true when the
        /// choice is valid.
        /// </summary>
        public bool CheckMustExist(bool Obligatoire)
        {
            bool ok = NextGenChoix != null || (!Obligatoire && Choix == "");
            if (!ok) new AvForm.VCtrlHotSpot(this, 0);
            return ok;
        }
    }
}
