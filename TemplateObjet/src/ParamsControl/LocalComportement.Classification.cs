namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>The classification levels (JSON of PClassifications), parameter "ParametreClassification".</summary>
        public string ParametreClassification => _Params.GetString("ParametreClassification") ?? "";
    }
}
