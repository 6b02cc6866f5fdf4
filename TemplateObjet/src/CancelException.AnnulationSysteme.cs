namespace TemplateObjet
{
    public partial class CancelException
    {
        /// <summary>True when the processing was cancelled by the program itself (SystemCancel: replaced by a newer one), not by the user.</summary>
        public bool SystemAbort { get; set; }
    }
}
