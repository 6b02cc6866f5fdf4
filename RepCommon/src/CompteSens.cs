namespace RepCommon
{
    /// <summary>
    /// Direction of an account (cpt_compte.sens). The accounting export reads the VAT and product
    /// accounts of this direction.
    /// </summary>
    public enum CompteSens
    {
        Debit = 0,
    }
}
