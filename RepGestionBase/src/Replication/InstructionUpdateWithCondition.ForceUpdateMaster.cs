namespace RepGestionBase.Replication
{
    public partial class InstructionUpdateWithCondition
    {
        /// <summary>
        /// The update of the master rows is carried to the rows tied to them (other tables with the
        /// master's key column and the columns updated, or that column NULL and the condition met), as
        /// Appliquer does.
        /// </summary>
        public bool ForceUpdateMaster;
    }
}
