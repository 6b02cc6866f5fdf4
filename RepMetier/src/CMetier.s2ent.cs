using static RepCommon.Constantes;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>Priority of this object's sends to the replicator.</summary>
        protected RepPriorities GetRepPriorities()
        {
            return RepPriorities;
        }
    }
}
