namespace TemplateObjet.ParamsControl
{
    // h2 part: the set of parameter categories/params that each plug-in fills in SetParamsList
    // (the members are H4's).
    public partial class ParamsSet
    {
    }
}
