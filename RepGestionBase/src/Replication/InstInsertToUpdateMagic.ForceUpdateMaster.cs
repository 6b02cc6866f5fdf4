namespace RepGestionBase.Replication
{
    public partial class InstInsertToUpdateMagic
    {
        /// <summary>
        /// True: the row is also written on the master site when replicated (replication to other
        /// sites is not rebuilt: the row is written to this database either way).
        /// </summary>
        public bool ForceUpdateMaster = true;
    }
}
