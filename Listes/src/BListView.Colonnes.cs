namespace Listes
{
    public partial class BListView
    {
        /// <summary>Handler of a cell edit (line, column; Valide false refuses the value).</summary>
        public delegate void PEdit(object sender, EventArgsEdit e);

        /// <summary>Columns changed during an update (BeginUpdate/EndUpdate): taken at its end.</summary>
        bool _ColonnesAReprendre;

        /// <summary>The columns changed (width, hidden...): the view takes them again.</summary>
        internal void ColonnesModifiees()
        {
            if (_UpdateLevel > 0) { _ColonnesAReprendre = true; return; }
            ColonnesChangees();
            Rafraichir();
        }

        /// <summary>Takes the columns changed during the update that ends.</summary>
        protected void ReprendreColonnes()
        {
            if (!_ColonnesAReprendre) return;
            _ColonnesAReprendre = false;
            ColonnesChangees();
        }
    }
}
