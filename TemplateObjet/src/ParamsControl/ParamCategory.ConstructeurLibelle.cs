namespace TemplateObjet.ParamsControl
{
    public partial class ParamCategory
    {
        /// <summary>A category without image.</summary>
        public ParamCategory(string Parent, string Name, string Label) : this(Parent, Name, Label, "")
        {
        }
    }
}
