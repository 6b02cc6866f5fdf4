using TemplateObjet;

namespace RepGestionBase
{
    // h2 part: the context of a business call carries the treatment it runs in.
    public partial class ContexteMetier
    {
        public ContexteMetier(ProgressTraitment traitment)
        {
            ProgressTraitment = traitment;
        }

        public ProgressTraitment ProgressTraitment { get; protected set; }
    }
}
