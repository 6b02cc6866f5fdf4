namespace logger
{
    /// <summary>
    /// Named error ids of the business objects (the text of an id is not in the
    /// repository: the id is shown with the message given).
    /// </summary>
    public enum ERR_UEG
    {
        /// <summary>Markdown plan: a step or period number out of its range</summary>
        SOLDEBADNUMBER = 16777984,
    }
}
