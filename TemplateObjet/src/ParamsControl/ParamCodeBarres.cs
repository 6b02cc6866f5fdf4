namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// How barcodes typed or scanned are looked up (station parameters of the System page):
    /// Partiel, a code read without its last character (partial barcodes, parameter
    /// "ParamsCodeBarresparciel"); PrologBase, a code decoded by the SQL function calcodage
    /// (parameter "paramscodebarresprologbase").
    /// </summary>
    public partial class ParamCodeBarres
    {
        public bool Partiel;
        public bool PrologBase;

        public ParamCodeBarres(IParamsValues Params)
        {
            Partiel = Params != null && Params.GetBool("ParamsCodeBarresparciel");
            PrologBase = Params != null && Params.GetBool("paramscodebarresprologbase");
        }
    }
}
