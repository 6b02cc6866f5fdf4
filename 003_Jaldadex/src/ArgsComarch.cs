namespace Jaldadex
{
    /// <summary>
    /// Settings panel of "Jaldadex Comarch" (velleMex.TacheComarch) and "Exportation Jaldadex
    /// AKOLADE" (velleMex.TacheJaldadexAKOLADE), named by its own string in the tasks: the same
    /// options as ArgsJaldadex (where the file goes, the stores exported).
    /// </summary>
    public class ArgsComarch : ArgsJaldadex
    {
    }
}
