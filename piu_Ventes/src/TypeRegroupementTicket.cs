namespace piu_Ventes
{
    /// <summary>
    /// How the lines of a receipt are grouped (ParamIDirect.OptionIDirect.TypeRegroupement): not
    /// at all, by brand (lines sold by sub-family under their RFS label), or by RFS label.
    /// </summary>
    public enum TypeRegroupementTicket
    {
        Aucun = 0,
        Marque = 1,
        RFS = 2,
    }
}
