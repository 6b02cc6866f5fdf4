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
    }
}
