using RepMetier.Util;

namespace LienSGBDM
{
    public partial class ContexteFrontEnd
    {
        /// <summary>A reference to a new object of the kind given (e.g. "TTMessage"), written through this context.</summary>
        public ReferenceMetier CreerGenerateurMetier(string Generateur)
        {
            return new ReferenceMetier(this, Generateur);
        }

        /// <summary>The object of the reference now writes its changes through this context.</summary>
        public void ForceSynchro(ReferenceMetier Reference)
        {
            Reference.Contexte = this;
        }
    }
}
