using TemplateObjet;

namespace LienSGBDM
{
    public partial class ContexteFrontEnd
    {
        /// <summary>A front-end context in a treatment of its own.</summary>
        public ContexteFrontEnd() : this(new ProgressTraitment())
        {
        }
    }
}
