namespace ralrifen_Systeme.Utilitaire
{
    public partial class CronTache
    {
        /// <summary>
        /// Set by a task whose files are working CSV files: they are written to the host's
        /// temporary folders and not kept with the run.
        /// </summary>
        protected bool TmpCSV;
    }
}
