namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>
        /// Price rounding of the location (parameter "ParamsArrondi"); no rounding rule when the
        /// parameter is not set.
        /// </summary>
        public TypeParametre.Arrondi Arrondi => _Params.GetValue("ParamsArrondi") as TypeParametre.Arrondi ?? TypeParametre.Arrondi.Empty();

        /// <summary>The central server generates reference codes for models and criteria ("ParamGenerationRefCode").</summary>
        public bool GenerationRefCode => _Params.GetBool("ParamGenerationRefCode");

        /// <summary>Gross purchase prices are managed ("ParamPABrut").</summary>
        public bool ParamPABrut => _Params.GetBool("ParamPABrut");
    }
}
