namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// How the lines of a reception against orders are entered (the three low bits of the
    /// "flag" column of the reception header, MetierEntrer.GetSaisieRecCde/SetSaisieRecCde).
    /// </summary>
    public enum TSaisieRecCde
    {
        /// <summary>Free entry: the received quantities are keyed in.</summary>
        Libre = 0,
        /// <summary>The lines are taken from the orders with their remaining quantities.</summary>
        Commande = 1,
        /// <summary>The lines come from a barcode scan matched with the orders.</summary>
        CodeBarre = 2,
    }
}
