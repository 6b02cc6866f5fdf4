namespace TemplateObjet
{
    public partial class ProgressTraitment
    {
        /// <summary>Enters the monitor of Obj, waiting as long as needed unless the processing is cancelled (CancelException).</summary>
        public bool CancelableEnterMonitor(object Obj) => CancelableEnterMonitor(Obj, -1);

        /// <summary>True when the cancellation came from the program (SystemCancel), not from the user.</summary>
        public bool AnnulationSysteme { get; protected set; }
    }
}
