namespace AvForm
{
    /// <summary>
    /// The window that holds a record panel.
    /// </summary>
    public interface IBrowseRecordFormTemplateContainer
    {
        IBrowseRecordFormTemplate GetContain();
    }
}
