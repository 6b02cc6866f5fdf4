namespace RepCommon
{
    /// <summary>State of a record's check (sm_valide_fiche of a price batch line): 1 once changed.</summary>
    public enum OpValideFiche
    {
        Validee = 0,
        Modifiee = 1,
    }
}
