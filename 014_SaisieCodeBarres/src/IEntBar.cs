namespace SaisieCodeBarres
{
    /// <summary>The header window of a barcode entry.</summary>
    public interface IEntBar
    {
        /// <summary>Open the entry of codes as soon as the header is written.</summary>
        bool OpenSaisie { get; set; }
    }
}
