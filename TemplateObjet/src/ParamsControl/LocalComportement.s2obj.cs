namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>How barcodes are looked up (partial codes, codes decoded by calcodage).</summary>
        public ParamCodeBarres ParamCodeBarres => new ParamCodeBarres(_Params);

        /// <summary>The classification levels (JSON of PClassifications), parameter "ParametreClassification".</summary>
        public string ParametreClassification => _Params.GetString("ParametreClassification") ?? "";
    }
}
