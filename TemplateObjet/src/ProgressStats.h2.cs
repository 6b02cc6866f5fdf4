namespace TemplateObjet
{
    // h2 part (declared so that the UI treatments compile; the members are H1's).
    public partial class ProgressStats
    {
    }
}
