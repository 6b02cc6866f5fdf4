namespace CronDesigner.LocalControls
{
    public partial class SendWorkControl
    {
        /// <summary>
        /// The compression state is imposed by the task (the user may not change Compression).
        /// </summary>
        public bool ForceEtatCompression { get; set; }
    }
}
