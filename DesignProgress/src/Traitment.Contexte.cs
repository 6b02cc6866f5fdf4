using RepGestionBase;

namespace DesignProgress
{
    public partial class Traitment
    {
        private ContexteMetier _CurrentContexte;

        /// <summary>The business context of the treatment (its progress, the program's connection), made at first use.</summary>
        public ContexteMetier CurrentContexte => _CurrentContexte ?? (_CurrentContexte = new ContexteMetier(this));
    }
}
