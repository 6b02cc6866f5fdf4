namespace mellaNia.Common
{
    /// <summary>
    /// Value of an option of the imports that forces (or passes over) a check: Non (0) leaves the
    /// check in force (the option unticked), Oui (1) forces past it.
    /// </summary>
    public enum TypeForcer
    {
        Non = 0,
        Oui = 1,
    }
}
