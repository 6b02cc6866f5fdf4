namespace IOLicence
{
    public partial class IOLicence
    {
        /// <summary>
        /// Name of the licensed installation (its customer code; "" when unlicensed), which the
        /// tasks put in the names of their working and archive folders.
        /// </summary>
        public string Name => CustomerCode ?? "";
    }
}
