namespace IOLicence
{
    /// <summary>
    /// The licence in force. A licence is granted by the maker and accepted only with the maker's
    /// signature, whose key is not in this repository: the program runs unlicensed, with no
    /// customer code, no option and empty lists.
    /// </summary>
    public partial class IOLicence
    {
        /// <summary>Code of the licensed customer ("" when unlicensed)</summary>
        public string CustomerCode { get; protected set; } = "";

        /// <summary>Pass phrase of the licence for the maker's services ("" when unlicensed)</summary>
        public string Passphrase { get; protected set; } = "";

        /// <summary>Named lists carried by the licence (approved devices...)</summary>
        public IOLicenceLists Lists { get; } = new IOLicenceLists();

        /// <summary>True when the licence grants the module (never without a valid licence).</summary>
        public bool HaveOption(Modules module)
        {
            return Valide && Lists.GetList("modules") is IOLicenceList l && l.Values.Contains(module.ToString());
        }
    }
}
