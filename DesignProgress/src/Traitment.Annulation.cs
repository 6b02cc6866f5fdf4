namespace DesignProgress
{
    public partial class Traitment
    {
        /// <summary>
        /// Cancellation asked by the program itself (a newer treatment replaces this one): the
        /// running procedure stops at its next CancelCheck.
        /// </summary>
        public void SystemCancel()
        {
            AnnulationSysteme = true;
            Cancel();
        }
    }
}
