namespace SelectionUniversel
{
    public partial class AvListeRecherCriteres
    {
        /// <summary>True when the data of the chosen model were changed and not saved yet (set by the editor that shows it).</summary>
        public bool HasBeenAModification { get; set; }
    }
}
