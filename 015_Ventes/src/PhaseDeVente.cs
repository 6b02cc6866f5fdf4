namespace Ventes
{
    /// <summary>Where the sale screen stands (the window changes its look with each phase).</summary>
    public enum PhaseDeVente
    {
        /// <summary>The screen opens: no sales day read yet.</summary>
        Debut,
        /// <summary>No debit open: the cashier may look up customers, articles, parked debits.</summary>
        Aucune,
        /// <summary>The cashier's code is asked before a debit opens.</summary>
        CodeCassier,
        /// <summary>A debit is rung up: articles and payments may be entered.</summary>
        Vente,
        /// <summary>Between sales (a debit parked or ended): the phase Aucune under the name the screen sets.</summary>
        EnAttente = Aucune,
    }
}
