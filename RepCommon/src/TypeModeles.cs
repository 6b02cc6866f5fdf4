namespace RepCommon
{
    /// <summary>
    /// Kind of a model, kept in the four low bits of modele.flag (the other bits are left to
    /// other uses). IsModelVivant marks the "living" models that a lot plan builds on the fly
    /// for its lots (MetierLotPlan), as opposed to the ordinary catalogue models.
    /// </summary>
    public enum TypeModeles
    {
        Normal = 0,
        IsModelVivant = 1,
    }
}
