namespace RepCommon
{
    /// <summary>
    /// Images that may go with the result of an article look-up (barcode picture, thumbnail,
    /// photo of the model); passed to the reader as the data of its context.
    /// </summary>
    public enum ImageType
    {
        CodeBarreImage,
        VignetteImage,
        PhotoImage,
    }
}
