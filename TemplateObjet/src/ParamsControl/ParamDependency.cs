namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Le paramètre Param n'est modifiable que quand le paramètre DependOf vaut Value.
    /// </summary>
    public partial class ParamDependency
    {
        public readonly string Param;
        public readonly string DependOf;
        public readonly object Value;

        public ParamDependency(string Param, string DependOf, object Value)
        {
            this.Param = Param;
            this.DependOf = DependOf;
            this.Value = Value;
        }
    }
}
