namespace TemplateObjet.ParamsControl
{
    public partial class ParamsValues
    {
        /// <summary>Number of the store of the station (set with the user's parameters; default row 16384).</summary>
        public string No_Magasin { get; set; } = "16384";
    }
}
