namespace RepGestionBase
{
    /// <summary>
    /// Kinds of the movement headers (mvtmagasin.typeent) written for customer orders taken on a
    /// hand-held terminal: the order ticket (two forms) and the order label.
    /// </summary>
    public enum TypeEntetePda
    {
        TicketCommande = 256,
        TicketCommande2 = 257,
        EtiquetteCommande = 258,
    }
}
