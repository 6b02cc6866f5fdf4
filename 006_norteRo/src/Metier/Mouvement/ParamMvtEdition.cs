using System;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Options of the printing of movement documents kept in the arguments of a printing task
    /// (CronArgsBon.Options, serialized with them). No code of the parts reads an option of it:
    /// it carries none.
    /// </summary>
    [Serializable]
    public partial class ParamMvtEdition
    {
    }
}
