namespace TemplateObjet.ParamsControl
{
    public partial class ParamCategory
    {
        /// <summary>A page at its place among its parent's pages (Ordre), with its icon.</summary>
        public ParamCategory(string Parent, string Name, int Ordre, string Label, string Image) : this(Parent, Name, Label, Image)
        {
            this.Ordre = Ordre;
        }
    }
}
