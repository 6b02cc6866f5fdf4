namespace RepCommon
{
    /// <summary>
    /// Settings of one browse (list screen) kept as a definition: the browse it applies to
    /// (GuidBrowse, formerly written GuildBrowse), the definition's UID and its revision.
    /// </summary>
    public partial class ParameBrowseSequence
    {
        public string UID = "";
        public string GuidBrowse = "";
        /// <summary>Former name of GuidBrowse, still read from the old definitions.</summary>
        public string GuildBrowse = "";
        public int Revision;
    }
}
