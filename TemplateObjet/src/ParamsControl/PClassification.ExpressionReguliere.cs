namespace TemplateObjet.ParamsControl
{
    public partial class PClassification
    {
        /// <summary>Regular expression the codes of this level must match.</summary>
        public string ExpressionReguliere = "";
    }
}
