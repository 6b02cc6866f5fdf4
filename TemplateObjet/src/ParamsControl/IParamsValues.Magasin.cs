namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>Number of the store of the station the user works on.</summary>
        string No_Magasin { get; }
    }
}
