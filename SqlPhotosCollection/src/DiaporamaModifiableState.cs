namespace SqlPhotosCollection
{
    /// <summary>Whether the user may change the photos of a slideshow (Diaporama.Modifiable).</summary>
    public enum DiaporamaModifiableState
    {
        NonModifiable = 0,
        Modifiable = 1,
    }
}
