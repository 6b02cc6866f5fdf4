using System.Collections.Generic;
using System.Linq;
using logger;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// Name of the user journal in which the changes of this object are recorded (the
        /// subclasses that keep one name it, "OrdreCh" for the cheque payee of a company).
        /// </summary>
        protected virtual string Journal { get { return GetType().Name; } }

        /// <summary>
        /// With business plug-ins; Construire = false: the derived class calls NewMetier() itself
        /// once its own fields are set.
        /// </summary>
        protected CMetier(List<PluginMetier> PluginMetiers, bool Construire) : this(false)
        {
            if (PluginMetiers != null) _PluginMetiers.AddRange(PluginMetiers.Where(p => p != null));
            if (Construire) NewMetier();
        }

        /// <summary>
        /// Raised in the save transaction before the instructions are built: the handler may change
        /// rows (they are then written) or save other objects in the same transaction.
        /// </summary>
        public event System.EventHandler<ContexteMetierNoReturnsEnTransactionEventArgs> EvAvantSauvegardeBlock;

        /// <summary>Log of the object's messages (the program's log).</summary>
        public ULog Logs { get { return ULog.AppLog; } }

    }
}
