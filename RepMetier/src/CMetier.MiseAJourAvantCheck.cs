using System;
using RepGestionBase;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// Raised at the start of each check (CheckData), before ListCheckData: the object
        /// completes the values the check counts (numbers looked up from codes...).
        /// </summary>
        public event EventHandler<ContexteMetierEventArgs> EvMiseAjourVariableAvantCheck;

        void RaiseMiseAjourVariableAvantCheck(ContexteMetier ContexteMetier)
        {
            EvMiseAjourVariableAvantCheck?.Invoke(this, new ContexteMetierEventArgs(ContexteMetier, this));
        }
    }
}

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>The text, or "" when null.</summary>
        protected static string NotNull(string Texte) => Texte ?? "";
    }
}
