using System;
using System.ComponentModel;

namespace AvTextBox
{
    /// <summary>
    /// A box where the user types something to find (a code, a number): when the box is left
    /// with a new text, Recherche looks it up; found, the box shows what was found and Choix is
    /// its key (AvValidated); not found, the choice is empty and AvNonValidated lets the screen
    /// take the text some other way. EvFinRecherche ends every search.
    /// </summary>
    public abstract partial class AvAbstractRecherche : VegaControl.VTextBox
    {
        /// <summary>Key chosen (null: none fixed, the text typed stands for it).</summary>
        protected string _Choix;

        /// <summary>Text shown when the choice was fixed (a new text means a new search).</summary>
        string _TexteChoisi;

        /// <summary>Raised when the text typed was found.</summary>
        public event EventHandler AvValidated;

        /// <summary>Raised when the text typed was not found.</summary>
        public event EventHandler AvNonValidated;

        /// <summary>Raised at the end of every search, found or not.</summary>
        public event EventHandler EvFinRecherche;

        /// <summary>The key chosen, as text ("" when none).</summary>
        public abstract string Choix { get; set; }

        /// <summary>
        /// Looks the text up; when found, fixes the choice (FixeValeur) and gives true.
        /// </summary>
        protected abstract bool Recherche(string Saisie);

        /// <summary>Fixes the choice and the text shown (the choice itself when Libelle is empty), without a search.</summary>
        public void FixeValeur(string Choix, string Libelle)
        {
            _Choix = Choix ?? "";
            Text = string.IsNullOrEmpty(Libelle) ? _Choix : Libelle;
            _TexteChoisi = Text;
        }

        /// <summary>Empties the box and its choice.</summary>
        public void ResetObject()
        {
            _Choix = null;
            _TexteChoisi = null;
            Text = "";
        }

        /// <summary>True when the text shown is the one of the fixed choice (no search needed).</summary>
        protected bool ChoixAJour => _Choix != null && _TexteChoisi == Text;

        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
            if (e.Cancel || DesignMode || ChoixAJour)
                return;
            string saisie = (Text ?? "").Trim();
            if (saisie == "")
            {
                ResetObject();
                return;
            }
            if (Recherche(saisie))
                AvValidated?.Invoke(this, EventArgs.Empty);
            else
            {
                _Choix = "";
                _TexteChoisi = Text;
                AvNonValidated?.Invoke(this, EventArgs.Empty);
            }
            EvFinRecherche?.Invoke(this, EventArgs.Empty);
        }
    }
}
