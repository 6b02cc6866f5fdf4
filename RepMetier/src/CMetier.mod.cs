using RepCommon;
using RepGestionBase;
using static RepCommon.Constantes;
using RepGestionBase.Replication;

namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// Instructions that put the object of number No_Metier (key of the main table) in the
        /// quarantine state given (TypeQuarantaine: deleted, ceded...), instead of removing its rows.
        /// </summary>
        public virtual Instructions InstructionDelete(string No_Metier, TypeQuarantaine Quarantaine)
        {
            var ins = new Instructions();
            if (_ClassTables.Length > 0)
                ins.Add(new InstructionQuarantaine(_ClassTables[0].Table, No_Metier, Quarantaine));
            return ins;
        }

        /// <summary>The context of the save in progress (the last one begun).</summary>
        ContexteMetier _ContexteSauvegarde;

        /// <summary>Priority of the writes of this object.</summary>
        public RepPriorities GetRepPriorities() => RepPriorities;

        /// <summary>
        /// Sends instructions of the save in progress (from its events) by blocks of at most
        /// TailleBloc, within its transaction.
        /// </summary>
        protected void SauvegardeParBlock(int TailleBloc, Instructions Instructions)
        {
            if (Instructions == null || Instructions.Count == 0) return;
            if (_ContexteSauvegarde == null) throw new System.InvalidOperationException("SauvegardeParBlock hors d'une sauvegarde");
            _ContexteSauvegarde.SendToReplicateur(TailleBloc, Instructions, RepPriorities, JobTypes);
        }
    }
}
