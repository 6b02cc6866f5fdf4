using RepGestionBase;
using TemplateObjet;

namespace LienSGBDM
{
    /// <summary>
    /// Business context of a call made from a screen of the program: the treatment (progress,
    /// cancel) it runs in, and the program's connection to the database.
    /// </summary>
    public partial class ContexteFrontEnd : ContexteMetier
    {
        public ContexteFrontEnd(ProgressTraitment traitment) : base(traitment)
        {
        }
    }
}
