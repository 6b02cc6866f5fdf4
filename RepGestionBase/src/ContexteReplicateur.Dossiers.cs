namespace RepGestionBase
{
    public partial class ContexteReplicateur
    {
        /// <summary>Working folder of the tasks of the task host (ends with a separator).</summary>
        public string TmpExePath => Daemon.Config.TmpExePath;
    }
}
