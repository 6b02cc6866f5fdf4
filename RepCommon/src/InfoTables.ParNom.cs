namespace RepCommon
{
    // The tables by name, as the imports of 012 read them (TChamps<InfoTable>).
    public partial class InfoTables : TChamps<InfoTable>
    {
    }
}
