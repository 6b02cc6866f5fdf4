namespace VegaControl
{
    public partial class VCheckBox
    {
        /// <summary>Name of the icon of the program's pack shown beside the text (null: none).</summary>
        public string ImageFromIconPack { get; set; }
    }
}
