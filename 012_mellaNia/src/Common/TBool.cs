namespace mellaNia.Common
{
    /// <summary>
    /// Value of a yes/no import option (TypeParam.Boolean). Non is the French word for False, the
    /// value an option keeps until it is set.
    /// </summary>
    public enum TBool
    {
        False = 0,
        True = 1,
        Non = False,
    }
}
