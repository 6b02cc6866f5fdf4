namespace RepCommon
{
    // The fields by name, as the imports of 012 read them (TChamps<DescriptionChamp>).
    public partial class DescriptionChamps : TChamps<DescriptionChamp>
    {
    }
}
